/*
 * Lists the colorants still missing for a pending dye request, prices them in orbs and lets the
 * player pay the difference. OnLoad sums item price times missing amount into totalPrice and
 * writes one line per item. The buy button submits the request with the orb flag set when the
 * player's orb balance covers the total; otherwise it offers the shop dialog. After a non-null
 * response the dialog passes on the caller's close callback, closes, then refreshes the orb
 * balance and user data and notifies the current panel.
 */
namespace App.Controller.Stain
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model.Master;
    using App.Service;
    using App.View.Common;
    using App.View.Common.Button;
    using UnityEngine;
    using App.Util;
    using App.Controller.Shop;
    using BattleServer.Shared;
    using BattleServer.Shared.Logic;

    public class LessColorChaneDialogController : DialogController
    {
        [SerializeField]
        private TextView lessItemListText;
        [SerializeField]
        private TextView useOrbLabel;
        [SerializeField]
        private TextView currentOwnOrbLabel;
        private DialogController.OnCloseStart closeStart;
        [SerializeField]
        private ButtonBase buyWithOrbButton;
        private List<StainService.DyingParam> param;
        /// <summary>
        /// The orb cost of all missing colorants. It is computed once in OnLoad and not recomputed
        /// after a shop purchase.
        /// </summary>
        private int                                                  totalPrice;


        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var lessItems = request.Get<Dictionary<Item, int>>("Items");
            param = request.Get<List<StainService.DyingParam>>("param");
            onCloseStart = null;
            closeStart = request.Get<OnCloseStart>("OnCloseStart");
            // For example, an item priced 10 with 3 missing plus an item priced 20 with 1 missing
            // gives 10×3 + 20×1 = 50.
            totalPrice = 0;

            lessItemListText.text = string.Empty;
            foreach (var item in lessItems.Keys)
            {
                var amount = lessItems[item];
                totalPrice += item.price * amount;
                lessItemListText.text += string.Format("{0:10} ×{1}", item.name, amount) + "\n";
            }
            // Removes the trailing newline left after the last item line.
            lessItemListText.text = lessItemListText.text.Remove(lessItemListText.text.Length - 1);
            lessItemListText.Render();

            useOrbLabel.text = string.Format(Localization.Get("ChangeCostMessage"), totalPrice);
            currentOwnOrbLabel.text = string.Format(Localization.Get("PossessionOrb"), Global.UserService.OwnUser.orb);
            yield return 0;
        }

        public void OnClickBuyWithOrbButton()
        {
            // Compared against the locally held orb count, which OnUserUpdate refreshes.
            if (Global.UserService.OwnUser.orb >= totalPrice)
            {
                CoroutineWrapper.BeginCoroutine(BuyRoutine());
            }
            else
            {
                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", () =>
                {
                    // When the shop dialog closes, only the owned-orb label is redrawn, so the
                    // player can press buy again with the new balance.
                    DialogController.OnCloseStart start = () =>
                    {
                        this.currentOwnOrbLabel.text = string.Format(Localization.Get("PossessionOrb"), Global.UserService.OwnUser.orb);
                    };
                    ControllerRequest req = ControllerRequest.Create(new object[] { "closeEvent", start });
                    return Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog, req,true);
                }, null, true, false, 0), this);
            }
        }


        private IEnumerator BuyRoutine()
        {
            // Passing true submits the request as an orb-paid dye.
            yield return CoroutineWrapper.BeginCoroutine(Global.StainService.RequestArtifactdying(param, true));
            if(Global.StainService.responseItemList != null)
            {
                // Set before Close so that closing runs the stain dialog's apply-and-reset
                // callback.
                onCloseStart = closeStart;
                Close();
                // The user refresh runs after the dialog has closed. The balance is fetched before
                // the user data, then the current panel's dispatcher is told about the new user.
                yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());
                Global.UserService.SetOrbPushTags();
            }
        }

        private IEnumerator OnUserUpdate()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOrbBalance());
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));
            PanelController controller = Global.SceneManager.GetCurrentPanel();
            controller.Dispatcher.Set("user", Global.UserService.OwnUser);
            controller.Dispatcher.Notify();
        }
    }
}
