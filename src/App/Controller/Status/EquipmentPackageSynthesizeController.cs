/*
 * Lets the player pick equipment pieces to evolve in bulk or, in rune mode, to convert into runes,
 * with a running lupi price. OnLoad sets up rune or evolve labels, fetches the artifact list and
 * builds the icon list through InitListView. Icon clicks fill synthesizeList, keyed by master id,
 * and update the price text. The synthesize button confirms and pays, then Execute sends the
 * server request and refreshes state. A result coroutine plays an effect, re-enables the buttons,
 * rebuilds the list and shows the counts per result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller.ItemList;
using App.Model.Artifact;
using App.Model.Master;
using App.NGUI;
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using UnityEngine;
using Artifact = App.Model.Artifact.Artifact;

namespace App.Controller.Status
{
	public class EquipmentPackageSynthesizeController : DialogController
	{
		[SerializeField] private XffectLoaderOnNgui xffectLoader;
		[SerializeField] private ScrollView listView;
		[SerializeField] private GameObject synthesizeLabels;
		[SerializeField] private GameObject runeLabels;
		[SerializeField] private TextView emptyMessage;
		[SerializeField] private TextView price;
		[SerializeField] private TextView lupi;
		[SerializeField] private UIButtonAnimation settingButton;
		[SerializeField] private UIButtonAnimation synthesizeButton;
		[SerializeField] private DialogController resultDialog;
		[SerializeField] private TextView resultTitle;
		[SerializeField] private TextView resultMessage;
		[SerializeField] private GameObject resultListItem;

		private SortFilterDialogController sortFilter;
		/// <summary>
		/// Selected artifacts grouped by master id; pair counting in OnClickIcon relies on this
		/// grouping, and InitListView replaces it, so every rebuild drops the selection.
		/// </summary>
		private Dictionary<int, List<Artifact>> synthesizeList;
		private bool isRune = false;
		private EquipmentDialogController parent;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			parent = request.Get<EquipmentDialogController>("controller");
			isRune = request.Get<bool>("IsRune");

			synthesizeLabels.SetActive(!isRune);
			runeLabels.SetActive(isRune);

			synthesizeButton.GetComponentInChildren<TextView>().text = Localization.Get(isRune ? "RuneCreateButton" : "PackageSynthesizeButton");
			resultTitle.text = Localization.Get(isRune ? "EquipRuneDoneTitle" : "EquipEvolveDoneTitle");
			resultMessage.text = Localization.Get(isRune ? "EquipRuneDoneMessage" : "EquipEvolveDoneMessage");

			// The sort/filter dialog is created once here and reused by InitListView for the base
			// list and by OnClickSettingButton; Unload clears the package flag set on it.
			GameObject obj = Global.SceneManager.InstantiatePrefab(Util.SceneManager.Prefabs.SortFilterDialog);
			sortFilter = obj.GetComponent<SortFilterDialogController>();
			sortFilter.target = "Equipment";
			sortFilter.isPackageSynthesize = true;
			emptyMessage.text = string.Format(Localization.Get("NotExistMessage"), Localization.Get("Equipment"));
			emptyMessage.gameObject.SetActive(false);
			// The list must be fetched and cached before InitListView filters it.
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

			InitListView();
		}

		public void InitListView()
		{
			synthesizeList = new Dictionary<int, List<Artifact>>();
			price.text = "0";
			lupi.text = Global.UserService.OwnUser.lupiLabel;

			// Filters in order: evolve mode keeps only evolvable masters, both modes keep level 1
			// or below and no rune in any slot, and rune mode needs a nonzero
			// runePotentialGroupId.
			List<Artifact> list = sortFilter.SortFilterArtifact();
			if (isRune == false)
			{
				list.RemoveAll(a => a.Master.IsEvolve == false);
			}
			list.RemoveAll(a => a.level > 1);
			list.RemoveAll(a => a.rune.Any(id => id != 0));
			if (isRune == true)
			{
				list.RemoveAll(a => a.Master.runePotentialGroupId == 0);
			}

			// 装備中装備品ダイアログ（右側）に表示されている装備品は抽出対象から除外する
			var equipments = new List<Artifact>();
			equipments.AddRange(Global.UserService.OwnUser.CurrentJob.equipment.artifacts.Values);
			equipments.AddRange(Global.UserService.OwnUser.CurrentJob.dress.artifacts.Values);
			list.RemoveAll(artifact => equipments.Exists(a => a.artifactId == artifact.artifactId));

			// 現在使用していない染料を使っている装備品は抽出対象から除外する
			list.RemoveAll(delegate(Artifact artifact)
				{
					var isCorrection = false;
					if (artifact.color == null) {
						return isCorrection;
					}

					// An artifact is dropped when any colour slot matches a known colorant whose
					// code differs from the master's colour in the same slot; colours matching no
					// colorant are ignored.
					for (int i = 0; i < artifact.color.Count; ++i)
					{
						// 使われている染料
						var itemColorant = ItemCacher.Instance().FindFromType(Item.Type.colorant).Find(a => a.color_code == artifact.color[i]);
						if (itemColorant != null)
						{
							// 染料が適用されているか
							isCorrection = isCorrection || itemColorant.color_code != artifact.Master.color[i];	
						}
					}

					return isCorrection;
				});

			listView.UpdateView(list);
			listView.ResetPosition();

			// The empty message follows the views built after filtering, not the raw list.
			emptyMessage.gameObject.SetActive(listView.GetViews().Length == 0);
		}

		public void InitIcon(object obj)
		{
			// Drag-drop is removed so icons only toggle selection; locked artifacts stay
			// unclickable, and the checkmark is restored from synthesizeList when views are
			// rebuilt or reused.
			var view = obj as App.View.Status.EquipmentIconView;
			view.ShowLevel = true;
			var ddItem = view.GetComponent<NGUIUIDragDropItem>();
			if (ddItem != null)
			{
				Destroy(ddItem);
			}
			view.CanEquip = view.GetArtifact().isLock == false;
			view.clickEnabled = view.CanEquip;
			
			int masterId = view.GetArtifact().artifactMasterId;
			bool isSelect = (synthesizeList.ContainsKey(masterId) && synthesizeList[masterId].Contains(view.GetArtifact()));
			view.checkTexture.gameObject.SetActive(isSelect);
		}

		private void OnClickIcon(object obj)
		{
			var view = obj as App.View.Status.EquipmentIconView;
			var artifact = view.GetArtifact();
			if (artifact.isLock == true)
			{
				return;
			}
			// Icons showing the equip mark are ignored, like locked ones.
			if (view.equipTexture.gameObject.activeSelf == true)
			{
				return;
			}

			view.checkTexture.gameObject.SetActive(!view.checkTexture.gameObject.activeSelf);
			
			//1だったら加算、-1だったら減算
			int updown = view.checkTexture.gameObject.activeSelf ? 1 : -1;

			int rarity = isRune ? 0 : ArtifactCacher.Instance().FindFromID(artifact.Master.GetEvolveArtifactId()).rarity;
			int lupi = isRune ? artifact.Master.runeLupi : App.Model.Master.Artifact.GetEvolveSynthesizeLupi(artifact.level, rarity);
			if (view.checkTexture.gameObject.activeSelf == true)
			{
				if (synthesizeList.ContainsKey(artifact.artifactMasterId) == false)
				{
					synthesizeList[artifact.artifactMasterId] = new List<Artifact>();
				}
				synthesizeList[artifact.artifactMasterId].Add(artifact);
				// In evolve mode only a completed pair of the same master costs lupi: selecting
				// the first of master A adds 0 (count 1), the second adds the cost (count 2).
				if (isRune == false && synthesizeList[artifact.artifactMasterId].Count % 2 != 0) {
					lupi = 0;
				}
			} else {
				// The count is checked before removal: deselecting from a pair (count 2) subtracts
				// the cost, deselecting the lone piece (count 1) subtracts 0, keeping the price
				// equal to pairs times cost.
				if (isRune == false && synthesizeList[artifact.artifactMasterId].Count % 2 != 0) {
					lupi = 0;
				}
				synthesizeList[artifact.artifactMasterId].Remove(artifact);
			}
			price.text = (int.Parse(price.text) + (lupi * updown)).ToString();
		}

		public void OnClickSettingButton()
		{
			DialogController.OnCloseStart onClose = () => {
				InitListView();
				if (parent != null) {
					parent.UpdateArtifacts();
				}
			};
			// On close the list is rebuilt with the new sort/filter, which also resets selection
			// and price.
			var request = ControllerRequest.Create("OnClose", onClose);
			Global.SceneManager.LoadDialog(sortFilter, request);
		}

		private IEnumerator OnClickSynthesizeButton()
		{
			// With no complete pair selected in evolve mode the price stays "0", so nothing is
			// sent and the button is enabled again.
			if (price.text == "0")
			{
				synthesizeButton.enabled = true;
				yield break;
			}

			var confirmMessage = string.Empty;
			foreach (KeyValuePair<int, List<Artifact>> artifacts in synthesizeList)
			{
				foreach (Artifact artifact in artifacts.Value)
				{
					// 使用中か
					var isUsed = artifact.isUsed(Global.UserService.OwnUser.status.jobs);

					// 他キャラで使用している武具
					if (isUsed)
					{
						confirmMessage = isRune ? "EquipRuneOtherConfirmText" : "EquipSynthesizeOtherConfirmText";
					}
				}
			}

			var confirmCallback = new System.Func<System.Collections.IEnumerator>(delegate() {
				// The payment flow starts Execute; the empty enumerator returned lets the confirm
				// coroutine end at once instead of waiting.
				App.Util.Lupi.Execute(int.Parse(price.text), Execute);

				var al = new System.Collections.ArrayList();
				return al.GetEnumerator();
			});

			if (string.IsNullOrEmpty(confirmMessage))
			{
				yield return CoroutineWrapper.BeginCoroutine(confirmCallback());
			}
			else
			{
				var title = isRune ? "RuneCreateConfirmTitle" : "EquipEvolveConfirmTitle";
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(title, confirmMessage, "ok", "Cancel", confirmCallback), this);
			}
			// Follows the close button, which Execute turns off while the request runs, so the
			// button stays disabled until the result coroutine enables it.
			synthesizeButton.enabled = closeDialogButton.buttonEnabled;
		}

		private IEnumerator Execute()
		{
			closeDialogButton.buttonEnabled = false;
			settingButton.enabled = false;
			synthesizeButton.enabled = false;

			// All selected artifact ids are sent, including an unpaired piece left over in evolve
			// mode.
			var artifactIds = new List<int>();
			foreach (KeyValuePair<int, List<Artifact>> artifacts in synthesizeList)
			{
				foreach (Artifact artifact in artifacts.Value)
				{
					artifactIds.Add(artifact.artifactId);
				}
			}

			if (isRune == true)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestConvertrune(artifactIds));
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestBulkEvolveBySynthesize(artifactIds));
			}
			// The artifact list and the user are refetched so the cache, header and lupi reflect
			// the server result.
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());
			HeaderManager.DispatcherNotify();

			price.text = "0";
			if (parent != null) {
				parent.UpdateArtifacts();
			}

			if (isRune == true)
			{
				// Started without waiting; the result coroutine enables the buttons and rebuilds
				// the list.
				CoroutineWrapper.BeginCoroutine(ShowRuneResult());
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(ShowSynthesizeResult());
			}
		}

		private IEnumerator ShowSynthesizeResult()
		{
			yield return CoroutineWrapper.BeginCoroutine(xffectLoader.LoadEffect("ui_item_evolution", "sys_itemtorune", 3.8f));

			closeDialogButton.buttonEnabled = true;
			settingButton.enabled = true;
			synthesizeButton.enabled = true;

			InitListView();

			Global.SceneManager.LoadDialog(resultDialog);

			var resultList = resultDialog.GetComponentInChildren<UIGrid>();
			resultList.GetComponent<ScrollView>().UpdateView(null);

			var resultCount = new Dictionary<int, int>();
			var resultMaster = new List<App.Model.Master.Artifact>();
			// Evolved ids are grouped by master in first-seen order; ids 10, 11, 12 with masters
			// A, A, B give rows A ×2 and B ×1.
			foreach (int id in Global.ArtifactService.evolveArtifactIds)
			{
				var artifact = UserArtifactCacher.Instance().FindFromID(id);
				if (resultCount.ContainsKey(artifact.artifactMasterId)) {
					resultCount[artifact.artifactMasterId]++;
				} else {
					resultCount[artifact.artifactMasterId] = 1;
					resultMaster.Add(artifact.Master);
				}
			}
			foreach (App.Model.Master.Artifact master in resultMaster)
			{
				var n = Object.Instantiate(resultListItem);
				n.transform.parent = resultList.transform;
				n.transform.localScale = Vector3.one;
				// Each row is named after the grid's child count once parented, which sets its
				// place in the grid.
				n.name = resultList.transform.childCount.ToString();
				n.GetComponent<TextView>().text = master.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
				n.transform.Find("Quantity").GetComponent<TextView>().text = resultCount[master.id].ToString();
				n.SetActive(true);
				resultList.AddChild(n.transform);
			}
			resultList.GetComponent<ScrollView>().ResetPosition();
		}

		private IEnumerator ShowRuneResult()
		{
			yield return CoroutineWrapper.BeginCoroutine(xffectLoader.LoadEffect("ui_item_to_rune", "sys_itemtorune", 2f));

			closeDialogButton.buttonEnabled = true;
			settingButton.enabled = true;
			synthesizeButton.enabled = true;

			InitListView();

			Global.SceneManager.LoadDialog(resultDialog);

			var resultList = resultDialog.GetComponentInChildren<UIGrid>();
			resultList.GetComponent<ScrollView>().UpdateView(null);

			var result = new Dictionary<int, int>();
			// Counts each rune id returned by the conversion; one row per distinct rune.
			foreach (int runeId in Global.ArtifactService.convertruneIds)
			{
				if (result.ContainsKey(runeId) == false) {
					result[runeId] = 0;
				}
				result[runeId]++;
			}
			foreach (var kvp in result)
			{
				var master = RuneCacher.Instance().FindFromID(kvp.Key);

				var n = Object.Instantiate(resultListItem);
				n.transform.parent = resultList.transform;
				n.transform.localScale = Vector3.one;
				n.name = resultList.transform.childCount.ToString();
				n.GetComponent<TextView>().text = master.name;
				n.transform.Find("Quantity").GetComponent<TextView>().text = kvp.Value.ToString();
				n.SetActive(true);
				resultList.AddChild(n.transform);
			}
			resultList.GetComponent<ScrollView>().ResetPosition();
		}

		public override YieldInstruction Unload()
		{
			// The sort/filter dialog is shared, so its package mode must be reset before leaving.
			sortFilter.isPackageSynthesize = false;
			
			return base.Unload();
		}

	}
}
