/*
 * Loads a tab controller without showing it until its content is ready. A tab that is not the
 * current one is parked off-screen during the base load and moved back afterwards. The tab is then
 * registered and every panel and widget under it, including inactive ones, is refreshed. Unload
 * runs the optional onUnload callback before the base unload.
 */
using System;
using System.Collections;
using App.Util;
using UnityEngine;

namespace App.Controller
{
    /// <summary>
    /// タブのコントローラ
    /// </summary>
	public class TabController : ControllerBase
	{
        public Action onUnload;

        public override YieldInstruction Load(ControllerRequest request = null, bool pushHistory = true)
		{
			return CoroutineWrapper.BeginCoroutine(this.Init(request, pushHistory));
		}

		private IEnumerator Init(ControllerRequest request = null, bool pushHistory = true)
		{
			// This off-screen spot marks a parked tab; the loop waits while another load still has
			// this tab parked there.
			var temporaryPosition = new Vector3(2000f, 2000f, 0f);
			while (transform.localPosition == temporaryPosition) {
				yield return null;
			}
			// The position is recorded only once the tab is not parked, so the restore below never
			// keeps it off-screen.
			var initialPosition = transform.localPosition;

			var parent = this.GetParentController();
			if (Global.SceneManager.GetCurrentTab(parent) != this) {
				this.transform.localPosition = temporaryPosition;
			}

			// The base load runs while a non-current tab sits off-screen, so its building is not
			// visible.
			yield return base.Load(request, pushHistory);

			this.transform.localPosition = initialPosition;
			Global.SceneManager.RegistTab(this);

			// The true argument includes inactive children, so hidden panels and widgets are
			// refreshed for the restored position as well.
			foreach (var panel in this.GetComponentsInChildren<UIPanel>(true)) {
				panel.Refresh();
			}
			foreach (var widget in this.GetComponentsInChildren<UIWidget>(true)) {
				widget.ResetAnchors();
				widget.Invalidate(true);
			}
		}

        public override YieldInstruction Unload()
        {
            if (onUnload != null)
                onUnload();
            return base.Unload();
        }
    }
}
