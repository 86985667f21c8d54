/*
 * Keeps two rows of status icons for one unit: good effects under goodStatusRoot and bad effects
 * under badStatusRoot. An optional AI icon takes the first slot of the good row. AddStatus and
 * AddAi create or reuse StatusIconView instances and place them. RemoveStatus, RemoveAi and
 * ClearStatus destroy them. Each frame, Update counts down to the next page flip, advances each
 * row's page index with wraparound, and runs every icon's timer so expired ones are removed.
 * AlignIcons activates, hides and positions the icons; the add methods and RemoveAi call it at
 * once, and Update calls it on each page flip.
 */
using UnityEngine;
using BattleServer.Shared.Model;
using App.Util;
using System.Collections.Generic;
using System.Linq;

namespace App.View.Battle
{
	/// <summary>
	/// アイコンリストビュー
	/// </summary>
	public class StatusIconListView : MonoBehaviour
	{
		#region Property

		/// <summary>
		/// バフやステータスアップアイコンのページに一度に表示できる枚数。
		/// </summary>
		private int goodStatusPageSize
		{
			// With an AI icon present the good row shows one fewer status icon per page, so with
			// iconPageSize 3 it pages through status icons two at a time; this value drives paging
			// in both Update and AlignIcons.
			get
			{
				// AIアイコン表示時はGoodのアイコン1枚分を取る
				return (aiIcon == null) ? iconPageSize : iconPageSize - 1;
			}
		}

		/// <summary>
		/// デバフやステータスダウンアイコンのページに一度に表示できる枚数。
		/// </summary>
		private int badStatusPageSize
		{
			get
			{
				return iconPageSize;
			}
		}

		#endregion

		#region 公開フィールド

		[SerializeField]
		private StatusIconView originalStatusIcon;
		[SerializeField]
		private Transform goodStatusRoot;
		[SerializeField]
		private Transform badStatusRoot;
		[SerializeField]
		private float iconGridWidth = 25f;
		/// <summary>
		/// Slots per row per page; AlignIcons puts slot k at x = iconGridWidth * k, so the default
		/// three slots sit at 0, 25 and 50.
		/// </summary>
		[SerializeField]
		private int iconPageSize = 3;
	    /// <summary>
	    /// Seconds between page flips; Update adds it to pageChangeWait instead of resetting it, so
	    /// a long frame's overshoot carries into the next wait.
	    /// </summary>
	    [SerializeField]
	    private float pageChangeInterval = 1.5f;

		#endregion

		#region 非公開フィールド

		/// <summary>
		/// These lists hold only status icons, never the AI icon, ordered neutral first and then by
		/// ascending Timer; page index times page size is the first list index shown.
		/// </summary>
		private List<StatusIconView> goodStatusIcons = new List<StatusIconView>();
		private List<StatusIconView> badStatusIcons = new List<StatusIconView>();
		private StatusIconView aiIcon;

		private int goodStatusPageIndex;
		private int badStatusPageIndex;
		/// <summary>
		/// Starts at zero, so the first Update already advances the pages.
		/// </summary>
		private float pageChangeWait;

		#endregion

		#region MonoBehaviourコールバック

		private void Update()
		{
            this.pageChangeWait -= Time.deltaTime;
            if (this.pageChangeWait <= 0.0f)
            {
                // Pre-increment the page and wrap to page 0 once its first index would be past the
                // end: with 5 icons and page size 3, page 1 starts at index 3 and stays, page 2
                // would start at 6 and resets, and an empty list always stays on page 0.
                if (this.goodStatusIcons.Count <= ++this.goodStatusPageIndex * this.goodStatusPageSize)
                {
                    this.goodStatusPageIndex = 0;
                }

                if (this.badStatusIcons.Count <= ++this.badStatusPageIndex * this.badStatusPageSize)
                {
                    this.badStatusPageIndex = 0;
                }

                this.AlignIcons();
                this.pageChangeWait += this.pageChangeInterval;
            }
            // Iterates over ToList copies because RemoveStatus takes entries out of these lists
            // during the loop; Run returns false when an icon's time has run out.
            goodStatusIcons.ToList().ForEach(a => { if (!a.Run(Time.deltaTime)) { RemoveStatus(a.GroupId); } });
			badStatusIcons.ToList().ForEach(a => { if (!a.Run(Time.deltaTime)) { RemoveStatus(a.GroupId); } });
		}

