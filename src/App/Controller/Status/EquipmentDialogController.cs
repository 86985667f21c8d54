/*
 * Runs an equipment dialog in which the player's own artifacts sit in a scrolling list and are
 * dragged onto slot containers. Each container carries two layers: real equipment, and a look-only
 * dress layer; isDressMode decides which layer the handlers read and write. OnLoad fills the
 * containers from the current job, wires the list's drag callbacks and fetches the artifact list.
 * Each drop or click then rewrites container contents and restarts UpdateEquip, which mirrors the
 * slots into equipmentStatus, refreshes the cost label and the save button, and rebuilds the
 * avatar preview. Unsaved edits live in the containers, equipmentStatus and its stealth map until
 * SaveEquip confirms them and CallAPI sends them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using JsonFx;
using UnityEngine;
using BattleServer.Shared.Logic;
using App.Controller.Quest;
using App.Controller.Common;
using App.Controller.ItemList;
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.Model.Quest;
using App.Util;
using App.View;
using App.View.Actor;
using App.View.Common;
using App.View.Common.Animation;
using App.View.Common.Button;
using App.View.Equip;
using App.View.Status;
using App.NGUI;
using Sy.Util;
using Artifact = App.Model.Artifact.Artifact;
using MasterArtifact = App.Model.Master.Artifact;

namespace App.Controller.Status
{
	using World = App.Model.Quest.World;
	/// <summary>
	/// Containers are the source of truth while the dialog is open. equipmentStatus is rebuilt from
	/// their equipment layer on every UpdateEquip, and the list view shows only artifacts that no
	/// container holds in either layer.
	/// </summary>
	public class EquipmentDialogController : AvatarDialogController
	{
		public const string POSITION_ALL = "all";

		[SerializeField]
		Transform title;

		[SerializeField]
		TextView sortLabel;

		[SerializeField]
		ScrollView listView;

		[SerializeField]
		UIWidget dragDropContainer;

		[SerializeField]
		List<EquipmentDragDropContainer> containers;

		[SerializeField]
		UISprite background;

		[SerializeField]
		ButtonBase recommendButton;

		[SerializeField]
		ButtonBase saveButton;

		[SerializeField]
		ButtonBase lumpRuneButton;

		[SerializeField]
		ButtonBase closeButton;

		[SerializeField]
		UIButtonAnimation dressButtonIcon;

		[SerializeField]
		AvatarRenderTexture avatarView;

		[SerializeField]
		GameObject avatarRenderTexture;

		[SerializeField]
		TextView noEquipmentList;

		[SerializeField]
		EquipmentConfirmView equipmentConfirm;

		/// <summary>
		/// Turned off in OnDragStart and back on in both drop handlers, so the preview stops
		/// rotating for the whole drag.
		/// </summary>
		SmoothRotator smoothRotator;

		/// <summary>
		/// Ratio of a slot's size to a list icon's size, set in Awake. For a 120x120 slot and a
		/// 100x100 icon it is (1.2, 1.2, 0). Every icon placed in a container is scaled by it.
		/// </summary>
		Vector3 containerScale;

		/// <summary>
		/// Looping glow tweens started for each slot that can take the dragged artifact. Both drop
		/// handlers set each tween's loops to 0 when the drag ends.
		/// </summary>
		List<Tweener> lightingAnimations;

		/// <summary>
		/// Artifacts shown in the list view, in sort order. UpdateArtifacts, CanShow,
		/// OnDropSuccess, UpdateArtifact and UpdateBySell keep it aligned index for index with the
		/// list view's models.
		/// </summary>
		List<Artifact> artifacts;

		UIDragDropRoot dragDropRoot;

		/// <summary>
		/// True when the icon being dragged came out of a container rather than the list.
		/// OnDropFailure then tries to return it to the list and destroys it when the list
		/// declines.
		/// </summary>
		bool dragByContainer = false;

		/// <summary>
		/// Taken from the load request. It runs after a save and after UpdateArtifact or
		/// UpdateBySell change the owned artifacts.
		/// </summary>
		Action onChangeEquipment;

		bool isDressMode = false;

		/// <summary>
		/// Only read in InitIcon: while false, an icon's level badge depends on whether its
		/// artifact sits in any container.
		/// </summary>
		bool recommendProcessed = false;


		//Slider used to filter and sort articfacts
		public SortFilterDialogController SortFilter {
			// Each read instantiates a new SortFilterDialog prefab and configures it for
			// equipment. UpdateArtifacts, CanShow, GetNewArtifacts and OnClickSortButton therefore
			// each work with their own instance.
			get {
				GameObject obj = Global.SceneManager.InstantiatePrefab(SceneManager.Prefabs.SortFilterDialog);
				SortFilterDialogController controller = obj.GetComponent<SortFilterDialogController>();
				controller.target = "Equipment";
				controller.isEquipmentDialog = true;

				return controller;
			}
		}

		//Title bar label
		public string Title {
			get {
				return Localization.Get(this.isDressMode ? "Dress" : "Equipment");
			}
		}

		public EquipmentStatus equipmentStatus { get; private set; }

		public override void Awake ()
		{
			// Sets up the tween engine before the base class or any handler here starts HOTween
			// tweens.
			HOTween.Init(true, true, true);

			base.Awake ();

			UIWidget icon = listView.listPrefab.GetComponent<UIWidget> ();
			Vector2 iconSize = new Vector2 (icon.width, icon.height);
			Vector2 containerSize = new Vector2 (dragDropContainer.width, dragDropContainer.height);
			// Only x and y are used for scaling. z is set to 0.
			this.containerScale = new Vector3 (containerSize.x / iconSize.x, containerSize.y / iconSize.y, 0);

			foreach (var container in containers) {
				// Empties every slot, so the containers hold nothing until OnLoad fills them from
				// the job.
				container.SetArtifact (null);
			}

			Camera camera = NGUITools.FindCameraForLayer(this.gameObject.layer);
			// Stretches the background across the camera's width. Its width and height later size
			// the full-screen drop colliders in SingleContainerToEnable and
			// DoubleContainerToEnable.
			this.background.leftAnchor.target = camera.transform;
			this.background.rightAnchor.target = camera.transform;
			this.background.UpdateAnchors();

			this.smoothRotator = GetComponent<SmoothRotator>();
			// Multiplies the rotator offset by the root's pixel-size adjustment at the rounded
			// screen width, so the same offset scales with resolution.
			this.smoothRotator.offset = this.smoothRotator.offset * GetComponentInParent<UIRoot>().GetPixelSizeAdjustment(Mathf.RoundToInt(NGUITools.screenSize.x)); 
		}

		/// <summary>
		/// The order matters. Callbacks are read first and the list is cleared. After the base load
		/// and the avatar build, the containers are filled before the drag callbacks are wired. The
		/// artifact list is fetched before UpdateArtifacts filters it.
		/// </summary>
		public override IEnumerator OnLoad (ControllerRequest request)
		{
			this.onChangeEquipment = request.Get<Action> ("OnChangeEquipment");
			this.onCloseStart = request.Get<DialogController.OnCloseStart> ("OnCloseStart");

			// Clears the list before the base load, so no stale icons show while the avatar
			// builds.
			listView.UpdateView (null);

			yield return CoroutineWrapper.BeginCoroutine (base.OnLoad(request));

			yield return CoroutineWrapper.BeginCoroutine (AvatarCache.Instance.WaitForBuilding (Global.UserService.OwnUser.status.uid));

			avatarView.SetAvatar (Global.UserService.OwnUser.status);

			// OnDressButton toggles isDressMode, so running it while the flag is already set
			// returns the dialog to equipment mode and restores the slot labels and title.
			if (isDressMode)
				yield return CoroutineWrapper.BeginCoroutine (OnDressButton());

			// A fresh status object. UpdateEquip fills it from the containers filled on the next
			// line.
			this.equipmentStatus = new EquipmentStatus ();
			Dictionary<string, Artifact> equips = Global.UserService.OwnUser.CurrentJob.equipment.artifacts;
			// initDress is true, so each container also receives its dress artifact from the
			// current job, not only its equipment.
			yield return CoroutineWrapper.BeginCoroutine (this.InitDragDropContainer (equips, true));

			listView.onDropSetAnimation = OnDropSetAnimation;
			listView.onDragStart = OnDragStart;
			listView.onDropFailure = OnDropFailure;
			listView.onDropSuccess = OnDropSuccess;
			listView.UpdateView (null);

			// See CanOpenRuneTab: content lock off, or the world with id 6 reachable.
			this.lumpRuneButton.buttonEnabledStatus = this.CanOpenRuneTab ();

			yield return CoroutineWrapper.BeginCoroutine (Global.ArtifactService.RequestList ());
			// Runs after RequestList completes, so the cacher and the dispatcher values below see
			// the freshly fetched artifacts.
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			dispatcher.Set("MaxCost", Global.UserService.OwnUser.privacyData.cost);
			dispatcher.Set("User", Global.UserService.OwnUser);
			// The preview stays hidden until UpdateEquip finishes its build and shows it again.
			// UpdateEquip is started without waiting, so UpdateArtifacts runs in parallel with the
			// avatar build.
			avatarRenderTexture.SetActive(false);
			CoroutineWrapper.BeginCoroutine (UpdateEquip(), this);

			UpdateArtifacts();

			if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
			{
				QuestLobbyPanelController lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;
				lobbyPanel.PublishInstantMessage(String.Format(Localization.Get("OpenEquipWindowMessage"), Global.UserService.OwnUser.nickname));
			}
		}

		public void ResetDragDropRoot()
		{
			// The drag-drop root is looked up once and cached. Every call still points the static
			// UIDragDropRoot.root at this dialog's root.
			if (dragDropRoot == null)
				dragDropRoot = GetComponentInChildren<UIDragDropRoot>();
			
			UIDragDropRoot.root = this.dragDropRoot.transform;
		}

		/// <summary>
		/// Rebuilds the list. It updates the owned/max counter, asks a new SortFilter for the
		/// filtered and sorted artifacts, and drops any artifact whose id sits in any container's
		/// equipment or dress layer. The empty-list message shows when nothing remains.
		/// </summary>
		public void UpdateArtifacts()
		{			
			if (containers == null)
				return;

			// Shown as owned/max, for example "37/50" with 37 artifacts fetched and a limit of 50.
			dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
			dispatcher.Notify();
			listView.UpdateView (null);
			IconSliderMessageManager.NoListMessageHide(noEquipmentList);

			List<Artifact> artifactList = new List<Artifact> ();

			List<Artifact> artifacts = SortFilter.SortFilterArtifact ();
			foreach (var artifact in artifacts) {
				// An artifact dressed in one slot and equipped in none is still left out of the
				// list, because both layers are checked. Only ids absent from every container
				// survive.
				EquipmentDragDropContainer leftSide = containers.Find (a => a.GetArtifact(false) != null && a.GetArtifact(false).artifactId == artifact.artifactId);
				EquipmentDragDropContainer rightSide = containers.Find (a => a.GetArtifact(true) != null && a.GetArtifact(true).artifactId == artifact.artifactId);
				if (leftSide == null && rightSide == null)
					artifactList.Add (artifact);
			}

			listView.UpdateView (artifactList);
			// The scroll view jumps back to its start after every rebuild.
			listView.GetComponentInParent<UIScrollView>().ResetPosition();
			this.artifacts = artifactList;

			// The message text is always set. The next check decides whether it shows, after it
			// was hidden at the top of this method.
			this.noEquipmentList.text = string.Format(Localization.Get("NotExistMessage"), Localization.Get("Equipment"));

			if (artifactList.Count == 0)
				IconSliderMessageManager.NoListMessageShow(noEquipmentList);
		}

		/// <summary>
		/// For each container: remove the old icon, create a new one when equips has an entry under
		/// the container's position name, optionally load the job's dress for that position, then
		/// set the slot's artifact. A position with no entry gets null, which clears that slot.
		/// </summary>
		IEnumerator InitDragDropContainer(Dictionary<string, Artifact> equips = null, bool initDress = false)
		{
			// Icon names start at max_af_num and count up. With max_af_num 50, the first filled
			// slot gets "List00000000050" and the next "List00000000051".
			int index = Global.UserService.OwnUser.privacyData.max_af_num;
			foreach (var container in containers) {
				string position = container.position.ToString ();
				var icon = container.GetComponentInChildren<EquipmentIconView>();
				if (icon != null)
					Destroy (icon.gameObject);

				Artifact artifact = null;
				if(equips != null && equips.ContainsKey(position))
				{
					artifact = equips[position];
					CreateDragDropItem(artifact, container, index++);

					// Waits one frame after each created icon, so filling the slots spreads over
					// as many frames as there are equipped positions.
					yield return new WaitForEndOfFrame();
				}

				if(initDress)
				{
					Artifact dressArtifact;
					// TryGetValue leaves dressArtifact null when the job has no dress for this
					// position, so SetDressArtifact then clears the slot's dress.
					Global.UserService.OwnUser.CurrentJob.dress.artifacts.TryGetValue(position, out dressArtifact);
					container.SetDressArtifact(dressArtifact);
				}
				
				container.SetArtifact (artifact);
				// Finishes every running HOTween tween at once, after each container is set.
				HOTween.Complete ();
			}

			yield break;
		}

		/// <summary>
		/// Sets the two badges on one icon. The level badge shows only when the artifact is in no
		/// container, and only while recommendProcessed is false. The equip mark follows CanEquip
		/// in the current mode.
		/// </summary>
		void InitIcon(object obj)
		{
			EquipmentIconView icon = obj as EquipmentIconView;
			Artifact artifact = icon.GetArtifact();
			EquipmentDragDropContainer leftSide = containers.Find (a => a.GetArtifact(false) != null && a.GetArtifact(false).artifactId == artifact.artifactId);
			EquipmentDragDropContainer rightSide = containers.Find (a => a.GetArtifact(true) != null && a.GetArtifact(true).artifactId == artifact.artifactId);
			if (!this.recommendProcessed)
				icon.ShowLevel = leftSide == null && rightSide == null;

			icon.CanEquip = CanEquip (icon.GetArtifact ());
		}

		/// <summary>
		/// Refreshes everything derived from the containers. It copies each equipment layer into
		/// equipmentStatus and builds a preview map that prefers the dress layer. It updates the
		/// cost and the save button, then rebuilds the avatar from the preview. The se argument
		/// names an optional sound played when the build finishes.
		/// </summary>
		IEnumerator UpdateEquip (string se = null)
		{
			Dictionary<string, Artifact> artifacts = new Dictionary<string, Artifact> ();

			foreach (var container in containers) {
				var icon = container.GetComponentInChildren<EquipmentIconView>();
				// Level badges inside slots are hidden on every refresh.
				if(icon != null)
					icon.ShowLevel = false;

				equipmentStatus.SetArtifact (container.position, container.GetArtifact());

				// Dress wins over equipment for the preview. A slot dressed with X and equipped
				// with Y shows X on the avatar.
				Artifact artifact = container.GetArtifact (true) != null ? container.GetArtifact (true) : container.GetArtifact ();
				if (artifact != null) {
					// Pending stealth choices are applied to the preview artifacts before the
					// build.
					if(equipmentStatus.stealth.ContainsKey(artifact.artifactId))
						artifact.stealth = equipmentStatus.stealth[artifact.artifactId];
					artifacts.Add(container.position.ToString(), artifact);
				}
			}

			SetEquipCost();

			// Enabled only while ChangeEquip finds a difference from the saved loadout.
			saveButton.buttonEnabledStatus = ChangeEquip();

			var tmpDress = Global.UserService.OwnUser.CurrentJob.dress.artifacts;
			var tmpEquip = Global.UserService.OwnUser.CurrentJob.equipment.artifacts;
			// Briefly puts the preview into the job's dress map and empties its equipment map, so
			// the avatar builds only from the preview. Both maps are restored after the build
			// wait, so anything reading CurrentJob during the wait sees the preview.
			Global.UserService.OwnUser.CurrentJob.dress.artifacts = artifacts;
			Global.UserService.OwnUser.CurrentJob.equipment.artifacts = new Dictionary<string, Artifact>();

			avatarView.UpdateAvatar(Global.UserService.OwnUser.status);
			yield return CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.uid));

			Global.UserService.OwnUser.CurrentJob.dress.artifacts = tmpDress;
			Global.UserService.OwnUser.CurrentJob.equipment.artifacts = tmpEquip;

			foreach(Artifact artifact in artifacts.Values) 
			{
				if(equipmentStatus.stealth.ContainsKey(artifact.artifactId))
					artifact.stealth = !equipmentStatus.stealth[artifact.artifactId];
			}

			// Shows the preview that OnLoad or OnClickSetButton hid.
			avatarRenderTexture.SetActive(true);

			if(!string.IsNullOrEmpty(se))
				Sy.Util.SyAudio.PlaySystemSE(se);
		}

		/// <summary>
		/// Publishes the summed cost of the equipment layer. When IsCostOver returns false, meaning
		/// the sum is above the user's limit, the number is wrapped in red NGUI colour markup. With
		/// a limit of 100, a sum of 120 becomes "[code]120[-]", while 90 stays "90".
		/// </summary>
		void SetEquipCost()
		{
			int sumCost = this.equipmentStatus.GetCost();
			var cost = sumCost.ToString();
			if (!this.IsCostOver ()) 
			{
				Color color = TextViewSetting.GetFontColor(TextViewSetting.FontColor.Red);
				cost = string.Format("[{0}]{1}[-]", UnityUtil.ConvertToColorCode(color), sumCost.ToString()); 
			}
			dispatcher.Set("UsedCost", cost);
		}

		void OnDropSetAnimation(GameObject obj, UIDragDropContainer container)
		{
			EquipmentDragDropContainer equip_container = container as EquipmentDragDropContainer;
			// Tweens the dropped icon into the slot: after a 0.1 s delay it takes 0.05 s,
			// linearly, to reach containerScale at local origin. The false arguments make both
			// targets absolute. A 0.15 s glow on the slot plays when the tween ends.
			HOTween.To (obj.transform, 0.05f, new TweenParms()
			        .Delay (0.1f)
			        .Prop ("localScale", this.containerScale, false)
			        .Prop ("localPosition", Vector3.zero, false)
			        .Ease (EaseType.Linear)
			        .OnComplete (() => 
			        {
				Lighting.Play(equip_container.effect, 0.15f);
			}));
		}

		void OnDragStart(GameObject obj)
		{
			// Starts a new glow list on every drag, so the drop handlers stop only the glows of
			// this drag.
			this.lightingAnimations = new List<Tweener> ();
			Sy.Util.SyAudio.PlaySystemSE ("sys_up");
			EquipmentIconView icon = obj.GetComponent<EquipmentIconView> ();
			// Objects that are not artifact icons get only the sound and the empty glow list.
			if (icon == null)
				return;

			Artifact artifact = icon.model as Artifact;
			if(artifact != null)
				artifact.SetGender(Global.UserService.OwnUser.status.avatar.gender);
			Artifact beforeArtifact = null;
			dragByContainer = false;

			EquipmentDragDropContainer subweapon = containers.Find(a => a.position == MasterArtifact.Position.subweapon);
			// Asks the subweapon slot whether the dragged master can go there as a second weapon.
			// The negated result becomes SingleContainerToEnable's isFullScreen argument.
			bool isDualWeapon = subweapon.CanDualWeapon(artifact.Master);

			// Stays true unless the drag left a container and the user can dual-wield. In that
			// case the confirm view below is not shown.
			bool isLimit = true;

			foreach (var container in containers) {
				if(!container.gameObject.activeSelf) //表示状態じゃない場合は処理しない
					continue;

				beforeArtifact = container.GetArtifact (isDressMode);
				// A reference comparison: the slot holds this very Artifact object, so the drag
				// started from that slot.
				if(artifact == beforeArtifact)
				{
					dragByContainer = true;
					if(isDressMode)
						container.SetArtifact(container.GetArtifact(), true);
					if(Global.UserService.OwnUser.CanEquipDualWeapon())
						isLimit = false;
				}

				// Masters that span two slots use prefix matching on position names. All others
				// use ComparePosition.
				if(artifact.Master.IsDoubleContainer)
				{
					DoubleContainerToEnable(container, beforeArtifact, artifact);
				}
				else
				{
					SingleContainerToEnable(container, beforeArtifact, artifact, isDualWeapon == false);
				}
			}

			// The confirm view appears only in equipment mode, but it always receives the dragged
			// artifact.
			if (!isDressMode && isLimit)
				this.equipmentConfirm.gameObject.SetActive (true);
			this.equipmentConfirm.SetArtifact (artifact);
			this.smoothRotator.enabled = false;
		}

		/// <summary>
		/// Enables a slot only when its position fits the master in the equipment layer, and starts
		/// a 0.7 s looping glow on it. When the slot is empty or holds a different artifact, its
		/// collider is widened: to the background's full size when isFullScreen, otherwise to the
		/// foreground. A slot already holding this artifact keeps its collider.
		/// </summary>
		void SingleContainerToEnable(EquipmentDragDropContainer container, Artifact beforeArtifact, Artifact artifact, bool isFullScreen = true)
		{
			container.Enable = container.ComparePosition(artifact.Master, false);
			if (!container.Enable)
				return;

			this.lightingAnimations.Add(Lighting.Play (container.effect, 0.7f, true));
			if (beforeArtifact == null || beforeArtifact.artifactId != artifact.artifactId)
			{
				if(isFullScreen)
					container.FullScreenCollider (this.background.width, this.background.height);
				else
				{
					container.ForegroundCollider();
				}
			}
		}

		/// <summary>
		/// Enables every slot whose position name begins with the master's position name, so a
		/// master at position P enables P_1, P_2 and any other name starting with P. When this
		/// artifact already sits in some slot's equipment layer, only the glow starts. Otherwise
		/// P_1 gets the full-screen collider and the rest get the foreground one.
		/// </summary>
		void DoubleContainerToEnable(EquipmentDragDropContainer container, Artifact beforeArtifact, Artifact artifact)
		{
			EquipmentDragDropContainer leftSide = containers.Find (a => a.GetArtifact(false) != null && a.GetArtifact(false).artifactId == artifact.artifactId);
			container.Enable = container.position.ToString().IndexOf(artifact.Master.position.ToString()) == 0;
			if(!container.Enable) 
				return;

			this.lightingAnimations.Add(Lighting.Play (container.effect, 0.7f, true));
			if(leftSide != null)
				return;

			if (container.position.ToString () == string.Format ("{0}_1", artifact.Master.position.ToString()))
				container.FullScreenCollider (this.background.width, this.background.height);
			else
			{
				container.ForegroundCollider ();
			}

		}

		/// <summary>
		/// Undoes a drag that landed nowhere valid. It re-enables every shown slot, stops the glows
		/// and shows the level badge. It empties whichever slot held the artifact, and, for an icon
		/// that came from a slot, tries to put it back in the list. Avatar and cost are then
		/// refreshed through UpdateEquip.
		/// </summary>
		void OnDropFailure (GameObject obj)
		{
			this.smoothRotator.enabled = true;
			this.equipmentConfirm.gameObject.SetActive (false);	

			Sy.Util.SyAudio.PlaySystemSE ("sys_down");
			this.SetContainerEnable ();

			if (lightingAnimations != null)
			{
				foreach(var lightingAnimation in lightingAnimations)
					lightingAnimation.loops = 0;
			}

			EquipmentIconView icon = obj.GetComponentInChildren<EquipmentIconView> ();
			icon.ShowLevel = true;

			bool isAdd = false;
			var artifact = icon.model as Artifact;
			if (this.dragByContainer)
			{
				// CanShow inserts the artifact into the list's models when the filter allows it.
				// The result decides below whether the dragged object survives.
				isAdd = this.CanShow (artifact, obj);
			}

			// Found by object reference in the current layer, so in dress mode only a dress slot
			// is cleared.
			EquipmentDragDropContainer target = containers.Find (a => a.GetArtifact(this.isDressMode) == artifact);
			if(target != null)
			{
				if(isDressMode)
					target.SetDress (null, true);
				else
				{
					target.SetArtifact (null, true);
					// Taking off a weapon also strips that slot's dress, since a weapon dress is
					// tied to the weapon type in CanEquip.
					if(artifact.Master.position == MasterArtifact.Position.mainweapon || artifact.Master.position == MasterArtifact.Position.subweapon)
					{
						target.SetDress(null, true);
					}
				}
			}

			CoroutineWrapper.BeginCoroutine (UpdateEquip (), this);
			
			// An icon from a slot that the list declined is destroyed.
			if (this.dragByContainer && isAdd == false) {
				Destroy (obj);
			}

			// Hides the empty message once the list has at least one view again.
			if (noEquipmentList.gameObject.activeSelf && listView.GetViews().Length > 0)
				IconSliderMessageManager.NoListMessageHide(noEquipmentList);
			
			dispatcher.Notify();
		}

		/// <summary>
		/// Opens the detail dialog for the clicked icon's artifact and passes this controller along
		/// with it.
		/// </summary>
		void OnClickIcon(object obj)
		{			
			EquipmentIconView icon = obj as EquipmentIconView;

			ControllerRequest request = new ControllerRequest ();
			request.Set ("artifact", icon.GetArtifact());
			request.Set ("equipmentDialogController", this);
			CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (SceneManager.Prefabs.EquipDetail, request));
		}

		/// <summary>
		/// Used by dragged icons from CreateDragDropItem. Null inputs reject the drop. Otherwise
		/// the slot must fit the master as equipment, whatever the current mode.
		/// </summary>
		bool ValidateSurface (UIDragDropContainer container, UIDragDropItem artifact)
		{
			if (container == null || artifact == null)
				return false;

			EquipmentDragDropContainer equip_container = container.GetComponent<EquipmentDragDropContainer> ();
			Artifact image = artifact.GetComponent<EquipmentIconView>().model as Artifact;
			
			return equip_container.ComparePosition (image.Master, false);
		}

		/// <summary>
		/// Tries to put the artifact back into the list at its sorted place. It returns false when
		/// the current filter excludes it. Otherwise it inserts it and returns true when the list
		/// has no views, holds fewer than the list's maximum view count, or the index falls within
		/// the visible range, renaming obj to match. Outside that range obj goes back to the object
		/// cache and false is returned.
		/// </summary>
		public bool CanShow (Artifact artifact, GameObject obj = null)
		{
			List<Artifact> artifacts = SortFilter.SortFilterArtifact ();
			if (!artifacts.Exists (a => a.artifactId == artifact.artifactId))
				return false;
		
			// The sorted list is the current models plus this artifact, so the index found here is
			// the one listView.Insert needs.
			this.artifacts = GetNewArtifacts (artifact);
			int index = this.artifacts.FindIndex (a => a.artifactId == artifact.artifactId);
			listView.Insert (artifact, index);

			ListViewBase[] views = listView.GetViews ();
			IList models = listView.GetModels ();
			if (views.Length == 0)
				return true;

			var beginIndex = models.IndexOf (views [0].model);
			var endIndex = models.IndexOf (views [views.Length - 1].model);
			// For example, with 40 artifacts, a view limit of 20 and visible model indexes 10 to
			// 19, index 15 returns true and index 25 returns false.
			if (this.artifacts.Count < listView.GetMaxNum() || (beginIndex <= index && endIndex >= index))
			{
				if(obj != null)
					obj.name = "List" + index.ToString("00000000000");
				return true;
			}

			if (obj != null) {
				// The object is handed back to the cache under the list prefab, and its drag
				// item's parent is cleared.
				GameObjectCacher.Instance.DisableObject (obj, listView.listPrefab);
				NGUIUIDragDropItem icon = obj.GetComponent<NGUIUIDragDropItem> ();
				if (icon != null)
					icon.parent = null;
			}
			return false;
		}		

		/// <summary>
		/// Copies the list's models, which must all be Artifacts for the typed foreach, appends the
		/// new one, and sorts the result with a new SortFilter instance.
		/// </summary>
		List<Artifact> GetNewArtifacts(Artifact artifact)
		{
			List<Artifact> retList = new List<Artifact>();
			IList models = listView.GetModels ();
			foreach (Artifact model in models)
				retList.Add(model);

			retList.Add(artifact);
			this.SortFilter.SortArtifacts(retList);

			return retList;
		}

		/// <summary>
		/// Completes a drop on a slot. Invalid drops send the icon back. Valid ones may swap with
		/// the slot's old artifact, return it to the list, or free the other weapon slot for
		/// two-handed and dual weapons. The artifact is then placed in the current layer and
		/// removed from the list.
		/// </summary>
		void OnDropSuccess (GameObject obj, UIDragDropContainer container)
		{
			this.smoothRotator.enabled = true;
			EquipmentIconView icon = obj.GetComponent<EquipmentIconView> ();
			Artifact artifact = icon.model as Artifact;
			EquipmentDragDropContainer dragDropContainer = container as EquipmentDragDropContainer;

			// The slot the drag came from, matched by id in the current layer. It is null when the
			// icon came from the list.
			EquipmentDragDropContainer beforeContainer = this.containers.Find (a => a.GetArtifact(this.isDressMode) != null && a.GetArtifact(this.isDressMode).artifactId == artifact.artifactId);

			this.equipmentConfirm.gameObject.SetActive (false);
			Sy.Util.SyAudio.PlaySystemSE ("sys_shortfit");

			this.SetContainerEnable ();

			if (lightingAnimations != null)
			{
				foreach(var lightingAnimation in lightingAnimations)
					lightingAnimation.loops = 0;
			}

			// This check uses the current layer, unlike ValidateSurface. An icon that cannot be
			// equipped goes back to its source slot, or to the list, which is then redrawn from
			// its first visible model so the scroll place is kept.
			if (!icon.CanEquip || !dragDropContainer.ComparePosition(artifact.Master, this.isDressMode))
			{
				if(beforeContainer != null)
				{
					icon.GetComponent<NGUIUIDragDropItem>().BackToParent(beforeContainer.transform, container, false);
				}
				else
				{
					icon.GetComponent<NGUIUIDragDropItem>().BackToParent(listView.transform, container);
					ModelBase beginModel = listView.GetViews()[0].model;
					int beginIndex = listView.GetModels().IndexOf(beginModel);
					listView.UpdateView(artifacts, false, beginIndex);
				}
				return;
			}

			icon.ShowLevel = false;
			// Passed as the second argument of the final SetArtifact or SetDress. It is cleared
			// when the slot's old icon was moved to the source slot or destroyed here.
			bool destroy = true;
			var beforeIcon = dragDropContainer.GetCurrentEquipmentIcon (this.isDressMode);
			var beforeArtifact = dragDropContainer.GetArtifact (isDressMode);
			bool isSubweapon = false;
			if(beforeContainer != null)
			{
				// Swap case: the drag came from another slot, and the target is empty or its
				// artifact fits the source position. The old icon moves to the source slot.
				if(beforeArtifact == null || beforeContainer.ComparePosition(beforeArtifact.Master, false)) 
				{
					if(beforeIcon != null)
					{
						if(isDressMode)
							dragDropContainer.SetDress (null, false);
						else
							dragDropContainer.SetArtifact (null, false);
						beforeIcon.SetToContainer(beforeContainer);
					}

					// In equipment mode a swap between different types clears the dress on both
					// slots, for example trading a sword slot with an axe slot.
					if(isDressMode == false && (beforeArtifact == null || beforeArtifact.Master.type != artifact.Master.type))
					{
						dragDropContainer.SetDress (null, true);
						beforeContainer.SetDress (null, true);
					}
					
					isSubweapon = true;
					destroy = false;
				}
			}
			// Without a swap, the target's previous artifact goes back to the list. If CanShow
			// declines it, its icon is destroyed here. Dropping an artifact on its own slot skips
			// this.
			if (!isSubweapon && beforeArtifact != null && beforeArtifact != artifact && !CanShow (beforeArtifact, beforeIcon.gameObject))
			{
				Destroy(beforeIcon.gameObject);
				destroy = false;
			}

			// Despite the name, this is the target slot's dress-layer artifact. Its type is
			// compared with the dropped master to decide whether that dress survives.
			var beforeArtifactPos = dragDropContainer.GetArtifact (true);
			var artifactPos = artifact.Master.position;
			EquipmentDragDropContainer appendContainer = null;

			// A mainweapon that cannot be dual-wielded empties the subweapon slot when it is
			// two-handed.
			if (artifactPos == MasterArtifact.Position.mainweapon && !dragDropContainer.CanDualWeapon(artifact.Master)) 
			{
				if(artifact.Master.IsInBothHands)
					appendContainer = this.containers.Find(a => a.position == MasterArtifact.Position.subweapon);

				if(isDressMode == false && beforeArtifactPos != null && artifact.Master.type != beforeArtifactPos.Master.type)
				{
					dragDropContainer.SetDress (null, true);
				}
			}
			else if(artifactPos == MasterArtifact.Position.subweapon || dragDropContainer.CanDualWeapon(artifact.Master))
			{
				var mainweapon = this.containers.Find(a => a.position == MasterArtifact.Position.mainweapon);
				if(mainweapon.GetArtifact() != null && mainweapon.GetArtifact().Master.IsInBothHands)
					appendContainer = mainweapon;

				// A dual-capable drag from another slot onto an occupied target also marks the
				// source slot for rewriting below.
				if(beforeContainer != null && dragDropContainer.CanDualWeapon(artifact.Master))
				{
					if(beforeArtifact != null)
					isSubweapon = true;
				}

				if(isDressMode == false && beforeArtifactPos != null && artifact.Master.type != beforeArtifactPos.Master.type)
				{
					dragDropContainer.SetDress (null, true);
				}
			}

			if(isSubweapon)
			{
				if(isDressMode)
				{
					EquipmentIconView beforeIconView = beforeIcon == null ? null : beforeIcon.GetComponent<EquipmentIconView>();
					beforeContainer.SetDress (beforeIconView, false);
				}
				else
				{
					// The source slot gets the target's previous artifact only when that fits the
					// source position. Otherwise it is left empty.
					beforeContainer.SetArtifact(beforeArtifact != null && beforeContainer.ComparePosition(beforeArtifact.Master, false) ? beforeArtifact : null, false);
				}
			}
			if(appendContainer != null)
			{
				// The displaced weapon's icon is offered back to the list before its slot and
				// dress are cleared.
				InitCurrentEquipmentIcon(appendContainer);
				appendContainer.SetDress (null, true);
				appendContainer.SetArtifact (null);
			}

			if(isDressMode)
			{
				dragDropContainer.SetDress (icon, destroy);
				// Dressing a hidden artifact makes it visible and records false as its pending
				// stealth value, which ChangeEquip then counts as a change.
				if(artifact.stealth)
				{
					artifact.stealth = false;
					if(equipmentStatus.stealth.ContainsKey(artifact.artifactId))
						equipmentStatus.stealth[artifact.artifactId] = false;
					else
						equipmentStatus.stealth.Add(artifact.artifactId, false);
				}
			}
			else
				dragDropContainer.SetArtifact (artifact, destroy);
			
			// Keeps the list models and the artifacts cache in step.
			listView.Remove (icon.model);
			this.artifacts.Remove (artifact);

			CoroutineWrapper.BeginCoroutine (UpdateEquip ("sys_cast_skill_a"), this);

			dispatcher.Notify();

			if (listView.GetViews().Length == 0 && !noEquipmentList.gameObject.activeSelf)
				IconSliderMessageManager.NoListMessageShow(noEquipmentList, true);
		}

		/// <summary>
		/// Undoes the slot filtering from OnDragStart after either kind of drop.
		/// </summary>
		public void SetContainerEnable ()
		{
			foreach (var container in this.containers) {
				if(!container.gameObject.activeSelf) //表示状態じゃない場合は処理しない
					continue;
				
				container.Enable = true;		
			}
		}

		/// <summary>
		/// Gate for saving. When IsCostOver is false, meaning the cost is above the limit, only the
		/// CostOver dialog shows; the closing variant passes CloseAfterUpdateAvatar after the null
		/// callback. With changes, EquipConfirm leads to ShowAnimaDialog. Without changes the
		/// dialog simply closes when asked to.
		/// </summary>
		void SaveEquip (bool closeDialog)
		{
			if (!this.IsCostOver ()) {
				if(closeDialog)
					CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog(
						string.Empty,
						"CostOver",
						"ok",
						"Cancel",
						null,
						CloseAfterUpdateAvatar
						));
				else
					CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog(
						"CostOver",
						"ok"
						));
				return;
			}

			if (this.ChangeEquip ())
			{
				CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog(
					string.Empty,
					"EquipConfirm",
					"ok",
					"Cancel",
					() => ShowAnimaDialog(closeDialog),
					() => closeDialog ? CloseAfterUpdateAvatar() : new ArrayList().GetEnumerator()));
			}
			else if(closeDialog)
			{
				CoroutineWrapper.BeginCoroutine (CloseAfterUpdateAvatar(), this);
			}
		}

		/// <summary>
		/// Rebuilds the avatar from the user's status and waits for that build before closing.
		/// </summary>
		IEnumerator CloseAfterUpdateAvatar()
		{
			avatarView.UpdateAvatar(Global.UserService.OwnUser.status);			
			yield return CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.uid));
			Close(true);
		}

		/// <summary>
		/// Sends the edits: the equipment from equipmentStatus, a dress map of position name to
		/// artifact id read from the slots, and the pending stealth map. It then reloads the user,
		/// runs the change callback and clears the pending stealth. The save button stays disabled
		/// here; UpdateEquip and OnStealthButton set it again from ChangeEquip.
		/// </summary>
		IEnumerator CallAPI ()
		{
			this.saveButton.buttonEnabledStatus = false;
			this.closeButton.buttonEnabled = false;

			if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
			{
				QuestLobbyPanelController lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;
				lobbyPanel.PublishInstantMessage(String.Format(Localization.Get("ChangeEquipMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
			
			Dictionary<string, int> dress = new Dictionary<string, int> ();
			foreach (var container in containers) {
				if(container.GetArtifact(true) == null)
					continue;

				dress.Add (container.position.ToString (), container.GetArtifact (true).artifactId);
			}
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestEquip (equipmentStatus.GetArtifact (), dress, equipmentStatus.stealth));

			yield return CoroutineWrapper.BeginCoroutine (Global.UserService.RequestOwnUser ());
			if (onChangeEquipment != null)
				onChangeEquipment();
			

			foreach(Artifact artifact in equipmentStatus.artifacts.Values) 
			{
				if(equipmentStatus.stealth.ContainsKey(artifact.artifactId))
					artifact.stealth = equipmentStatus.stealth[artifact.artifactId];
			}
			// With the pending map emptied, ChangeEquip no longer counts stealth toggles as
			// unsaved changes.
			equipmentStatus.stealth = new Dictionary<int, bool>();

			this.closeButton.buttonEnabled = true;

			dispatcher.Notify();
		}

		/// <summary>
		/// Before saving, it blocks one dual-wield layout: main slot empty while the sub slot holds
		/// a mainweapon master. It then compares the anima skills before and after. Equal skills
		/// save directly. Different ones prepare the AnimaSetConfirm dialog, which can open the
		/// battle command dialog.
		/// </summary>
		IEnumerator ShowAnimaDialog(bool closeDialog)
		{
			if (Global.UserService.OwnUser.CanEquipDualWeapon() 
			    && equipmentStatus.mainweapon == null 
			    && equipmentStatus.subweapon != null 
			    && equipmentStatus.subweapon.Master.position == MasterArtifact.Position.mainweapon)
			{
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
					Localization.Get("RecommendRightMainweapon"),
					"OK"), this);
				yield break;
			}

			string beforeSkills = JsonWriter.Serialize(Global.UserService.OwnUser.equipment.GetAllAnimaSkills());
			// An empty serialized list "[]" counts as no skills, so "no anima before, none after"
			// compares equal as null == null.
			if(beforeSkills == "[]")
				beforeSkills = null;

			string newSkills = JsonWriter.Serialize(equipmentStatus.GetAllAnimaSkills());
			if(newSkills == "[]")
				newSkills = null;

			if(beforeSkills == newSkills)
			{
				yield return CoroutineWrapper.BeginCoroutine(CallAPI());
				if(closeDialog)
					Close(true);
			}
			else
			{
				// The dialog's enumerator is stored here, not started. It runs later, either
				// directly or as the return value of the AnimaChangeConfirm callback.
				var dialog = ConfirmDialogManager.Instance.ShowDialog(
					string.Empty,
					"AnimaSetConfirm",
					"yes",
					"no",
					() => {
						if(closeDialog)
							Close(true);
						// Reloads the status summary dialog, if one is open, after the battle
						// commands change.
						Action OnChangeCommand = delegate {
							StatusSummaryDialogController statusSummaryDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StatusSummaryDialog) as StatusSummaryDialogController;
							if(statusSummaryDialog != null)
							{
								statusSummaryDialog.Reload(statusSummaryDialog.request, true);
								statusSummaryDialog.StatusChanged();
							}
						};
						return Global.SceneManager.ShowDialog(SceneManager.Prefabs.BattleCommandDialog, ControllerRequest.Create("OnChangeCommand", OnChangeCommand));
					}, 
					() => closeDialog ? CloseAsync() : new ArrayList().GetEnumerator());
				// With no anima skills before, the save runs first and the set dialog follows.
				// Otherwise the AnimaChangeConfirm callback starts the save and hands back the set
				// dialog to run next.
				if(beforeSkills == null)
				{
					yield return CoroutineWrapper.BeginCoroutine(CallAPI());
					yield return CoroutineWrapper.BeginCoroutine(dialog);
				}
				else
					CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
						string.Empty,
						"AnimaChangeConfirm",
						"ok",
						"Cancel",
						() => {
							CoroutineWrapper.BeginCoroutine(CallAPI());
							return dialog;
						}));
			}
		}

		/// <summary>
		/// Returns true when the user's cost limit is at least the equipment's summed cost. With a
		/// limit of 100, a sum of 100 gives true and 101 gives false. Callers treat false as over
		/// the limit.
		/// </summary>
		bool IsCostOver()
		{
			
			int pointEquipmentCost = this.equipmentStatus.GetCost();
			return Global.UserService.OwnUser.privacyData.cost >= pointEquipmentCost;
		}

		/// <summary>
		/// Reports unsaved changes by comparing JSON strings: the equipment map against the job's
		/// saved equipment, and a dress map built from the slots against the job's saved dress. Any
		/// pending stealth entry also counts as a change.
		/// </summary>
		bool ChangeEquip()
		{
			//new
			var equipStr = JsonWriter.Serialize (equipmentStatus.artifacts);
			//current
			var currentEquipStr = JsonWriter.Serialize (Global.UserService.OwnUser.CurrentJob.equipment.artifacts);

			//new
			Dictionary<string, Artifact> newDress = new Dictionary<string, Artifact> ();
			foreach (var container in containers) {
				if(container.GetArtifact(true) == null)
					continue;
				
				newDress.Add (container.position.ToString (), container.GetArtifact(true));
			}
			var dressStr = JsonWriter.Serialize (newDress);
			//current
			var currentDressStr = JsonWriter.Serialize (Global.UserService.OwnUser.CurrentJob.dress.artifacts);

			return  equipStr != currentEquipStr || equipmentStatus.stealth.Count > 0 ||  dressStr != currentDressStr;
		}	

		#region EquipmentEvolveListDialog
		/// <summary>
		/// Fills the slots with the recommended set from all owned artifacts. initDress is left
		/// false, so each slot's dress layer is not reloaded from the job. When nothing is
		/// recommended, only a message is shown.
		/// </summary>
		public IEnumerator RecommendEquip ()
		{
			// ArtifactEquipInfo配列を取得
			var equipInfos = Global.ArtifactService.artifacts.Select(a => new ArtifactEquipInfo(a));
			// データから最適な組み合わせを算出
			var artifactIds = UserModelUtility.RecommendEquip(equipInfos.ToArray(), Global.UserService.OwnUser, Global.ArtifactService.stealthEquipLimitNum);
			if (artifactIds.Length > 0)
			{
				// 装備情報を更新
				this.equipmentStatus = new EquipmentStatus();
				// Each recommended id is mapped to its owned Artifact and grouped into the
				// position-keyed map that InitDragDropContainer expects.
				Dictionary<string, Artifact> equips = artifactIds.Select(artifactId => Global.ArtifactService.artifacts.First(a => a.artifactId == artifactId)).ToStatusEquipments();
				yield return this.InitDragDropContainer(equips);
			}
			else
			{
				// 推奨装備がない場合はメッセージ表示
				yield return SySingleton<ConfirmDialogManager>.Instance.ShowDialog(Localization.Get("NoRecommendEquipment"), Localization.Get("Ok"));
				yield break;
			}
		}
		
		public void OnClickEvolveListButton ()
		{

			ControllerRequest request = new ControllerRequest ();
			request.Set ("equipmentDialogController", this);
			CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentEvolveListDialog, request));
		}
		#endregion

		#region EquipmentPackageSaleDialog
		/// <summary>
		/// Reuses the evolve list prefab; the SellDialog flag switches it to selling.
		/// </summary>
		public void OnClickPackageSaleButton ()
		{		
			
			ControllerRequest request = ControllerRequest.Create (
				"SellDialog", true,
				"equipmentDialogController", this);
			CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (SceneManager.Prefabs.EquipmentEvolveListDialog, request));
		}
		#endregion

		#region EquipmentPackageSynthesizeDialog
		/// <summary>
		/// Opens the package synthesize dialog with the IsRune flag and this controller.
		/// </summary>
		public void OnClickLumpRuneButton ()
		{		
			
			ControllerRequest request = ControllerRequest.Create (
				"IsRune", true,
				"controller", this);
			CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (SceneManager.Prefabs.EquipmentPackageSynthesizeDialog, request));
		}
		#endregion

		#region StealthButton
		/// <summary>
		/// Toggles the pending stealth of the equipment artifact in the button's slot. An existing
		/// pending entry is removed; otherwise the flipped value is recorded and the artifact's
		/// flag is flipped. The label turns white when hidden and orange otherwise, and the preview
		/// and save button are refreshed.
		/// </summary>
		public IEnumerator OnStealthButton (GameObject gameObject)
		{
			EquipmentDragDropContainer container = gameObject.GetComponentInParent<EquipmentDragDropContainer> ();
			if (equipmentStatus.stealth.ContainsKey(container.GetArtifact(false).artifactId))
				equipmentStatus.stealth.Remove(container.GetArtifact(false).artifactId);
			else
			{
				equipmentStatus.stealth.Add(container.GetArtifact(false).artifactId, !container.GetArtifact(false).stealth);
				container.GetArtifact(false).stealth = !container.GetArtifact(false).stealth;
			}

			TextView textView = gameObject.GetComponentInChildren<TextView> ();
			TextViewSetting.FontColor color = container.GetArtifact(false).stealth ? TextViewSetting.FontColor.White : TextViewSetting.FontColor.Orange;
			textView.SetTextColor(color);

			yield return CoroutineWrapper.BeginCoroutine (UpdateEquip ());
			this.saveButton.buttonEnabledStatus = ChangeEquip ();
		}
		#endregion

		/// <summary>
		/// Hides the preview and snapshots every slot's dress layer into a separate status. It then
		/// opens the equipment set dialog with the current equipment, that snapshot and
		/// OnCloseSetDialog as its close callback.
		/// </summary>
		public void OnClickSetButton()
		{
			avatarRenderTexture.SetActive(false);
			EquipmentStatus tmpStatus = new EquipmentStatus ();

			foreach(var container in containers) {
				tmpStatus.SetArtifact(container.position, container.GetArtifact(true));
			}

			Func<EquipmentStatus, EquipmentStatus, IEnumerator> OnClose = OnCloseSetDialog;
			ControllerRequest request = new ControllerRequest ();
			request.Set ("OnClose", OnClose);
			request.Set ("equipment", this.equipmentStatus);
			request.Set ("dress", tmpStatus);
			CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (SceneManager.Prefabs.EquipmentSet, request));
		}

		/// <summary>
		/// Adopts the chosen equipment and puts the chosen dress on the job only while the slots
		/// are refilled, so InitDragDropContainer reads the new dress. The job's dress is restored
		/// at the end. Dress mode is switched off first when it was on.
		/// </summary>
		public IEnumerator OnCloseSetDialog(EquipmentStatus equips, EquipmentStatus dress)
		{
			this.equipmentStatus = equips;

			var tmpDress = Global.UserService.OwnUser.CurrentJob.dress;
			Global.UserService.OwnUser.CurrentJob.dress = dress;
			if(this.isDressMode)
				yield return CoroutineWrapper.BeginCoroutine(OnDressButton());

			yield return CoroutineWrapper.BeginCoroutine (InitDragDropContainer(equips.artifacts, true));
			yield return CoroutineWrapper.BeginCoroutine (UpdateEquip (), this);

			UpdateArtifacts();
			avatarRenderTexture.SetActive(true);
			Global.UserService.OwnUser.CurrentJob.dress = tmpDress;
		}

		#region DressButton
		/// <summary>
		/// Flips between the equipment and dress layers. Per slot, one frame each, it swaps the
		/// icon to the new layer's artifact or removes it, and updates the button sprite and label.
		/// It then updates the title and dispatcher values, and finally redraws each list view, one
		/// per frame.
		/// </summary>
		public IEnumerator OnDressButton()
		{
			this.isDressMode = !this.isDressMode;

			foreach(var container in this.containers)
			{
				Artifact artifact = container.GetArtifact(this.isDressMode);
				EquipmentIconView icon = container.GetComponentInChildren<EquipmentIconView>();
				if(icon != null)
				{
					// Level badges show only in equipment mode.
					icon.ShowLevel = !this.isDressMode;
					if(artifact != null)
						icon.UpdateWidget(artifact); 
					else
						container.RemoveIcon();
				}

				UIButtonAnimation switchButton = container.GetComponentInChildren<UIButtonAnimation> ();
				if(switchButton != null)
					switchButton.defaultSpriteName = this.isDressMode ? "equip_02" : "select_02";

				TextView after = container.label;
				after.text = Localization.Get(this.isDressMode ? "Dress" : "Equipment");

				switchButton.defaultSprite = switchButton.defaultSpriteName;
				yield return null;
			}

			title.GetComponent<UIButtonAnimation>().defaultSpriteName = this.isDressMode ? "dress_01" : "equip_01";
			Global.SceneManager.CurrentDialog.Dispatcher.Set("Title", Title);
			Global.SceneManager.CurrentDialog.Dispatcher.Notify();

			// IsDress receives the opposite of isDressMode, so it is true in equipment mode.
			Global.SceneManager.CurrentDialog.Dispatcher.Set("IsDress", !this.isDressMode);
			Global.SceneManager.CurrentDialog.Dispatcher.Notify();

			ListViewBase[] views = listView.GetViews();
			for (int i=0; i<views.Length; i++)
			{
				ListViewBase icon = views[i];
				icon.UpdateWidget((Artifact)icon.model); 
				yield return null;
			}
		}
		#endregion

		#region Check Equip
		/// <summary>
		/// In equipment mode the user's job and gender decide. In dress mode a master with no job
		/// ids and any anima are refused. A weapon dress must match the type equipped in its slot;
		/// a mainweapon dress may also match the subweapon's type when the user can dual-wield. An
		/// empty weapon slot counts as type bracelet.
		/// </summary>
		public bool CanEquip(Artifact artifact)
		{
			if(!this.isDressMode)
			{
				int golbalJobId = Global.UserService.OwnUser.job_id;
				int avatarGender = Global.UserService.OwnUser.avatar.gender;
				return artifact.Master.CanEquipByJobId(golbalJobId)
					&& artifact.Master.CanEquipByGender(avatarGender);
			}
			else
			{
				if(artifact.Master.jobIds.Length == 0)
					return false;

				bool isEquip = true;
				MasterArtifact.Type main = MasterArtifact.Type.bracelet;
				MasterArtifact.Type sub = MasterArtifact.Type.bracelet;
				foreach (var container in containers) {
					Artifact equip = container.GetArtifact(false);
					if(equip == null)
						continue;

					if(container.position == MasterArtifact.Position.mainweapon)
						main = equip.Master.type;
					if(container.position == MasterArtifact.Position.subweapon)
						sub = equip.Master.type;
				}

				if(artifact.Master.position == MasterArtifact.Position.mainweapon)
				{
					isEquip = artifact.Master.type == main;
					if(Global.UserService.OwnUser.CanEquipDualWeapon())
						isEquip = isEquip || artifact.Master.type == sub;
				}
				if(artifact.Master.position == MasterArtifact.Position.subweapon)
				{
					isEquip = artifact.Master.type == sub;
				}
				if(artifact.Master.type == MasterArtifact.Type.anima)
					isEquip = false;

				return isEquip;
			}
		}

		/// <summary>
		/// Always false outside dress mode. In dress mode it is true when any slot's dress layer
		/// holds this id.
		/// </summary>
		public bool IsDressed(Artifact artifact)
		{
			if(!this.isDressMode)
				return false;

			EquipmentDragDropContainer container = containers.Find (a => a.GetArtifact (true) != null && a.GetArtifact (true).artifactId == artifact.artifactId);
			return container != null;
		}

		/// <summary>
		/// Called before equipping artifact into a slot. The slot's dress is cleared when it is the
		/// same artifact, or when a weapon's type differs from the dress's type.
		/// </summary>
		public void CheckDress(Artifact artifact, EquipmentDragDropContainer container)
		{
			Artifact dress = container.GetArtifact(true);

			if(dress == null)
				return;

			MasterArtifact.Position position = artifact.Master.position;
			bool isWeapon = position == MasterArtifact.Position.mainweapon || position == MasterArtifact.Position.subweapon;

			if(dress.artifactId == artifact.artifactId 
			   || (isWeapon && artifact.Master.type != dress.Master.type))
				container.SetDress(null, true);
		}
		#endregion

		/// <summary>
		/// Takes a pooled icon parented to the container and scales it to the slot. It names it by
		/// index and draws the artifact without a level badge. The old drag-drop component is
		/// replaced by a new one wired to this controller's handlers, with the list as its parent.
		/// </summary>
		public NGUIUIDragDropItem CreateDragDropItem(Artifact artifact, EquipmentDragDropContainer container, int index = 1)
		{
			GameObject icon = GameObjectCacher.Instance.GetObject (container.gameObject, listView.listPrefab, true);
			icon.transform.localScale = this.containerScale;
			icon.name = "List" + index.ToString("00000000000");
			
			EquipmentIconView iconView = icon.GetComponent<EquipmentIconView>();
			iconView.ResetController();
			iconView.ShowLevel = false;
			iconView.UpdateWidget(artifact);

			UIDragScrollView dragScrollView = icon.GetComponent<UIDragScrollView>();
			if(dragScrollView == null)
				icon.AddComponent<UIDragScrollView>();

			NGUIUIDragDropItem dragDropItem = icon.GetComponent<NGUIUIDragDropItem> ();
			Destroy (dragDropItem);
			dragDropItem = icon.AddComponent<NGUIUIDragDropItem> ();
			dragDropItem.transform.localScale = this.containerScale;
			dragDropItem.restriction = UIDragDropItem.Restriction.None;
			dragDropItem.parent = listView.transform;
			dragDropItem.setAnimation = OnDropSetAnimation;
			dragDropItem.onDragStart = OnDragStart;
			dragDropItem.onDropSuccess = OnDropSuccess;
			dragDropItem.onDropFailure = OnDropFailure;
			dragDropItem.validateSurface = ValidateSurface;

			return dragDropItem;
		}

		/// <summary>
		/// Closing goes through the save flow, so unsaved changes are offered before the dialog
		/// shuts.
		/// </summary>
		void OnClickCloseButton()
		{
			this.SaveEquip(true);
		}

		public void OnClickSaveButton()
		{
			this.SaveEquip(false);
		}

		/// <summary>
		/// Swaps one artifact for a new version, for example after evolving it. When a slot holds
		/// it in the current layer, that slot is updated: in equipment mode the new version is
		/// dropped from the slot when the job or gender can no longer equip it. Otherwise it is
		/// replaced in the list models and the cache at the same index, and its visible view, if
		/// any, is redrawn.
		/// </summary>
		public IEnumerator UpdateArtifact(Artifact artifactOld, Artifact artifactNew)
		{
			var equip_container = this.containers.Find (a => a.GetArtifact (this.isDressMode) != null && a.GetArtifact (this.isDressMode).artifactId == artifactOld.artifactId);
			if (equip_container != null)
			{
				if(this.isDressMode)
				{
					var icon = equip_container.GetCurrentEquipmentIcon(true).GetComponent<EquipmentIconView>();
					icon.UpdateWidget (artifactNew);
					icon.transform.parent = equip_container.transform;
					icon.transform.localScale = this.containerScale;
					equip_container.SetDressArtifact(artifactNew);
					equip_container.SetDress(icon, true);
				}
				else
				{
					this.equipmentStatus.SetArtifact(equip_container.position, artifactNew);
					var canEquip = artifactNew.Master.CanEquipByJobId(Global.UserService.OwnUser.job_id) 
						&& artifactNew.Master.CanEquipByGender(Global.UserService.OwnUser.avatar.gender);
					equip_container.SetArtifact (artifactNew, false);
					if(!canEquip)
						equip_container.SetArtifact (null, true);
				}
				yield return CoroutineWrapper.BeginCoroutine(UpdateEquip(), this);
			}
			else
			{
				int index = this.artifacts.FindIndex (a => a.artifactId == artifactOld.artifactId);
				listView.GetModels() [index] = artifactNew;
				artifacts [index] = artifactNew;
				var find = listView.GetViews ().Where (a => ((Artifact)a.model).artifactId == artifactOld.artifactId);
				if(find.ToList().Count > 0)
				{
					var icon = find.First();
					icon.UpdateWidget(artifactNew);
				}
			}

			if (onChangeEquipment != null)
				onChangeEquipment();

			dispatcher.Notify();
		}

		public IEnumerator UpdateBySell (Artifact artifact)
		{
			return UpdateBySell(new int[] { artifact.artifactId });
		}

		/// <summary>
		/// Removes sold artifacts one id at a time. Equipped ones are cleared from equipmentStatus
		/// by position name and from their slot, and then UpdateEquip rebuilds the preview.
		/// Unequipped ones leave the list models and the cache, and their view slides out and is
		/// destroyed.
		/// </summary>
		public IEnumerator UpdateBySell(IEnumerable<int> artifactIds)
		{
			bool update = false;
			foreach (var artifactId in artifactIds)
			{
				update = false;
				// 装着している場合、それも外す
				foreach (var key in equipmentStatus.artifacts.Keys.Where(key => equipmentStatus.artifacts[key].artifactId == artifactId))
				{
					// Status keys are position names, parsed back into the position enum here.
					equipmentStatus.SetArtifact((MasterArtifact.Position)Enum.Parse(typeof(MasterArtifact.Position), key), null);
					update = true;
				}
				var equip_container = this.containers.Find(a => a.GetArtifact(this.isDressMode) != null && a.GetArtifact(this.isDressMode).artifactId == artifactId);
				if (equip_container != null)
				{
					if (this.isDressMode)
					{
						equip_container.SetDress(null, true);
					}
					else
					{
						equip_container.SetArtifact(null, true);
						// 二刀流解除
						var remainingIcon = equip_container.GetReservedEquipmentIcon(this.isDressMode);
						if (remainingIcon != null)
						{
							equip_container.SetDress(null, true);
							remainingIcon.SetToContainer(equip_container);
						}
						else
						{
							equip_container.SetDress(null, true);
						}
					}
					update = true;
				}

				// update is reset for each id, so only an equipped id rebuilds through
				// UpdateEquip, and the others are removed from the list.
				if (update)
				{
					yield return CoroutineWrapper.BeginCoroutine(UpdateEquip());
				}
				else
				{
					// ListViewから削除
					var artifact = this.artifacts.FirstOrDefault(a => a.artifactId == artifactId);
					var models = listView.GetModels();
					models.Remove(artifact);
					artifacts.Remove(artifact);
					var views = System.Array.FindAll(listView.GetViews(), a => ((Artifact)a.model).artifactId == artifactId);
					if (views.Length > 0)
					{
						// ListView上での存在位置に一時的に移動してアニメーションで非表示化
						var target = views[0];
						// With more than one matching view, the second-to-last match is the one
						// animated.
						if (views.Length > 1)
						{
							target = views[views.Length - 2];
						}
						Action<GameObject, ListViewBase[]> action = (obj, list) =>
						{
							if (list.Length >= 2)
							{
								obj.transform.localPosition = list[list.Length - 2].transform.localPosition + Vector3.right * 200;
							}
						};
						// The view tweens from its current local position by -500 on x, relative,
						// over 0.5 s with no delay, once, and is destroyed at the end. The grid
						// reposition on the next lines triggers it.
						var request = ControllerRequest.Create(
							PositionTweenAnimation.ON_GRID_REPOSITION_END_CALLBACK, ControllerRequest.Create(
								PositionTweenAnimation.GRID_CALLBACK_TWEEN, PositionTweenAnimation.TweenType.Localposition,
								PositionTweenAnimation.GRID_CALLBACK_START_POSITION, PositionTweenAnimation.StartPositionType.Current,
								PositionTweenAnimation.GRID_CALLBACK_CUSTOM_START_POSITION, Vector3.right * 200,
								PositionTweenAnimation.GRID_CALLBACK_END_POSITION, Vector3.right * -500,
								PositionTweenAnimation.GRID_CALLBACK_DURATION, 0.5f,
								PositionTweenAnimation.GRID_CALLBACK_DELAY, 0.0f,
								PositionTweenAnimation.GRID_CALLBACK_DESTROY_OBJECT, true,
								PositionTweenAnimation.GRID_CALLBACK_IS_RELATIVE, true,
								PositionTweenAnimation.GRID_CALLBACK_STYLE, PositionTweenAnimation.StyleType.Once)
							);
						listView.onSetPositionCallback(target.gameObject, request);
						listView.GetComponent<UIGrid>().Reposition();
					}
				}
			}

			if (onChangeEquipment != null)
				onChangeEquipment();

			dispatcher.Notify();
		}

		#region ExpansionButton
		/// <summary>
		/// Opens the expansion flow for artifact slots. The old maximum is kept so the close
		/// callback can report the gain: going from 50 to 60 reports 10, after refreshing the count
		/// label.
		/// </summary>
		public void OnClickExpansion()
		{			
			int currentMaxNum = Global.UserService.OwnUser.privacyData.max_af_num;
			
			DialogController.OnCloseStart onCloseStart = () => {		
				dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
				dispatcher.Notify();
				CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog(
					string.Format(Localization.Get("ExpansionMaxUpMessage"), Global.UserService.OwnUser.privacyData.max_af_num - currentMaxNum),
					"OK"), this
				                                );
			};
			OpenExpansion (ExpansionCostType.artifact, Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num, onCloseStart);
		}
		#endregion

		/// <summary>
		/// Drops the first list child onto the first slot whose position name contains the
		/// artifact's position name, as if the player had dragged it there.
		/// </summary>
		void SetTutorialArtifact()
		{
			Transform icon = this.listView.transform.GetChild (0);
			if (icon == null)
				return;

			Artifact artifact = icon.GetComponent<EquipmentIconView> ().model as Artifact;
			EquipmentDragDropContainer target = this.containers.Find (container => container.position.ToString ().Contains (artifact.Master.position.ToString ()));

			icon.GetComponent<NGUIUIDragDropItem> ().DragDropRelease (target.gameObject);
		}

		/// <summary>
		/// Equips from the list without a drag. Artifacts already in a slot of the current layer,
		/// or without a list icon, are ignored. If the suggested slot does not fit the current
		/// layer, the subweapon slot is used. A two-handed mainweapon empties the subweapon slot,
		/// and a subweapon empties a two-handed mainweapon.
		/// </summary>
		public void EquipArtifact(Artifact artifact)
		{		
			//装備済みの場合は処理を終了する
			if (this.containers.Find(a => a.GetArtifact(this.isDressMode) != null && a.GetArtifact(this.isDressMode).artifactId == artifact.artifactId) != null)
				return;
			
			EquipmentIconView[] icons = listView.GetComponentsInChildren<EquipmentIconView>();
			EquipmentIconView icon = System.Array.Find(icons, a => a.GetArtifact().artifactId == artifact.artifactId);
			if (icon == null)
				return;
			
			EquipmentDragDropContainer target = EquipmentDragDropContainer.GetEquipPosition(artifact.Master, this.containers);
			if(!target.ComparePosition(artifact.Master, this.isDressMode))
				target = this.containers.Find(a => a.position == MasterArtifact.Position.subweapon);
			icon.transform.parent = target.transform;
			icon.transform.localScale = this.containerScale;
			icon.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(icon.gameObject);

			if (artifact.Master.position == MasterArtifact.Position.mainweapon && artifact.Master.IsInBothHands)
			{
				EquipmentDragDropContainer sub = this.containers.Find(a => a.position == MasterArtifact.Position.subweapon);
				InitCurrentEquipmentIcon(sub);
				sub.SetArtifact(null, true);
			}
			else if(artifact.Master.position == MasterArtifact.Position.subweapon)
			{
				var main = this.containers.Find(a => a.position == MasterArtifact.Position.mainweapon).GetArtifact(false);

				if (main != null && main.Master.IsInBothHands)
				{
					EquipmentDragDropContainer mainContainer = this.containers.Find(a => a.position == MasterArtifact.Position.mainweapon);
					InitCurrentEquipmentIcon(mainContainer);
					mainContainer.SetArtifact(null, true);
				}
			}

			// Records whether the slot was empty before placing. Only then is the grid
			// repositioned, because no displaced icon went back to the list.
			bool isDress = target.GetArtifact(this.isDressMode) == null;

			this.InitCurrentEquipmentIcon(target);
			if(this.isDressMode)
				target.SetDress(icon, true);
			else
			{
				// In equipment mode a dress that clashes with the new artifact is cleared before
				// placing it.
				this.CheckDress(artifact, target);
				target.SetArtifact(artifact, true);
			}
			
			listView.Remove (artifact);
			
			
			target.GetCurrentEquipmentIcon(this.isDressMode).GetComponent<EquipmentIconView>().ShowLevel = false;			
			
			if (isDress)
				listView.GetComponent<UIGrid> ().Reposition ();
			
			CoroutineWrapper.BeginCoroutine (UpdateEquip (), this);
			dispatcher.Notify();
		}

		#region SortDialog
		public void OnClickSortButton()
		{
			// UpdateArtifacts runs when the sort dialog starts closing, so the list is rebuilt
			// with the new order or filter.
			DialogController.OnCloseStart OnCloseStart = UpdateArtifacts;
			ControllerRequest request = ControllerRequest.Create(
				"OnClose", OnCloseStart,
				"IsEquipmentDialog", true);
			Global.SceneManager.LoadDialog(this.SortFilter, request);
		}
		#endregion

		/// <summary>
		/// Offers the slot's current icon back to the list through CanShow; the result is not used.
		/// </summary>
		void InitCurrentEquipmentIcon(EquipmentDragDropContainer container)
		{
			if (container.GetCurrentEquipmentIcon(this.isDressMode) != null)
				CanShow (container.GetArtifact(this.isDressMode), container.GetCurrentEquipmentIcon(this.isDressMode).gameObject);
		}

		IEnumerator CloseDialogOnDropFailer(GameObject obj)
		{
			OnDropFailure(obj);
			yield break;
		}

		/// <summary>
		/// False when no world list is loaded, when the id is not in it, or when that world's
		/// status is closed.
		/// </summary>
		bool CanGoWorld(int id)
		{
			if(Global.QuestService.worlds == null)
				return false;
		
			World isFreedWorld = Array.Find(Global.QuestService.worlds, a => a.world_id == id);
			//noneは未開放
			if (isFreedWorld == null || isFreedWorld.status == World.WorldStatusType.closed)
				return false;
			else
				return true;
		}

		/// <summary>
		/// The rune button is enabled when contents are not locked, or when the world with id 6
		/// passes CanGoWorld.
		/// </summary>
		bool CanOpenRuneTab()
		{
			return Global.UserService.OwnUser.privacyData.contents_lock == false || this.CanGoWorld (6);
		}
	}
}
