/*
 * Drives a quest command slot view from command lists set in the inspector, once Start has run the
 * app setting and initialize coroutines. Update builds a BattleSkill for each entry and shows or
 * hides the icon at that entry's index, and Recharge passes the common interval, the cool interval
 * and the cool interval index.
 */
using UnityEngine;
using System.Collections;
using App.View.Quest;
using BattleServer.Shared.Logic;

public class CommandSlotTest : MonoBehaviour {

	[SerializeField]
	private QuestProcessCommandView commandSlot;

	[SerializeField]
	private CommandObject[] commands;

	[SerializeField]
	private CommandObject[] specialCommands;

	[SerializeField]
	private int coolIntervalIndex = 0;

	[SerializeField]
	private float commonInterval = 2.0f;

	[SerializeField]
	private float coolInterval = 5.0f;

	private IEnumerator Start()
	{
		yield return App.Util.CoroutineWrapper.BeginCoroutine(App.AppInitialize.Setting());
		yield return App.AppInitialize.Initialize();
	}

	private void OnGUI()
	{


		GUILayout.BeginArea(new Rect(200, 200, 400, 400));
		if(GUILayout.Button("Update"))  UpdateCommandSlot();
		if(GUILayout.Button("Recharge")) RechargeCommandSlot();

		GUILayout.EndArea();
	}

	private void UpdateCommandSlot()
	{
		for(int i = 0; i < commands.Length; i++ ) {
			var skillMaster = MasterCacher<SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(commands[i].skillId);
			// The loop index doubles as the slot position passed to the BattleSkill and to Show or
			// Hide, so array order decides slot order.
			var skill = new BattleClient.Logic.BattleSkill(skillMaster, i, 0);
			if(commands[i].isShow) {
				commandSlot.ShowCommandIcon(i, skill, commands[i].isLock);
			}else {
				commandSlot.HideCommandIcon(i);
			}
		}

		// Special commands are numbered from 0 as well and are shown with ShowSpecialCommandIcon.
		for(int i = 0; i < specialCommands.Length; i++) {
			var skillMaster = MasterCacher<SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(specialCommands[i].skillId);
			var skill = new BattleClient.Logic.BattleSkill(skillMaster, i, 0);
			if(specialCommands[i].isShow) {
				commandSlot.ShowSpecialCommandIcon(i, skill, specialCommands[i].isLock);
			}else {
				commandSlot.HideCommandIcon(i);
			}
		}
	}

	private void RechargeCommandSlot()
	{
		commandSlot.Recharge(commonInterval, coolInterval, coolIntervalIndex);
	}
}
