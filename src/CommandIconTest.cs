/*
 * Debug panel for the quest command icon and auto-attack icon views. Start turns auto-attack off
 * and runs the app setting and initialize coroutines. OnGUI then lets a skill id, a magic cost and
 * a recharge duration be typed in and applied to the command icon. AutoAttackGUI draws a second
 * panel to the right for the auto-attack icon.
 */
using UnityEngine;
using System.Collections;

using App.View.Quest;
using BattleServer.Shared.Logic;

public class CommandIconTest : MonoBehaviour {

	[SerializeField]
	private QuestProcessCommandIconView iconView;

	[SerializeField]
	private QuestProcessAutoAttackIconView autoAttackIconView;

	private int skillId = 101;
	private float duration = 1.0f;
	private int magicCost = 10;

	private IEnumerator Start()
	{
		autoAttackIconView.SetAutoAttackEnabled(false, 1.0f);

		yield return App.Util.CoroutineWrapper.BeginCoroutine(App.AppInitialize.Setting());
		yield return App.AppInitialize.Initialize();
	}


	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(100, 10, 200, 200));
		skillId = DebugGUILayout.IntField(skillId);

		if(GUILayout.Button("Change skill")) {
			// Item skills show how many of the matching item the user owns, or 0 when it is not in
			// their item list; other skills show the skill's mp as the magic cost.
			var skillMaster = MasterCacher<SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(skillId);

			iconView.skillId = skillId;
			if(skillMaster.isItem) {
				var item = System.Array.Find(App.Global.UserService.OwnUser.status.items, (ownedItem) => ownedItem.id == MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromSkillID(skillId).id);
				iconView.ItemCount = item != null ? item.quantity : 0;
			}else {
				iconView.MagicCost = skillMaster.mp;
			}
		}

		magicCost = DebugGUILayout.IntField(magicCost);
		if(GUILayout.Button("Magic cost")) {
			iconView.MagicCost = magicCost;
		}

		duration = DebugGUILayout.FloatField(duration);
		if(GUILayout.Button("Recharge")) {
			iconView.Recharge(duration);
		}

		if(GUILayout.Button("Disable")) {
			iconView.buttonEnabled = false;
		}

		if(GUILayout.Button("Enable")) {
			iconView.buttonEnabled = true;
		}

		GUILayout.EndArea();


		AutoAttackGUI();
	}

	void AutoAttackGUI()
	{
		GUILayout.BeginArea(new Rect(330, 10, 200, 200));
		// These fields edit the same skillId and duration as the left panel.
		skillId = DebugGUILayout.IntField(skillId);
		duration = DebugGUILayout.FloatField(duration);

		if(GUILayout.Button("Recharge")) {
			autoAttackIconView.Recharge(duration);
		}

		if(GUILayout.Button("Disable")) {
			autoAttackIconView.SetAutoAttackEnabled(false, 0f);
		}

		if(GUILayout.Button("Enable")) {
			autoAttackIconView.SetAutoAttackEnabled(true, 0f);
		}

		GUILayout.EndArea();
	}

}
