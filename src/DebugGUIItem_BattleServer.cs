/*
 * A debug panel that picks the battle server. Each labelled button stores its value under the
 * BattleServer player pref, and the box title shows the configured server. On destroy, the shared
 * connection handler leaves its room.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugGUIItem_BattleServer : DebugGUIItem {

	private Dictionary< string, string > urls = new Dictionary<string, string>(){
		{" local Server(enclosing) ", "local"},{" ---- ", "   ---------------  "},
		{" Photon ", " photon"} 
	};

	// Use this for initialization
	void Start () {
	}
	
	public override void GUIMain() {

		GUI.Box( new Rect(150,100,450,300), Sy.SyConfig.BattleServer );

		int cnt = 0 ;
		foreach( string key in urls.Keys ) {
			cnt++;
			// cnt is incremented before use, so the first button sits at y 150, just below the box
			// title.
			if( GUI.Button(new Rect(150,100+cnt*50, 450, 50 ), string.Format("{0}  :  {1}",key,urls[key] ))) {
				Sy.SyPlayerPrefs.SetString( "BattleServer", urls[ key ] );
			}
		}
		if( GUI.Button( new Rect(120,400,450,30), "Quit" )) {
			Application.Quit();
		}
	}

	void OnDestroy() {
		App.Util.BattleServerConnectionHandler.Instance.LeaveRoom();
	}
}
