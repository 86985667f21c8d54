/*
 * Keeps the present arrays for each tab of the present box and draws the selected one in the
 * scroll view. PresentBoxDialogController fills the slots through SetCurrentPresents, and
 * Updatelist reports back to it to set the receive-all button and empty label. currentList reads
 * the slot for tabIndex, which stays null until filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Controller.Mission;
using App.Model;
using App.Model.Master;
using App.NGUI;
using App.Util;
using App.View;
using App.View.Common;
using App.Model.Present;
using BattleServer.Shared.Logic;

namespace App.Controller.Present
{
	using Item = App.Model.Master.Item;
	public class PresentTabController : TabIndexController
	{
		[SerializeField]
		private ScrollView scrollView;
		[SerializeField]
		private NGUIUIScrollView nguiScrollView;

		/// <summary>
		/// One slot per tab index 0 to 4, matching the cases in the parent's Filter; an index above
		/// 4 is out of range.
		/// </summary>
		private PresentStatus[][] _currentPresents = new PresentStatus[5][];

		/// <summary>
		/// Item types left out of receive-all, so presents of these types are only received one at
		/// a time.
		/// </summary>
		private static List<Item.Type> IgnoreType = new List<Item.Type>{
			Item.Type.ap_recovery,
			Item.Type.expansion_artifact,
			Item.Type.expansion_item,
			Item.Type.expansion_rune
		};

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			// The request must not be null; without a "tabIndex" entry the first tab is used.
			tabIndex = request.Has ("tabIndex") ? request.Get<int>("tabIndex") : 0;

			scrollView.UpdateView (null, false);
			Updatelist ();
			yield break;
		}

		public void Updatelist()
		{
			scrollView.UpdateView(currentList);
			parentController.SetReceiveAllButtonStatus (GetCanReceiveAllPresents().Length > 0);
			parentController.CheckEmpty ();
			nguiScrollView.ForceUpdateVerticalScrollBar (0f);
		}

		public bool IsApTab() {
			return tabIndex == 4;
		}

		private PresentBoxDialogController parentController {
			get { return GetParentController() as PresentBoxDialogController; }
		}

		public void OnReceivePresent(GameObject obj)
		{
			parentController.OnReceivePresent (obj);
		}

		public PresentStatus[] GetCanReceiveAllPresents() {
			// Returns an empty array on the AP tab or before the slot is filled; otherwise it
			// returns a new array from Array.FindAll, which callers may reorder.
			if (IsApTab () || currentList == null) {
				return new PresentStatus[0];
			}

			// 全て受け取る対象
			PresentStatus[] newList = Array.FindAll (currentList, delegate(PresentStatus presentStatus) {
				if (presentStatus.content.type != BonusContentType.item) {
					return true;
				}
				Item itemMaster = MasterCacher<ItemCacher, Item>.Instance ().FindFromID (presentStatus.content.id);
				return !IgnoreType.Contains (itemMaster.type);
			});

			return newList;
		}

		public PresentStatus[] currentList {
			get {
				return _currentPresents [tabIndex];
			}
		}

		public void SetCurrentPresents(int index, PresentStatus[] list) {
			_currentPresents [index] = list;
		}
	}
}
