/*
 * Debug screen that turns typed AP, lupi and level values into orb counts through
 * App.Orb.GetOrbByAp and GetOrbByLupi and shows the last results at fixed label positions.
 */
using System.Collections;
using App.Controller;
using static App.Global;
using App.Model.Master;
using App.Util;
using App.View.Common;
using UnityEngine;

public class CalcOrbTest : SceneController
{
	private int ap;
	private int lupi;
	private int level;
	/// <summary>
	/// Results of the last Calc Orb press; both stay zero until the button is pressed and are not
	/// refreshed when the inputs change.
	/// </summary>
	private int apOrb;
	private int lupiOrb;

	private IEnumerator OnLoad(ControllerRequest req)
	{
		yield return false;
	}

	private void OnGUI()
	{
		GUILayout.Label("ap");
		ap = DebugGUILayout.IntField(ap, int.MinValue, int.MaxValue);

		GUILayout.Label("lupi");
		lupi = DebugGUILayout.IntField(lupi, int.MinValue, int.MaxValue);

		GUILayout.Label("level");
		level = DebugGUILayout.IntField(level, int.MinValue, int.MaxValue);

		if (GUILayout.Button("Calc Orb"))
		{
			apOrb = App.Orb.GetOrbByAp(ap);
			// The level input is used only by the lupi conversion.
			lupiOrb = App.Orb.GetOrbByLupi(lupi, level);
		}

		ShowParams();
	}

	private void ShowParams()
	{
		int lx1Label = 200;
		int lx1Param = 300;
		int width = 200;
		int height = 20;
		int y = 0;

		GUI.Label(new Rect(lx1Label, y, width, height), "AP");
		GUI.Label(new Rect(lx1Param, y, width, height), apOrb.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "ルピ");
		GUI.Label(new Rect(lx1Param, y, width, height), lupiOrb.ToString());
	}
}
