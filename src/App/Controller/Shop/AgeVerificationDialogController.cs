/*
 * Asks for birth year and month before a purchase. OnLoad fills two combo boxes and keeps the
 * product id and success callback from the request. OK registers the age, then runs the purchase.
 */
using UnityEngine;
using System;
using System.Collections;

using App.Util;
using Sollevik;

namespace App.Controller.Shop
{
    public class AgeVerificationDialogController : DialogController
    {
        public App.View.ComboBox year;
        public App.View.ComboBox month;

        private string productId;
        private Action<CurrencyInfo> onSuccess;
        private Action<Error> onFail;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return 0;
            this.productId = request.Get<string>("id");
            this.onSuccess = request.Get<Action<CurrencyInfo>>("onSuccess");

            var year = this.year;
            year.Clear();
            // The current year comes first, down to 100 years earlier, giving 101 entries with the
            // year text as both value and label.
            for (var val = DateTime.Now.Year; val >= (DateTime.Now.Year - 100); val--)
            {
                year.AddItem(val.ToString(), val.ToString());
            }
            year.Init();
            this.Dispatcher.Notify();

            var month = this.month;
            month.Clear();
            for (var val = 1; val <= 12; val++)
            {
                month.AddItem(val.ToString(), val.ToString());
            }
            month.Init();
            this.Dispatcher.Notify();
        }

        public void OnClickOkButton()
        {
            // The purchase and the closing happen only inside the registration callback.
            Purchase.AgeRegister(year.value, month.value, (AgeVerification model) =>
            {
                Purchase.Execute(this.productId, this.onSuccess);
                this.Close();
            });
        }

        public void Close()
        {
            var shopDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.ShopDialog) as ShopDialogController;
            this.Close(true);
        }
    }
}
