/*
 * Spawns text pieces from a prefab list and lays them out in a row across the screen width. Each
 * call to evTextInstantateFromList creates one piece, parents and scales it, then places it by a
 * counter of pieces already placed. The row is centred on xOffset, and each later piece sits one
 * unit lower in Z.
 */
using UnityEngine;

using BattleServer.Shared.UnityWrap;

public class cEffectorTextAnimationSingle : MonoBehaviour
{
    public float screenMarginParcent;
    public float xOffset;

    public Object[] TextInstantateObjects;
    GameObject ur;
    GameObject bs;
    GameObject cld;

    int mojiCounter;
    float dxEven;
    float dxiEven;
    float dxOdd;
    float dxp;

    int dps;
    
    [SerializeField]
    private GameObject effectPanel;

    public float xyzScale = 100f;


    void evTextInstantateFromList(int aObjectIndex)
    {
        if (aObjectIndex >= TextInstantateObjects.Length)
        {
            return;
        }

        dxEven = 0;
        dxOdd = 0;
        dxp = 0;

        cld = Instantiate(TextInstantateObjects[aObjectIndex]) as GameObject;

        cld.transform.parent = this.transform;

        if (effectPanel != null)
        { 
            cld.transform.parent = effectPanel.transform;
        }

        cld.transform.localScale = new Vector3(xyzScale, xyzScale, xyzScale);

        int sw = Screen.width;

        DebugWrap.Log("width : " + sw);
        DebugWrap.Log(TextInstantateObjects.Length % 2);

        int half = TextInstantateObjects.Length / 2;
        // marginX is half the percentage margin. With width 1000 and 10 percent it is 50, which
        // leaves x from -450 to 450.
        float marginX = sw * screenMarginParcent / 200.0f;
        
        float calcXHalf = sw / 2;
        float calcXLeft = marginX - calcXHalf;
        float calcXRight = calcXHalf - marginX;
        
        dxEven = calcXRight / half;
        dxiEven = dxEven / 2.0f;
        dxOdd = calcXRight / (half + 1.0f);

        // With an even count the pieces sit at half-steps around zero. For 4 objects, half is 2
        // and calcXRight is 450, so dxEven is 225 and the pieces land at -337.5, -112.5, 112.5 and
        // 337.5.
        if (TextInstantateObjects.Length % 2 == 0)
        {
            if (mojiCounter < half)
            {
                dxp = dxEven * (half - mojiCounter) * -1 + dxiEven + xOffset;
            }
            else
            {
                dxp = dxEven * (mojiCounter - half + 1) - dxiEven + xOffset;
            }	
        }
        else
        {
            // With an odd count the middle piece sits at xOffset and the rest step by dxOdd. For 3
            // objects and 450, dxOdd is 225, giving -225, 0 and 225.
            if (TextInstantateObjects.Length == 1)
            {
                dxp = 0 + xOffset;
                DebugWrap.Log("ptn : " + 1);
            }
            else if (mojiCounter < half)
            {
                dxp = dxOdd * (half - mojiCounter) * -1 + xOffset;
                DebugWrap.Log("ptn : " + 2);
            }
            else if (mojiCounter == half)
            {
                dxp = 0 + xOffset;
                DebugWrap.Log("ptn : " + 3);
            }
            else
            {
                dxp = dxOdd * (mojiCounter - half) + xOffset;
                DebugWrap.Log("ptn : " + 4);
            }
        }
        
        mojiCounter++;
        
        cld.transform.localPosition = new Vector3(dxp, 0, dps);
        dps--;
    }
}
