/*
 * Lists the user's artifacts for three uses chosen by the request and the parent: selling several
 * at once, opening enhance or evolve dialogs, or opening the detail view. OnLoad reloads artifacts
 * from the server, feeds them to the shared cacher and builds the list from the parent's sort
 * filter. InitIcon decorates each icon, and OnClickIcon either toggles a sale pick or opens a
 * dialog whose close rebuilds the list. In sell mode, picks gather in sellList and the running
 * total sits in the parent's price label; OnClickSellButton asks for confirmation when needed, and
 * Execute sells, reloads and resets both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller.Common;
using App.Model.Artifact;
using App.NGUI;
using App.Util;
using App.View.Actor;
using App.View.Common;
using App.View.Status;
using BattleServer.Shared.Logic;
using Sy.Util;
using UnityEngine;

namespace App.Controller.Status
{
	public class EquipmentEvolveListController : TabController
	{
		[SerializeField]
		private ScrollView listView;

		[SerializeField]
		private TextView emptyMessage;

		[SerializeField]
		private TextView title;

		[SerializeField]
		private GameObject tabs;

		[HideInInspector]
		public EquipmentDialogController equipmentDialogController;

		private EquipmentIconView evolveIcon;

		/// <summary>
		/// True in sell mode, or when opened without an equipment dialog and not for evolve or
		/// enhance. In that case a click opens the detail view instead of an enhance or evolve
		/// dialog.
		/// </summary>
		private bool enableTab;

		private bool isEnhance;

		private EvolveListParentController parent;

		/// <summary>
		/// Artifacts picked for sale; replaced with an empty list each time InitListView runs.
		/// </summary>
		private List<Artifact> sellList;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			equipmentDialogController = request.Get<EquipmentDialogController>("equipmentDialogController");
			isEnhance = request.Get<bool>("IsEnhance");
			// Enhance mode counts as evolve mode for the tab choice below.
			bool isEvolve = request.Get<bool>("IsEvolve") || isEnhance;
			parent = (GetParentController() as EvolveListParentController);
			enableTab = (parent.isSell || (equipmentDialogController == null && !isEvolve));
			tabs.SetActive(enableTab);
			title.gameObject.SetActive(!enableTab);
			title.text = Localization.Get(isEnhance ? "EnhanceListTitle" : "EvolveListTitle");
			emptyMessage.text = string.Format(Localization.Get("NotExistMessage"), Localization.Get("Equipment"));
			emptyMessage.gameObject.SetActive(false);
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(), null);
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			parent.SetExpansionNum(this, Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num);
			parent.sortFilter.isPackageSynthesize = isEnhance;
			InitListView();
		}

		public void InitListView(bool addEvent = false)
		{
			sellList = new List<Artifact>();
			List<Artifact> list = parent.sortFilter.SortFilterArtifact();
			if (isEnhance)
			{
				// Enhance mode hides artifacts that are already at max level.
				list.RemoveAll((Artifact a) => a.level == a.Master.level_max);
			}
			listView.UpdateView(list);
			listView.ResetPosition();
			// The empty message follows the views actually built.
			emptyMessage.gameObject.SetActive(listView.GetViews().Length == 0);
			if (addEvent)
			{
				// After a dialog from this list closes, the parent's close rebuilds the user's
				// avatar under its current parent and frees avatar resources, passing the cache's
				// keep list.
				parent.onCloseStart = delegate
				{
					Model.User user = Global.UserService.OwnUser;
					GameObject avatarGameObject = AvatarCache.Instance.GetAvatar(user.uid);
					AvatarCache.Instance.CreateAndPut(user.status, avatarGameObject.transform.parent, DateTime.Now, false, null);
					AvatarCache.Instance.FreeAvatarResourcesAll(AvatarCache.Instance.GetKeepList());
				};
			}
		}

		public void InitIcon(object obj)
		{
			EquipmentIconView equipmentIconView = obj as EquipmentIconView;
			equipmentIconView.ShowLevel = true;
			equipmentIconView.clickEnabled = true;
			Artifact artifact = equipmentIconView.GetArtifact();
			// Drag-and-drop is removed, so icons here respond only to clicks.
			NGUIUIDragDropItem dragDropItem = equipmentIconView.GetComponent<NGUIUIDragDropItem>();
			if (dragDropItem != null)
			{
				UnityEngine.Object.Destroy(dragDropItem);
			}
			if (parent.isSell)
			{
				// Marks artifacts worn in the current job's equipment or dress; OnClickIcon
				// refuses to pick these.
				List<Artifact> wornArtifacts = new List<Artifact>();
				wornArtifacts.AddRange(Global.UserService.OwnUser.CurrentJob.equipment.artifacts.Values);
				wornArtifacts.AddRange(Global.UserService.OwnUser.CurrentJob.dress.artifacts.Values);
				equipmentIconView.equipTexture.gameObject.SetActive(wornArtifacts.Exists((Artifact a) => a.artifactId == artifact.artifactId));
				// Keeps the sale tick in step with sellList when icons are drawn.
				equipmentIconView.checkTexture.gameObject.SetActive(sellList.Contains(artifact));
			}
			if (!enableTab && !isEnhance)
			{
				// Transcendence is still possible while the master has more transcendence ids than
				// the artifact's transcendLevel, for example 3 ids with transcendLevel 1.
				if (artifact.Master.transcendenceIds.Length > artifact.transcendLevel)
				{
					equipmentIconView.CanEquip = true;
					Artifact[] sameMasterArtifacts = Array.FindAll(Global.ArtifactService.artifacts, (Artifact a) => a.artifactMasterId == artifact.artifactMasterId && a.artifactId != artifact.artifactId);
					Artifact[] evolveAlmighty = artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts);
					if (sameMasterArtifacts.Length > 0 || evolveAlmighty.Length > 0)
					{
						// The tick is moved to a corner offset to show that material for this
						// artifact is owned.
						equipmentIconView.checkTexture.transform.localPosition = new Vector3(20f, 20f);
						equipmentIconView.checkTexture.gameObject.SetActive(true);
					}
				}
				else if (!artifact.Master.IsEvolve)
				{
					// An artifact that is neither transcendable nor evolvable is shown as not
					// selectable, and its clicks are turned off.
					equipmentIconView.CanEquip = false;
					equipmentIconView.clickEnabled = false;
				}
				else
				{
					equipmentIconView.CanEquip = true;
					UISprite backLight = equipmentIconView.transform.Find("BackLight").GetComponent<UISprite>();
					backLight.gameObject.SetActive(true);
					// The back light colour comes from the artifact's evolveColor.
					backLight.color = UnityUtil.ConvertToColor(artifact.evolveColor);
					if (artifact.canEvolve || artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts).Length > 0)
					{
						equipmentIconView.checkTexture.transform.localPosition = new Vector3(20f, 20f);
						equipmentIconView.checkTexture.gameObject.SetActive(true);
					}
				}
			}
		}

		private void OnClickIcon(object obj)
		{
			evolveIcon = (obj as EquipmentIconView);
			ControllerRequest controllerRequest = new ControllerRequest();
			SceneManager.Prefabs prefab;
			if (parent.isSell)
			{
				if (evolveIcon.GetArtifact().isLock)
				{
					return;
				}
				if (evolveIcon.equipTexture.gameObject.activeSelf)
				{
					return;
				}
				evolveIcon.checkTexture.gameObject.SetActive(!evolveIcon.checkTexture.gameObject.activeSelf);
				// Adds or subtracts the price from the label total. With a label of 300 and a
				// price of 120, ticking gives 420 and unticking returns to 300. The label text
				// must parse as an int.
				int sign = evolveIcon.checkTexture.gameObject.activeSelf ? 1 : -1;
				int total = int.Parse(parent.price.text) + evolveIcon.GetArtifact().price * sign;
				parent.price.text = total.ToString();
				if (evolveIcon.checkTexture.gameObject.activeSelf)
				{
					sellList.Add(evolveIcon.GetArtifact());
				}
				else
				{
					sellList.Remove(evolveIcon.GetArtifact());
				}
				return;
			}
			if (enableTab)
			{
				prefab = SceneManager.Prefabs.EquipDetail;
				// Closing the detail dialog or the enhance/evolve dialog rebuilds this list and
				// arms the avatar rebuild.
				DialogController.OnCloseStart onCloseStart = delegate
				{
					InitListView(addEvent: true);
				};
				controllerRequest.Set("artifact", evolveIcon.GetArtifact());
				controllerRequest.Set("closeEvent", onCloseStart);
				controllerRequest.Set("EquipmentIcon", evolveIcon);
			}
			else
			{
				prefab = (isEnhance ? SceneManager.Prefabs.EquipmentEnhanceDialog : SceneManager.Prefabs.EquipmentEvolveDialog);
				DialogController.OnCloseStart onCloseStart2 = delegate
				{
					InitListView(addEvent: true);
				};
				controllerRequest.Set("artifactId", evolveIcon.GetArtifact().artifactId);
				controllerRequest.Set("closeEvent", onCloseStart2);
			}
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(prefab, controllerRequest), null);
		}

		private void OnClickSellButton()
		{
			// With nothing picked, the button is only re-enabled.
			if (sellList.Count == 0)
			{
				parent.sellButton.enabled = true;
				return;
			}
			bool needsConfirm = false;
			// A single important artifact, one of rarity 3 or higher, or one used in the current
			// job or in job 0 is enough to ask for confirmation first.
			foreach (Artifact sell in sellList)
			{
				if (sell.Master.IsImportant || sell.isUsed(Global.UserService.OwnUser.status.jobs, Global.UserService.OwnUser.job_id) || sell.isUsed(Global.UserService.OwnUser.status.jobs, 0) || sell.Master.rarity >= 3)
				{
					needsConfirm = true;
					break;
				}
			}
			if (needsConfirm)
			{
				// Execute is passed to the confirm dialog, and the sell button is re-enabled at
				// once, whether or not the user confirms.
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("EquipSellConfirmTitle", "EquipPackageSellConfirmText", "ok", "Cancel", Execute), null);
				parent.sellButton.enabled = true;
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(Execute(), null);
			}
		}

		private IEnumerator Execute()
		{
			// The ids are taken before the requests and reused for the equipment dialog update.
			List<int> artifactIds = sellList.ConvertAll((Artifact a) => a.artifactId);
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSell(artifactIds), null);
			// The requests run in order: sell, then the artifact list and cacher, then the user,
			// so the count and the user panel reflect the sale.
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(), null);
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(), null);
			Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
			parent.SetExpansionNum(this, Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync(), null);
			if (equipmentDialogController != null)
			{
				CoroutineWrapper.BeginCoroutine(equipmentDialogController.UpdateBySell(artifactIds), null);
			}
			// Resets the running total; InitListView also empties sellList.
			parent.price.text = "0";
			parent.sellButton.enabled = true;
			InitListView();
		}
	}
}
