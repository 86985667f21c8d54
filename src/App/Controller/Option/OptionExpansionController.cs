/*
 * Loads the current counts and caps for items, artifacts and runes and publishes them through the
 * dispatcher, with one Notify at the end. The three list requests run one after another. Each
 * expansion button opens the shared expansion flow with the current count and cap. When that flow
 * starts closing, the new cap is re-read and pushed to the view, and a message shows how far the
 * cap rose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model;
using App.Model.Artifact;
using BattleServer.Shared.Logic;
using App.Model.Master;
using Sy.Util;

namespace App.Controller.Option
{
    using Item = App.Model.Item;
    public class OptionExpansionController : BaseExpansionController
    {
        /// <summary>
        /// Total quantity across all rune stacks, not the number of entries; set in OnLoad and
        /// passed to OpenExpansion as current usage.
        /// </summary>
        private int runeNum;
        /// <summary>
        /// Total quantity of items whose master itemboxFlag is 1. For example, flagged stacks of 3
        /// and 5 give 8.
        /// </summary>
        private int itemNum;
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var itemService = new Service.ItemService();
            yield return CoroutineWrapper.BeginCoroutine(itemService.RequestItemList(), this);

            Item[] items = System.Array.FindAll(itemService.items, (Item a) => a.Master.itemboxFlag == 1);

            itemNum = 0;
            foreach (var item in items)
            {
                itemNum += item.quantity;
            }

            // Only boxed items count toward the item cap shown next to this value.
            dispatcher.Set("ItemNum", itemNum);
            dispatcher.Set("ItemMaxNum", Global.UserService.OwnUser.privacyData.max_item_num);

            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), this);

            // Artifacts are counted by array length, so each entry counts as one.
            dispatcher.Set("ArtifactNum", Global.ArtifactService.artifacts.Length);
            dispatcher.Set("ArtifactMaxNum", Global.UserService.OwnUser.privacyData.max_af_num);

            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList(), this);
            
            runeNum = 0;
            foreach (var rune in Global.RuneService.list)
            {
                runeNum += rune.quantity;
            }

            dispatcher.Set("RuneNum", runeNum);
            dispatcher.Set("RuneMaxNum", Global.UserService.OwnUser.privacyData.max_rune_num);

            // Sent once, after all six values are set, so the view updates in a single pass.
            dispatcher.Notify();
        }

        public void OnClickItemExpansion()
        {
            // The cap is captured before the flow opens so the close callback can work out the
            // increase. For example, a cap of 100 before and 150 after shows 50, and an unchanged
            // cap shows 0.
            int currentMaxNum = Global.UserService.OwnUser.privacyData.max_item_num;
            DialogController.OnCloseStart callback = () =>
            {
                dispatcher.Set("ItemMaxNum", Global.UserService.OwnUser.privacyData.max_item_num);
                dispatcher.Notify();

                ShowConfirmDialog(Global.UserService.OwnUser.privacyData.max_item_num - currentMaxNum);
            };

            // The callback runs when the expansion dialog starts to close, whether or not a
            // purchase was made.
            this.OpenExpansion(ExpansionCostType.item, itemNum, Global.UserService.OwnUser.privacyData.max_item_num, callback);
        }

        public void OnClickArtifactExpansion()
        {
            int currentMaxNum = Global.UserService.OwnUser.privacyData.max_af_num;
            DialogController.OnCloseStart callback = () =>
            {
                dispatcher.Set("ArtifactMaxNum", Global.UserService.OwnUser.privacyData.max_af_num);
                dispatcher.Notify();

                ShowConfirmDialog(Global.UserService.OwnUser.privacyData.max_af_num - currentMaxNum);
            };

            this.OpenExpansion(ExpansionCostType.artifact, Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num, callback);
        }

        public void OnClickRuneExpansion()
        {
            int currentMaxNum = Global.UserService.OwnUser.privacyData.max_rune_num;
            DialogController.OnCloseStart callback = () =>
            {
                dispatcher.Set("RuneMaxNum", Global.UserService.OwnUser.privacyData.max_rune_num);
                dispatcher.Notify();

                ShowConfirmDialog(Global.UserService.OwnUser.privacyData.max_rune_num - currentMaxNum);
            };

            this.OpenExpansion(ExpansionCostType.rune, runeNum, Global.UserService.OwnUser.privacyData.max_rune_num, callback);
        }

        private void ShowConfirmDialog(int num)
        {
            // The localized message is formatted with the amount the cap increased.
            CoroutineWrapper.BeginCoroutine(
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("ExpansionMaxUpMessage"), num), "OK"), this);
        }
    }
}
