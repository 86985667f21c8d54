/*
 * One tab of a mission dialog that lists either regular missions, filtered by this tab's type, or
 * guild missions in a scroll view. The parent MissionLetterDialogController supplies data through
 * SetList or the Update methods. OnLoad redraws only when data for the active mode is already
 * cached; otherwise it asks the parent to show empty details. Each update recounts cleared
 * missions per type, writes the counts into the parent's Dispatcher as "<type>Clear" and
 * "guildClear", and notifies it. It then selects the first row so the parent's detail pane matches
 * the list. selectedLetter keeps the highlight on one row at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Shared.Logic;
using Sy;
using Sy.Util;

using App.Model;
using App.Service;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using App.View.Mission;

using ConfirmDialogManager = App.Util.ConfirmDialogManager;
using App.NGUI;

namespace App.Controller.Mission
{
	public class MissionTabController : TabIndexController
	{
		[SerializeField]
		private ScrollView scrollView;
		[SerializeField]
		private TextView clearedLabel;
		[SerializeField]
		private NGUIUIScrollView nguiScrollView;

		MissionList list;
		GuildMission[] guildMissiontList;
		private LetterListItem selectedLetter;
		/// <summary>
		/// Guild missions are filtered by the first entry only.
		/// </summary>
		private string[] guildMissionType = new string[]{"normal"};

		[HideInInspector]
		public string[] missionType = new string[]{"event", "daily", "normal"};

		public bool isGuildMissionTab { get; set; }

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// A request without "tabIndex" leaves the tab as it is.
			if (!request.Has("tabIndex")) yield break;

			isGuildMissionTab = request.Get<bool>("isGuild");
			tabIndex = request.Get<int>("tabIndex");
			scrollView.UpdateView();
			if (isGuildMissionTab)
			{
				if (guildMissiontList == null || guildMissiontList.Length == 0)
				{
					parentController.ShowDetailed();
				}
				else
				{
					UpdateGuildMissionList();
				}
			}
			else
			{
				// An empty cached list counts the same as none, so the parent shows its default
				// details.
				if (list == null || list.letter.Length == 0)
				{
					parentController.ShowDetailed();
				}
				else
				{
					UpdateMissionlist();
				}
			}
		}

		private void SetClearMark()
		{
			for (int i = 0; i < missionType.Length; i++)
			{
				string type = missionType[i];
				// For example, three daily letters with two cleared give all 3 and cleared 2, and
				// "dailyClear" is set to 2.
				int all = Array.FindAll(list.letter, a => a.type == type).Length;
				int cleared = Array.FindAll(list.letter, a => a.type == type && a.IsCleared).Length;

				// The label shows only the active tab's regular count. In guild mode, the guild
				// count below writes the label instead.
				if (!isGuildMissionTab && i == tabIndex)
				{
					clearedLabel.text = string.Format(Localization.Get("MissionClearedLabel"), cleared, all);
				}

				parentController.Dispatcher.Set(string.Format("{0}Clear", type), cleared);
			}

			if (guildMissiontList != null)
			{
				int guildMissiontAll = guildMissiontList.Length;

				int guildMissiontCleared = Array.FindAll(guildMissiontList, a => a.IsCleared).Length;

				if (isGuildMissionTab)
				{
					clearedLabel.text = string.Format(Localization.Get("MissionClearedLabel"), guildMissiontCleared, guildMissiontAll);
				}

				parentController.Dispatcher.Set("guildClear", guildMissiontCleared);
			}

			// A single Notify after all Set calls pushes every count to listeners together.
			parentController.Dispatcher.Notify();
		}

		/// <summary>
		/// A null argument keeps the cached value, so either list can be stored on its own without
		/// redrawing.
		/// </summary>
		public void SetList(MissionList list = null, GuildMission[] guildMissiontList = null)
		{
			if (list != null) this.list = list;
			if (guildMissiontList != null) this.guildMissiontList = guildMissiontList;
		}

		public void UpdateMissionlist(MissionList list = null)
		{
			isGuildMissionTab = false;

			if (list != null) this.list = list;

			SetClearMark();

			// missionType[tabIndex] requires tabIndex to be between 0 and 2.
			scrollView.UpdateView(Array.FindAll(this.list.letter, a => a.type == missionType[tabIndex]));
			nguiScrollView.ForceUpdateVerticalScrollBar();

			// Selects the first row. If the list is empty, the parent falls back to its default
			// details.
			OnClickMissionLetterListItem("0");
		}

		public void UpdateGuildMissionList(GuildMission[] guildMissiontList = null)
		{
			isGuildMissionTab = true;

			if (guildMissiontList != null) this.guildMissiontList = guildMissiontList;

			SetClearMark();

			GuildMission[] missions = Array.FindAll(this.guildMissiontList, a => a.type == guildMissionType[0]);

			scrollView.UpdateView(missions);
			nguiScrollView.ForceUpdateVerticalScrollBar();

			OnClickMissionLetterListItem("0");
		}

		/// <summary>
		/// Finds the LetterListItem on the clicked object or one of its parents, moves the
		/// highlight to it and passes it to the parent's detail view.
		/// </summary>
		private void OnClickMissionLetterListItem(GameObject obj)
		{
			LetterListItem item = obj.GetComponentInParent<LetterListItem>();
			if (item == null) return;

			if (selectedLetter != null) selectedLetter.SetSelected(false);
			item.SetSelected(true);
			selectedLetter = item;

			parentController.ShowDetailed(item);
		}

		/// <summary>
		/// Evaluates to null when the parent is not a MissionLetterDialogController.
		/// </summary>
		MissionLetterDialogController parentController
		{
			get
			{
				return GetParentController () as MissionLetterDialogController;
			}
		}

		/// <summary>
		/// Takes the index as a string for UI callbacks; int.Parse throws on text that is not a
		/// number.
		/// </summary>
		public void OnClickMissionLetterListItem(string argIndex)
		{
			int index = int.Parse(argIndex);
			// An index at or past the number of rows falls back to the parent's default details.
			if(scrollView.transform.childCount <= index)
			{
				parentController.ShowDetailed();
				return;
			}

			Transform childTrans = scrollView.transform.GetChild(index);
			if(childTrans == null)
			{
				parentController.ShowDetailed();
				return;
			}

			OnClickMissionLetterListItem(childTrans.gameObject);
		}
	}
}
