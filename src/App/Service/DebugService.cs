/*
 * Coroutines that call the server's /debug/ endpoints; the caller has to drive each one to its
 * end. Each method builds a path, sometimes with query parameters and sometimes with a form
 * dictionary, then yields Execute on a client with the same two true flags. Most calls use
 * VoidHttpClient and read nothing back. Only RequestTerrainStageList reads a response and keeps
 * state: it unwraps the list field into responseTerrainStageList.
 */
using System.Collections.Generic;

namespace App.Service {
	public class DebugService {

		#region API RESPONSE INNER CLASS
		/// <summary>
		/// One row of the terrain-stage response; the snake_case field names are the keys read from
		/// the response.
		/// </summary>
		public class ResponseTerrainStage
		{
			public string terrain_id;
			public int stage_id;
			public string stage_name;
		}

		/// <summary>
		/// Private wrapper that matches the response's outer object; only its list field is kept.
		/// </summary>
		private class ResponseTerrainStageList
		{
			public ResponseTerrainStage[] list;
		}
		#endregion

		/// <summary>
		/// Set only by RequestTerrainStageList; it stays null until that coroutine has run to its
		/// end.
		/// </summary>
		public ResponseTerrainStage[] responseTerrainStageList;

		public System.Collections.IEnumerator RequestAddfriends() {
			// 友達追加
			var url = "/debug/addfriends";

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				null,
				true,
				true
			);
		}

		public System.Collections.IEnumerator RequestAddLupi(int lupi) {
			// lupi is an int, so plain concatenation gives a valid query; for example, 500 yields
			// /debug/addlupi?lupi=500.
			var url = "/debug/addlupi?lupi=" + lupi;

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				null,
				true,
				true
			);
		}

		public System.Collections.IEnumerator RequestAddOrb() {
			var url = "/debug/addbonus?type=orb&id=6";

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				null,
				true,
				true
			);
		}


		/// <summary>
		/// type.ToString() sends the enum member's name, and count goes out under the id key, not
		/// under quantity.
		/// </summary>
		public System.Collections.IEnumerator RequestSendBonus(App.Model.BonusContentType type, int count) {
			// プレゼント送信
			var url = string.Format("/debug/sendbonus?type={0}&id={1}",
				type.ToString(),
				count.ToString()
			);

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				null,
				true,
				true
			);
		}

		public System.Collections.IEnumerator RequestAP() {
			var url = "/debug/apmax";

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				null,
				true,
				true
			);
		}

		/// <summary>
		/// Unlike the query-string calls above, this request and the ones after it send their
		/// arguments as post data.
		/// </summary>
		public System.Collections.IEnumerator RequestAddItem(int itemId, int quantity)
		{
			var url = "/debug/additem";
			var postData = new Dictionary<string, string> 
			{ 
				{ "item_id", itemId.ToString() },
				{ "quantity", quantity.ToString() }
			};

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				postData,
				true,
				true
			);
		}

		public System.Collections.IEnumerator RequestAddRune(int runeId, int quantity)
		{
			var url = "/debug/addrune";
			var postData = new Dictionary<string, string> 
			{ 
				{ "rune_id", runeId.ToString() },
				{ "quantity", quantity.ToString() }
			};

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				postData,
				true,
				true
			);
		}

		/// <summary>
		/// type is posted exactly as given, and quantity defaults to 1 when the caller omits it.
		/// </summary>
		public System.Collections.IEnumerator RequestAddBonus(string type, int id, int quantity = 1)
		{
			var url = "/debug/addbonus";
			var postData = new Dictionary<string, string> 
			{ 
				{ "type", type },
				{ "id", id.ToString() },
				{ "quantity", quantity.ToString() }
			};

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				postData,
				true,
				true
			);
		}

		public System.Collections.IEnumerator RequestClearTutorial (int progressId)
		{
			var url = "/debug/tutorialclear";
			var postData = new Dictionary<string, string>
			{
				{ "progress_id", progressId.ToString() },
			};
			
			var client = new VoidHttpClient(url);
			yield return client.Execute(
				postData,
				true,
				true
				);
			
		}

		public System.Collections.IEnumerator RequestAddMap(int stageId)
		{
			var url = "/debug/addmap";
			var postData = new Dictionary<string, string> 
			{ 
				{ "stage_id", stageId.ToString() },
			};

			var client = new VoidHttpClient(url);
			yield return client.Execute(
				postData,
				true,
				true
				);
		}
		
		public System.Collections.IEnumerator RequestTerrainStageList()
		{
			var url = "/debug/terrainstages";
			var client = new HttpClient<ResponseTerrainStageList> (url);
			yield return client.Execute (
				null,
				true,
				true
				);
			
			// GetResult is read only after the yield, once Execute has finished; the array is
			// stored as returned, so it may be null.
			var result = client.GetResult();
			responseTerrainStageList = result.list;
		}
	}
}
