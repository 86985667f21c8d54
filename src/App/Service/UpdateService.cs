/*
 * Asks the server which master data entries need updating for a given master API version, and
 * keeps the returned list for callers to read.
 */
using System.Collections;
using App.Model;
using App.Model.Update;

namespace App.Service
{
	public class UpdateService : ServiceBase
	{
		public UpdateStatus[] updateMasterPaths { get; private set; }

		/// <summary>
		/// アップデートチェック
		/// </summary>
		public IEnumerator RequestUpdateList(int version = 0)
		{
			var url = "/update/list";
			// The version goes in the query string, so the default 0 requests
			// /update/list?master_api_version=0. The private setter means only this coroutine
			// replaces updateMasterPaths.
			url += "?master_api_version=" + version;
			var client = new HttpClient<UpdateListResponse>(url);
			yield return client.ExecuteForUpdateApi();
			var response = client.GetResult();
			this.updateMasterPaths = response.apis;
		}

		class UpdateListResponse
		{
			public UpdateStatus[] apis;
		}
	}
}
