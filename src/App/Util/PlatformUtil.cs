/*
 * Maps a Unity runtime platform to a short lowercase platform name through a static lookup table,
 * and throws for any platform not in that table.
 */
using System;
using System.Collections.Generic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// All members are static; the table is built once when the class is initialized, and nothing
	/// in this class writes to it afterwards.
	/// </summary>
	public class PlatformUtil
	{
		/// <summary>
		/// IOS プラットフォーム名
		/// </summary>
		private const string iOSPlatformName = "ios";
		/// <summary>
		/// Android プラットフォーム名
		/// </summary>
		private const string AndroidPlatformName = "android";
		/// <summary>
		/// Windows 64bit プラットフォーム名
		/// </summary>
		private const string StandaloneWindows64PlatformName = "win64";
		/// <summary>
		/// Windows 64bit プラットフォーム名
		/// </summary>
		private const string LongStandaloneWindows64PlatformName = "standalonewindows64";
		/// <summary>
		/// Mac OS プラットフォーム名
		/// </summary>
		private const string StandaloneOSXPlatformName = "osx";
		/// <summary>
		/// Web サーバ プラットフォーム名
		/// </summary>
		private const string WebGLPlatformName = "webgl";

		/// <summary>
		/// プラットホーム名とUnityのプラットホームを紐付ける変数
		/// </summary>
		private static Dictionary<UnityEngine.RuntimePlatform, string> dictPlatformToString
		  = new Dictionary<UnityEngine.RuntimePlatform, string>()
	    {
	      { UnityEngine.RuntimePlatform.Android,              AndroidPlatformName },
	      { UnityEngine.RuntimePlatform.IPhonePlayer,         iOSPlatformName },
	      { UnityEngine.RuntimePlatform.WindowsPlayer,        StandaloneWindows64PlatformName },
	      { UnityEngine.RuntimePlatform.OSXPlayer,            StandaloneOSXPlatformName },
	      { UnityEngine.RuntimePlatform.WebGLPlayer,          WebGLPlatformName },
	    };

		/// <summary>
		/// Unityのプラットフォームからプラットフォーム名を取得する
		/// </summary>
		public static string ConvertPlatformStringFromPlatform(
		UnityEngine.RuntimePlatform platform)
		{
			// Only Android, iPhone, Windows player, OSX player and WebGL player are mapped. Any
			// editor platform, for example, is logged as an error here and then raises an
			// Exception.
			if (!dictPlatformToString.ContainsKey(platform))
			{
				DebugWrap.LogErrorFormat("Invalid Platform:{0}", platform);
				throw new Exception("Invalid Platform:" + platform);
			}
			// Reached only for mapped platforms; RuntimePlatform.WindowsPlayer, for example,
			// returns "win64".
			return dictPlatformToString[platform];
		}
	}
}
