/*
 * Reads and writes the player's push notification settings. RequestGetPushOptions fetches them
 * from /option/get and stores them in Options. RequestSetPushOptions posts each flag of an
 * OptionContent as its own form field to /option/set. The field names match the server's keys, so
 * one class carries the settings in both directions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Service
{
	public class OptionService : ServiceBase
	{
		/// <summary>
		/// クライアント通知オプションコンテンツ
		/// </summary>
		/// <remarks>サーバーそのままのフィールド名を使用</remarks>
		public class OptionContent
		{
			/// <summary>フレンド申請通知</summary>
			public int push_friend_request;

			/// <summary>パーティー招待通知</summary>
			public int push_invite_party;

			/// <summary>チャンネル招待通知</summary>
			public int push_invite_channel;

			/// <summary>ギルド招待通知</summary>
			public int push_guild_invite;

			/// <summary>ギルド申請通知</summary>
			public int push_guild_request;

			/// <summary>ギルド加入通知</summary>
			public int push_guild_join;

			/// <summary>ギルド・リーダー変更通知</summary>
			public int push_guild_leader;

			/// <summary>ギルド・サブリーダー変更通知</summary>
			public int push_guild_subleader;

			/// <summary>イベント発生通知</summary>
			public int push_event;

			/// <summary>ＡＰＭＡＸ通知</summary>
			public int push_ap_max;
			
			/// <summary>バディチェスト通知</summary>
			public int push_chest;
		}

		/// <summary>
		/// クライアント通知オプションレスポンス
		/// </summary>
		/// <remarks>サーバーそのままのフィールド名を使用</remarks>
		public class ResponseOptions
		{
			/// <summary>
			/// The server nests the settings under an option key, and this wrapper matches that
			/// shape so it can be deserialized.
			/// </summary>
			public OptionContent option;
		}



		public OptionService()
		{
		}



		/// <summary>現在のクライアント通知設定</summary>
		public OptionContent Options { get; private set; }


		/// <summary>
		/// クライアント通知設定の取得
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestGetPushOptions()
		{
			var url = "/option/get";
			var client = new HttpClient<ResponseOptions>(url);

			yield return client.Execute();

			// Only the inner option object is kept; Options stays null until this request
			// completes.
			Options = client.GetResult().option;
		}


		/// <summary>
		/// クライアント通知設定の変更
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestSetPushOptions(OptionContent options)
		{
			var url = "/option/set";
			// Each of the eleven int flags is sent as decimal text under the key it was read with;
			// for example, push_event 1 is sent as "1". options must not be null, since every
			// field is read.
			var postData = new Dictionary<string, string> (){
				{ "push_friend_request", options.push_friend_request.ToString() },
				{ "push_invite_party", options.push_invite_party.ToString() },
				{ "push_invite_channel", options.push_invite_channel.ToString() },
				{ "push_guild_invite", options.push_guild_invite.ToString() },
				{ "push_guild_request", options.push_guild_request.ToString() },
				{ "push_guild_join", options.push_guild_join.ToString() },
				{ "push_guild_leader", options.push_guild_leader.ToString() },
				{ "push_guild_subleader", options.push_guild_subleader.ToString() },
				{ "push_event", options.push_event.ToString() },
				{ "push_ap_max", options.push_ap_max.ToString() },
				{ "push_chest", options.push_chest.ToString() },
			};
			// Setting does not update Options, so RequestGetPushOptions has to run again to show
			// the stored values.
			var client = new VoidHttpClient(url);

			yield return client.Execute (postData);
		}
	}
}
