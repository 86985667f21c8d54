/*
 * A debug panel that lists terrain stages and jumps the quest screen to the chosen one. Start runs
 * the master-data requests one after another, each waiting for the previous one to finish. The
 * scroll list appears once terrainStages arrives. Clicking a stage starts SelectStage, which needs
 * the quest top panel to be the current panel. For adventure-map worlds, SelectStage first
 * registers a map and then resolves its map id through the explore-mission master and the user's
 * explore missions.
 */
using UnityEngine;
using System.Collections;
using App.Service;

public class DebugGUIItem_Background : DebugGUIItem {
	private System.Collections.Generic.Dictionary<int, App.Model.Master.Landscape> landscapesMaster = null;
	private System.Collections.Generic.Dictionary<int, App.Model.Master.World> worldsMaster = null;
	private System.Collections.Generic.Dictionary<int, App.Model.Master.Area> areasMaster = null;
	private App.Model.Master.ExploreMissionMaster[] exploreMissionsMaster;
	private App.Service.DebugService.ResponseTerrainStage[] terrainStages = null;
	private int selGridInt = 0;
	private Vector2 scrollPosition = new Vector2(0, 0);

	/// <summary>
	/// Each yield waits for one request to finish, so the masters load in the fixed order worlds,
	/// areas, stages, explore missions.
	/// </summary>
	private IEnumerator Start() {
		yield return StartCoroutine(RequestWorlds());
		yield return StartCoroutine(RequestAreas());
		yield return StartCoroutine(RequestStages());
		yield return StartCoroutine(RequestExploreMissions());
	}

	private IEnumerator RequestExploreMissions() {
		App.Service.MasterService masterService = new App.Service.MasterService();
		yield return StartCoroutine( masterService.RequestMissionExplore() );
		this.exploreMissionsMaster = masterService.missionExplore;
	}

	private IEnumerator RequestLandscapes() {
		App.Service.MasterService masterService = new App.Service.MasterService();
		yield return StartCoroutine( masterService.RequestLandscapeMaster() );
		System.Collections.Generic.Dictionary<int, App.Model.Master.Landscape> tmp = new System.Collections.Generic.Dictionary<int, App.Model.Master.Landscape>();
		foreach (App.Model.Master.Landscape model in masterService.landscapes) {
			// Add throws on a duplicate id. The dictionary is assigned only after the loop
			// finishes, so a partial map is never stored.
			tmp.Add(model.id, model);
		}
		this.landscapesMaster = tmp;
	}
	
	private IEnumerator RequestWorlds() {
		App.Service.MasterService masterService = new App.Service.MasterService();
		yield return StartCoroutine( masterService.RequestWorldMaster() );
		System.Collections.Generic.Dictionary<int, App.Model.Master.World> tmp = new System.Collections.Generic.Dictionary<int, App.Model.Master.World>();
		foreach (App.Model.Master.World model in masterService.worlds) {
			tmp.Add(model.id, model);
		}
		this.worldsMaster = tmp;
	}
	private IEnumerator RequestAreas() {
		App.Service.MasterService masterService = new App.Service.MasterService();
		yield return StartCoroutine( masterService.RequestAreaMaster() );
		System.Collections.Generic.Dictionary<int, App.Model.Master.Area> tmp = new System.Collections.Generic.Dictionary<int, App.Model.Master.Area>();
		foreach (App.Model.Master.Area model in masterService.areas) {
			tmp.Add(model.id, model);
		}
		this.areasMaster = tmp;
	}
	
	private IEnumerator RequestStages() {
		App.Service.DebugService debugService = new App.Service.DebugService();
		yield return StartCoroutine( debugService.RequestTerrainStageList() );
		this.terrainStages = debugService.responseTerrainStageList;
	}

