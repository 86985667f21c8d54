/*
 * Clears local data once the user confirms. It empties Unity's asset cache, resets the
 * "initialDownload" flag and deletes the chat log SQLite database through Android's Java API. It
 * then shows a completion dialog and closes.
 */
using UnityEngine;

namespace App.Controller
{
	public class CacheClearDialog : DialogController
	{
		public void OnClickOK()
		{
			// アセットのキャッシュを削除
			Caching.CleanCache();
			
			// 初回ダウンロードのステータスもリセット
			PreviewLabs.PlayerPrefs.SetBool("initialDownload", false);

      // チャットのログDBを削除
			AndroidJavaClass clsSQLite = new AndroidJavaClass("android.database.sqlite.SQLiteDatabase");
			AndroidJavaObject objDBPath = new AndroidJavaClass ("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject> ("currentActivity").Call<AndroidJavaObject> ("getDatabasePath", "enishsdk_chatlog_database");

			clsSQLite.CallStatic<bool> ("deleteDatabase", objDBPath);
			
			// 完了を通知する
			App.Util.CoroutineWrapper.BeginCoroutine(
				SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("CacheClearDone", "ok", null, true)
			);
			
			// The completion dialog coroutine is started without waiting, so Close runs straight
			// away.
			Close();
		}
	}
}
