/*
 * Requests the popup list and disables popups through coroutines; only the list request keeps a
 * result, in responsePopupList.
 */
using App.Model;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class PopupService : ServiceBase
	{
		public PopupList responsePopupList;
		
		[UrlPath("/popup/list")]
		public IEnumerator RequestPopupList()
		{
			var url = "/popup/list";
			HttpClient<PopupList> client = new HttpClient<PopupList>( url );
			yield return client.Execute( null, true, true, null, true );		
			// Read responsePopupList only after this coroutine has finished.
			responsePopupList = client.GetResult();
		}
		
		[UrlPath("/popup/disable")]
		public IEnumerator RequestPopupDisables()
		{
			var url = "/popup/disable";
			VoidHttpClient client = new VoidHttpClient( url );
			// Unlike RequestPopupList, this passes a non-null post dictionary.
			Dictionary<string, string> postData = new Dictionary<string, string>();
			//空っぽだとレスポンスに"null"型が返って来てOAuthによる認証に失敗するので、
			//ポップアップを開いた時の処理と差別化をかける為に空のダミー情報を埋め込む
			postData.Add("dummy", "data");
			yield return client.Execute( postData, false, true, null, true );
		}
		
		public class PopupList
		{
			public Popup[] popup_list;
		}
	}
}