	private IEnumerator SelectStage( int stageId )
	{
		App.Controller.Quest.QuestTopPanelController questTopPanel =
			App.Global.SceneManager.GetCurrentPanel() as App.Controller.Quest.QuestTopPanelController;
		// If any other panel is current, the error is logged and no stage is selected.
		if (questTopPanel == null) {
			Debug.LogError("Current Panel is not QuestTopPanel.");
			yield break;
		}

		// world_id = 2001の場合は探索マップから探索マイソロのマップを検索する
		// stageidで検索
		int mapId = 0;
		App.Service.MasterService ms = App.Global.MasterService;
		// The stage comes from the global master list, and its area_id selects the area, whose
		// world decides the path taken below.
		App.Model.Master.Stage stage = System.Array.Find<App.Model.Master.Stage>(ms.stages,
		                                                                         (App.Model.Master.Stage _stage) => { return _stage.id == stageId; });
		App.Model.Master.Area areaMaster =
			System.Array.Find<App.Model.Master.Area>(ms.areas, (App.Model.Master.Area _area) => { return _area.id == stage.area_id; });
		if (areaMaster.world_id == App.Model.Master.World.ADVENTURE_MAP_WORLD_ID_1) {
			// アトラスチャレンジのステージは、マイソロを追加しないと先に進めない
			// @@ MEMO : 本来であれば存在しないマップだが管理ツールであることを加味して追加させる
			yield return StartCoroutine( (new App.Service.DebugService()).RequestAddMap(stageId) );
			App.Service.MissionService mission = new App.Service.MissionService ();
			yield return StartCoroutine (mission.RequestMissionExplore ());

			int masterId = 0;
			// There is no break, so if several masters share the stage id, the last one wins.
			foreach (App.Model.Master.ExploreMissionMaster explore in this.exploreMissionsMaster) {
				if (explore.stageId == stageId) {
					masterId = explore.id;
				}
			}
			// If no master matches, the coroutine ends without selecting a stage.
			if (masterId <= 0) {
				yield break;
			}

			// masterIdでmapIdを検索する
			foreach( App.Model.ExploreMission explore in mission.list.explore ) {
				if( explore.master_id == masterId ) {
					mapId = explore.id;
					break;
				}
			}
			if (mapId <= 0) {
				yield break;
			}

			// The stage is passed with null as the second argument and the resolved map id.
			questTopPanel.OnSelectStage( stage, null, mapId );
		} else {
			// 探索マップID 0 で OK
			questTopPanel.OnSelectStage( stage, null, mapId );
		}

		yield break;
		

	}
	
	// ------------------------------------------------------------
	// GUIMain()
	// ------------------------------------------------------------
	private void UpdateMember( BattleServer.Shared.Model.PlayerParameter aPlayerParam ) {
		// Only logs its name; the parameter is not read.
		BattleServer.Shared.UnityWrap.DebugWrap.Log( "UpdateMember" );
	}

	private void RmsDungeonStart() {
		BattleServer.Shared.UnityWrap.DebugWrap.Log( "RmsDungeonStart" );

		// アバターを作成
		for( int i = 0; i < BattleClient.Logic.Room.Instance.PartyBattleCharacters.Count; i++ )
		{
			GameObject prefab = (GameObject)GameObject.Instantiate( Resources.Load("AvatarModel") );
			SySingleton<App.View.Actor.AvatarCache>.Instance.AddAvatarObject(
				BattleClient.Logic.Room.Instance.PartyBattleCharacters[i].Model.Param.UserID,
				prefab,
				null );
		}
	}

	/**
	 * チャット受信
	 */
	private void ChatMessage(BattleServer.Shared.Model.PlayerParameter aParam, string aText ) {
		// Only logs its name; the parameter and text are not read.
		BattleServer.Shared.UnityWrap.DebugWrap.Log( "ChatMessage" );
	}

	public override void GUIMain() {
		// Nothing is drawn until RequestStages has filled terrainStages.
		if (terrainStages != null) {
			GUILayout.BeginArea(area);

			// The scroll position is fed back each frame so the list keeps its offset between GUI
			// calls.
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, 
			                                           GUILayout.Width( 400 ),
			                                           GUILayout.Height( 450 ));

			int index = 1;
			foreach( App.Service.DebugService.ResponseTerrainStage terrainStage in terrainStages )
			{
				string stageString = string.Empty;
				// The button caption has three lines: terrain id, stage id and stage name.
				stageString += "terrain_id : " + terrainStage.terrain_id + ",\n";
				stageString += "stage_id   : " + terrainStage.stage_id + ",\n";
				stageString += terrainStage.stage_name;

				int stageId = 0;
				if (GUILayout.Button(stageString, GUILayout.Height( 100 ))) {
					stageId = terrainStage.stage_id; 

					// The click starts a coroutine instead of selecting at once, because
					// SelectStage may wait on server requests.
					StartCoroutine( SelectStage(stageId) );
				}
				++index;
			}
			GUILayout.EndScrollView();

			GUILayout.EndArea();
		}
	}
}
