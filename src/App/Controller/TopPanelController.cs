/*
 * Drives the title panel. Awake freezes every animator under the parent, and OnLoad prepares
 * resources, localization and dispatcher values before starting PlayAnimation. PlayAnimation
 * unfreezes the animators, unlocks touch and fades the panel in after a delay. ShowImmediately
 * skips ahead by jumping the animators forward and shortening the fade. Go authorizes and
 * initializes the app if needed, then loads either the quest top panel or character creation; the
 * support and transfer dialogs open except while a dialog is loading.
 */
using App.Util;
using UnityEngine;
using System.Collections;
using Sy.Util;
using App.View.Common;
using App.Service;
using HoloV=Holoville.HOTween;
using Sy;
using App.Service.SollevikBridge;
using PhotonClient;
using DebugWrap = BattleServer.Shared.UnityWrap.DebugWrap;

namespace App.Controller
{
	public class TopPanelController : PanelController
	{
		[SerializeField]
		private UIPanel panel;

		[SerializeField]
		private UIPanel panel_skip;

		[SerializeField]
		private UIButton goButton;

		[SerializeField]
		private UIButtonAnimation transferButton;

		private Animator[] animators;

		public void Awake()
		{
			// Cleared before base.Awake runs, so the base class sees the false value during its
			// own Awake.
			runInitialize = false;

			base.Awake();

			// Get animators
			animators = this.transform.parent.GetComponentsInChildren<Animator>();

			// Freeze
			foreach (var animator in animators)
			{
				// A speed of 0 holds every animator still until PlayAnimation sets it back to 1.
				animator.speed = 0;
			}
		}

		public override IEnumerator Start()
		{
			// Touch stays off until PlayAnimation turns it back on.
			CameraMask.touchEnabled = false;
			DebugGUI.Instanciate();

			yield return CoroutineWrapper.BeginCoroutine(base.Start());
		}

		/// <summary>
		/// Raises the load event.
		/// </summary>
		/// <param name="request">Request.</param>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			Input.multiTouchEnabled = false;

			SySingleton<Sy.Util.SyResources>.Instance.InitializeAssetsBundleLists(false);
			Localization.Initialize();
			Localization.Load();

			// PlayAnimation is started without waiting, so OnLoad goes on to set the dispatcher
			// values immediately.
			CoroutineWrapper.BeginCoroutine(PlayAnimation(), this);


			//! Initialize information sent to the client displayed.

			Dispatcher.Set("ver", "1.13.5");

			// GetText runs as a coroutine on this behaviour, while the uid is read right away.
			StartCoroutine(sdkpellarel.GetText());

			string fuid = sdkpellarel.GetPellarelUid();

			Dispatcher.Set("uid", fuid);

			Dispatcher.Notify();

			//Init

			SySingleton<TapEffectManager>.Instance.Init();

			yield break;
		}

		/// <summary>
		/// Play the animation.
		/// </summary>
		/// <returns>The animation.</returns>
		IEnumerator PlayAnimation()
		{
			// unfreezing
			foreach (var animator in animators)
			{
				animator.speed = 1f;
			}

			// release the touch lock
			CameraMask.touchEnabled = true;
			this.goButton.enabled = true;

			var bgmWait = 0.0f;

			// The fade runs only when the panel starts fully opaque. Alpha drops to 0 and then
			// tweens to 1 over 0.5 s after a 5.5 s delay, so the panel is fully shown about 6 s
			// in.
			if (panel.alpha == 1f)
			{
				panel.alpha = 0f;
				HoloV.HOTween.To(panel, 0.5f, new HoloV.TweenParms().Delay(5.5f).Prop("alpha", 1, false));
			}

			panel_skip.alpha = 1f;
			// bgmWait is 0, so the BGM starts almost at once.
			yield return new WaitForSeconds(bgmWait);
			SyAudio.PlayBGM("opening_long", true);
		}

		/// <summary>
		/// Raises the to the tap event.
		/// </summary>
		public void ShowImmediately()
		{
			SyAudio.PlayBGM("opening_long", true);

			// The fade delay here is 1.2 s instead of 5.5 s, and the skip panel is hidden.
			HoloV.HOTween.To(panel, 0.5f, new HoloV.TweenParms().Delay(1.2f).Prop("alpha", 1, false));
			panel_skip.alpha = 0f;

			foreach (var animator in animators)
			{
				// Each animator jumps to 5.5 s into its current layer-0 state, which matches the
				// delay PlayAnimation uses for the normal fade.
				animator.PlayInFixedTime(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 5.5f);
			}
		}

		/// <summary>
		/// Raises the tap event.
		/// </summary>
		public void Go()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			SyAudio.PlaySystemSE("sys_ready");

			// The dialog background is raised to depth 2 and faded from 0 to 1 over 0.4 s while
			// the next panel loads.
			Global.SceneManager.DialogBackground.SetActive(true);
			var uipanel = Global.SceneManager.DialogBackground.GetComponent<UIPanel>();
			
			uipanel.alpha = 0f;
			uipanel.depth = 2;
			HoloV.HOTween.To(uipanel, 0.4f, new HoloV.TweenParms().Prop("alpha", 1, false));
			
			CoroutineWrapper.BeginCoroutine(LoadQuestTopPanel());
		}

		/// <summary>
		/// Load the QuestTopPanel
		/// </summary>
		/// <returns>The quest top panel.</returns>
		private IEnumerator LoadQuestTopPanel()
		{
			// Authorization and initialization run only when the app is not yet initialized. If
			// authorization leaves bridgeSession null, the background is hidden, the go button is
			// re-enabled and no panel loads.
			if (!AppInitialize.Initialized)
			{
				DebugWrap.Log("Start RequestAuthorizeWithDevice");
				yield return CoroutineWrapper.BeginCoroutine(AuthorizationService.RequestAutorizeWithDevice(), this);
				DebugWrap.Log("Finish RequestAuthorizeWithDevice");
				if (null == Global.bridgeSession)
				{
					DebugWrap.Log("Global.bridgeSession is null");
					Global.SceneManager.DialogBackground.SetActive(false);
					this.goButton.enabled = true;
					yield break;
				}

				DebugWrap.Log("Start AppInitialize.Initialize");
				yield return AppInitialize.Initialize();
				DebugWrap.Log("Finish AppInitialize.Initialize");
			}

			DebugWrap.Log("AppInitialize.Initialize: " + AppInitialize.Initialized);
			// Character creation is loaded until the tutorial reports that the character has been
			// made.
			if (AppInitialize.Initialized) {
				SceneManager.Panel panel = TutorialManager.Instance.IsCharaMaked ?
					SceneManager.Panel.QuestTopPanel : SceneManager.Panel.CharaMakeTopPanel;
				yield return CoroutineWrapper.BeginCoroutine(
					Global.SceneManager.LoadPanel(panel));
			}
		}

		/// <summary>
		/// Raises the tap event.
		/// </summary>
		public void ShowClearCacheDialog()
		{
			// ダイアログ表示処理のみ許可(まだ初期化も出来てないタイミングでも押せるので)
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.SupportDialog, null, true));
		}

		/// <summary>
		/// Raises the transfer button event.
		/// </summary>
		public void ShowTransferDialog()
		{
			// ダイアログ表示処理のみ許可(まだ初期化も出来てないタイミングでも押せるので)
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(SceneManager.Prefabs.TransferDialog, null, true)
			);
		}
	}
}
