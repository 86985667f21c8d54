/*
 * Mission tab button that does nothing when its tab is already shown. Otherwise it loads the tab
 * through the tab controller's OnLoad with a request carrying the tab index and the guild flag.
 */
using UnityEngine;
using App.Util;
using BattleServer.Shared.UnityWrap;
using App.Controller;

using Sy.Util;


namespace App.View.Common.Button {
	public class MissionTabChangeButton : TabChangeButton
	{
		[SerializeField]
		private bool isGuildTabChangeButton = false; 

		public override void OnClick() 
		{
			// tabController must be a Mission TabIndexController, or this cast throws; a null
			// tabController skips the check.
			if (tabController != null && ((Controller.Mission.TabIndexController)tabController).tabIndex == tabIndex) return; 

			var request = ControllerRequest.Create(new object[] { "tabIndex", this.tabIndex, "isGuild", this.isGuildTabChangeButton });
			if (tabController != null) 
			{
				CoroutineWrapper.BeginCoroutine(tabController.OnLoad(request));
			}

			SyAudio.PlaySystemSE("sys_shorttap");
			// Passes false here where TabChangeButton passes true.
			this.tabManager.ResetTabsPosition(this.tabIndex, false);
		}

		public override void OnClickWithoutSE()
		{
			CoroutineWrapper.BeginCoroutine(LoadTab()); 
			this.tabManager.ResetTabsPosition(this.tabIndex, false);
		}
	}
}
