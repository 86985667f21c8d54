/*
 * Loads every shop list in one /shop/list call and posts purchases. RequestItems replaces all the
 * lists and the tickers together. Premium, token and guild purchases share BuyItem, which only
 * changes the path and which response property gets the answer. PurchaseItem and RestoreAp read no
 * answer.
 */
using App.Model.Shop;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	/// <summary>
	/// ショップSVC
	/// The lists come from /shop/list; a buy answers with the status of the purchase.
	/// </summary>
	public class ShopService : ServiceBase
	{
		/// <summary>
		/// 購入結果
		/// </summary>
		public enum ShopItemStatusType
		{
			/// <summary>
			/// The first member is unknown, so an answer whose status is left unset reads as
			/// unknown.
			/// </summary>
			unknown,
			purchased,
			lack,
			over_limit
		}

		public List<ShopItem> Items { get; private set; }
		public List<ShopItem> Orbs { get; private set; }
		public List<ShopPremiumItem> premiumList { get; private set; }
		public List<ShopTokenItem> tokenList { get; private set; }
		public List<ShopGuildItem> guildList { get; private set; }
		public ShopTicker[] Tickers { get; private set; }

		public ResponseBuyItem responsePremium { get; private set; }
		public ResponseBuyItem responseToken { get; private set; }
		public ResponseBuyItem responseGuild { get; private set; }

		#region API RESPONSE INNER CLASS
		public class ResponseList
		{
			public ShopItem[] items;
			public ShopItem[] orbs;
			public ShopPremiumItem[] premium;
			public ShopTokenItem[] token;
			public ShopGuildItem[] guild;
			public ShopTicker[] tickers;
		}

		public class ResponseBuyItem
		{
			public ShopItemStatusType status;
		}
		#endregion

		public IEnumerator RequestItems()
		{
			var client = new HttpClient<ResponseList>("/shop/list");
			yield return client.Execute(null, false);
			var response = client.GetResult();
			// Building a List from a null array throws, so all five arrays must be in the answer;
			// Tickers keeps the array as sent and may be null.
			Items = new List<ShopItem>(response.items);
			Orbs = new List<ShopItem>(response.orbs);
			premiumList = new List<ShopPremiumItem>(response.premium);
			tokenList = new List<ShopTokenItem>(response.token);
			guildList = new List<ShopGuildItem>(response.guild);
			Tickers = response.tickers;
		}

		public IEnumerator PurchaseItem(ShopItem item)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("id", item.id);
			var client = new VoidHttpClient("/shop/buy");
			yield return client.Execute(postData);
		}

		/// <summary>
		/// setResponse lets each caller choose its own property, and the property is only assigned
		/// after the request completes.
		/// </summary>
		protected IEnumerator BuyItem(string url, ShopPremiumItem item, int quantity, Action<ResponseBuyItem> setResponse)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("id", item.id);
			postData.Add("quantity", quantity.ToString());
			var client = new HttpClient<ResponseBuyItem>(url);
			// False, so a purchase is never answered from the cache.
			yield return client.Execute(postData, false);
			setResponse(client.GetResult());
		}

		public IEnumerator PremiumBuyItem(ShopPremiumItem item, int quantity = 1)
		{
			// Only a premium purchase defaults quantity to 1; token and guild callers must pass
			// it.
			return BuyItem("/shop/premiumbuy", item, quantity, response => responsePremium = response);
		}

		public IEnumerator TokenBuyItem(ShopTokenItem item, int quantity)
		{
			return BuyItem("/shop/tokenbuy", item, quantity, response => responseToken = response);
		}

		public IEnumerator GuildBuyItem(ShopGuildItem item, int quantity)
		{
			return BuyItem("/shop/guildbuy", item, quantity, response => responseGuild = response);
		}

		/// <summary>
		/// Buys AP with orbs: the given points, or a full restore with 0.
		/// </summary>
		public IEnumerator RestoreAp(int point)
		{
			var postData = new Dictionary<string, string>();
			// The requested points go as "ap"; 0 means a full restore.
			postData.Add("ap", point.ToString());
			var client = new VoidHttpClient("/shop/restore");
			yield return client.Execute(postData);
		}
	}
}
