/*
 * Shows the quest result screen with made-up rewards and a chosen level change. Start prepares the
 * callback and requests sound resources. OnGUI reads the from and to levels. The "show" button
 * unloads the controller, builds the result, and loads the controller again with the result, the
 * own user and the callback in the request.
 */
using UnityEngine;
using App.Controller;
using System;
using App.Controller.Quest;
using App.Model.Users;
using BattleServer.Shared.Model;
using App.Model;
using BattleServer.Shared.Message;
using Sy.Util;

public class QuestResultTest : MonoBehaviour {
	[SerializeField]
	private ControllerBase controller;
	private int fromLevel = 1;
	private int toLevel = 2;
    private Action<ControllerBase> callback;

    void Start()
    {
        // Created once, so every load passes the same delegate.
        this.callback = new Action<ControllerBase>(this.CallbackQuestResult);

        SySingleton<SyResourcesSlot>.Instance.SystemSe.Request("InBuild/Audio/SystemSE", false);
        SySingleton<SyResourcesSlot>.Instance.Music.Request("InBuild/Audio/BGM", false);
    }
	
	void OnGUI()
	{
		this.fromLevel = int.Parse(GUILayout.TextField(this.fromLevel.ToString()));
		this.toLevel = int.Parse(GUILayout.TextField(this.toLevel.ToString()));

		if(GUILayout.Button("reset"))
		{
			this.controller.gameObject.SetActive(false);
		}
		if(GUILayout.Button("show"))
		{
			this.controller.Unload();
			var rewardList = new System.Collections.Generic.List<QuestRewardItem>();
			// Six identical normal artifact rewards with id 100010, plus one item reward for the
			// first clear.
			for(var i=0;i<6;++i)
			{
				rewardList.Add(new QuestRewardItem(){ rarity = RarityType.normal, is_steal = false, content = new BonusContent{ type = BonusContentType.artifact, id = 100010} });
			}
			var firstRewardList = new System.Collections.Generic.List<QuestRewardItem> ();
			firstRewardList.Add ( new QuestRewardItem(){ rarity = RarityType.normal, is_steal = false, content = new BonusContent{ type = BonusContentType.item, id = 1001 } });

			var testData = new QuestReward(){ battle_reward = rewardList.ToArray(), first_clear_reward = firstRewardList.ToArray() };
			// Only the own user's status is given, so the result holds a single user.
			var statuses = new UserStatus[]{ App.Global.UserService.OwnUser.status };
			var result = new QuestResult(0, 0, testData, this.fromLevel, this.toLevel, statuses, null, App.Global.UserService.OwnUser.job_id);
			// Deactivated before Load, the same way the "reset" button does it.
			this.controller.gameObject.SetActive(false);

			var request = ControllerRequest.Create("result", result, "user", App.Global.UserService.OwnUser, "callback", this.callback);
			this.controller.Load(request);
		}
	}

    /// <summary>
    /// Passed under "callback". It unloads whichever controller calls it.
    /// </summary>
    private void CallbackQuestResult(ControllerBase controller)
    {
        controller.Unload();
    }
}
