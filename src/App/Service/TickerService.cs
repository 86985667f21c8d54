/*
 * Calls the /ticker/helper endpoint through VoidHttpClient and reads no result from it.
 */
using App.Model;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class TickerService : ServiceBase
	{

		/// <summary>
		/// ヘルス状態チェック
		/// </summary>
		public IEnumerator RequestHelper()
		{
			var url = "/ticker/helper";
			var client = new VoidHttpClient(url);
			yield return client.Execute();
		}
	}
}
