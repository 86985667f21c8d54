/*
 * Builds OAuth 1.0 HMAC-SHA1 signatures and Authorization header strings on top of the SyOAuthBase
 * helpers. GenerateAuthorizationHeader makes a fresh timestamp and nonce and signs the request
 * through the short GenerateSignature overload. It then URL-encodes the signature and formats it
 * with the consumer key into the header. The token secret is not a parameter and is read from
 * SyCert.OauthTokenSecret instead.
 */
namespace Sy
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using BattleServer.Shared.UnityWrap;
	using UnityEngine;

	/// <summary>
	/// OAuth処理.
	/// </summary>
	public class SyOAuth : SyOAuthBase<SyOAuth>
	{
		/// <summary>
		/// 署名データ生成
		/// </summary>
		/// <param name="url">アクセスときに発行したURL</param>
		/// <param name="consumerKey">リソースアクセスするアプリのコンシューマキー</param>
		/// <param name="consumerSecret">リソースアクセスするアプリのコンシューマシークレットキー</param>
		/// <param name="token">ユーザおよびアプリに紐付けられたアクセストークン</param>
		/// <param name="tokenSecret">ユーザおよびアプリに紐付けられたアクセストークンのシークレットキー</param>
		/// <param name="httpMethod">ヘッダ種別(「GET, POST」)</param>
		/// <param name="timeStamp">タイムスタンプ</param>
		/// <param name="nonce">ノンス</param>
		/// <param name="parameters">httpメソッドの末尾に付与するデータ(何も無い場合はnull)</param>
		/// <returns>生成された署名データ</returns>
		public string GenerateSignature(Uri url,
			string consumerKey,
			string consumerSecret,
			string token,
			string tokenSecret,
			string httpMethod,
			string timeStamp,
			string nonce,
			Dictionary<string,string> parameters)
		{
			// The base overload fills these out values, but this method discards them and returns
			// only the signature.
			string normalizedUrl;
			string normalizedRequestParameters;
			// The signature type is fixed to HMACSHA1 so it agrees with the oauth_signature_method
			// that GenerateAuthorizationHeader writes.
			return GenerateSignature(url, consumerKey, consumerSecret, token, tokenSecret, httpMethod, timeStamp, nonce, parameters, SignatureTypes.HMACSHA1, out normalizedUrl, out normalizedRequestParameters);
		}
		
		/// <summary>
		/// OAuth認証用のヘッダ文字列を生成する
		/// </summary>
		/// <param name="url">アクセスときに発行したURL</param>
		/// <param name="consumerKey">リソースアクセスするアプリのコンシューマキー</param>
		/// <param name="consumerSecret">リソースアクセスするアプリのコンシューマシークレットキー</param>
		/// <param name="token">ユーザおよびアプリに紐付けられたアクセストークン</param>
		/// <param name="httpMethod">ヘッダ種別(「GET, POST」)</param>
		/// <param name="parameters">httpメソッドの末尾に付与するデータ(何も無い場合はnull)</param>
		public string GenerateAuthorizationHeader(Uri url,
			string consumerKey,
			string consumerSecret,
			string token,
			string httpMethod,
			Dictionary<string,string> parameters)
		{
			var timestamp = GenerateTimeStamp();
			var nonce = GenerateNonce();
			// The same timestamp and nonce are used here and in the header, since the signature
			// covers them.
			var signature = GenerateSignature(url, consumerKey, consumerSecret, token, SyCert.OauthTokenSecret, httpMethod, timestamp, nonce, parameters);
			// Encoding keeps reserved characters in the signature from breaking the quoted header
			// value.
			signature = UrlEncode(signature); 
			var header = string.Format("OAuth oauth_consumer_key=\"{0}\",oauth_nonce=\"{1}\",oauth_signature_method=\"HMAC-SHA1\",oauth_timestamp=\"{2}\",oauth_version=\"1.0\",oauth_signature=\"{3}\"",
				consumerKey, nonce, timestamp, signature);
			// A null token adds no oauth_token field; otherwise the field is appended after
			// oauth_signature.
			if (token != null) {
				header += ",oauth_token=" + token;
			}
			
			return header;
		}
	}
}
