/*
 * Gathers device identity details. SyUdid pairs an id with its type, and SyDevice reports model,
 * OS and platform strings from Unity's SystemInfo and hashes strings with SHA-1.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

namespace Sy
{
	/**
	 * Udid: UDIDのデータをまとめて保持する
	 */
	public class SyUdid
	{
		public string type;
		public string id;
	
		public SyUdid(string type, string id)
		{
			this.type = type;
			this.id = id;
		}
	
		public override string ToString()
		{
			// Joins the two parts with a colon: type "a" and id "b" give "a:b". A null part
			// becomes empty text.
			return type + ":" + id;
		}
	}
	
	/**
	 * Device: デバイス特有の情報にアクセスするAPI
	 */

	public class SyDevice
	{
		/**
		 * GetModelName: モデル名(Product名)
		 *
		 * @return string モデル名
		 * Android:Product
		 */
		public static string GetModelName()
		{
			string product = string.Empty;
				product = SystemInfo.deviceModel;

			return product;
		}
	
		/**
		 * GetOsVersion: OSのバージョン名(RELEASE名)取得
		 *
		 * @return string OSのバージョン名
		 */
		public static string GetOsVersion()
		{
			return SystemInfo.operatingSystem;				
		}
			
		/**
		 * GetPlatform: プラットフォーム名の取得
		 *
		 * @return string プラットフォーム名
		 */
		public static string GetPlatform()
		{
			// Returns a fixed value, whatever system is actually running.
			return "android";		
		}
		
		public static string ComputeHash(string data)
		{
			// Null or empty input returns null instead of a hash.
			if(string.IsNullOrEmpty(data))
			{
				return null;
			}

			// The text is encoded as ASCII, hashed to a 20-byte SHA-1 digest, and returned as 28
			// Base64 characters ending in one "=".
			var sha = new SHA1CryptoServiceProvider();
			var bytes = Encoding.ASCII.GetBytes(data);
			var hashedData = sha.ComputeHash(bytes);
			return Convert.ToBase64String(hashedData);
		}
	}
}
