/*
 * Runs a dialog for mounting runes on an artifact: up to five slot icons sit above a scrollable
 * list of owned runes, and the player drags a rune onto a slot. OnLoad reads the artifact and an
 * optional close callback, sets up a rune-mode sort/filter dialog, fetches the rune list and calls
 * Init. Init fills the slots, marks each owned rune as equippable or not, totals quantities and
 * wires the drag/drop callbacks on the scroll view. A successful drop opens a confirm dialog,
 * clicking a filled slot offers removal, and clicking a list icon opens a sell dialog. The
 * caller's close callback is installed as onCloseStart only when a mount or removal happens, and
 * Unload returns the sort filter to equipment mode.
 */
using UnityEngine;
using System.Collections;
using App.NGUI;

namespace App.Controller
{
	using Object = UnityEngine.Object;
	using App.View;
	using App.View.Common;
	using App.Model.Artifact;
	using App.Model.Master;
	using Xft;
	using Holoville.HOTween;
	using App.Controller.ItemList;

	public class RuneMountDialogController : BaseExpansionController 
	{
		private const string POSITION_ALL = "All";
		private const string FILTER_FORMAT = "RuneFilter{0}";

		public GameObject runes;
		public TextView num;
		public ComboBox pulldown;
		public ScrollView scrollView;
		public RuneConfirmDialogController confirmDialog;

		[SerializeField]
		TextView noRuneList = null;

		SortFilterDialogController sortFilter;
		App.Model.Artifact.Artifact artifact;
		int runeQuantity;
		SpriteView effect;
		/// <summary>
		/// Caller's close callback, held back so that closing the dialog runs it only after a mount
		/// or removal has set it as onCloseStart.
		/// </summary>
		DialogController.OnCloseStart closeEvent_;

		/// <summary>
		/// Icon whose sell dialog is open; OnCloseSellDialog uses its rune id and model to patch
		/// the list.
		/// </summary>
		App.View.Equip.RuneIconView sellRune;


		/// <summary>
		/// Rune ids this artifact may equip, looked up in master data by the artifact's
		/// runeEquipmentGroupId; set in Init and reused after selling.
		/// </summary>
		Util.Int32List equipments;

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			this.artifact = request.Get<App.Model.Artifact.Artifact>("artifact");

			var closeEvent = request.Get<OnCloseStart> ("closeEvent");
			if(null != closeEvent)
			{
				this.closeEvent_ = closeEvent;
			}
			// Cleared so that a plain close, with nothing changed, does not run the caller's
			// callback.
			this.onCloseStart = null;

			this.noRuneList.text = string.Format(Localization.Get("NotExistMessage"), Localization.Get("ExpansionType_rune"));
			this.scrollView.UpdateView ();

			// The sort filter is set to rune mode for this artifact here, and Unload undoes these
			// settings.
			var prefab = Global.SceneManager.InstantiatePrefab (Util.SceneManager.Prefabs.SortFilterDialog, null, false);
			this.sortFilter = prefab.GetComponent<SortFilterDialogController>();
			this.sortFilter.target = "Rune";
			this.sortFilter.artifact = this.artifact;
			this.sortFilter.InitRuneFilter();

			yield return Util.CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList(), this);
			yield return Util.CoroutineWrapper.BeginCoroutine (this.Init (true), this);

