/*
 * Lets the player fill a party for a stage with helpers fetched from the quest service, then
 * starts the stage through questProvider with the chosen helpers' Cids. The helpers array holds
 * the chosen HelperInfo entries in party-slot order, with null for an empty slot. Select,
 * deselect, remove and recommend actions edit it, and each then calls UpdatePartyList to redraw
 * the status panels and CheckQuestButton, which enables the quest button only when the number of
 * chosen helpers equals the helper slot count. Slot strings from buttons count party positions
 * that include NPCs, so npcNum is subtracted from them. With the smoke-test preference set, OnLoad
 * fills the party and Update presses the quest button after a configured delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Util;
using BattleClient.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Logic;
using Sy;
using Sy.Util;
using App.Model;
using App.Model.Master;
using App.Service;
using App.View.Common;
using App.View.Common.Button;
using App.View.WorldMap;
using App.Model.Users;

namespace App.Controller.WorldMap
{
	using Job = App.Model.Master.Job;
	public class HelperListController : DialogController
	{
		[SerializeField]
		private PlayerStatusViewWrap[] partyStatuArr;

		[SerializeField]
		private ButtonBase questButton;

		[SerializeField]
		private UIGrid grid;

		[SerializeField]
		private ScrollView scrollView;

		private IQuestProvider questProvider;
		private Stage stageMaster;
		private int[] npcs;
		private int mapId;

		/// <summary>
		/// OnLoad sizes this to maxHelpersCount + 1, so a null entry remains even when the party is
		/// full; the count check in OnSelectHelper caps selections, not the length.
		/// </summary>
		private HelperInfo[] helpers = new HelperInfo[0];

		private HelperInfo.InfoMode infoMode = HelperInfo.InfoMode.skill;

		private float timeToNext;

		/// <summary>
		/// override
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			panels[0].alpha = 0;

			// Starting at -60 holds the smoke-test auto-press off for about sixty seconds plus the
			// configured delay, until OnLoad sets it to 0 after filling the party.
			timeToNext = -60;
			questProvider = request.Get<IQuestProvider>("questProvider");
			stageMaster = request.Get<Stage>("stageMaster");
			mapId = request.Get<int>("mapId");
			int featureId = request.Get<int>("featureId");

			helpers = new HelperInfo[maxHelpersCount + 1];

			var questService = new QuestService();
			yield return CoroutineWrapper.BeginCoroutine(questService.RequestHelperlist(stageMaster.id, featureId), this);
			npcs = questService.npcs;

			scrollView.UpdateView(new List<HelperModel>(questService.helpers), false, 0);

			// Awaited before the grid's HelperInfo children are read and deselected below.
			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), this);

			var infos = grid.GetComponentsInChildren<HelperInfo>();
			foreach (var info in infos)
			{
				info.Select(false);
			}

			UpdatePartyList();
			CheckQuestButton();

			SyAudio.PlaySE ("sys_balloon");

			if(SyPlayerPrefs.GetBool("IsSmokeTest", false))
			{
				// Waits one frame at a time while the grid has no HelperInfo children yet, so
				// SetAllParty has candidates to pick from.
				while(helpers.Length > grid.GetComponentsInChildren<HelperInfo>().Length && grid.GetComponentsInChildren<HelperInfo>().Length == 0)
				{
					yield return 0;
				}

				SetAllParty();
				timeToNext = 0;
			}
		}

		void Update()
		{
			if(Global.SceneManager.dialogLoading)
			{
				return;
			}

			if(SyPlayerPrefs.GetBool("IsSmokeTest", false))
			{
				// No auto-press while the room is connected.
				if(Room.Instance.IsConnected)
				{
					return;
				}

				timeToNext += UnityEngine.Time.deltaTime;
				// Once the timer passes the configured autoPlaySpeed, the quest button is pressed
				// and the timer goes back to -60.
				if(timeToNext > SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.autoPlaySpeed.result)
				{
					OnClickGoQuestButton();
					timeToNext = -60;
				}
			}
		}

		public void OnClickClose()
		{
			Close(true);
			var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog);
			var controller = dialog as StageSelectController;
			if (controller != null)
			{
				controller.IsStartQuest = false;
			}
		}

		public void OnClickChangeInfoButton()
		{
			ToggleInfoType();
		}

		public void SetAllParty()
		{
			// npcNum is added because OnClickRecommendPartyButton subtracts it; the final pass is
			// refused by the count check once the party is full.
			for(var i = 0; i < helpers.Length; i++)
			{
				OnClickRecommendPartyButton((i + stageMaster.npcNum).ToString());
			}
		}

		public void OnClickRemovePartyButton(string strIndex)
		{
			// A party position inside the NPC range gives a negative index and is ignored;
			// position npcNum + 1 maps to helpers[1].
			var index = int.Parse(strIndex) - stageMaster.npcNum;
			if (index < 0)
			{
				return;
			}

			var helper = helpers[index];
			helper.Select(false);
			helpers[index] = null;

			UpdatePartyList();
			CheckQuestButton();
		}

		public void OnClickRecommendPartyButton(string strIndex)
		{
			var jobCacher = MasterCacher<JobCacher, Job>.Instance();
			// Healers already in the party are counted, including the player when the player's
			// current job is a healer.
			var healerCount = System.Array.FindAll(helpers, a => {
				return a != null && jobCacher.FindMasterFromID(a.Helper.job_id).role == Job.Role.HEALER;
			}).Length;
			if (Global.UserService.OwnUser.CurrentJob.Master.role == Job.Role.HEALER)
			{
				healerCount++;
			}

			HelperInfo[] sorting = System.Array.FindAll(grid.GetComponentsInChildren<HelperInfo>(), a => {
				return !a.IsSelect;
			});

			// When exactly one of a pair is a healer, the healer sorts first if the party has none
			// and last otherwise. Otherwise a higher level comes first, then a higher hp + mp.
			// With no healer in the party, a level 10 healer comes before a level 30 non-healer.
			System.Array.Sort(
				sorting,
				(a, b) => {
					var isHealerA = jobCacher.FindMasterFromID(a.Helper.job_id).role == Job.Role.HEALER;
					var isHealerB = jobCacher.FindMasterFromID(b.Helper.job_id).role == Job.Role.HEALER;
					if (isHealerA ^ isHealerB)
					{
						if (healerCount == 0)
						{
							return isHealerA ? -1 : 1;
						}
						else
						{
							return isHealerA ? 1 : -1;
						}
					}

					var levelDiff = b.Helper.lv - a.Helper.lv;
					if (levelDiff != 0)
					{
						return levelDiff;
					}

					var hpMpDiff = (b.hp + b.mp) - (a.hp + a.mp);
					if (hpMpDiff != 0)
					{
						return hpMpDiff;
					}

					return 0;
				}
			);

			var selectHelperIndex = int.Parse(strIndex) - stageMaster.npcNum;
			// If every grid helper is already chosen, nothing is assigned and only the panels
			// refresh.
			if (sorting.Length > 0)
			{
				OnSelectHelper(sorting[0].gameObject, selectHelperIndex);
			}

			UpdatePartyList();
			CheckQuestButton();
		}

		public void OnClickGoQuestButton()
		{
			if (!questButton.buttonEnabled)
			{
				return;
			}

			if (helpers == null)
			{
				DebugWrap.LogError("helpers is null.");
				return;
			}

			// Null slots are skipped, so only the chosen helpers' Cids are sent, in slot order.
			int[] helperCid = helpers
			  .Where(helper => helper != null)
			  .Select(helper => helper.Cid).ToArray();

			questProvider.OnSelectStage(stageMaster, helperCid, mapId);
		}

		public void OnSelectHelper(GameObject go)
		{
			var index = System.Array.FindIndex<HelperInfo>(helpers, a => {
				return a == null;
			});
			OnSelectHelper(go, index);
		}

		public void OnSelectHelper(GameObject go, int helperIndex)
		{
			var helper = go.GetComponentInParent<HelperInfo>();
			// At the cap the pick is dropped, but the panels and button still refresh.
			if (currentHelpersCount < maxHelpersCount)
			{
				helpers[helperIndex] = helper;
				helper.Select(true);
			}

			UpdatePartyList();
			CheckQuestButton();
		}

		public void OnSelectHelperByIndex(string index)
		{
			var helper = grid.transform.GetChild(int.Parse(index));
			if (helper == null)
			{
				return;
			}

			OnSelectHelper(helper.gameObject);
		}

		public void OnDeselectHelper(GameObject go)
		{
			var helperInfo = go.GetComponentInParent<HelperInfo>();
			// The slot is found by Cid, not by reference.
			var index = System.Array.FindIndex<HelperInfo>(helpers, a => {
				return a != null && a.Cid == helperInfo.Cid;
			});
			helpers[index] = null;
			helperInfo.Select(false);

			UpdatePartyList();
			CheckQuestButton();
		}

		#region local functions

		private void UpdatePartyList()
		{
			// Panel 0 is the player. NPC panels start at 1, one per distinct image_id. Helper
			// panels then run from 1 + npcNum to participantLimit - 1, and panels up to index 3
			// are set to none. With limit 4 and one NPC, panel 1 is the NPC and panels 2 and 3
			// show helpers[0] and helpers[1].
			var npcNum = stageMaster.npcNum;
			var participantLimit = stageMaster.participantLimit;
			var user = Global.UserService.OwnUser;
			var level = user.status.GetMaxLevel();

			partyStatuArr[0].Setup(user.status);

			if (npcNum > 0)
			{
				var npcGroups = System.Array.ConvertAll(npcs, a => {
					return MasterCacher<NpcCacher, NpcBase>.Instance().FindFromIDAndLevel(a, level);
				}).GroupBy(npcMaster => npcMaster.image_id);

				foreach (var pair in npcGroups.Select((group, index) => new { group = group, index = index }))
				{
					var npc = pair.group.ElementAt(0);
					partyStatuArr[pair.index + 1].SetupNpc(npc);
				}
			}

			var helperIndex = 0;
			for (var i = 1 + npcNum; i < participantLimit; i++)
			{
				var helper = (helpers[helperIndex] != null) ? helpers[helperIndex].Helper : null;
				partyStatuArr[i].Setup(helper);
				helperIndex++;
			}

			for (var i = participantLimit; i < 4; i++)
			{
				partyStatuArr[i].SetupNone();
			}
		}

		private void ToggleInfoType()
		{
			// Modes cycle skill, speak, status, equipment and back to skill, and the new mode is
			// applied to every helper in the grid.
			switch (infoMode)
			{
				case HelperInfo.InfoMode.skill:
					infoMode = HelperInfo.InfoMode.speak;
					break;
				case HelperInfo.InfoMode.speak:
					infoMode = HelperInfo.InfoMode.status;
					break;
				case HelperInfo.InfoMode.status:
					infoMode = HelperInfo.InfoMode.equipment;
					break;
				case HelperInfo.InfoMode.equipment:
					infoMode = HelperInfo.InfoMode.skill;
					break;
			}

			var helperInfos = grid.GetComponentsInChildren<HelperInfo>();
			foreach (var helper in helperInfos)
			{
				helper.ChangeView(infoMode);
			}
		}

		private void CheckQuestButton()
		{
			questButton.buttonEnabled = (currentHelpersCount == maxHelpersCount);
		}

		private int currentHelpersCount
		{
			get
			{
				return helpers.Count(a => a != null);
			}
		}

		private int maxHelpersCount
		{
			get
			{
				// The party limit minus the player and the NPCs: limit 4 with one NPC leaves 2
				// helper slots.
				return stageMaster.participantLimit - 1 - stageMaster.npcNum;
			}
		}



		#endregion
	}
}