		#endregion

		#region 公開メソッド

		/// <summary>
		/// Abilities without an icon name are ignored; timer becomes the view's remaining time,
		/// used both for sorting and for expiry in Run.
		/// </summary>
		public void AddStatus(Ability ability, float timer = 0)
		{
			if (string.IsNullOrEmpty(ability.IconName))
			{
				return;
			}

			// May return an existing view already taken out of its list, so an ability with the
			// same GroupId updates that icon instead of adding a second, and it can move rows if
			// isGood differs.
			var view = PickOrCreateIconViewFromStatus(ability.GroupId, ability);
			view.SetStatusIcon(ability, timer);
			if (ability.isGood)
			{
				InsertItem(ref goodStatusIcons, view);
				view.gameObject.transform.parent = goodStatusRoot;
			}
			else
			{
				InsertItem(ref badStatusIcons, view);
				view.gameObject.transform.parent = badStatusRoot;
			}
			// Setting Transform.parent keeps the world scale, so the local scale is reset to one
			// before aligning.
			view.gameObject.transform.localScale = Vector3.one;
            this.AlignIcons();
		}
		/// <summary>
		/// list is passed by ref because sorting builds a new List that replaces the caller's
		/// field. For icons that Ability.isTogegerIcon accepts, nothing is added when an active
		/// icon with the same name and neutral flag is already listed. After adding, descending
		/// order on the bool puts neutral icons first, then the smallest Timer.
		/// </summary>
		private void InsertItem(ref List<StatusIconView> list,StatusIconView item)
		{
			if (Ability.isTogegerIcon(item.IconName))
			{
				if (list.FindAll(e => e.IconName == item.IconName && e.gameObject.GetActive() && e.IsNeutral == item.IsNeutral).Count > 0)
				{
					return;
				}
				list.Add(item);
				list = list.OrderByDescending(e => e.IsNeutral).ThenBy(e => e.Timer).ToList();
			}
			else
			{
				list.Add(item);
				list = list.OrderByDescending(e => e.IsNeutral).ThenBy(e => e.Timer).ToList();
			}
		}
		/// <summary>
		/// The AI icon is created once at the good row's local origin, which is slot 0, and kept
		/// outside goodStatusIcons; later calls only reapply the AI sprite.
		/// </summary>
		public void AddAi()
		{
			if (this.aiIcon == null)
			{
				this.aiIcon = Object.Instantiate(this.originalStatusIcon);
				this.aiIcon.gameObject.transform.parent = this.goodStatusRoot;
				this.aiIcon.gameObject.transform.localScale = Vector3.one;
				this.aiIcon.gameObject.transform.localPosition = Vector3.zero;
				this.aiIcon.gameObject.SetActive(true);
			}
			this.aiIcon.SetStatusIconAi();
			this.AlignIcons();
		}

		/// <summary>
		/// Takes the icon with this GroupId out of whichever list holds it and destroys its
		/// GameObject.
		/// </summary>
		public void RemoveStatus(int groupId)
		{
			var view = PickOrCreateIconViewFromStatus(groupId);
			if (null != view)
			{
				Object.Destroy(view.gameObject);
			}
		}

		public void RemoveAi()
		{
			if (this.aiIcon != null)
			{
				Object.Destroy(this.aiIcon.gameObject);
				this.aiIcon = null;
			}
			this.AlignIcons();
		}

