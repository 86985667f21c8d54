/*
 * Shows the shop's item tab. It flags the tab in the shop dialog, fills the scroll view from the
 * dispatcher key itemlist and scrolls back to the top.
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

namespace App.Controller.Shop
{
    public class ItemTabController : TabController
    {
        [SerializeField]private ScrollView scrollView;

        public override System.Collections.IEnumerator OnLoad(ControllerRequest request)
        {
            (Global.SceneManager.FindDialog(SceneManager.Prefabs.ShopDialog) as ShopDialogController).InitializeTabFlag(ShopDialogFlag.item);

            scrollView.UpdateView(dispatcher.Get<List<ShopItem>>("itemlist"));
            scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
            yield break;
        }
    }
}
