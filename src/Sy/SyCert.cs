/*
 * Keeps the login credentials in static fields shared by the whole process: an API session id and
 * an OAuth token and secret. SetCertInfo fills them, InitializeFields clears all three, and
 * IsLogined and the getters read them back.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace Sy
{
	/**
	 * Certification:
	 * 認証を管理するクラス
	 */
	public class SyCert
	{	
		// OAuth: Tokenキー
		protected static string oauthToken;
	
		// OAuth: Tokenシークレット
		protected static string oauthTokenSecret;
		
		protected static string apiSessionId = null;
		
		public static string ApiSessionId
		{
			get 
			{
				// The getter still returns the null or empty value after logging the warning, so
				// callers must check the result themselves.
				if (string.IsNullOrEmpty(apiSessionId))
				{				
					DebugWrap.LogWarning("Can't get session_id. Initialize with TopScene");
				}
				return apiSessionId;
			}
			set 
			{
				apiSessionId = value;
			}
		}
		
		public static bool IsLogined()
		{
			// Login status depends only on the session id; the OAuth fields are not checked.
			return !string.IsNullOrEmpty(apiSessionId);
		}
		
		// OAuth: Tokenキー
		public static string OauthToken
		{
			get { return oauthToken; }
		}
	
		// OAuth: Tokenシークレット
		public static string OauthTokenSecret
		{
			get { return oauthTokenSecret; }
		}
	
		public static void SetCertInfo(string inApiSessionId, string inOAuthToken, string inOAuthSecret)
		{
			apiSessionId = inApiSessionId;
			
			// A null token keeps the earlier token and secret, so the session id can be replaced
			// without dropping stored OAuth credentials. The secret is stored together with any
			// non-null token, even when the secret is null.
			if (inOAuthToken != null)
			{
				oauthToken = inOAuthToken;
				oauthTokenSecret = inOAuthSecret;
			}
		}
	
		// InitializeUnityが呼ばれるたびに、一度静的フィールドを初期化
	 	public static void InitializeFields()
		{
			apiSessionId = null;
			oauthToken = null;
			oauthTokenSecret = null;
		}
	}
}
