/*
 * Wraps the purchase and age verification services for the shop. LoadProductList fetches products
 * into ShopAppProducts and sets isDone once either callback runs. Execute shows a transmitting
 * indicator, checks age verification, and only creates the purchase after a verified result. A
 * user who is not verified gets the age verification dialog, which carries the product id and
 * success callback. Any error hides the indicator and shows a dialog chosen by error code.
 * AgeRegister sends a birth year and month to the age verification service.
 */
using App.Controller;

using App.Model;
using App.Model.Shop;
using App.View.Common.Animation;
using BattleServer.Shared.UnityWrap;
using Sollevik;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Util
{
	public class Purchase
	{
        /// <summary>
        /// Fetched once, when the class is first used, and shared by every static method here.
        /// </summary>
        private static IPurchaseService purchaseService = Sollevik.Service.GetService<IPurchaseService>();


        /// <summary>
        /// An error with this code makes ShowFailError show the PurchaseAgeMaxError message instead
        /// of the generic one.
        /// </summary>
        private const int PURCHASE_AGE_MAX = 10409;

        /// <summary>
        /// An error with this code has its server message shown as it is.
        /// </summary>
        private const int PURCHASE_SERVER_ERROR = 21001;

        /// <summary>
        /// Polling flag: false while LoadProductList waits, and true after its success or error
        /// callback, so callers can wait on it from a coroutine.
        /// </summary>
        public static bool isDone
        {
            get;
            private set;
        }

        
        public static void LoadProductList()
        {
            isDone = false;

            purchaseService.GetAllProductList(PurchaseTypes.All, delegate (ModelList<Product> productList)
            {
                ShopAppProducts.FromPurchaseProductList(productList);

                isDone = true;
            }, delegate (Error error)
            {
                isDone = true;

                DebugWrap.LogError(error.Message);

                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(error.Message, Localization.Get("Close"), null), null);
            });
        }

        public static void AgeRegister(string year, string month, Action<AgeVerification> onVerified)
        {
            IAgeVerificationService ageVerificationService = Sollevik.Service.GetService<IAgeVerificationService>();
            // Builds a year-month string with the month padded to two digits; year 2000 and month
            // 4 give 2000-04.
            string month2 = string.Format("{0}-{1}", year, month.PadLeft(2, '0'));
            ageVerificationService.Register(month2, onVerified, delegate (Error error)
            {
                DebugWrap.LogError(error.Message);

                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(Localization.Get("AgeVerificationError"), Localization.Get("Close"), null), null);
            });
        }

        public static void Execute(string productId, Action<CurrencyInfo> onSuccess)
        {
            Indicator.Show(Indicator.Type.Transmitting, Localization.Get("Transmitting"), false, null, null);
            IAgeVerificationService ageVerificationService = Sollevik.Service.GetService<IAgeVerificationService>();
            // There are three outcomes: verified goes on to create the purchase, not verified
            // opens the dialog, and an error takes the same OnFail path as a failed purchase.
            ageVerificationService.Verify(delegate (AgeVerification model)
            {
                purchaseService.Create(productId, onSuccess, new Action<Error>(OnFail));
            }, delegate
            {
                OnNotVerified(productId, onSuccess);
            }, new Action<Error>(OnFail));
        }

        private static void OnNotVerified(string productId, Action<CurrencyInfo> onSuccess)
        {
            // Hides the indicator shown by Execute before the dialog opens.
            Indicator.Hide(Indicator.Type.Transmitting, false, null);

            // The dialog receives the product id and success callback as key and value pairs under
            // id and onSuccess.
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.AgeVerificationDialog, ControllerRequest.Create(new object[]
            {
                "id",
                productId,
                "onSuccess",
                onSuccess
            }), true), null);
        }

        private static void OnFail(Error error)
        {
            DebugWrap.LogError("onfail");
            DebugWrap.LogError(error.Message);
            Indicator.Hide(Indicator.Type.Transmitting, false, null);
            CoroutineWrapper.BeginCoroutine(ShowFailError(error), null);
        }

        private static IEnumerator ShowFailError(Error error)
        {
            if (error.Code == PURCHASE_AGE_MAX)
            {
                // Fills the message with the month number one month after the server's current
                // time.
                string errorMessage = string.Format(Localization.Get("PurchaseAgeMaxError"), Service.HttpClient.ServerTimeNow.AddMonths(1).Month);
                yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(errorMessage, Localization.Get("Close"), null), null);
                // This runs once the ShowDialog coroutine has completed; the mini confirm dialog
                // found here gets its confirm text set to the small font size.
                ConfirmDialogController confirmDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.MiniConfirmDialog) as ConfirmDialogController;
                confirmDialog.SetConfirmTextSize(View.Common.TextViewSetting.FontSize.Small);
            }
            else if (error.Code == PURCHASE_SERVER_ERROR)
            {
                yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(error.Message, Localization.Get("Close"), null), null);
            }
            else
            {
                // Other codes show the localized PurchaseError text followed by the code in
                // parentheses; code 5 gives the text and then (5).
                yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(string.Format("{0}({1})", Localization.Get("PurchaseError"), error.Code), Localization.Get("Close"), null), null);
            }

            yield break;
        }
    }
}
