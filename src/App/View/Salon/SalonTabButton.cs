/*
 * Tab button for the salon dialog that ignores clicks while IsEnabled is false, which the salon
 * confirm dialog sets. Otherwise it records its index and SalonTabController on the dialog before
 * the normal tab switch.
 */
using App.Controller.Salon;
using App.View.Common.Button;

namespace App.View.Salon
{
	public class SalonTabButton : TabChangeButton
	{
		public bool IsEnabled = true;

		public SalonTabController salontabController
		{
			get
			{
				return base.tabController as SalonTabController;
			}
		}

		public override void OnClick()
		{
			if (!IsEnabled)
			{
				return;
			}
			base.GetController<SalonDialogController>().currentTabIndex = base.tabIndex;
			base.GetController<SalonDialogController>().currentSelectedTabController = (base.tabController as SalonTabController);
			base.OnClick();
		}
	}
}
