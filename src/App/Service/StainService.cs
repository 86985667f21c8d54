/*
 * Sends a dye request for one or more artifacts and keeps the item list the server returns. The
 * dye entries are serialized to a single JSON string and posted as one form field, next to the
 * payment type.
 */
using App.Model;
using BattleServer.Shared.UnityWrap;

using JsonFx;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class StainService : ServiceBase
	{
		public ResponseItemList responseItemList;

		/// <summary>
		/// RequestColorArtifact to dying
		/// </summary>
		/// <param name="dyingParams">染色の情報</param>
		/// <param name="useOrb">True: オーブを使う, False: アイテムを使う</param>
		[UrlPathAttribute("/artifact/dying")]
		public IEnumerator RequestArtifactdying(List<DyingParam> dyingParams, bool useOrb = false)
		{
			string url = "/artifact/dying";
	
			var postData = new Dictionary<string, string>();
			// The payment type is posted as the literal orb or item, chosen by useOrb.
			postData.Add("type", useOrb? "orb": "item");
			// The whole list, with each artifact's colour entries, goes into the one dyings field
			// as JSON text.
			postData.Add("dyings", JsonWriter.Serialize(dyingParams));
			HttpClient<ResponseItemList> client = new HttpClient<ResponseItemList>(url);

			// Cleared before the request, so while the coroutine waits a caller sees null rather
			// than the previous reply.
			responseItemList = null;

			// False is passed where the other services pass their cache flag, so a dye request is
			// not answered from cache.
			yield return client.Execute(postData, false);
			responseItemList = client.GetResult();
		}

		public class DyingParam : ModelBase
		{
			public string aid;
			public ColorParam[] color;
		}

		public class ColorParam : ModelBase
		{
			public int idx;
			public int id;
			public int qty;
		}

		public class ResponseItemList : ModelBase
		{
			public List<Item> items;
		}
	}
}
