/*
 * Fetches, sells, expands and exchanges items through coroutines that post to the items endpoints.
 * Only RequestItemList and ExchangeItem update items. SellItem and ExpandItemList use
 * VoidHttpClient and change nothing locally, so items keeps its old contents until the list is
 * requested again.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Model.Master;

namespace App.Service
{
	using Item = App.Model.Item;
	public class ItemService : ServiceBase
	{
		public Item[] items { get; private set; }
		
		public Item exchangeFrom { get; private set; }
		public Item exchangeTo { get; private set; }

		#region アイテム一覧取得
		public IEnumerator RequestItemList()
		{
			string url = "/items/list";
			
			// create and start request
			var client = new HttpClient<ResponseItemList>( url );
			yield return client.Execute( null, true, true, null, true );

			var response = client.GetResult();
			// Replaces the whole array with the server's copy.
			items = response.items;
		}
		
		private class ResponseItemList
		{
			public Item[] items;
		}
		#endregion
		
		#region アイテム使用機能 固定アイテムの使用、売却
		public IEnumerator SellItem(int itemId, int quantity)
		{
			var url = "/items/sell";
			var postData = new Dictionary<string, string>() {
				{"item_id", itemId.ToString()}, {"quantity", quantity.ToString()}
			};
			var client = new VoidHttpClient( url );
			yield return client.Execute( postData, true, true, null, true );
		}
		#endregion
		
		#region アイテム使用機能 上限数増加
		public IEnumerator ExpandItemList( ConsumeType type )
		{
			var url = "/items/expand";
			Dictionary<string, string> postData = new Dictionary<string, string>(){
				{"type", type.ToString()}
			};
			var client = new VoidHttpClient( url );
			yield return client.Execute( postData, true, true, null, true );
		}
		#endregion
		
		#region アイテム使用機能 交換
		public IEnumerator ExchangeItem(int itemId, int quantity)
		{
			var url = "/items/exchange";
			var postData = new Dictionary<string, string>() {
				{"item_id", itemId.ToString()}, {"quantity", quantity.ToString()}
			};
			var client = new HttpClient<ResponseItemExchange>( url );
			yield return client.Execute( postData, true, true, null, true );
			var response = client.GetResult();
			// An exchange returns both sides of the trade and the full item list, so all three
			// properties are set together from one response.
			exchangeFrom = response.from;
			exchangeTo = response.to;
			items = response.items;
		}
		
		private class ResponseItemExchange
		{
			public Item from;
			public Item to;
			public Item[] items;
		}
		#endregion
	}
}
