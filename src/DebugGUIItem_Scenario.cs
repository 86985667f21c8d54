/*
 * Lists story and tutorial script assets as a grid of buttons. Clicking one starts that scenario
 * script or tutorial and destroys the parent object of this debug item.
 */
using System.Collections.Generic;
using App.Util;
using UnityEngine;


public class DebugGUIItem_Scenario : DebugGUIItem {
	List<string> scenarioScriptList = new List<string>();
	List<string> tutorialScriptList = new List<string>();
	bool isScenario = true;
	bool isOverlay = false;

	/// <summary>
	/// Asset names are collected once at start from the Story and Tutorial folders under Resources.
	/// </summary>
	void Start () {
		var textAssets = Resources.LoadAll<TextAsset>("Scenario/Data/Story");
		foreach(var textAsset in textAssets) {
			scenarioScriptList.Add(textAsset.name);
		}
		textAssets = Resources.LoadAll<TextAsset>("Scenario/Data/Tutorial");
		foreach(var textAsset in textAssets) {
			tutorialScriptList.Add(textAsset.name);
		}
	}
	
	public override void GUIMain () {
		if (GUI.Button(new Rect(100, 0, 300, 100), "Overlay = " + isOverlay.ToString())) {
			isOverlay = !isOverlay;
		}
		string buttonText;
		List<string> data;
		if (isScenario) {
			buttonText = "Type = Scenario";
			data = scenarioScriptList;
		} else {
			buttonText = "Type = Tutorial";
			data = tutorialScriptList;
		}
		if (GUI.Button(new Rect(400, 0, 300, 100), buttonText)) {
			isScenario = !isScenario;
		}

		// Buttons are 98 pixels wide in 100-pixel steps, and x wraps back to 100 at 1000, giving
		// nine per row with rows 30 pixels apart.
		Rect rect = new Rect(100, 110, 98, 28);
		foreach (var line in data) {
			if (GUI.Button(rect, line)) {
				if (isScenario) {
					App.Global.ScenarioManager.ExecuteScript(line, null, false);
				} else {
					TutorialManager.Instance.TutorialStart(line);
				}
				Destroy(gameObject.transform.parent.gameObject);
				// Stops drawing further buttons once a script has been launched.
				break;
			}
			rect.x += 100;
			if (rect.x >= 1000) {
				rect.x = 100;
				rect.y += 30;
			}
		}

	}

}
