/*
 * Sets the sky renderer's first material texture by time zone, with one texture each for Day,
 * Afternoon and Night. Awake falls back to the object named sky when none is assigned, so Init
 * should run after Awake. Any other time value leaves the texture unchanged.
 */
using UnityEngine;

public class cEffectorTextureChangeGachaSky : MonoBehaviour
{
    [SerializeField]
    private GameObject GachaSky = null;

    public Texture Gacha4_1 = null;
    public Texture Gacha4_2 = null;
    public Texture Gacha4_3 = null;


    void Awake()
    {
        if (GachaSky == null)
        {
            GachaSky = GameObject.Find("sky");
        }
    }

    public void Init(cEffectorAnimationGacha.TimeZone time)
    {
        switch (time)
        {			
		case cEffectorAnimationGacha.TimeZone.Day:
                GachaSky.GetComponent<Renderer>().materials[0].mainTexture = Gacha4_1;
                break;

            case cEffectorAnimationGacha.TimeZone.Afternoon:
                GachaSky.GetComponent<Renderer>().materials[0].mainTexture = Gacha4_2;
                break;

            case cEffectorAnimationGacha.TimeZone.Night:
                GachaSky.GetComponent<Renderer>().materials[0].mainTexture = Gacha4_3;
                break;
        }
    }
}
