/*
 * Toggles two separate flags on the serialized speed button view: OnClick flips IsEnable, and the
 * IMGUI button flips buttonEnabled.
 */
using UnityEngine;
using App.Model;
using App.Util;
using App.View.Battle;


public class BattleSpeedButtonTest : App.Controller.ControllerBase {

	[SerializeField] BattleSpeedButtonView button;

	public void OnClick()
	{
		button.IsEnable = !button.IsEnable;
	}

	public void OnGUI()
	{
		if (GUILayout.Button("Enable Button"))
		{
			button.buttonEnabled = !button.buttonEnabled;
		}
	}

}
