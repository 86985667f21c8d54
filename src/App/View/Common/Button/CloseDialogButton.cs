/*
 * Closes the DialogController found on this object's parents or set in the inspector. When the
 * dialog reports isClosed, a click closes it again and starts the close-dialog coroutine of
 * HttpStatusDialogManager, even if the button is disabled. Otherwise a disabled button does
 * nothing.
 */
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using App.Controller;
using App.Util;

namespace App.View.Common.Button
{
    public class CloseDialogButton : ButtonBase
    {
        public DialogController dialog;

        private void Awake()
        {
            base.Awake();
            dialog = this.GetDialog();
        }

        protected DialogController GetDialog()
        {
            if (null == dialog) {
                // 親方向に検索していく
                dialog = NGUITools.FindInParents<DialogController>(base.gameObject);
                // A missing dialog is only logged here; OnClick logs again and returns.
                if (null == dialog) {
                    DebugWrap.LogError("Controller is Missing");
                }
            }
            return dialog;
        }

        public void OnClick()
        {
            if (dialog != null && dialog.isClosed) {
                dialog.Close();
                CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowCloseDialog());
                return;
            }

            if (!IsEnabled()) {
                return;
            }

            if (dialog == null) {
                DebugWrap.LogError ("dialog is missing.");
                return;
            }

            dialog.Close();
        }
    }
}
