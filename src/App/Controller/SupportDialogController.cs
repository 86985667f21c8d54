/*
 * Handles the support dialog's buttons: an external news page, web view dialogs for the policy and
 * inquiry pages, and a cache clear dialog. The web view handlers return early while another dialog
 * is loading. Before opening, they run CheckBridgeSession, which obtains a bridge session and a
 * login if either is missing.
 */
using System.Collections;
using UnityEngine;
using App.Util;
using App.Service;
using App.Model;
using Sy.Util;


namespace App.Controller
{
    /// <summary>
    /// サポートダイアログのコントローラ
    /// </summary>
    public class SupportDialogController : DialogController
    {
        /// <summary>
        /// ニュースリンク
        /// </summary>
        const string NewsLink = "http://news.example/?from=top";

        /// <summary>
        /// ニュースページを開く
        /// </summary>
        public void OnClickNews()
        {
            // This opens in the system browser rather than in a web view dialog.
            Application.OpenURL(NewsLink);
        }

        public IEnumerator OnClickAgreement()
        {
            // Taps are ignored while another dialog is loading, so one tap cannot stack two
            // dialogs.
            if (Global.SceneManager.dialogLoading) yield break;
            // The page is opened only after the session check coroutine has finished.
            yield return CoroutineWrapper.BeginCoroutine(this.CheckBridgeSession(),this);

            var url = "law/policy";

            var request = ControllerRequest.Create("url", url);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
                App.Util.SceneManager.Prefabs.WebViewDialog,
                request), this);
        }

        /// <summary>
        /// bridgeSession確認 \n
        /// null または 未ログインだったら ログインするコルーチン
        /// </summary>
        /// <returns>null</returns>
        private IEnumerator CheckBridgeSession()
        {
            // The device authorization runs first because the login step below reads
            // Global.bridgeSession.SessionId.
            if (Global.bridgeSession == null)
            {
                yield return CoroutineWrapper.BeginCoroutine(App.Service.SollevikBridge.AuthorizationService.RequestAutorizeWithDevice(), this);
            }
            // Certification runs only when not already logged in, using the current bridge
            // session's id.
            if (!Sy.SyCert.IsLogined())
            {
                yield return CoroutineWrapper.BeginCoroutine(AppInitialize.Cert(Global.bridgeSession.SessionId), this);
            }
        }

        /// <summary>
        /// お問い合わせリンク
        /// </summary>
        const string InquiryLink = "inquiry/index";

        /// <summary>
        /// お問い合わせ画面表示(WebViewダイアログ)
        /// </summary>
        public IEnumerator OnClickContact()
        {
            if (Global.SceneManager.dialogLoading) yield break;
            yield return CoroutineWrapper.BeginCoroutine(this.CheckBridgeSession(), this);
            var url = InquiryLink;

            var request = ControllerRequest.Create("url", url);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
                App.Util.SceneManager.Prefabs.WebViewDialog,
                request), this);
        }
        /// <summary>
        /// キャッシュクリアダイアログへ飛ぶ
        /// </summary>
        public void OnClickCacheClear()
        {
            // Unlike the web view buttons, this opens its dialog without a session check.
            if (Global.SceneManager.dialogLoading) return;
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
                App.Util.SceneManager.Prefabs.CacheClearDialog), this);
        }
    }
}
