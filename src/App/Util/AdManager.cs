/*
 * Reports purchase and tutorial-completion events to AsatPlugin and the Adjust SDK through one
 * lazily created instance. Initialize must run before Instance is used. The private constructor
 * switches AsatPlugin out of sandbox mode and starts its tracking.
 */
using BattleServer.Shared.UnityWrap;

using com.adjust.sdk;

namespace App.Util
{
	public class AdManager
	{
		private static class AdTokens
		{
			public const string AsatAccessCodeIos = "YOUR_ASAT_ACCESS_CODE_IOS";

			public const string AsatEventKeySales = "YOUR_ASAT_EVENT_KEY_SALES";
			public const string AsatEventKeyTutorial = "YOUR_ASAT_EVENT_KEY_TUTORIAL";

			public const string AdjustAppToken = "YOUR_ADJUST_APP_TOKEN";
			public const string AdjustTutorialToken = "YOUR_ADJUST_TUTORIAL_TOKEN";
			public const string AdjustSalesToken = "YOUR_ADJUST_SALES_TOKEN";
		}

		private AdManager()
		{
			AsatPlugin.sandbox = false;
			AsatPlugin.Track();
		}

		public static AdManager Instance { get; private set; }

		public static void Initialize()
		{
			// Repeat calls keep the first instance, so the constructor's setup runs at most once.
			Instance = Instance ?? new AdManager();
		}

		public void SendEventPaymentCompleted(string productId, string productName, int price)
		{
			DebugWrap.Log(string.Format ("SendEventPaymentCompleted productId:{0}, productName:{1}, price:{2}", productId, productName, price));
			// Both trackers receive the same price in JPY, and Adjust records it as the event's
			// revenue.
			AsatPlugin.EventWithPrice (AdTokens.AsatEventKeySales, "JPY", price, 1);
			AdjustEvent adjustEvent = new AdjustEvent (AdTokens.AdjustSalesToken);
			adjustEvent.setRevenue (price, "JPY");
			Adjust.trackEvent (adjustEvent);
		}

		public void SendEventTutorialCompleted()
		{
			DebugWrap.Log("SendEventTutorialCompleted");
            AsatPlugin.Event(AdTokens.AsatEventKeyTutorial, 1);
            // The tutorial event carries no revenue, only its token.
            AdjustEvent adjustEvent = new AdjustEvent (AdTokens.AdjustTutorialToken);
            Adjust.trackEvent (adjustEvent);
		}
	}
}