		/// <summary>
		/// Destroys every good and bad status icon and empties both lists; the AI icon and the page
		/// indexes are left unchanged.
		/// </summary>
		public void ClearStatus()
		{
			foreach(var i in goodStatusIcons)
			{ 
				Object.Destroy(i.gameObject);
			}
			goodStatusIcons.Clear();
			foreach(var i in badStatusIcons)
			{
				Object.Destroy(i.gameObject);
			}
			badStatusIcons.Clear();
		}

		#endregion

		#region 非公開メソッド

		/// <summary>
		/// Searches the good list, then the bad list, for an icon with this GroupId. When an
		/// ability is given, it also accepts an icon where both pass Ability.isTogegerIcon with
		/// equal IsNeutral. A match is removed from its list and returned for the caller to
		/// re-insert or destroy; otherwise a new copy of originalStatusIcon is instantiated.
		/// </summary>
		private StatusIconView PickOrCreateIconViewFromStatus(int groupId,Ability ability=null)
		{
			StatusIconView resIcon = goodStatusIcons.Find(a => (a.GroupId == groupId)||((ability != null) && Ability.isTogegerIcon(a.IconName) && Ability.isTogegerIcon(ability.IconName) && ability.IsNeutral == a.IsNeutral));
			if (resIcon != null)
			{
				goodStatusIcons.Remove(resIcon);
				return resIcon;
			}

			resIcon = badStatusIcons.Find(a => (a.GroupId == groupId) || ((ability != null) && Ability.isTogegerIcon(a.IconName) && Ability.isTogegerIcon(ability.IconName) && ability.IsNeutral == a.IsNeutral));
			if (resIcon != null)
			{
				badStatusIcons.Remove(resIcon);
				return resIcon;
			}

			resIcon = Object.Instantiate(this.originalStatusIcon);
			return resIcon;
		}

		/// <summary>
		/// 各ページの移動、リストビュー内のアイコンの整列を行います。
		/// </summary>
		private void AlignIcons()
		{
			// ページ送りがされていれば
			var i = 0;
			// For example, good page 1 with page size 2 hides indices 0 and 1 here.
			for (; i < this.goodStatusPageIndex * this.goodStatusPageSize; i++)
			{
				if (i >= this.goodStatusIcons.Count)
				{
					break;
				}
				this.goodStatusIcons[i].gameObject.SetActive(false);
			}

			// 1ページ目
			var k = (this.aiIcon == null) ? 0 : 1;
			// Slot 0 is kept for the AI icon when it exists, so with page size 2 the shown indices
			// 2 and 3 land in slots 1 and 2 at x 25 and 50.
			for (; k < this.iconPageSize; k++)
			{
				if (i >= this.goodStatusIcons.Count)
				{
					break;
				}
				this.goodStatusIcons[i].gameObject.SetActive(true);
				this.goodStatusIcons[i].transform.localPosition = new Vector3(this.iconGridWidth * k, 0f, 0f);
				i++;
			}
			// 1ページでは足りない
			// 残りの非アクティブ化
			for (; i < this.goodStatusIcons.Count; i++)
			{
				this.goodStatusIcons[i].gameObject.SetActive(false);
			}

			// ページ送りがされていれば
			i = 0;
			for (; i < this.badStatusPageIndex * this.badStatusPageSize; i++)
			{
				if (i >= this.badStatusIcons.Count)
				{
					break;
				}
				this.badStatusIcons[i].gameObject.SetActive(false);
			}

			// The bad row has no AI slot and always starts at slot 0.
			for (k = 0; k < this.iconPageSize; k++)
			{
				if (i >= this.badStatusIcons.Count)
				{
					break;
				}
				this.badStatusIcons[i].gameObject.SetActive(true);
				this.badStatusIcons[i].transform.localPosition = new Vector3(this.iconGridWidth * k, 0f, 0f);
				i++;
			}
			// 1ページでは足りない
			// 残りの非アクティブ化
			for (; i < this.badStatusIcons.Count; i++)
			{
				this.badStatusIcons[i].gameObject.SetActive(false);
			}
		}

		#endregion
	}
}
