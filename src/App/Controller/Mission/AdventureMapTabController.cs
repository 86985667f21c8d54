/*
 * Filters the explore mission list by the active tab's map type and keeps one list item selected.
 * UpdateMapList shows the matching maps, looks up the last selected map by SelectedMapId and
 * selects it by child index. Every selection is passed on to the parent dialog's ShowDetailed.
 * DeleteAndUpdateMissionMap removes the deleted map's row and moves the selection to the same
 * index, or to the one before it.
 */
using App.View.Common;
using System;
using System.Collections;

using UnityEngine;

using App.Controller.Mission;
using App.Model;
using App.Model.Master;
using App.View.Mission;

namespace App.Controller.Mission
{
	public class AdventureMapTabController : TabIndexController
	{
		[SerializeField]
		private ScrollView scrollView = null;
		[SerializeField]
		private TextView mapCountLabel = null;

		[SerializeField]
		private App.NGUI.NGUIUIScrollView nguiScrollView = null;

		private MissionList list = null;

		private AdventureMapListItem selectedMap;
		/// <summary>
		/// Indexed by tabIndex, so tab 1 shows maps whose type is "bonus".
		/// </summary>
		private string[] mapType = new string[] { "normal", "bonus", "boss", "event" };

		/// <summary>
		/// Kept across refreshes so UpdateMapList can reselect the same map; 0 or less means none.
		/// </summary>
		public int SelectedMapId { get; set; }

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// tabIndexあれば開きなおす.
			tabIndex = request.Has("tabIndex") ? request.Get<int>("tabIndex") : 0;

			// A redraw happens here only when a list is already stored and has entries; the first
			// fill comes from the dialog passing a list to UpdateMapList.
			if (this.list != null && this.list.explore.Length > 0)
			{
				UpdateMapList();
			}
			yield break;
		}

		public void UpdateMapList(MissionList list = null)
		{
			// A null argument keeps the stored list, so a tab switch can redraw without a new
			// list.
			if (list != null)
			{
				this.list = list;
			}

			var maps = Array.FindAll(this.list.explore, a => a.type == mapType[this.tabIndex]);

			this.scrollView.UpdateView(maps, false);
			this.nguiScrollView.ForceUpdateVerticalScrollBar();

			int index = -1;
			if (SelectedMapId > 0)
			{ // 選択ボタンを押してもどった場合等.
				// Example: maps with ids [7, 9, 12] and SelectedMapId 9 give index 1, and that row
				// becomes selectedMap. An id that is not found gives -1, which falls back to index
				// 0 with no selectedMap.
				index = Array.FindIndex(maps, a => a.id == SelectedMapId);
			}
			if (index >= 0)
			{
				this.selectedMap = this.scrollView.GetViews()[index] as AdventureMapListItem;
			}
			else
			{
				index = 0; //// 初期値
				this.selectedMap = null;
			}

			UpdateMapCount(index);
		}

		private void UpdateMapCount(int index)
		{
			// The count shows every explore mission, not only those of the current tab.
			this.mapCountLabel.text = string.Format(Localization.Get("MapCountLabel"), this.list.explore.Length);
			// The selection goes through the string overload, which turns the index into a scroll
			// view child.
			this.OnClickAdventureMapListItem(index.ToString());
		}

		private void OnClickAdventureMapListItem(GameObject obj)
		{
			var view = obj.GetComponentInParent<AdventureMapListItem>();

			if (view == null) { return; }
			// The old item is deselected first, so only one item stays selected.
			if (this.selectedMap != null)
			{
				this.selectedMap.SetSelected(false);
			}

			view.SetSelected(true);
			this.selectedMap = view;
			this.SelectedMapId = view.item.id;

			this.parentController.ShowDetailed(view);
		}

		private AdventureMapDialogController parentController
		{
			get { return GetParentController() as AdventureMapDialogController; }
		}

		public int selectedMasterId
		{
			// Requires a selected map, because selectedMap is null until an item has been clicked.
			get { return this.selectedMap.item.master_id; }
		}

		public void OnClickAdventureMapListItem(string argIndex)
		{
			var index = int.Parse(argIndex);
			// An index past the last child, such as 0 on an empty list, clears the detail panel
			// instead.
			if (this.scrollView.transform.childCount <= index)
			{
				this.parentController.ShowDetailed(null);
				return;
			}
			var transform = this.scrollView.transform.GetChild(index);
			if (transform == null)
			{
				this.parentController.ShowDetailed(null);
				return;
			}
			this.OnClickAdventureMapListItem(transform.gameObject);
		}

		public void DeleteAndUpdateMissionMap(int mapId, MissionList list)
		{
			// 削除したマップ
			this.list = list;

			var items = this.scrollView.GetViews();

			// The deleted map's row is found by the id of its model.
			int index = Array.FindIndex(items, view => ((view.model as ExploreMission).id == mapId));
			if (index >= 0)
			{
				var item = items[index];
				this.scrollView.Remove(item.model);
				this.scrollView.Rotate(true);

				nguiScrollView.RestrictWithinBounds(false);
			}

			items = this.scrollView.GetViews();
			// The selection stays on the same index, which now holds the next map; if the last row
			// was removed, it steps back one. Example: deleting the row at index 2 of three rows
			// leaves two rows and selects index 1.
			if (index < items.Length)
			{
				this.UpdateMapCount(index);
			}
			else
			{
				this.UpdateMapCount(index > 0 ? index - 1 : 0);
			}
		}
	}
}
