/*
 * Debug stage picker for the quest screen. Start loads world, area and stage master data one after
 * another. GUIMain walks down world, area and stage lists once the world data has arrived. A zero
 * worldId or areaId means that level is not chosen yet. Picking a stage hands it to the current
 * quest top panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx;
using App.Model;
using App.Model.Master;
using App.Service;
using BattleClient.Logic;
using BattleServer.Shared.Model;
using App.View.Actor;
using App.Controller.Quest;
using BattleServer.Shared.UnityWrap;

// ステージ
public class DebugGUIItem_Stage : DebugGUIItem
{
	int                      worldId;
	int                      areaId;
	int                      stageId;
	App.Model.Master.World[] worldsMaster;
	App.Model.Master.Area[]  areasMaster;
	App.Model.Master.Stage[] stagesMaster;
	Dictionary<int, string>  stages;
	private int selGridInt = 0;
	private Vector2 scrollPosition;
	public GUIStyle style;

#region MonoBehaviour method 
	/// <summary>
	/// Each request uses its own MasterService and finishes before the next one begins.
	/// </summary>
	IEnumerator Start()
	{
		yield return StartCoroutine(this.RequestWorlds());
		yield return StartCoroutine(this.RequestAreas());
		yield return StartCoroutine(this.RequestStages());
	}
#endregion

	IEnumerator RequestWorlds()
	{
		var masterService = new MasterService();
		yield return StartCoroutine(masterService.RequestWorldMaster());
		worldsMaster = masterService.worlds;
	}

	IEnumerator RequestAreas()
	{
		var masterService = new MasterService();
		yield return StartCoroutine(masterService.RequestAreaMaster());
		areasMaster = masterService.areas;
	}

	IEnumerator RequestStages()
	{
		var masterService = new MasterService();
		yield return StartCoroutine(masterService.RequestStageMaster());
		stagesMaster = masterService.stages;
	}

#region 	クエスト引継ぎ用デバッグ
	void SelectStage(int stageID)
	{
		// Selection works only on the quest top panel; on any other panel it logs an error and
		// returns.
		var current = App.Global.SceneManager.GetCurrentPanel() as App.Controller.Quest.QuestTopPanelController;
		if (current == null) {
			Debug.LogError("Current Panel is not QuestTopPanel.");
			return;
		}
		var master = App.Global.MasterService;
		// The stage is looked up in the global master service's stages, not in the stagesMaster
		// loaded by Start.
		var stage = System.Array.Find(master.stages, (_stage) => _stage.id ==  stageID);
		current.OnSelectStage(stage);
	}
#endregion


	void UpdateMember(PlayerParameter aPlayerParam)
	{
		DebugWrap.Log("UpdateMember");
	}

	// バトル開始
	void RmsDungeonStart()
	{
		DebugWrap.Log("RmsDungeonStart");
		// パーティ作るよ
		
		for (int i  = 0; i < Room.Instance.PartyBattleCharacters.Count; i++) 
		{
			GameObject g = (GameObject)Instantiate(Resources.Load("AvatarModel"));
			AvatarCache.Instance.AddAvatarObject(Room.Instance.PartyBattleCharacters[i].Model.Param.UserID, g, null); 
		}
	}

	// チャットメッセージ
	void ChatMessage(PlayerParameter aParam, string aText)
	{
		DebugWrap.Log("ChatMessage");
	}


	Dictionary<int, string> GetWorlds()
	{
		Dictionary<int, string> _worlds = new Dictionary<int, string>();
		foreach(var world in worldsMaster)
		{
			// For duplicate ids, the first entry is kept.
			if (_worlds.ContainsKey(world.id))
				continue;

			_worlds.Add(world.id, world.name);
		}

		return _worlds;
	}

	Dictionary<int, string> GetAreas()
	{
		Dictionary<int, string> _areas = new Dictionary<int, string>();
		foreach(var area in areasMaster)
		{
			// Keeps only the areas of the chosen world.
			if (_areas.ContainsKey(area.id) || area.world_id != worldId)
				continue;
			
			_areas.Add(area.id, area.name);
		}
		
		return _areas;
	}

	Dictionary<int, string> GetStages()
	{
		Dictionary<int, string> _stages = new Dictionary<int, string>();
		foreach(var stage in stagesMaster)
		{
			// Keeps only the stages of the chosen area, so the result is empty until an area is
			// picked.
			if (_stages.ContainsKey(stage.id) || stage.area_id != areaId)
				continue;
			
			_stages.Add(stage.id, stage.name);
		}
		
		return _stages;
	}

	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain()
	{

		if(worldsMaster != null)
		{
			GUILayout.BeginArea(area);
			this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.Width(400));
			// Checked from the deepest level down: a chosen area shows its stages, otherwise a
			// chosen world shows its areas, otherwise all worlds are listed.
			if(areaId!=0)
			{
				var stages=GetStages();
				foreach(KeyValuePair<int, string> _stage in stages)
				{
					if(GUILayout.Button(_stage.Value,GUILayout.Height(100)))
					{
						stageId=_stage.Key;
						SelectStage(_stage.Key);
					}
				}
			}
			else if(worldId!=0)
			{
				var areas=GetAreas();
				foreach(KeyValuePair<int, string> _area in areas)
				{
					if(GUILayout.Button(_area.Value,GUILayout.Height(100)))
					{
						areaId=_area.Key;
						this.stages=GetStages();
					}
				}
			}
			else
			{
				// Iterates worldsMaster directly, so, unlike GetWorlds, a duplicated world id gets
				// two buttons.
				foreach(var _world in worldsMaster)
				{
					if(GUILayout.Button(_world.name,GUILayout.Height(100)))
					{
						worldId=_world.id;
					}
				}
			}
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			// Back clears both levels at once and returns straight to the world list; stageId
			// keeps its value.
			if(GUI.Button(new Rect(100, 100, 100, 100), "戻る"))
			{
				areaId=0;
				worldId=0;
			}

		}
	}
}
