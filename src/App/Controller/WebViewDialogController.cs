/*
 * Dialog that shows a web page. OnLoad reads "url" and "closeEvent", darkens the background for
 * "ranking/power", hides the close button for "close/index" and starts the web view on the
 * dialog's panel. Over the gacha top panel, it turns off that panel's GraphicRaycaster and
 * restores it in OnUnload. After the close animation, the web view is hidden, the title cleared
 * and loadCalled reset.
 */
using System.Collections;
using UnityEngine;
using App.View.Common;
using App.Util;
using UnityEngine.UI;
using App.Controller.Gacha;

namespace App.Controller
{
	public class WebViewDialogController : DialogController
	{
		[SerializeField]
		SpriteView background;
		public TextView title;

		[SerializeField]
        UIButton close;

        public UIWidget panel;

        public WebviewWrapper wrapper;

		private GraphicRaycaster rayCaster;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
			onCloseStart = request.Get<OnCloseStart>("closeEvent");
			var url = request.Get<string>("url");
            if (url == "ranking/power")
            {
                // If the "BackGround" child or its UISprite is missing, the colour stays as it is.
                var bg = panel.transform.Find("BackGround");
                if (bg != null && bg.GetComponent<UISprite>() != null)
                {
                    bg.GetComponent<UISprite>().color = Color.black;
                }
            }
            //WebViewからのアナウンス画面起動時にCloseボタンを非表示させるバグ対応
            if (url == "close/index")
            {
                close.gameObject.SetActive(false);
            }
            else
            {
                close.gameObject.SetActive(true);
            }

			panel.Update();
            // The web view starts as a separate coroutine and is not awaited here.
            CoroutineWrapper.BeginCoroutine(this.WindowsWebviewCoreActive(url));
			if (Global.SceneManager.CurrentPanelIs<GachaTopPanelController>())
			{
				GachaTopPanelController gachaPanel = Global.SceneManager.GetCurrentPanel() as GachaTopPanelController;
				GraphicRaycaster _rayCaster = gachaPanel.GachaTopController.GetComponent<GraphicRaycaster>();
				// The raycaster is stored only when this dialog turned it off, so OnUnload never
				// enables one that was already off.
				if (_rayCaster.enabled == true)
				{
					_rayCaster.enabled = false;
					this.rayCaster = _rayCaster;
				}
			}
			yield break;
		}

        private IEnumerator WindowsWebviewCoreActive(string url)
        {
            this.wrapper.WebView = panel;
            this.wrapper.Initialize(url, this);
            this.wrapper.Show();
            yield break;
        }

        protected override IEnumerator OnUnloadAnimationCompleted()
		{
            this.wrapper.Hide();
            title.text = string.Empty;
            this.panel.gameObject.SetActive(false);
			// DialogController.Load returns early while loadCalled is true, so this reset lets the
			// same instance load again.
			loadCalled = false;
			// This override has no yield, so its statements run as soon as it is called; the base
			// iterator runs when the caller iterates it.
			return base.OnUnloadAnimationCompleted();
		}

		public override IEnumerator OnUnload()
		{
			// The reference is cleared after restoring, so a repeated unload does not touch the
			// raycaster again.
			if (this.rayCaster != null)
			{
				rayCaster.enabled = true;
				rayCaster = null;
			}
			yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
		}
	}

}
