/*
 * Confirms breaking a stack of runes down into items and then shows the result. OnLoad reads the
 * rune id, quantity and parent close callback from the request and shows the rune. It then fetches
 * the items the analysis guarantees and, when there is one, a chance item with its rate.
 * OnClickAnalyze sends the disassembly request and reloads the rune list. It fills the result grid
 * from the returned items and opens the embedded result dialog. Closing that result dialog also
 * closes this one.
 */
namespace App.Controller.Status
{
    using App.Service;
    using App.Util;
    using App.View.Common;
    using App.View.ItemList;
    using BattleServer.Shared.Logic;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using App.Model.Master;
    using Sy.Util;

    public class RuneAnalyzeController : DialogController
    {
        [SerializeField]
        private DialogController resultDialog;

        [SerializeField]
        private RuneIconView runeIcon;

        [SerializeField]
        private TextView runeName;

        [SerializeField]
        private TextView runeQuantity;

        [SerializeField]
        private ItemListChildView constantChange;

        [SerializeField]
        private ItemListChildView additionChange;

        [SerializeField]
        private TextView additionRate;

        [SerializeField]
        private UIGrid resultItems;

        private OnCloseStart parentClose;
        private int runeId;
        private int quantity;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.runeId = request.Get<int>("runeId");
            this.quantity = request.Get<int>("quantity");
            this.parentClose = request.Get<OnCloseStart>("onClose");

            this.resultDialog.gameObject.SetActive(false);
            this.additionChange.gameObject.SetActive(false);
            // With no close handler, cancelling before analyzing does not run the parent's
            // callback. OnClickAnalyze installs it only after the disassembly succeeds.
            this.onCloseStart = null;

            var rune = MasterCacher<RuneCacher, App.Model.Master.Rune>.Instance().FindFromID(this.runeId);
            this.runeIcon.rune = rune;
            this.runeName.text = rune.name;
            // Shows the count with a multiplication sign, for example "×3".
            this.runeQuantity.text = "×" + this.quantity;

            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestAnalyzeList(this.runeId));

            this.constantChange.UpdateWidget(Global.RuneService.constantItem);
            // The chance row appears only when the service returned a chance item.
            if (Global.RuneService.additionItem != null)
            {
                this.additionChange.gameObject.SetActive(true);
                this.additionChange.UpdateWidget(Global.RuneService.additionItem);

                var rate = Global.RuneService.additionRate;
                if (rate > 0)
                {
                    // Rates below 1 get 0.04 added and one decimal place. For example, 0.25
                    // becomes 0.29 and shows as "0.3%". Rates of 1 or more are rounded to whole
                    // numbers, so 12.6 shows as "13%". A rate of 0 or less leaves the text as it
                    // was.
                    this.additionRate.text = rate < 1 ? (rate + 0.04).ToString("0.#\\%") : rate.ToString("#\\%");
                }

                // The colour thresholds are below 1 red, below 10 orange, below 50 yellow, and
                // white otherwise.
                if (rate < 1)
                {
                    this.additionRate.SetTextColor(TextViewSetting.FontColor.Red);
                }
                else if (rate < 10)
                {
                    this.additionRate.SetTextColor(TextViewSetting.FontColor.GaugeOrange2);
                }
                else if (rate < 50)
                {
                    this.additionRate.SetTextColor(TextViewSetting.FontColor.Yellow);
                }
                else
                {
                    this.additionRate.SetTextColor(TextViewSetting.FontColor.White);
                }
            }
        }

        public IEnumerator OnClickAnalyze()
        {
            // The button is disabled below, so repeated taps during the request are ignored.
            if (!this.closeDialogButton.buttonEnabled)
            {
                yield break;
            }

            this.closeDialogButton.buttonEnabled = false;

            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.DisassembleRune(this.runeId, this.quantity));
            yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList());

            // From here, closing this dialog runs the parent's callback. Closing the result dialog
            // closes this one.
            this.onCloseStart = this.parentClose;
            this.resultDialog.onUnload = this.Close;

            // Grid children are paired with the result items by index. For example, with 5
            // children and 3 items, the first three are shown and the last two are hidden. Items
            // beyond the number of children are not shown.
            for (int i = 0; i < this.resultItems.transform.childCount; ++i)
            {
                var child = this.resultItems.transform.GetChild(i);
                if (i >= Global.RuneService.disassemblyItems.Length)
                {
                    child.gameObject.SetActive(false);
                    continue;
                }

                child.gameObject.SetActive(true);
                child.GetComponent<ItemListChildView>().UpdateWidget(Global.RuneService.disassemblyItems[i]);
            }

            // Makes the grid lay out again now that the set of active children has changed.
            this.resultItems.repositionNow = true;

            Global.SceneManager.LoadDialog(this.resultDialog);
        }
    }
}
