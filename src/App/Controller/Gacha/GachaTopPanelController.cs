/*
 * Runs the gacha top screen. On load it fetches the gacha list, instantiates the stage prefabs
 * from the "gacha" bundle, refreshes the user and initializes GachaTopController, whose panel then
 * supplies currentGacha. A pay button is routed by pay type either to a confirmation dialog or to
 * the direct path. OnClickGacha requests the lot, refreshes user and gacha data, picks the
 * artifact and runes to animate, and plays the single or plural animation. currentGacha, its
 * payInfos and currentIndex are re-read and rewritten across these steps, and waitChangeTime
 * decides when the page BGM replaces the scene BGM.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using Sy.Util;
using BattleServer.Shared.Logic;
using App.Util;
using App.Model;
using App.Model.Feature;
using App.View.Common;
using App.View.Gacha;
using App.Model.Master;
using App.Model.Artifact;
using App.View.Common.Button;
using Object = UnityEngine.Object;

namespace App.Controller.Gacha
{
	using Item = App.Model.Master.Item;
	using Gacha = App.Model.Feature.Gacha;

	public class GachaTopPanelController : PanelController
	{
		[SerializeField]
		TweenPageCtrl pageCtrl;
		[SerializeField]
		ScrollView scrollView;
		[SerializeField]
		UIPanel panel;
		[SerializeField]
		UIPanel panelCommon;
		[SerializeField]
		UIPanel panelBackground;
		[SerializeField]
		GameObject tickets;
		[SerializeField]
		GameObject payOrbObj;
		[SerializeField]
		TextView payOrb;
		[SerializeField]
		UIScrollPageIndexView pageIndexView;
		[SerializeField]
		GameObject parentGachaStage;
		[SerializeField]
		ScrollView bttonListView;
		[SerializeField]
		private GameObject tutorialPivot;
		[SerializeField]
		private GameObject tutorialMyRoom;

		/// <summary>
		/// Indexed by payInfos.Length - 1 in OnPageChanged, so only one to three pay options have
		/// an x offset; for example, two options give -110.
		/// </summary>
		float[] gachaButtonPositions = new float[]{0.0f, -110.0f, -255.0f};

		private GachaTopController gachaTopController;
		public GachaTopController GachaTopController { get { return gachaTopController; } }

		private Camera nguiCamera;

        private Camera uguiCamera;

		GameObject gachaTop;

		bool isStartdashGacha;

		GameObject onceGacha;
		GameObject pluralGacha;

		UITexture background;

		GachaAnimationView gachaAnimationView;

		List<App.Model.Artifact.Artifact> artifacts;
		int pageIndex;

		private UISprite _gachaTicketImage;
		/// <summary>
		/// Lazily caches the first UISprite found under tickets on first access.
		/// </summary>
		private UISprite gachaTicketImage
		{
			get{
				
				if ( null == _gachaTicketImage ){
					_gachaTicketImage = tickets.GetComponentInChildren<UISprite>();
				}
				
				return _gachaTicketImage;
			}
		}

		/// <summary>
		/// Set while an insufficient-balance dialog is up and cleared by its cancel callback or by
		/// ShowShopDialog, so OnClickOrbButton does not stack a second dialog.
		/// </summary>
		private bool errorDialogIsShow = false;

		private TextView _gachaTicketLabel;
		private TextView gachaTicketLabel
		{
			get{
				
				if ( null == _gachaTicketLabel ){
					_gachaTicketLabel = tickets.GetComponentInChildren<TextView>();
				}
				
				return _gachaTicketLabel;
			}
		}

        /// <summary>
        /// Results of the most recent lot, copied from GachaService after RequestLot.
        /// </summary>
        BonusContent[] results;

		/// <summary>
		/// GachaBGM waits until this time. Its default is DateTime.MinValue, so the GachaBGM
		/// started in OnLoad switches at once. OnClickGacha pushes it 7 seconds ahead, and
		/// ShowPanelCommon resets it to now to end a pending wait.
		/// </summary>
		DateTime waitChangeTime;

		public override IEnumerator Start(){

			// The "Gacha" icon atlas list is loaded before base.Start, and its completion callback
			// does nothing.
			yield return IconAtlasList.LoadAtlasList("Gacha", ( IconAtlasList ia ) => {} );

			yield return base.Start();
		}


		/// <summary>
		/// Order matters here: gachaTop is only assigned inside LoadGachaStage's load callback, so
		/// GetComponent below needs that coroutine to have finished. Missing "gachaId" or
		/// "bannerId" keys fall back to 0.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			isStartdashGacha = ( request.Has("isStartdashGacha") && request.Get<bool>("isStartdashGacha") );
			if ( null == nguiCamera ){
				nguiCamera = GetComponentInChildren<Camera>();
			}

			int gachaId = 0;
			if ( request.Has( "gachaId" ) ){
				gachaId = request.Get<int>("gachaId");
			}

			int bannerId = 0;
			if ( request.Has("bannerId") ){
				bannerId = request.Get<int>("bannerId");
			}

			yield return CoroutineWrapper.BeginCoroutine( UpdataGacha( bannerId ), this );
            // Not awaited; the BGM switch runs alongside the rest of loading.
            CoroutineWrapper.BeginCoroutine(GachaBGM(), null);

			yield return CoroutineWrapper.BeginCoroutine( LoadGachaStage(), this );

			// gachaTopController is still null on this first call, so UpdataUser skips the header
			// update.
			yield return CoroutineWrapper.BeginCoroutine( UpdataUser(), this );

			gachaTopController = gachaTop.GetComponent<GachaTopController>();
			gachaTopController.Initialize(gachaId);
			currentGacha = gachaTopController.GachaPanelController.GachaContent;

            if (TutorialManager.Instance.IsTutorialRunning)
            {
                this.SetTutorialPivot();
            }
		}

        /// <summary>
        /// Maps uGUI button positions to NGUI world space through viewport coordinates, so the
        /// tutorial pivots sit over the single-draw and back buttons. It also disables the top's
        /// GraphicRaycaster so the uGUI buttons stop taking clicks.
        /// </summary>
        private void SetTutorialPivot()
        {
            if (this.uguiCamera == null)
            {
                this.uguiCamera = this.gachaTop.GetComponentInChildren<Camera>();
            }
            
            var buttonSingleObject = this.gachaTopController.GachaPanelController.ButtonSingle;
            var returnObject = this.gachaTopController.ButtonBack;
            this.gachaTopController.GetComponent<GraphicRaycaster>().enabled = false;
            
            var viewport = this.uguiCamera.WorldToViewportPoint(buttonSingleObject.transform.position);
            var ngui = this.nguiCamera.ViewportToWorldPoint(viewport);
            this.tutorialPivot.transform.position = ngui;
            
            viewport = this.uguiCamera.WorldToViewportPoint(returnObject.transform.position);
            ngui = this.nguiCamera.ViewportToWorldPoint(viewport);
            this.tutorialMyRoom.transform.position = ngui;
        }

		/// <summary>
		/// Instantiates three prefabs under parentGachaStage: the top, the single-draw stage and
		/// the plural-draw stage. The two draw stages start inactive until a draw selects one.
		/// </summary>
		IEnumerator LoadGachaStage()
		{
			string path = "gacha";

			SyResources.LoadRequest( path, false, ( SyResources.Handle handle ) => {

				gachaTop = Instantiate( handle.GetObject<GameObject>( "gacha_top", true ) ) as GameObject;
				gachaTop.name = "GachaTop";
				gachaTop.transform.parent = parentGachaStage.transform;
                if (TutorialManager.Instance.IsTutorialRunning)
                {
                    gachaTop.GetComponent<GraphicRaycaster>().enabled = false;
                }

				onceGacha = Instantiate( handle.GetObject<GameObject>( "gacha", true ) ) as GameObject;
				onceGacha.name = "Gacha";
				onceGacha.transform.parent = parentGachaStage.transform;
				onceGacha.SetActive( false );

				pluralGacha = Instantiate( handle.GetObject<GameObject>( "gacha_plural", true ) ) as GameObject;
				pluralGacha.name = "Gacha_plural";
				pluralGacha.transform.parent = parentGachaStage.transform;
				pluralGacha.SetActive( false );
			});

			// Waits for the resource loader to finish, so the fields set in the callback are
			// usable once this coroutine ends.
			yield return CoroutineWrapper.BeginCoroutine( SyResources.WaitForLoadEnd(), this );
		}
		
		/// <summary>
		/// Falls back to onceGacha's view only when none is cached; after a plural draw,
		/// OnClickGacha has cached the plural view and this returns that one.
		/// </summary>
		public GachaAnimationView GetGachaAnimationView()
		{
			if (gachaAnimationView == null)
			{
				gachaAnimationView = onceGacha.GetComponent<GachaAnimationView>();
			}

			return gachaAnimationView;
		}

		public Gacha currentGacha { get; set; }

		/// <summary>
		/// Hides the ticket display when currentGacha has no ticket pay option; otherwise shows the
		/// ticket sprite and its stock count.
		/// </summary>
		public void SetTickets()
		{
			var payInfo = Array.Find( currentGacha.payInfos, (PayInfo a) => a.type == Gacha.PayType.ticket );

			if ( null == payInfo ){
				tickets.SetActive( false );
				return;
			}

			var atlas = new Item().GetAtlas( currentGacha.ticketImage );

			tickets.SetActive( true );
			gachaTicketImage.atlas = atlas;
			gachaTicketImage.spriteName = currentGacha.ticketImage;
			gachaTicketLabel.text = string.Format(Localization.Get("GachaTicketsLabel"), payInfo.stockAmount);
		}
		public void SetPayOrb()
		{
			var payInfo = Array.Find( currentGacha.payInfos, (PayInfo a) => a.type == Gacha.PayType.pay_orb );

			if ( null == payInfo ){
				payOrbObj.SetActive( false );
				return;
			}

			payOrbObj.SetActive( true );
			payOrb.text = payInfo.stockAmount.ToString();
		}

		/// <summary>
		/// The button list is cleared with null and then rebuilt from payInfos, after oncemore is
		/// reset on every entry. The list parent's x comes from gachaButtonPositions. Mask swapping
		/// is skipped if either the previous or new index falls outside the scroll views.
		/// </summary>
		public void OnPageChanged( int index )
		{
			var preIndex = pageIndex;

			pageIndex = index;

			SyAudio.PlaySE("sys_balloon");

			Gacha gacha = currentGacha;

			bttonListView.UpdateView( null, false, 0 );

			foreach ( PayInfo payInfo in gacha.payInfos ){
				payInfo.oncemore = false;
			}

			bttonListView.UpdateView ( gacha.payInfos, false, 0 );


			Transform bt = bttonListView.transform.parent.transform;

			bt.localPosition = new Vector3( gachaButtonPositions[ gacha.payInfos.Length - 1 ], bt.localPosition.y, 0.0f );

			SetTickets();
			SetPayOrb();

			var views = scrollView.GetViews();
			if (preIndex < 0 || pageIndex < 0 || preIndex >= views.Length || pageIndex >= views.Length) {
				return;
			}
			(views[preIndex] as GachaListChildView).SetMask(true);
			(views[pageIndex] as GachaListChildView).SetMask(false);
		}

		/// <summary>
		/// Paging is ignored while a dialog is loading; GotoNextPage applies the same guard.
		/// </summary>
		public void GotoPrevPage()
		{
			if (Global.SceneManager.dialogLoading)
			{
				return;
			}
			
			pageCtrl.gotoPage( pageCtrl.pageIndex - 1 );
		}
		
		public void GotoNextPage()
		{
			if (Global.SceneManager.dialogLoading)
			{
				return;
			}
			pageCtrl.gotoPage( pageCtrl.pageIndex + 1 );
		}

		/// <summary>
		/// Checks only currentGacha.payInfo, not the individual entries of payInfos.
		/// </summary>
		public bool CanGacha()
		{
			return currentGacha.payInfo.needAmount <= currentGacha.payInfo.stockAmount;
		}

		/// <summary>
		/// orb goes to OnClickOrbButton, direct goes straight to the panel controller, and any
		/// other type (ticket, pay_orb) goes to OnClickOtherButton. The coroutines are started with
		/// a null owner.
		/// </summary>
		public void OnClickGachaButton(GameObject obj)
		{
			GachaButtonView buttonView = obj.GetComponent<GachaButtonView>();

			if( buttonView.payInfo.type == Gacha.PayType.orb )
			{
                CoroutineWrapper.BeginCoroutine(OnClickOrbButton(buttonView.payInfo ), null);
			}
			else if (buttonView.payInfo.type == Gacha.PayType.direct)
			{
                this.GachaTopController.GachaPanelController.OnClickDirectGachaButton();
			}
			else{
                CoroutineWrapper.BeginCoroutine(OnClickOtherButton(buttonView.payInfo ), null);
			}
		}

		/// <summary>
		/// Ignored while the page tween runs or a confirmation dialog is already open. When stock
		/// is below need, an error dialog offers the shop on OK, and its cancel clears
		/// errorDialogIsShow; otherwise the orb confirmation dialog opens.
		/// </summary>
		public IEnumerator OnClickOrbButton(PayInfo payInfo)
		{
            if (pageCtrl.isRunning)
			{
                yield break;
            }
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.OrbGachaConfirmDialog)) {
			    yield break;
			}

			if( payInfo.needAmount > payInfo.stockAmount )
			{

				if (errorDialogIsShow)
				{
					yield break;
				}
				
				errorDialogIsShow = true;

                yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("gacha_noorb_error_title", "gacha_noorb_error", "OK", "Cancel", ()=>ShowShopDialog(), ()=> { errorDialogIsShow = false; return new ArrayList().GetEnumerator();}), this );
                yield break;
            }

            gachaTopController.GachaPanelController.ShowOrbGachaConfirmDialog( currentGacha.title, payInfo );
        }

		/// <summary>
		/// Unlike the orb path, errorDialogIsShow is set here but not checked first. pay_orb
		/// shortages get the shop option, while other types get an OK-only message whose callback
		/// clears the flag.
		/// </summary>
		public IEnumerator OnClickOtherButton(PayInfo payInfo)
		{
            if (pageCtrl.isRunning)
			{
                yield break;
            }
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.OrbGachaConfirmDialog)) {
			    yield break;
			}

			if( payInfo.needAmount > payInfo.stockAmount )
			{
				errorDialogIsShow = true;
                if (payInfo.type == Gacha.PayType.pay_orb)
                {
                    yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("gacha_nopayorb_error_title", "gacha_nopayorb_error", "OK", "Cancel", () => ShowShopDialog(), () => { errorDialogIsShow = false; return new ArrayList().GetEnumerator(); }), this);
                }
                else
                {
                    yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("gacha_noticket_error", "OK", () => { errorDialogIsShow = false; return new ArrayList().GetEnumerator(); }), this);
                }
                yield break;
			}
			gachaTopController.GachaPanelController.ShowOrbGachaConfirmDialog( currentGacha.title, payInfo );
		}

		/// <summary>
		/// The close callback is passed to the shop dialog so that closing it refreshes user and
		/// gacha data through OnCloseShopDialog.
		/// </summary>
		public IEnumerator ShowShopDialog()
		{
			errorDialogIsShow = false;
			DialogController.OnCloseStart closeEvent = new DialogController.OnCloseStart(OnCloseShopDialogEvent);
			var request = ControllerRequest.Create( "closeEvent", closeEvent );
			yield return CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.ShopDialog, request, true ) );
		}

		public void OnCloseShopDialogEvent()
		{
			CoroutineWrapper.BeginCoroutine( OnCloseShopDialog(), this );
		}

		public IEnumerator OnCloseShopDialog(){

			// The id and previous pay option are captured before the refresh, because UpdataGacha
			// replaces the gacha objects. currentGacha is then re-found by id.
			int id = currentGacha.id;
			int lotIndex = currentGacha.currentIndex;
			PayInfo lastPayInfo = currentGacha.payInfos[lotIndex];
			yield return CoroutineWrapper.BeginCoroutine( UpdataUser(), this );
			yield return CoroutineWrapper.BeginCoroutine( UpdataGacha( 0 ), this );
			currentGacha = Array.Find( Global.GachaService.gachas, ( Gacha a ) => a.id == id );
			gachaTopController.GachaPanelController.ReloadGacha();
			if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.GachaResultDialog))
			{
				var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GachaResultDialog) as GachaResultDialogController;
				PayInfo info;
				// When a result dialog is open, the old pay option is mapped onto the new list so
				// its button matches. A direct option maps to the first entry; any other type maps
				// to the entry with the same count and type.
				if (lastPayInfo.type == Gacha.PayType.direct)
				{
					info = currentGacha.payInfos[0];
				}
				else
				{
					info = Array.Find(currentGacha.payInfos, ( PayInfo a ) => ((a.count == lastPayInfo.count) && (a.type == lastPayInfo.type) ));
				}

				currentGacha.currentIndex = Array.IndexOf(currentGacha.payInfos, info);
				dialog.UpdateGachaButton(info);
			}
		}
		
		/// <summary>
		/// Pushes the refreshed user, job exp bar and need-exp text to the dispatcher; the text
		/// reads "MAX" at max level. It then waits for the async notify.
		/// </summary>
		public IEnumerator UpdataUser()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
			Global.UserService.SetOrbPushTags();

			App.Model.User user = Global.UserService.OwnUser;

			dispatcher.Set("user", user);
			dispatcher.Set("expBar", user.CurrentJob.CalculateJobExpBar());
			dispatcher.Set("needExp", user.CurrentJob.isMaxLevel ? "MAX" : string.Format(Localization.Get("NeedExpLabel"), user.CurrentJob.NeedExp()));

			if (gachaTopController != null)
			{
				gachaTopController.UpdateHeader();
			}

			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), this);
		}

		public IEnumerator UpdataGacha( int bannerId = 0 )
		{
			yield return CoroutineWrapper.BeginCoroutine( Global.GachaService.RequestList(bannerId), this );
		}

		public void GachaPanelHidden()
		{
			NGUITools.SetActive(panel.gameObject, false);
			NGUITools.SetActive(panelCommon.gameObject, false);
		}

		public void GachaBackgroundHidden()
		{
			NGUITools.SetActive( panelBackground.gameObject, false );
		}

		/// <summary>
		/// Yields a single frame after handing off to the top controller.
		/// </summary>
		public IEnumerator OnClickTutorialGacha()
		{
            this.GachaTopController.OnClickTutorialGacha();

			yield return 0;
		}

		public IEnumerator OnClickGacha( PayInfo payInfo )
		{
			// panelCommon is hidden during a draw and shown again by ShowPanelCommon, so this
			// drops requests made while it is hidden.
			if (!this.panelCommon.gameObject.activeSelf)
			{
				yield break;
			}

            var rayCaster = this.GachaTopController.GetComponent<GraphicRaycaster>();

            if (!TutorialManager.Instance.IsTutorialRunning)
            {
                rayCaster.enabled = false;
            }

            // With the confirmation dialog still active, it waits one frame before continuing.
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.OrbGachaConfirmDialog))
			{
				yield return 0;
			}

			// Fades out and disables uGUI input and every list button before the draw starts.
			CameraMask.FadeOut(0.1f);

			gachaTopController.GetComponent<GraphicRaycaster>().enabled = false;
			foreach (var button in bttonListView.GetComponentsInChildren<ButtonBase>())
			{
				button.buttonEnabled = false;
			}
			NGUITools.SetActive( panelBackground.gameObject, true );

			// The index is taken before the refresh replaces payInfos, and it is later used to
			// read the new stock and set currentIndex. A count of 1 selects the single-draw stage;
			// any other count selects the plural one.
			int lotIndex = Array.FindIndex( currentGacha.payInfos, ( PayInfo a ) => (a.type == payInfo.type && a.count == payInfo.count));
			gachaAnimationView = (payInfo.count == 1 ? onceGacha : pluralGacha).GetComponent<GachaAnimationView>();
			GachaPanelHidden();

			// A result dialog left from a previous draw is skipped first.
			if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.GachaResultDialog))
			{
				yield return CoroutineWrapper.BeginCoroutine(GetGachaAnimationView().OnSkippedGachaResult());
			}

			DialogBackGroundClear();

			// With an empty artifact cache, the list is fetched before the lot. This gives
			// OfferwallUpdate a baseline, so only the drawn artifacts count as new.
			if( UserArtifactCacher.Instance().GetAll().Count == 0 )
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), null);
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
            }

			// ガチャ失敗時のコールバックを登録
			AppInitialize.OnErrorButton = RequestLotError;
			yield return CoroutineWrapper.BeginCoroutine(Global.GachaService.RequestLot(currentGacha.id, payInfo.type, payInfo.count), this);

			// Cleared after the request so later errors elsewhere do not run RequestLotError.
			AppInitialize.OnErrorButton = null;

			results = Global.GachaService.results;

			yield return CoroutineWrapper.BeginCoroutine( UpdataUser(), this );

			// Captured before the refresh, so it can detect a step-up gacha that stops being
			// step-up after this draw.
			bool isStepGacha = currentGacha.IsStepupGacha;
			
			// Outside the tutorial, the gacha list is refetched. gachaTop is briefly activated for
			// ReloadGacha and then restored to its previous state.
			if (!TutorialManager.Instance.IsTutorialRunning)
			{
				yield return CoroutineWrapper.BeginCoroutine(UpdataGacha(), this);
				bool gachaTopActive = gachaTopController.gameObject.activeSelf;
				if (!gachaTopActive)
				{
					gachaTopController.gameObject.SetActive(true);
				}
				gachaTopController.GachaPanelController.ReloadGacha();
				gachaTopController.gameObject.SetActive(gachaTopActive);
				currentGacha = gachaTopController.GachaPanelController.GachaContent;
			}

			if (currentGacha.payInfos[lotIndex].type == Gacha.PayType.ticket){
				gachaTicketLabel.text = string.Format(Localization.Get("GachaTicketsLabel"), currentGacha.payInfos[lotIndex].stockAmount);
			}

            App.Model.Master.Artifact artifact = null;
			App.Model.Master.Rune[] runes = null;
			// A single draw animates results[0]. A multi draw animates the highest-rarity result,
			// and ties keep the earlier one; for rarities 3, 5, 5, 4 it picks the first 5. The
			// runes always come from the chosen result, and bonusContents is dispatched only for
			// multi draws.
			if( payInfo.count == 1 ) 
			{
				artifact = ArtifactCacher.Instance().FindFromID( results[0].id );
				runes = GetBonusContentRunes(results[0]);
				dispatcher.Set("bonusContents", null);
			} 
			else {
				App.Model.Master.Artifact targetArtifact = null;
				foreach (BonusContent content in results)
				{
					App.Model.Master.Artifact resultArtifact = ArtifactCacher.Instance().FindFromID(content.id);
					if (targetArtifact == null || resultArtifact.rarity > targetArtifact.rarity) {
						targetArtifact = resultArtifact;
						runes = GetBonusContentRunes(content);
					}
				}
				artifact = targetArtifact;
				dispatcher.Set("bonusContents", results);
			}

			// Runs in the background and is not awaited.
			CoroutineWrapper.BeginCoroutine(OfferwallUpdate(), null);

			currentGacha.currentIndex = lotIndex;
			// When a step-up gacha ends, the selection moves to the first pay option with count
			// above 1.
			if (isStepGacha && !currentGacha.IsStepupGacha)
			{
				currentGacha.currentIndex = Array.FindIndex(currentGacha.payInfos, (PayInfo a) => a.count > 1);
			}
			int gender = Global.UserService.OwnUser.avatar.gender;
			// Any animation still playing is stopped, and the dialog background depth is swapped
			// before the new play starts.
			if (gachaAnimationView != null && gachaAnimationView.isPlaying)
			{
				gachaAnimationView.Stop();

				Global.SceneManager.SwapDialogBackgroundDepth();
			}

			gachaAnimationView.Play(artifact, runes, gender);
	
			NGUITools.SetActive( panelBackground.gameObject, false );

			dispatcher.Notify();

			// Waits 0.8 s, then polls each frame until the animation reports IsShowReady before
			// fading in.
			yield return new WaitForSeconds(0.8f);

			while( false == gachaAnimationView.IsShowReady )
			{
				yield return 0;
			}
			CameraMask.FadeIn(0.1f);

            if (!TutorialManager.Instance.IsTutorialRunning)
            {
                rayCaster.enabled = true;
            }

			// If panelCommon is visible again, nothing more happens. Otherwise the top is hidden,
			// the scene BGM plays, and the page BGM returns after 7 s.
			if (panelCommon.gameObject.activeSelf)
			{
				yield break;
			}

            gachaTop.SetActive(false);

			SyAudio.PlayBGM("gacha_scene", true);
			waitChangeTime = System.DateTime.Now.AddSeconds(7);
            CoroutineWrapper.BeginCoroutine(GachaBGM(), null);
		}

		/// <summary>
		/// Maps each addContents id to its rune master in the same order; empty addContents yields
		/// an empty array.
		/// </summary>
		private App.Model.Master.Rune[] GetBonusContentRunes(BonusContent bonusContent)
		{
			int len = bonusContent.addContents.Length;
			App.Model.Master.Rune[] runes = new App.Model.Master.Rune[len];
			for (int i = 0 ; i < len ; i++) {
				runes[i] = RuneCacher.Instance().FindFromID(bonusContent.addContents[i].id);
			}
			return runes;
		}

		/// <summary>
		/// Registered as the lot error callback. It undoes the draw's lockout by fading in, showing
		/// panelCommon and re-enabling uGUI input.
		/// </summary>
		private IEnumerator RequestLotError()
		{
			CameraMask.FadeIn( 0.1f );
			ShowPanelCommon();
			GraphicRaycaster rayCaster = GachaTopController.GetComponent<GraphicRaycaster>();
			rayCaster.enabled = true;
			yield break;
		}

        /// <summary>
        /// Polls once per frame until waitChangeTime passes, then plays the page BGM.
        /// </summary>
        private IEnumerator GachaBGM()
        {
            while (System.DateTime.Now < this.waitChangeTime)
            {
                yield return 0;
            }

            SyAudio.PlayBGM("gacha_page", true);
        }

		public void ShowPanelCommon()
		{
			waitChangeTime = System.DateTime.Now;
			NGUITools.SetActive(panelCommon.gameObject, true);
		}

		/// <summary>
		/// ガチャ毎の演出でTop画面をいじっても一番上に表示されるようにする為
		/// </summary>
		private void DialogBackGroundClear()
		{
			while (Global.SceneManager.DialogBackGroundCount > 0)
			{
				Global.SceneManager.SwapDialogBackgroundDepth();
			}
		}

		/// <summary>
		/// Reactivates gachaTop, which OnClickGacha hid at the end of a draw, before skipping.
		/// </summary>
		public void OnSkippedGachaResult()
		{
			gachaTop.SetActive(true);
			CoroutineWrapper.BeginCoroutine(SkippedGachaResult(), null);
		}
		
		/// <summary>
		/// Stops whichever animation view the last draw cached.
		/// </summary>
		public IEnumerator SkippedGachaResult()
		{
			if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.GachaResultDialog))
			{
				yield return CoroutineWrapper.BeginCoroutine(GetGachaAnimationView().OnSkippedGachaResult());
			}
			DialogBackGroundClear();
			gachaAnimationView.Stop();
		}

		public void ReturnOnClick()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel), null);
		}

        public void ShowWebviewTokusho()
        {
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, ControllerRequest.Create("url", "law/tokusho"), true), this);
        }

		/// <summary>
		/// Ignored while the first list button is disabled, as it is during a draw. Only the page
		/// whose gachaId matches currentGacha opens its web view.
		/// </summary>
		public void ShowGachaWebView(GameObject child)
		{
			if (!bttonListView.GetComponentInChildren<ButtonBase>().buttonEnabled)
			{
				return;
			}
			var item = child.GetComponent<GachaListChildView>();
			if (currentGacha.id != item.gachaId)
			{
				return;
			}
			
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, ControllerRequest.Create("url", "feature/index/" + item.gachaId), true), this);
		}

		public override IEnumerator OnUnload()
		{
			this.gachaTopController.Unload();
			SySingleton<SyResourcesSlot>.Instance.Gacha.Destroy();
			CameraMask.AvatarLoadEnd();
			yield return base.OnUnload();
		}

		/// <summary>
		/// Snapshots the cached artifacts, refetches, and treats those with an unseen artifactId as
		/// new. New artifacts that can evolve, have rarity 4 and have canEvolve false add their
		/// master id to OfferwallService.artifactIds.
		/// </summary>
		IEnumerator OfferwallUpdate()
		{
			List<Model.Artifact.Artifact> oldArtifacts = new List<Model.Artifact.Artifact>();
			UserArtifactCacher.Instance().GetAll().ForEach(delegate (Model.Artifact.Artifact a)
			{
				oldArtifacts.Add(a);
			});

			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), null);
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

			List<Model.Artifact.Artifact> artifacts = UserArtifactCacher.Instance().GetAll().FindAll(delegate (Model.Artifact.Artifact child)
			{
				return !oldArtifacts.Exists( delegate(Model.Artifact.Artifact a) {
					return a.artifactId == child.artifactId;
				});
			});
			
			foreach (Model.Artifact.Artifact artifact in artifacts)
			{
				if (artifact.Master.IsEvolve && artifact.Master.rarity == 4 && artifact.canEvolve == false)
				{
					Global.OfferwallService.artifactIds.Add(artifact.artifactMasterId);
				}
			}
		}
	}
}
