/*
 * Loads and edits the player's chat phrases and auto-talk phrases. RequestPhraseList fills both
 * arrays from one response. The edit and reset calls use a separate endpoint for each kind and
 * replace only that kind's array with what the server returns. Arrays sent for editing are
 * serialized to JSON with JsonFx and posted in a form field named phrases.
 */
using System.Collections;
using System.Collections.Generic;
using JsonFx;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// フレーズのサービスを提供するクラスです。
	/// </summary>
	public class PhraseService : ServiceBase
	{
		/// <summary>
		/// フレーズの取得結果レスポンスです。
		/// </summary>
		class PhraseListResponse
		{
			public Phrase[] phrases;
			/// <summary>
			/// The server key auto_talk maps to autoTalks, while phrases binds by its own field
			/// name.
			/// </summary>
			[JsonName("auto_talk")]
			public AutoTalk[] autoTalks;
		}

		class AutoTalkEditResponse
		{
			/// <summary>
			/// The auto-talk endpoints return their array under the key phrases, which is why this
			/// field holds AutoTalk items.
			/// </summary>
			public AutoTalk[] phrases;
		}

		/// <summary>
		/// フレーズです。
		/// </summary>
		public Phrase[] phrases;

		/// <summary>
		/// 自動会話のフレーズです。
		/// </summary>
		public AutoTalk[] autoTalks;


		/// <summary>
		/// フレーズリストをリクエストします。
		/// </summary>
		/// <returns>The phrase list.</returns>
		public IEnumerator RequestPhraseList()
		{
			var url = "/phrase/list";
			var client = new HttpClient<PhraseListResponse>(url);

			yield return client.Execute();

			var response = client.GetResult();

			this.phrases = response.phrases;
			this.autoTalks = response.autoTalks;
		}

		/// <summary>
		/// フレーズを変更します。
		/// </summary>
		/// <returns>The phrase edit.</returns>
		public IEnumerator RequestPhraseEdit(Phrase[] phrases = null)
		{
			// The whole array becomes one JSON string and is sent in a single form field.
			var json = JsonWriter.Serialize(phrases);
			var url = "/phrase/edit";
			var form = new Dictionary<string, string>{
				{ "phrases", json },
			};
			var client = new HttpClient<PhraseListResponse>(url);

			yield return client.Execute(form);

			var response = client.GetResult();

			// Only phrases is taken from the response; autoTalks keeps its earlier value.
			this.phrases = response.phrases;
		}

		//自動会話文章編集
		public IEnumerator RequestAutoTalkEdit(AutoTalk[] autoTalks = null)
		{
			// Uses the same form key, phrases, as the phrase edit, but posts to /phrase/autoedit
			// and reads the reply through AutoTalkEditResponse.
			var json = JsonWriter.Serialize(autoTalks);
			var url = "/phrase/autoedit";
			var form = new Dictionary<string, string>{
				{ "phrases", json },
			};
			var client = new HttpClient<AutoTalkEditResponse>(url);

			yield return client.Execute(form);

			var response = client.GetResult();

			this.autoTalks = response.phrases;
		}

		/// <summary>
		/// フレーズをリセットします。
		/// </summary>
		/// <returns>The phrase reset.</returns>
		public IEnumerator RequestPhraseReset()
		{
			var url = "/phrase/reset";
			var client = new HttpClient<PhraseListResponse>(url);
			// The only form field is p, with the value 1.
			var data = new Dictionary<string, string> {
				{ "p", "1" },
			};

			yield return client.Execute(data);

			var response = client.GetResult();

			// A reset replaces only phrases; autoTalks has its own reset call.
			this.phrases = response.phrases;
		}

		//自動会話文章リセット
		public IEnumerator RequestAutoTalkReset(AutoTalk[] autoTalks = null)
		{
			var url = "/phrase/autoreset";
			var client = new HttpClient<AutoTalkEditResponse>(url);
			var data = new Dictionary<string, string> {
				{ "p", "1" },
			};

			yield return client.Execute(data);

			var response = client.GetResult();

			// Replaces autoTalks with the list the server returns after the reset.
			this.autoTalks = response.phrases;
		}
	}
}
