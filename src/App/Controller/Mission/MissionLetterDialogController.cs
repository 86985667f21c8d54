/*
 * Shows mission letters in tabs, plus guild missions for users in a guild. OnLoad waits for app
 * initialization and requests letters. It requests guild missions only when the guild id is above
 * 0, then opens either the guild tab or a mission tab. Both tab paths set the tab controller's
 * tabIndex and isGuildMissionTab, store the tab's button in tabChangeButton and run UpdateMission,
 * which fills the lists and refreshes the views bound to "letterItem". ShowDetailed and the reward
 * callbacks keep the message, detail and lists in step after selections and claims.
 */
using App.View.Common;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using App.Controller.Mission;
using App.Model;
using App.Model.Master;
using App.Service;
using App.Util;

namespace App.Controller.Mission
{
	public class MissionLetterDialogController : DialogController
	{
		private const string BANA_NAME = "omes000040_CP";

		[SerializeField]
		private ScrollView mapList = null;
		[SerializeField]
		private MissionTabController tabController;
		[SerializeField]
		private TabManager tabManager;
		[SerializeField]
		private App.View.Common.Button.TabChangeButton guildTabChangeButton;
		[SerializeField]
		private UISprite background;
		/// <summary>
		/// Not serialized: OnClickGuildMissionButton or OnClickMissionButton sets it before
		/// UpdateMission clicks it.
		/// </summary>
		private App.View.Common.Button.TabChangeButton tabChangeButton = null;
		[SerializeField]
		private App.View.Common.TextView message;
		private MissionService missionService = new MissionService();

		[SerializeField]
		private App.View.Common.TextureView banaImg;

		public override IEnumerator Start()
		{
			var camera = NGUITools.FindCameraForLayer(this.gameObject.layer);

			this.background.SetAnchor(camera.gameObject);
			this.background.UpdateAnchors();

			return base.Start();
		}

		public override void Awake()
		{
			// The banner texture is loaded without waiting and copied before it is assigned;
			// base.Awake runs right after the load starts.
			CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load("WorldMap", false, (handle) =>
				{
					Texture2D bana = GameObject.Instantiate(handle.GetObject<Texture2D>(BattleServer.Shared.Util.Util.PathCombine("background", BANA_NAME), true)) as Texture2D;
					this.banaImg.mainTexture = bana;
				}), null);
			base.Awake();
		}

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// Checks once per frame until the app reports that it is initialized.
			while(!AppInitialize.Initialized) {
				yield return 0;
			}

			onLoadComplete = request.Get<OnLoadComplete>("onLoadComplete");

			message.text = Localization.Get("MissionLoading");
			yield return CoroutineWrapper.BeginCoroutine(missionService.RequestMissionLetter(), this);

			var guildId = Global.UserService.OwnGuild.id;
			// Guild missions are only requested when the user's guild id is above 0.
			if (guildId > 0)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildMission(), this);
			}

			if (request.Has("openGuildMission"))
			{
				yield return CoroutineWrapper.BeginCoroutine(OnClickGuildMissionButton(), null);
			}
			else
			{
				string tab = request.Get<string>("tab");
				// The tab name is matched against missionType; an empty or unknown name gives -1,
				// which OnClickMissionButton replaces with the first type that has letters.
				int tabIndex = string.IsNullOrEmpty(tab) ? -1 : Array.FindIndex(tabController.missionType, _ => _ == tab);

				yield return CoroutineWrapper.BeginCoroutine(OnClickMissionButton(tabIndex), null);
			}

			message.text = Localization.Get("MissionNotExist");
		}

		private IEnumerator UpdateMission(bool forGuild)
		{
			tabChangeButton.OnClickWithoutSE();
			dispatcher.Set("letterItem", null);
			// Both lists are handed over first, and then only the list for the chosen tab kind is
			// drawn.
			tabController.SetList(missionService.list, Global.GuildService.responseGuildMission);

			if (forGuild)
			{
				tabController.UpdateGuildMissionList(Global.GuildService.responseGuildMission);
			}
			else
			{
				tabController.UpdateMissionlist(missionService.list);
			}

			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), null);
		}
		
		private string GetMessageKey()
		{
			// On the guild tab, a user without a guild gets the not-joined message instead of the
			// empty-list message.
			if (tabController.isGuildMissionTab == true && Global.UserService.OwnGuild.id == 0)
			{
				return "GuildMissionMessageForNotJoinedGuild";
			}
			return "MissionNotExist";
		}

		/// <summary>
		/// 選択したマップの情報を表示
		/// </summary>
		public void ShowDetailed(App.View.Mission.LetterListItem letter = null)
		{
			// The message key is chosen again on every selection, because the tab kind may have
			// changed in the meantime.
			message.text = Localization.Get(GetMessageKey());
			dispatcher.Set("letterItem", letter == null ? null : letter.item);
			dispatcher.Notify();
		}

		/// <summary>
		/// 報酬獲得後のリストを更新
		/// </summary>
		/// <param name="list">List.</param>
		public void RewardComplete(MissionList list)
		{
			tabController.UpdateMissionlist(list);
			// After the redraw, the first row is selected through its string index.
			tabController.OnClickMissionLetterListItem("0");
		}

		public void GuildRewardComplete(GuildMission[] mission)
		{
			tabController.UpdateGuildMissionList(mission);
			tabController.OnClickMissionLetterListItem("0");
		}

		public IEnumerator OnClickGuildMissionButton()
		{
			this.tabController.isGuildMissionTab = true;
			// 「ギルドミッション」タブのインデックスは3で固定.
			var guildMissionTabIndex = 3;
			this.tabController.tabIndex = guildMissionTabIndex;
			// The button is taken from the tab manager at the same index, so UpdateMission clicks
			// the matching tab.
			this.tabChangeButton = this.tabManager.GetTabs(null, false)[guildMissionTabIndex].GetComponent<App.View.Common.Button.TabChangeButton>();
			yield return CoroutineWrapper.BeginCoroutine(this.UpdateMission(true), null);
		}

		public IEnumerator OnClickMissionButton()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.OnClickMissionButton(-1), null);
		}

		public IEnumerator OnClickMissionButton(int index)
		{
			this.tabController.isGuildMissionTab = false;

			if (index < 0)
			{
				// Picks the first type, in missionType order, that at least one letter uses. If no
				// letter matches, index stays -1 and tab 0 is used. Example: with types [a, b, c]
				// and letters only of type b, index becomes 1.
				index = Array.FindIndex(this.tabController.missionType, _ => Array.Exists(this.missionService.list.letter, child => child.type == _));
			}
			// A negative index is clamped to 0 for both the tab index and the tab button.
			this.tabController.tabIndex = index < 0 ? 0 : index;
			this.tabChangeButton = this.tabManager.GetTabs(null, false)[index < 0 ? 0 : index].GetComponent<App.View.Common.Button.TabChangeButton>();
			yield return CoroutineWrapper.BeginCoroutine(this.UpdateMission(false), null);
		}

	}
}
