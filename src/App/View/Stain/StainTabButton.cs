/*
 * Tab button for the stain dialog. Before the usual tab switch it records its index and tab
 * controller on the parent StainDialogController, so the dialog's revert and reset act on that
 * tab.
 */
using App.Controller.Stain;
using App.View.Common.Button;

namespace App.View.Stain
{
    public class StainTabButton : TabChangeButton
    {
        public StainTabController stainTabController
        {
            get { return this.tabController as StainTabController; }
        }
        
        public override void OnClick()
        {
            StainDialogController controller = this.GetController<StainDialogController>();
            controller.currentTabIndex = this.tabIndex;
            controller.currentSelectedTabController = this.tabController as StainTabController;
            base.OnClick();
        }
    }
}
