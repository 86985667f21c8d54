/*
 * Shows the shop's premium tab. It flags the tab in the shop dialog and lists items from the
 * dispatcher key premiumList, with a message when there are none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Sollevik;
using App.View;
using App.Util;
using App.View.Common;
using App.View.Shop;
using App.View.Status;
using App.NGUI;
using App.Model.Shop;
using Prefabs = App.Util.SceneManager.Prefabs;

namespace App.Controller.Shop
{
    public class PremiumTabController : TabController
    {
        [SerializeField]private ScrollView scrollView;
        [SerializeField]private GameObject noListMessage;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            (Global.SceneManager.FindDialog(Prefabs.ShopDialog) as ShopDialogController).InitializeTabFlag(ShopDialogFlag.premium);

            var list = dispatcher.Get<List<ShopPremiumItem>>("premiumList");

            this.UpdateList(list);

            yield break;
        }

        /// <summary>
        /// Stores the list back under premiumList so the next OnLoad shows it, and scrolls to the
        /// top.
        /// </summary>
        public void UpdateList(List<ShopPremiumItem> list)
        {
            scrollView.UpdateView(list);
            dispatcher.Set("premiumList",list);
            scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
            noListMessage.SetActive( list.Count == 0 );
        }

    }
}
