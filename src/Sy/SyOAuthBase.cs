/*
 * Builds OAuth 1.0 HMAC-SHA1 signatures for a singleton component. UrlEncode does the
 * percent-encoding that every other step relies on. GenerateTimeStamp and GenerateNonce give the
 * per-request oauth_timestamp and oauth_nonce. GenerateSignature merges the url's query, the extra
 * parameters and the oauth_* values into the base string and signs it, returning the normalized
 * url and parameter string for the caller to reuse.
 */
namespace Sy
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text;
	using UnityEngine;

	/// <summary>
	/// OAuth 1.0 署名の基本処理.
	/// </summary>
	public class SyOAuthBase<T> : SySingleton<T> where T : MonoBehaviour
	{
		/// <summary>
		/// 署名方式
		/// </summary>
		public enum SignatureTypes
		{
			HMACSHA1
		}

		protected const string OAuthVersion = "1.0";
		protected const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~";

		/// <summary>
		/// One generator per instance, so the nonces of one component come from a single sequence.
		/// </summary>
		private readonly System.Random random = new System.Random();

		/// <summary>
		/// RFC 3986 の形でエンコードする(英数字と -_.~ 以外は %XX)
		/// </summary>
		public string UrlEncode(string value)
		{
			var result = new StringBuilder();
			// Works on UTF-8 bytes, so a non-ASCII character becomes several escapes: "é" gives
			// "%C3%A9" and "a b" gives "a%20b"; null encodes as empty.
			foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
			{
				if (UnreservedChars.IndexOf((char)b) >= 0)
				{
					result.Append((char)b);
				}
				else
				{
					result.Append('%').Append(b.ToString("X2"));
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// 1970/1/1からの経過秒数
		/// </summary>
		public string GenerateTimeStamp()
		{
			var span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Convert.ToInt64 rounds the fractional seconds to a whole second.
			return Convert.ToInt64(span.TotalSeconds).ToString();
		}

		public string GenerateNonce()
		{
			// Next excludes its upper bound, so the nonce lies from 123400 to 9999998, and nonces
			// can repeat.
			return random.Next(123400, 9999999).ToString();
		}

		/// <summary>
		/// 署名データ生成. The base string is the method, the url without query and the sorted
		/// parameters (the url's query, the post data and the oauth_* values).
		/// </summary>
		public string GenerateSignature(Uri url,
			string consumerKey,
			string consumerSecret,
			string token,
			string tokenSecret,
			string httpMethod,
			string timeStamp,
			string nonce,
			Dictionary<string,string> parameters,
			SignatureTypes signatureType,
			out string normalizedUrl,
			out string normalizedRequestParameters)
		{
			var pairs = new List<KeyValuePair<string, string>>();
			foreach (var part in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var kv = part.Split(new[] { '=' }, 2);
				// A part without '=' keeps an empty value, so "?a=1&b" gives (a,"1") and (b,"").
				pairs.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty));
			}
			if (parameters != null)
			{
				pairs.AddRange(parameters.Select(p => new KeyValuePair<string, string>(p.Key, p.Value ?? string.Empty)));
			}
			pairs.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
			pairs.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
			pairs.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
			pairs.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
			pairs.Add(new KeyValuePair<string, string>("oauth_version", OAuthVersion));
			if (!string.IsNullOrEmpty(token))
			{
				pairs.Add(new KeyValuePair<string, string>("oauth_token", token));
			}

			normalizedUrl = string.Format("{0}://{1}", url.Scheme, url.Host);
			// Only a non-default port stays in the url: 8080 is kept, while 443 on https is
			// dropped.
			if (!url.IsDefaultPort)
			{
				normalizedUrl += ":" + url.Port;
			}
			normalizedUrl += url.AbsolutePath;
			// Sorting happens after encoding, by ordinal key then value, so duplicate keys all
			// stay and are ordered by their encoded values.
			normalizedRequestParameters = string.Join("&", pairs
				.Select(p => new KeyValuePair<string, string>(UrlEncode(p.Key), UrlEncode(p.Value)))
				.OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
				.Select(p => p.Key + "=" + p.Value).ToArray());

			// An empty or null token secret still leaves the trailing "&" in the key.
			var key = UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret);
			var signatureBase = httpMethod.ToUpperInvariant() + "&" + UrlEncode(normalizedUrl) + "&" + UrlEncode(normalizedRequestParameters);
			// ASCII is enough here because every byte outside the unreserved set is already
			// percent-encoded.
			using (var hash = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
			{
				return Convert.ToBase64String(hash.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
			}
		}
	}
}
