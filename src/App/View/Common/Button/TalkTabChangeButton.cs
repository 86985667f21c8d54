/*
 * A tab button that does nothing when its tab is already active. Otherwise it asks the owning
 * OptionTalkController to check for unsaved changes and passes the base tab switch as the
 * continuation.
 */
using UnityEngine;
using App.Controller;
using App.Controller.Option;

namespace App.View.Common.Button
{
	public class TalkTabChangeButton : TabChangeButton {
		public override void OnClick() {
			if( tabController.gameObject.activeSelf == true ) return;

			OptionTalkController c = this.GetController() as OptionTalkController;
			
			c.CheckNeedSave( base.OnClick );
		}
		
		public TabOptionTalkController GetTabController() {
			return tabController as TabOptionTalkController;
		}
	}
}
