/*
 * A debug screen for artifact lupi costs. The button computes three costs from the entered level
 * and rarity through static Artifact methods, and ShowLupi draws the last results on every GUI
 * pass. Enhancement prices one step from level to level + 1, and evolution prices rarity to rarity
 * + 1.
 */
using UnityEngine;
using System.Collections;
using App.Controller;
using App.Util;
using App.Model.Master;

public class CalcArtifactLupiTest : SceneController
{
    /// <summary>
    /// The costs stay 0 until the first press and keep their values until the next press.
    /// </summary>
    int level, rarity, sell, enhance, evolve;

    private IEnumerator OnLoad(ControllerRequest req)
    {
        yield return false;
    }

    void OnGUI()
    {
        GUILayout.Label("level");
        level = DebugGUILayout.IntField(level);
        GUILayout.Label(" rarity");
        rarity = DebugGUILayout.IntField(rarity);

        if (GUILayout.Button("Calc Lupi"))
        {
            sell = App.Model.Master.Artifact.GetSellLupi(level, rarity);
            enhance = Artifact.GetEnhanceLupi(level, level + 1);
            evolve = Artifact.GetEvolveLupi(rarity, rarity + 1);
        }

        ShowLupi();
    }

    private void ShowLupi()
    {
        // The rows are 20 px apart at y 0, 20 and 40, with labels at x 200 and values at x 300.
        int labelLeftPos = 200, valueLeftPos = 300, topPos = 20, yStartPos = 0;
        GUI.Label(new Rect(labelLeftPos, yStartPos, 200, topPos), "強化コスト");
        GUI.Label(new Rect(valueLeftPos, yStartPos, 200, topPos), enhance.ToString());
        yStartPos += topPos;
        GUI.Label(new Rect(labelLeftPos, yStartPos, 200, topPos), "進化コスト");
        GUI.Label(new Rect(valueLeftPos, yStartPos, 200, topPos), evolve.ToString());
        yStartPos += topPos;
        GUI.Label(new Rect(labelLeftPos, yStartPos, 200, topPos), "売却額");
        GUI.Label(new Rect(valueLeftPos, yStartPos, 200, topPos), sell.ToString());
        yStartPos += topPos;
    }

}
