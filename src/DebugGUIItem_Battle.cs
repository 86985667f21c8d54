/*
 * A battle debug panel with a top row of Maps, AutoAttack and Wave Clear buttons. Opening Maps
 * replaces the status and MP panels with a landscape picker. Picking a landscape pushes that
 * terrain into the scene's LandscapeView until Back is pressed. The buff panel is a two-step
 * choice: an add or remove status first, then a target.
 */
using UnityEngine;
using System;
using BattleServer.Shared.Model;
using App.View.Battle;
using App.Util;
public class DebugGUIItem_Battle : DebugGUIItem {
	
	private static readonly string LandscapePrefabPath = "Landscape";
	/// <summary>
	/// These are the landscape keys shown in the picker, laid out ten per column in this order.
	/// </summary>
	private static readonly string[] KeyListLandscape = new string[]{
			"oms000101",
			"oms000102",
			"oms000106",
			"oms000108",
			"oms000201",  
			"oms000203",
			"oms000206",
			"oms000207",
			"oms000208",
			"oms000301",
			"oms000306",
			"oms000307",
			"oms000401",
			"oms000403",
			"oms000501",
			"oms000502",
			"oms000600",
			"oms000601",
			"oms000901",
			"oms001006",
			"oms001201",
			"oms001306",
			"oms001307",
			"oms001401",
			"oms001403",
			"oms001406",
			"oms001501",
			"oms001706",
			"oms001801",
			"oms008888",
			"oms009999"
	};
	
	
	/// <summary>
	/// None means no status has been picked yet; any other value moves GUIStatus on to target
	/// selection.
	/// </summary>
	private StatusType status = StatusType.None;	
	private bool showMapGUI = false;
	private String selectedLandscapeId= null;

	private string buffTargetSelected = string.Empty;
	private string DamageMPTargetSelected = string.Empty;
	private string buffType = string.Empty;

	public override void GUIMain() {
		Rect rect = new Rect(SafeScreen.width/2 -300, 0, 150, 100);
		if (GUI.Button(rect, "Maps")) {
			showMapGUI = true;
		}
		rect.x += 150;
		// The caption shows the current flag value, and each click inverts it.
		if (GUI.Button(rect, "AutoAttack " + BattleConfigModel.isAutoAttack)) {
			BattleConfigModel.isAutoAttack = !BattleConfigModel.isAutoAttack;
		}
		rect.x += 150;
		if (GUI.Button(rect, "Wave Clear")) {
		}

		// While the map picker is open, the status and MP panels are not drawn.
		if (showMapGUI) {
			GUIMaps();
			return;
		}
		GUIStatus();
		GUIDamageMP();
	}

	private void GUIDamageMP() {
		GUI.Box(new Rect((SafeScreen.width/2) - 320, 110, 200, 200), "Mp Damage");
		// An empty string means no target has been picked; once Player is chosen, the button is no
		// longer drawn.
		if (DamageMPTargetSelected.Length == 0) {
			if (GUI.Button(new Rect((SafeScreen.width/2) - 310, 150, 100, 30), "Player")) {
				DamageMPTargetSelected = "Player";
			}
		} else {
			int y = 150;
		}
	}

	private void GUIStatus() {
		GUI.Box(new Rect((SafeScreen.width/2) - 120, 110, 480, 200), "Buff Test");
		// The pick is stored in status and buffType. These fields are only set here, so once both
		// they and a target are set, no buttons in this box draw again.
		if (status == StatusType.None) {
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 150, 100, 30), "add Stone")) {
				status = StatusType.Stone;
				buffType = "add";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 180, 100, 30), "add Sleep")) {
				status = StatusType.Sleep;
				buffType = "add";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 210, 100, 30), "add Venom")) {
				status = StatusType.Venom;
				buffType = "add";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 240, 100, 30), "add Confusion")) {
				status = StatusType.Confusion;
				buffType = "add";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) + 110, 150, 100, 30), "remove Stone")) {
				status = StatusType.Stone;
				buffType = "remove";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) + 110, 180, 100, 30), "remove Sleep")) {
				status = StatusType.Sleep;
				buffType = "remove";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) + 110, 210, 100, 30), "remove Venom")) {
				status = StatusType.Venom;
				buffType = "remove";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) + 110, 240, 100, 30), "remove Confusion")) {
				status = StatusType.Confusion;
				buffType = "remove";
			}
		} else if (buffTargetSelected.Length == 0) {
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 150, 100, 30), "Monster")) {
				buffTargetSelected = "Monster";
			}
			if (GUI.Button(new Rect((SafeScreen.width/2) - 110, 180, 100, 30), "Player")) {
				buffTargetSelected = "Player";
			}
		} else {
			int y = 150;
		}
	}
	private void GUIMaps() {
		if (selectedLandscapeId != null) {
			// A selected landscape shows the terrain view instead of the list until Back clears
			// the selection.
			OnListTerrainIndex(selectedLandscapeId);
			return;
		}
		OnListLandscapes();
	}

	private void OnListTerrainIndex(String landscapeId) {
		GUI.Box(new Rect((SafeScreen.width/2) - 300, 110, 600, 500), "Terrain number");
		// This runs on every OnGUI call while a landscape is selected, so the scene lookup and
		// UpdateWidget repeat each GUI event.
		ChangeLandscape(selectedLandscapeId);

		if (GUI.Button(new Rect((SafeScreen.width/2 -  100), 350, 200, 100), "Back")) {
			selectedLandscapeId = null;
		}
	}

	private void OnListLandscapes() {
		int count = 0;
		int line = 50;
		int maxCountCol = 10;
		int x, y;
		GUI.Box(new Rect((SafeScreen.width/2) - 300, 110, 600, 530), "Landscape Name");
		foreach( string key in KeyListLandscape ) {
			// Positions run down a column before moving right. For example, count 13 gives row 3
			// and column 1, which is x width/2 - 170 and y 263. The 31 keys fill three columns
			// plus one button in a fourth.
			y = count % maxCountCol;        
			x = count / maxCountCol;
			if (GUI.Button(new Rect(SafeScreen.width/2 - (290 - 120 * x), 113 + (line * y), 100, 44), key.ToString())) {
				selectedLandscapeId = key;
			}
			count++;
		}
		if (GUI.Button(new Rect((SafeScreen.width/2 +  180), 140, 100, 100), "BACK")) {
			showMapGUI = false;
		}

	}

	private void ChangeLandscape(String keyTerrain) {
		// The scene must contain an object named StageRoot that carries a LandscapeView.
		GameObject landObj = GameObject.Find("StageRoot");
		LandscapeView landscape = landObj.GetComponent<LandscapeView>();
		// Only terrain_id is set on this model before it is handed to the view.
		App.Model.Master.Landscape t_landscape	= new App.Model.Master.Landscape{ terrain_id = keyTerrain};
		landscape.UpdateWidget(t_landscape);
	}
}
