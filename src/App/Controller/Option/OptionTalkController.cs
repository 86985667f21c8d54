using System;
using System.Collections;
using App.Util;
using App.View.Common.Button;
using UnityEngine;

namespace App.Controller.Option
{
    /// <summary>
    /// The talk option dialog (SceneManager.Prefabs.OptionTalkDialog): its tabs edit the chat
    /// phrases and the auto talks. Unsaved changes of the shown tab are offered for saving before
    /// the tab changes, and the reset button resets the shown tab after a confirmation.
    /// </summary>
    public class OptionTalkController : DialogController
    {
        [SerializeField]
        private TalkTabChangeButton phrasesTab;

        /// <summary>
        /// Each opening shows the phrases tab: closing the dialog unloads the tab it showed.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(phrasesTab.LoadTab(request), this);
        }

        private TabOptionTalkController GetCurrentTab()
        {
            foreach (var tab in GetComponentsInChildren<TabOptionTalkController>())
            {
                if (tab.gameObject.activeInHierarchy) return tab;
            }
            return null;
        }

        /// <summary>
        /// Runs next at once when the shown tab has no changes; otherwise asks first, and saves
        /// before next on OK.
        /// </summary>
        public void CheckNeedSave(Action next)
        {
            TabOptionTalkController tab = GetCurrentTab();
            if (tab == null || !tab.IsChanged())
            {
                next();
                return;
            }
            CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
                "TalkSaveConfirmTitle", "TalkSaveConfirmText", "ok", "Cancel",
                () => tab.ToSave(next),
                () => { next(); return null; }), this);
        }

        public void OnClickReset()
        {
            TabOptionTalkController tab = GetCurrentTab();
            if (tab == null) return;
            CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
                tab.resetTitle, "TalkResetConfirmText", "ok", "Cancel", () => tab.ToReset()), this);
        }
    }
}
