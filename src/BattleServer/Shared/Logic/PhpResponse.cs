/*
 * Models a server reply and parses it. HttpResponse decodes the body text as a JSON object. It
 * turns the meta and error entries into Meta and PhpErrorMessage by writing them back to JSON with
 * JsonFx and reading them into the typed classes, and it takes trace as a string. It then sets
 * isError from those parts and from the status in the HttpResponseHeader. Meta and PhpErrorMessage
 * are plain serializable data holders filled by that step.
 */
using System;
using System.Text;
using System.Collections.Generic;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Logic
{
	/// <summary>
	/// レスポンス情報
	/// </summary>
	[Serializable]
	public class Meta
	{
		public bool cache;
		public string path;
		public DateTime timestamp;
		/// <summary>
		/// Defaults to DateTime.MaxValue, so a Meta built without an expires value holds the latest
		/// possible time.
		/// </summary>
		public DateTime expires = DateTime.MaxValue;
		public Update[] updates;
		public int errcode;                       // エラーコード(ネットワークエラー、アプリケーションエラー等)
		public string message;                    // エラーメッセージ
		public int master_api_version;
		public int image_version;
		public string master_hash;
		public bool maintenance;					//アタッチ時のサーバーメンテナンス表記
		public bool close;							//closeもしくはメンテナンス時にtrue
		public bool require_upgrade;				//アップグレード時にtrue
		public bool suspend;						//アカウントが凍結の場合trueに
		public string[] progress_ids;				// サーバー側の非同期処理IDリスト
		public bool is_multiple_requesting;
	}

	[Serializable]
	public class PhpErrorMessage
	{
		/// <summary>
		/// タイトル
		/// </summary>
		public string title;
		/// <summary>
		/// エラーメッセージ
		/// </summary>
		public string message;
		/// <summary>
		/// スタックトレース.
		/// </summary>
		public string trace;
		/// <summary>
		/// trueのとき、アプリを終了させる.
		/// </summary>
		public bool is_quit;
		/// <summary>
		/// TOPに戻るか.
		/// </summary>
        public bool is_need_top = true;
		/// <summary>
		/// OKボタンのテキスト.
		/// </summary>
		public string ok_text;
		/// <summary>
		/// Cancelボタンのテキスト
		/// </summary>
        public string cancel_text;
	}

	/// <summary>
	/// アップデート情報
	/// </summary>
	[Serializable]
	public class Update
	{
		public string path;
		public object content;
		public DateTime expires;
		public DateTime updated;
	}

	public class HttpResponse
	{
		protected string mText;
		protected byte[] mBytes;
		protected string mUrl;
		protected string mPhpStackTrace;
		protected Meta mMeta;
        protected PhpErrorMessage mPhpError;
		protected HttpResponseHeader mHeader;
		protected float mDuration;
		protected int mSize;

		/// <summary>
		/// Parsing runs in order: body, meta, then error and trace. An empty or null text parses as
		/// an empty object, so meta, error and trace stay null, and only a non-Ok status marks an
		/// error.
		/// </summary>
		public HttpResponse(string inUrl, HttpResponseHeader inHeader, string inText, string inError = null, float inDuration = 0, int inSize = 0, byte[] bytes = null)
		{
			mUrl = inUrl;
			mHeader = inHeader;
			mText = inText;
			mDuration = inDuration;
			mSize = inSize;
			mBytes = bytes;

			isError = false;
            
			// Becomes true once the body and its meta entry have parsed; a failure in error or
			// trace after that still sets isError but keeps inError from replacing meta.
			bool isNormal = false;
			try
			{
	        	var dic = string.IsNullOrEmpty(mText) ? new Dictionary<string, object>() : JsonSerializer.Deserialize<Dictionary<string, object>>(mText);
				mMeta = dic.ContainsKey("meta") ? JsonSerializer.Deserialize<Meta>(JsonFx.JsonWriter.Serialize(dic["meta"])) : null;
				isNormal = true;
				
				mPhpError = dic.ContainsKey("error") ? JsonSerializer.Deserialize<PhpErrorMessage>(JsonFx.JsonWriter.Serialize(dic["error"])) : null;
				// A trace value that is not a string makes this cast throw, which lands in the
				// catch below.
				mPhpStackTrace = dic.ContainsKey("trace") ? (string)dic["trace"] : null;

				// Any one of an error object, a meta message or a status other than Ok marks the
				// reply as an error; a meta whose message is null does not count on its own.
				if (mPhpError != null || (mMeta != null && mMeta.message != null) || mHeader.StatusCode != HttpStatusCode.Ok)
					isError = true;
			}
			catch (Exception)
			{
                isError = true;
				// Replaces the caller's header, so a reply that failed to parse reports
				// ParserFailed whatever status it arrived with.
				mHeader = HttpResponseHeader.ParserFailed;
			}

			// Used only when parsing stopped before isNormal. For example, with inError "500" and
			// unparseable text, meta becomes a new Meta whose message is "Server Error 500.".
			if (inError != null && !isNormal)
			{
				mMeta = new Meta();
				mMeta.message = "Server Error " + inError + ".";
				isError = true;
			}
		}

		/// <summary>
		/// Leaves every field at its default, so isError is false and every accessor returns null
		/// or zero.
		/// </summary>
		protected HttpResponse()
		{
		}

		/// <summary>
		/// Builds a JSON body holding a meta message and runs it through the normal constructor, so
		/// that message alone sets isError, and the header reports RequestTimeout.
		/// </summary>
		public static HttpResponse Timeout(string inUrl)
		{
			var meta = new Meta();
			meta.message = "Time out error";

			string text = JsonFx.JsonWriter.Serialize(new Dictionary<string, object>{{"meta", meta}});
			return new HttpResponse(inUrl, HttpResponseHeader.Timeout, text);
		}

		public override string ToString()
		{
			// Prefers the raw bytes, decoded with Encoding.Default, the platform's default
			// encoding; the text is returned only when no bytes were given.
			if (mBytes != null)
			    return Encoding.Default.GetString(mBytes);
			return mText;
		}

		public bool isError { get; private set; }
		public Meta meta { get { return mMeta; } }
		public PhpErrorMessage phpErrorMessage { get { return mPhpError; } }
		public string phpStackTrace { get { return mPhpStackTrace; } }
		public string url { get { return mUrl; } }
		public byte[] bytes { get { return mBytes; } }
		public HttpResponseHeader header { get { return mHeader; } }
		public float duration { get { return mDuration; } }
		public int size { get { return mSize; } }
	}
}
