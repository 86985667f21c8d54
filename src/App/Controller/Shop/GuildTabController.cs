/*
 * Shows the guild shop tab. It flags the tab in the shop dialog, lists the items stored under the
 * dispatcher key guildList and shows the user's guild coins.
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
    public class GuildTabController : TabController
    {
        [SerializeField]private ScrollView scrollView;
        [SerializeField]private GameObject noListMessage;
        [SerializeField]private TextView guildPointText;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            (Global.SceneManager.FindDialog(Prefabs.ShopDialog) as ShopDialogController).InitializeTabFlag(ShopDialogFlag.guild);

            var list = dispatcher.Get<List<ShopGuildItem>>("guildList");

            this.UpdateList(list);
            this.UpdateGuildPoint();

            yield break;
        }

        public void UpdateGuildPoint()
        {
            this.guildPointText.text = Global.UserService.OwnUser.privacyData.guild_coin.ToString();
        }

        /// <summary>
        /// Writes the list back to the dispatcher so a later OnLoad shows it, scrolls to the top,
        /// and shows the empty message when the list has no items.
        /// </summary>
        public void UpdateList(List<ShopGuildItem> list)
        {
            scrollView.UpdateView(list);
            dispatcher.Set("guildList",list);
            scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
            noListMessage.SetActive( list.Count == 0 );
        }

    }
}