			scrollView.GetComponentInParent<UIScrollView> ().ResetPosition();
		}

		/// <summary>
		/// runeReload re-fetches the rune list before rebuilding. initList false keeps the list's
		/// current models: OnCloseSellDialog calls Init(true, false) after patching one entry, and
		/// OnRemoveRune calls Init(false, true).
		/// </summary>
		public IEnumerator Init(bool runeReload, bool initList = true)
		{
			if (true == runeReload && true == initList) 
			{
				scrollView.UpdateView ();
			}

			if (true == runeReload) 
			{
				yield return Util.CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList(), this);
			}

			// Assumes five slot children under runes; slots past artifact.rune.Length are hidden,
			// so a three-slot artifact hides children 3 and 4.
			for (int i = 0; i < 5; ++i)
			{
				var runeIcon = runes.transform.GetChild(i).GetComponent<App.View.Equip.RuneIconView>();
				if (i >= this.artifact.rune.Length)
				{
					runeIcon.gameObject.SetActive(false);
					continue;
				}

				runeIcon.gameObject.SetActive(true);
				var container = runeIcon.GetComponent<UIDragDropContainer>();
				container.enabled = true;
				// Each slot model carries the stored rune id; an id of 0 is an empty slot, which
				// OnIconClick ignores.
				runeIcon.UpdateWidget(new Model.Artifact.Rune() {id = this.artifact.rune[i], slotId = i, artifact = this.artifact});
			}
			
			this.equipments = Global.MasterService.runeEquipment[this.artifact.Master.runeEquipmentGroupId.ToString()];
			int quantity = 0;
			foreach (var rune in Global.RuneService.list)
			{
				// An artifact with no rune slots makes every rune unequippable, whatever its
				// equipment group says.
				rune.canEquip = this.artifact.Master.runeSlotNum > 0 ? equipments.Contains(rune.id) : false;
				// Counts stacked copies, so runes with quantities 3 and 1 add up to 4 toward the
				// capacity label.
				quantity += rune.quantity;
			}
			this.runeQuantity = quantity;

			scrollView.onDropFailure = OnDropFailure;
			scrollView.onDropSuccess = OnDropSuccess;
			scrollView.onDragStart = OnDragStart;
			scrollView.onContainerOver = OnContainerOver;
			scrollView.onContainerOut = OnContainerOut;
			scrollView.onDropSetAnimation = OnDropSetAnimation;

			if (true == initList)
			{
				scrollView.UpdateView (Global.RuneService.list);
			}
			this.num.text = quantity + "/" + Global.UserService.OwnUser.privacyData.max_rune_num.ToString();
			
			// Waits one frame after the unsorted list is shown, then replaces it with the sorted
			// and filtered one.
			yield return 0;
			if (true == initList)
			{
				UpdateRuneList ();
			}
			// Re-enables the close button, which UserUpdate and OnRemoveRune disable while their
			// work runs.
			this.closeDialogButton.buttonEnabled = true;
		}

		/// <summary>
		/// A disabled close button means an update is still running, so clicks are ignored. Icons
		/// that are not icon-only are the artifact's slots.
		/// </summary>
		public void OnIconClick(App.View.Equip.RuneIconView icon)
		{
			if (false == this.closeDialogButton.buttonEnabled)
			{
				return;
			}

			if (false == icon.isIconOnly)
			{
				if (0 == icon.rune.id)
				{
					return;
				}
				Util.CoroutineWrapper.BeginCoroutine (SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog ("RemoveRuneTitle", "RemoveRuneMessage", "ok", "Cancel", () => OnRemoveRune (icon), null, true), this);
				return;
			}
			
			var closeEvent = new OnCloseStart(OnCloseSellDialog);
			sellRune = icon;
			Util.CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.RuneSellDialog, ControllerRequest.Create ("rune", icon.rune, "closeEvent", closeEvent)), this);
		}

		/// <summary>
		/// If the sold rune still has copies, its refreshed model replaces the old one at the same
		/// list index and the view is redrawn. Otherwise the entry is removed. Init then recounts
		/// quantities without rebuilding the list.
		/// </summary>
		private void OnCloseSellDialog()
		{
			var target = System.Array.Find (Global.RuneService.list, a => a.id == this.sellRune.rune.id);
			if (null != target)
			{
				target.canEquip = this.artifact.Master.runeSlotNum > 0 ? this.equipments.Contains (target.id) : false;
				var targetIndex = this.scrollView.GetModels ().IndexOf (this.sellRune.model);
				this.scrollView.GetModels () [targetIndex] = target;
				this.scrollView.GetViews () [targetIndex].UpdateWidget (target);
			}
			else

			{
				this.scrollView.Remove (this.sellRune.model);
			}
			Util.CoroutineWrapper.BeginCoroutine (Init (true, false), this);			
		}

		void ShowEquipRuneListDialog()
		{
			Util.CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipRuneListDialog, ControllerRequest.Create ("artifact", this.artifact)), this);
		}
		
		void OnContainerOver(GameObject obj, UIDragDropContainer container)
		{
			effect = GetEffect(container);
			RuneEffectShow();
		}
		
		void OnContainerOut(GameObject obj, UIDragDropContainer container)
		{
			effect = GetEffect(container);
			RuneEffectHide();
		}
		
		void OnDropFailure(GameObject obj)
		{
			RuneEffectHide();
		}
		
		/// <summary>
		/// Returns the slot's "Effect" child sprite, or null if there is none; RuneEffectShow and
		/// RuneEffectHide skip a null effect.
		/// </summary>
		SpriteView GetEffect(UIDragDropContainer container)
		{
			var tf = container.transform.FindChild("Effect");
			if (null == tf)
			{
				return null;
			}
			return tf.GetComponent<SpriteView>();
		}
		
		void RuneEffectShow()
		{
			if (null != effect)
			{
				effect.gameObject.SetActive(true);
			}
		}
		
		void RuneEffectHide()
		{
			if (null != effect)
			{
				effect.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Clears the slot highlight first. An unequippable rune is handled as a failed drop: the
		/// item's failure hook runs, which restores a stack clone if there is one, and the icon
		/// returns to its parent.
		/// </summary>
		void OnDropSuccess(GameObject obj, UIDragDropContainer container)
		{
			OnContainerOut(obj, container);
			
			var runeIcon = obj.GetComponent<App.View.Equip.RuneIconView>();
			if (false == runeIcon.rune.canEquip)
			{
				var item = runeIcon.GetComponent<NGUIUIDragDropItem>();
				if (null != item.onDropFailure)
				{
					item.onDropFailure(obj);
				}
				item.BackToParent(item.parent, null);

				return;
			}
			
			Sy.Util.SyAudio.PlaySystemSE("sys_shortfit");
			// The dragged rune takes the target slot's id, so the confirm dialog knows which slot
			// to fill.
			runeIcon.rune.slotId = container.GetComponent<App.View.Equip.RuneIconView>().rune.slotId;
			runeIcon.rune.artifact = this.artifact;
			
			// Runs when the confirm dialog closes. It installs the caller's callback, because the
			// artifact may have changed, and refreshes the user.
			var closeEvent = new OnCloseStart(() => {
				this.onCloseStart = closeEvent_;
				Util.CoroutineWrapper.BeginCoroutine(UserUpdate(container), null);
			});
			Global.SceneManager.LoadDialog (confirmDialog, ControllerRequest.Create ("icon", runeIcon, "container", container, "closeEvent", closeEvent));
		}
		
		/// <summary>
		/// Locks the close button, shows the empty-list message if the list emptied, hides the
		/// slot's labels, reloads the user and pushes it to the current panel. It then waits for
		/// the mount effect and restores everything.
		/// </summary>
		IEnumerator UserUpdate(UIDragDropContainer container)
		{
			this.closeDialogButton.buttonEnabled = false;
			
			// Checking activeSelf keeps the message from being shown a second time.
			if (0 ==this.scrollView.GetViews ().Length && false == this.noRuneList.gameObject.activeSelf) 
			{
				Util.IconSliderMessageManager.NoListMessageShow (this.noRuneList, true);
			}
			
			var runeIcon = container.GetComponent<App.View.Equip.RuneIconView>();
			runeIcon.name.gameObject.SetActive(false);
			runeIcon.description.gameObject.SetActive(false);
			
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.UserService.RequestOwnUser (true), null);
			
			var controller = Global.SceneManager.GetCurrentPanel();
			controller.Dispatcher.Set("user", Global.UserService.OwnUser);
			controller.Dispatcher.Notify();
			
			while (null == container.GetComponentInChildren<XffectComponent>()) yield return 0;
			
			// The loop above polls every frame until an Xffect component appears under the slot;
			// the 3-second wait only starts after that.
			yield return new WaitForSeconds(3.0f);
			
			this.closeDialogButton.buttonEnabled = true;
			
			runeIcon.name.gameObject.SetActive(true);
			runeIcon.description.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Reopens the shared sort filter; UpdateRuneList runs when it closes to apply the new
		/// order.
		/// </summary>
		public void OnClickSortButton()
		{
			var closeEvent = new OnCloseStart(UpdateRuneList);
			var request = ControllerRequest.Create("OnClose", closeEvent);
			Global.SceneManager.LoadDialog(this.sortFilter, request);
		}
		
		/// <summary>
		/// Rebuilds the list from the filter result, scrolls to the top, switches the empty message
		/// on when no runes remain, and notifies bindings.
		/// </summary>
		private void UpdateRuneList()
		{
			var runes = this.sortFilter.SortFilterRune ();
			this.scrollView.UpdateView (runes);
			this.scrollView.GetComponentInParent<UIScrollView> ().ResetPosition ();

			if (0 == runes.Count) 
			{
				Util.IconSliderMessageManager.NoListMessageShow (this.noRuneList, false);
			} 
			else 
			{
				Util.IconSliderMessageManager.NoListMessageHide (this.noRuneList);
			}
			Dispatcher.Notify();
		}
		
		/// <summary>
		/// Only equippable runes snap into the slot: after 0.1 s the icon tweens over 0.05 s to the
		/// container's origin at unit scale.
		/// </summary>
		void OnDropSetAnimation (GameObject obj, UIDragDropContainer container)
		{
			var runeIcon = obj.GetComponent<App.View.Equip.RuneIconView>();
			if (false == runeIcon.rune.canEquip)
			{
				return;
			}
			
			HOTween.To(obj.transform, 0.05f, new TweenParms().Delay(0.1f).Prop("localScale", Vector3.one).Prop("localPosition", Vector3.zero).Ease(EaseType.Linear));

		}
		
		/// <summary>
		/// For a stack, a clone stays in place showing the copies left behind, so quantity 3 shows
		/// "x2" and quantity 2 shows nothing. The dragged icon's count is cleared, and its
		/// drop-failure hook removes the clone. Width 58 is reset to 66 in OnCloneDropFailure.
		/// </summary>
		void OnDragStart (GameObject obj)
		{
			var icon = obj.GetComponent<App.View.Equip.RuneIconView>();
			if (null != icon.rune && 1 < icon.rune.quantity) 
			{
				GameObject clone = NGUITools.AddChild(obj.transform.parent.gameObject, obj);
				clone.transform.localPosition = obj.transform.localPosition;
				clone.transform.localRotation = obj.transform.localRotation;
				clone.transform.localScale = obj.transform.localScale;
				int cnt = icon.rune.quantity - 1;
				clone.GetComponent<App.View.Equip.RuneIconView>().quantity.text = cnt > 1 ? "x" + cnt.ToString() : string.Empty;
				obj.GetComponent<NGUIUIDragDropItem>().onDropFailure = (tmp) => 
				{
					Util.CoroutineWrapper.BeginCoroutine(OnCloneDropFailure(tmp, clone, icon), null);
				};
				icon.quantity.text = string.Empty;
			}
			
			icon.disable.width = 58;
		}
		
		/// <summary>
		/// Swaps the clone for a copy at the same world position under the failed object's parent.
		/// After 0.3 s it removes the copy and restores the original icon's width and "x" count.
		/// </summary>
		IEnumerator OnCloneDropFailure(GameObject tmp, GameObject clone, App.View.Equip.RuneIconView icon)
		{
			var cloneDummy = NGUITools.AddChild(tmp.transform.parent.gameObject, clone);
			cloneDummy.transform.position = clone.transform.position;
			NGUITools.Destroy(clone);
			yield return new WaitForSeconds(0.3f);
			cloneDummy.SetActive(false);
			NGUITools.Destroy(cloneDummy);
			icon.disable.width = 66;
			icon.quantity.text = "x" + icon.rune.quantity.ToString();			
		}

		/// <summary>
		/// Locks the close button and installs the caller's callback. It asks the server to clear
		/// the slot, then reloads artifacts and the battle cacher. It zeroes the slot locally and
		/// reopens it for drops. Once the icon has faded over 0.8 s, Init rebuilds the list and the
		/// alpha is reset.
		/// </summary>
		IEnumerator OnRemoveRune(App.View.Equip.RuneIconView view)
		{
			this.closeDialogButton.buttonEnabled = false;
			this.onCloseStart = this.closeEvent_;

			var rune = view.rune;
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.ArtifactService.RequestRemoverune (rune.artifact.artifactId, rune.slotId), this);
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.ArtifactService.RequestList (true), this);
			BattleServer.Shared.Logic.UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

			rune.artifact.rune[rune.slotId] = 0;
			view.GetComponent<UIDragDropContainer>().enabled = true;

			var icon = view.transform.Find("Icon").GetComponent<UIWidget>();
			HOTween.To (icon, 0.8f, new TweenParms ().Prop ("alpha", 0).OnComplete (
				()=>{	
					Util.CoroutineWrapper.BeginCoroutine (Init (false, true), this);
					icon.alpha = 1;
				}
			));
		}

		/// <summary>
		/// Records the capacity before expansion so the message can show the increase: raising 100
		/// to 110 reports 10.
		/// </summary>
		public void OnClickExpansion()
		{
			var currentMaxNum = Global.UserService.OwnUser.privacyData.max_rune_num;
			var closeEvent = new OnCloseStart (() => {
				this.num.text = string.Format("{0}/{1}", this.runeQuantity, Global.UserService.OwnUser.privacyData.max_rune_num);
				Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog( string.Format(Localization.Get("ExpansionMaxUpMessage"), Global.UserService.OwnUser.privacyData.max_rune_num - currentMaxNum), "OK"), this);
			});
			OpenExpansion (ExpansionCostType.rune, this.runeQuantity, Global.UserService.OwnUser.privacyData.max_rune_num, closeEvent);
		}

		/// <summary>
		/// The sort filter is shared, so it is reset to equipment mode without an artifact before
		/// the base unload.
		/// </summary>
		public override YieldInstruction Unload ()
		{
			this.sortFilter.artifact = null;
			this.sortFilter.InitRuneFilter();
			this.sortFilter.target = "Equipment";
			return base.Unload ();
		}
	}
}
