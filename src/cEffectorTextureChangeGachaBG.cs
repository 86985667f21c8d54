/*
 * Swaps the textures on the three materials of the gacha background renderer to match a time zone
 * and a gacha type. Awake finds the object named GachaBG when none is assigned in the inspector,
 * so Init must run after Awake. Init picks one texture set per time zone: slot 0 depends on the
 * type, while slots 1 and 2 depend only on the time.
 */
using UnityEngine;

public class cEffectorTextureChangeGachaBG : MonoBehaviour
{
    [SerializeField]
    private GameObject GachaStage = null;

    /// <summary>
    /// Textures numbered 1 serve Day, 2 Afternoon and 3 Night; the _c variant replaces slot 0 for
    /// Charge.
    /// </summary>
    public Texture Gacha1_1 = null;
    public Texture Gacha1_1_c = null;
    public Texture Gacha1_2 = null;
    public Texture Gacha1_3 = null;

    public Texture Gacha2_1 = null;
    public Texture Gacha2_1_c = null;
    public Texture Gacha2_2 = null;
    public Texture Gacha2_3 = null;

    public Texture Gacha3_1 = null;
    public Texture Gacha3_1_c = null;
    public Texture Gacha3_2 = null;
    public Texture Gacha3_3 = null;

    void Awake()
    {
        if (GachaStage == null)
        {
            GachaStage = GameObject.Find("GachaBG");
        }
    }

    public void Init(cEffectorAnimationGacha.GachaType type, cEffectorAnimationGacha.TimeZone time)
    {
        // A time value other than Day, Afternoon or Night matches no case and changes nothing.
        switch (time)
        {
            case cEffectorAnimationGacha.TimeZone.Day:
                // Slot 0 is set only for Normal or Charge; any other type leaves its current
                // texture in place.
                if (type == cEffectorAnimationGacha.GachaType.Normal)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha1_1;
                }
                else if (type == cEffectorAnimationGacha.GachaType.Charge)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha1_1_c;
                }



                // The renderer needs at least three materials, since slots 1 and 2 are written for
                // every time zone.
                GachaStage.GetComponent<Renderer>().materials[1].mainTexture = Gacha1_2;
                GachaStage.GetComponent<Renderer>().materials[2].mainTexture = Gacha1_3;
                break;

            case cEffectorAnimationGacha.TimeZone.Afternoon:
                if (type == cEffectorAnimationGacha.GachaType.Normal)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha2_1;
                }
                else if (type == cEffectorAnimationGacha.GachaType.Charge)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha2_1_c;
                }



                GachaStage.GetComponent<Renderer>().materials[1].mainTexture = Gacha2_2;
                GachaStage.GetComponent<Renderer>().materials[2].mainTexture = Gacha2_3;
                break;

            case cEffectorAnimationGacha.TimeZone.Night:
                if (type == cEffectorAnimationGacha.GachaType.Normal)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha3_1;
                }
                else if (type == cEffectorAnimationGacha.GachaType.Charge)
                {
                    GachaStage.GetComponent<Renderer>().materials[0].mainTexture = Gacha3_1_c;
                }



                GachaStage.GetComponent<Renderer>().materials[1].mainTexture = Gacha3_2;
                GachaStage.GetComponent<Renderer>().materials[2].mainTexture = Gacha3_3;
                break;
        }
    }
}
