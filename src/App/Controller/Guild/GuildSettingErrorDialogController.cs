/*
 * Shows the error text passed in the request under "errorText" and yields once, without running
 * the base OnLoad.
 */
using System.Collections;
using App.Controller.Common;
using App.Util;
using App.View.Common;
using UnityEngine;

namespace App.Controller.Guild
{
    //ギルド設定エラーダイアログ
    public class GuildSettingErrorDialogController : App.Controller.DialogController
    {
        [SerializeField] private TextView textView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.textView.text = request.Get<string>("errorText");
            yield return 0;
        }
    }
}
