/*
 * A rune sell dialog that offers two paths: selling a chosen number of runes directly, or handing
 * that number to the rune analyze dialog. OnLoad keeps the caller's close callback in a private
 * field and clears onCloseStart, so closing the dialog without acting fires nothing. Only RuneSell
 * puts the callback back before closing. OnClickAnalyze instead wraps it in the callback it passes
 * to the analyze dialog. The close button's enabled state is used as a busy flag: every entry
 * point returns early once RuneSell has disabled it.
 */
using System.Collections;
using App.Model;
using App.Util;
using Sy.Util;

namespace App.Controller.Status
{
    /// <summary>
    /// 加護売却ダイアログコントローラー
    /// </summary>
    public class RuneSellController : DialogController
    {
        /// <summary>
        /// 個数選択ビュー
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.SellNumberSelectView numberSelect;

        /// <summary>
        /// ルピ選択ビュー
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.SellNumberSelectView analyzeButton;

        /// <summary>
        /// 加護
        /// </summary>
        private App.Model.Artifact.Rune rune;

        /// <summary>
        /// 閉じるイベント
        /// </summary>
        private OnCloseStart closeEvent_;

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="request">リクエスト内容</param>
        /// <returns>null</returns>
        public override System.Collections.IEnumerator OnLoad(ControllerRequest request)
        {
            this.rune = request.Get<App.Model.Artifact.Rune>("rune");
            // The close event is optional; when the request has none, closeEvent_ keeps whatever
            // it already held.
            var closeEvent = request.Get<DialogController.OnCloseStart>("closeEvent");
            if (closeEvent != null) this.closeEvent_ = closeEvent;
            // Cleared here so a plain close fires nothing; RuneSell restores closeEvent_ just
            // before it closes.
            this.onCloseStart = null;
            this.numberSelect.SetData(this.rune.Master.lupi_sell, this.rune.quantity);
            // Both views start from the same sell price and owned quantity, and changing the count
            // resets the analyze view.
            this.numberSelect.onChangeNumber = this.analyzeButton.Reset;
            this.analyzeButton.SetData(this.rune.Master.lupi_sell, this.rune.quantity);

            // ランク5以上はもう増やせないため、増加ボタンを無効化する
            if (rune.Master.rank >= 5)
            {
                // For rank 5 and above the count change no longer resets the analyze view, and the
                // analyze button is disabled.
                this.numberSelect.onChangeNumber = null;
                this.analyzeButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = false;
            }

            // ViewにIconデータ送信
            Dispatcher.Set("runeIcon", rune);
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
        }

        public IEnumerator OnClickSell(int number)
        {
            // Once a sale is in progress the close button is disabled, so this check drops
            // repeated taps.
            if (!this.closeDialogButton.buttonEnabled) yield break;
            // Rank 3 and above asks for confirmation first. The OK callback starts RuneSell
            // without waiting for it and returns an empty enumerator to the dialog manager.
            if (rune.Master.rank >= 3)
            {
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RuneSellConfirmTitle", "RuneSellConfirmText",
                    "ok",
                    "Cancel",
                    () => { CoroutineWrapper.BeginCoroutine(RuneSell(number)); return new System.Collections.ArrayList().GetEnumerator(); },
                    null));
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(RuneSell(number));
            }
        }

        public IEnumerator RuneSell(int number)
        {
            if (!this.closeDialogButton.buttonEnabled) yield break;
            // This blocks OnClickSell, OnClickAnalyze and RuneSell itself until the dialog closes.
            this.closeDialogButton.buttonEnabled = false;
            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.SellRune(this.rune.Master.id, number));
            // After the sale, the rune list and the own user are fetched again so later screens
            // see the new quantity and currency.
            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList());
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
            // Pushes the refreshed user into the panel underneath so that panel redraws with the
            // new values.
            Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
            yield return CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync());
            // Restores the callback held back in OnLoad, so only a completed sale notifies the
            // caller.
            this.onCloseStart = this.closeEvent_;
            this.Close(true);
        }

        /// <summary>
        /// ルピへ変更ボタンがクリックされた時の処理
        /// </summary>
        public IEnumerator OnClickAnalyze(int number)
        {
            if (!this.closeDialogButton.buttonEnabled) yield break;

            // The analyze dialog invokes this when it closes. It runs the caller's close event and
            // then closes this sell dialog as well.
            var onClose = new DialogController.OnCloseStart(() =>
            {
                if (this.closeEvent_ != null) this.closeEvent_();
                this.Close(true);
            });
            ControllerRequest nextRequest = ControllerRequest.Create
            // 加護情報、使用数、自分を渡す
            (
                "runeId", this.rune.Master.id,
                "quantity", number,
                "onClose", onClose
            );
            // Started without waiting, so this coroutine ends as soon as the analyze dialog begins
            // loading.
            CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.ShowDialog(
                    App.Util.SceneManager.Prefabs.RuneAnalyzeDialog,
                    nextRequest
                ));
        }
    }
}
