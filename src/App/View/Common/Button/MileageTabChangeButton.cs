/*
 * Tab button of the mileage shop. A click clears the scroll view and records itself as the
 * dialog's CurrentTab. It then fills the list with the artifacts of the exchange series at its
 * tabIndex and resets tab positions and scroll. OnClickWithoutSE does the same without the tap
 * sound.
 */
using UnityEngine;

using Sy.Util;
using Prefabs = App.Util.SceneManager.Prefabs;
using App.Util;
using App.NGUI;
using App.View.Common;
using App.View.Common.Button;
using App.View.Status;
using App.Controller.Gacha;

namespace App.View.Common.Button
{
    public class MileageTabChangeButton : TabChangeButton
    {
        public MileageTabType type;
        public ScrollView scrollView; // 現在は1つのタブバーに対してリストは1つだけ

        public override void OnClick()
        {
            this.scrollView.UpdateView(null);
            var dialog = Global.SceneManager.FindDialog(Prefabs.MileageShopDialog) as Controller.Shop.MileageShopDialogController;
            dialog.CurrentTab = this;
            // tabIndex must be below the series count; the mileage shop dialog hides tabs past it.
            this.scrollView.UpdateView(Global.GachaService.responseExchangeSeries[tabIndex].artifacts);

            this.tabManager.ResetTabsPosition(tabIndex);
            this.scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
            Sy.Util.SyAudio.PlaySystemSE("sys_shorttap");
        }

        public override void OnClickWithoutSE()
        {
            this.scrollView.UpdateView(null);
            var dialog = Global.SceneManager.FindDialog(Prefabs.MileageShopDialog) as Controller.Shop.MileageShopDialogController;
            dialog.CurrentTab = this;
            this.scrollView.UpdateView(Global.GachaService.responseExchangeSeries[tabIndex].artifacts);

            this.tabManager.ResetTabsPosition(tabIndex);
            this.scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
        }

        /// <summary>
        /// Lets the dialog redo the tab layout after a frame without reloading the list.
        /// </summary>
        public void ResetTabsPosition()
        {
            this.tabManager.ResetTabsPosition(tabIndex);
        }
    }
}
