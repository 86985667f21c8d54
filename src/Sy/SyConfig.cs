/*
 * Loads application settings from encrypted text resources into a singleton that is created on
 * first use, then serves them by key. The first GetInstance call decrypts and JSON-decodes the
 * "Config/Production" resource into the config table and "Config/Domain" into the domain table.
 * The static properties read values through Get, and the server and domain ones first prefer a
 * non-empty override saved in SyPlayerPrefs. Convert is a project-side step that encrypts plain
 * config files into the Resources folder that loading reads from, using the same password string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sy
{
	/**
	 * Config Controller.
	 * アプリケーション固有のデータを保存する
	 * 	ドメインや鍵データ、クラス名などもここに保管する（予定）
	 */
	public class SyConfig
	{
		/// <summary>
		/// Production is both a resource name under Config/ and the only file whose absence makes
		/// loading throw.
		/// </summary>
		private const string Production = "Production";
		private const string Devel = "Devel";
		private const string Staging = "Staging";
		private const string Sandbox = "Sandbox";
		private const string Person = "Person";
		private const string Domain = "Domain";
		private const string Config = "Config";
		/// <summary>
		/// Used as the password for encrypting in Convert and for decrypting in GetTextResource, so
		/// resources only load if both sides use this same value.
		/// </summary>
		private const string encrypt = "CONFIG_ENCRYPTION_PASSWORD";

		/// <summary>
		/// Built on the first GetInstance call, so the first static property read triggers every
		/// resource load and decryption.
		/// </summary>
		private static SyConfig instance;
		protected Hashtable config;
		
		protected Hashtable domain;
	
		// singletonのためデフォルトのコンストラクタを使用不可にすると言われたので.
		protected SyConfig()
		{
			// Loading runs in the constructor. A missing production file or a failed decryption
			// escapes from GetInstance before instance is assigned, so the next call tries again.
			initialize();
		}
	
		public static SyConfig GetInstance()
		{
			if (instance == null)
			{
				instance = new SyConfig();
			}
			return instance;
		}
	
		protected void initialize()
		{
			InitializeConfig();
			// The domain file is optional: with raiseError false, a missing resource gives an
			// empty table instead of an exception.
			domain = ReadConfig("Config/Domain",false);
		}
		
		IEnumerable<string> SelectConfigFiles()
		{
			yield return Production;
		}
		
		void InitializeConfig()
		{
			config = new Hashtable();
			foreach(string i in SelectConfigFiles())
			{
				// Keys from later files overwrite earlier ones. Only the Production file raises an
				// error when absent. SelectConfigFiles yields just that one name, so a single file
				// fills the table.
				foreach(DictionaryEntry e in ReadConfig("Config/" + i,i==Production))
				{
					config[e.Key] = e.Value;
				}
			}
		}
		
		#region static methods
		public static string DomainApp
		{
			get
			{
				// A saved preference wins only if it is non-empty; a null or "" preference falls
				// back to the config value from Get. The same rule holds for each of these
				// domain-style properties.
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("DomainApp", null)) ? Get("DomainApp") : SyPlayerPrefs.GetString("DomainApp", null);
			}
		}
				
		public static string DomainImg
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("DomainImg", null)) ? Get("DomainImg") : SyPlayerPrefs.GetString("DomainImg", null);
			}
		}
		
		public static string DomainAsset
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("DomainAsset", null)) ? Get("DomainAsset") : SyPlayerPrefs.GetString("DomainAsset", null);
			}
		}
		
		public static string AssetSubPath
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("AssetSubPath", null)) ? Get("AssetSubPath") : SyPlayerPrefs.GetString("AssetSubPath", null);
			}
		}
		
		public static string BattleServer
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("BattleServer", null)) ? Get("BattleServer") : SyPlayerPrefs.GetString("BattleServer", null);
			}
		}
					
		public static string DomainAppSSL
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("DomainAppSSL", null)) ? Get("DomainAppSSL") : SyPlayerPrefs.GetString("DomainAppSSL", null);
			}
		}
	
		public static string DomainBridge
		{
			get
			{
				return string.IsNullOrEmpty(SyPlayerPrefs.GetString("DomainBridge", null)) ? Get("DomainBridge") : SyPlayerPrefs.GetString("DomainBridge", null);
			}
		}
	
		public static string AppId
		{
			get { return Get("ApplicationID"); }
		}
	
		// for community
		public static string DomainCommunity
		{
			get { 
			  Debug.Log("DomainCommunity is " + Get("DomainCommunity"));
			  return Get("DomainCommunity"); 
			}
		}
	
		public static string GCMSenderId
		{
			get { return Get("GCMSenderId"); }
		}
	
		public static string GCMApiKey
		{
			get { return Get("GCMApiKey"); }
		}
	
		public static string GoogleIABKey
		{
			get { return Get("GoogleIABKey"); }
		}
	
		public static string SecuredPlayerPrefsKey
		{
			get { return Get("SecuredPlayerPrefsKey"); }
		}
	
		public static string ApkSignatureHash
		{
			get { return Get("ApkSignatureHash"); }
		}
	
		public static string ConsumerKey
		{
			get { return Get("ConsumerKey"); }
		}
	
		public static string ConsumerSecret
		{
			get { return Get("ConsumerSecret"); }
		}
	
		public static string CustomUrlScheme
		{
			get { return Get("CustomUrlScheme"); }
		}
		
		public static Hashtable GetDomainList
		{
			get {return GetInstance().domain;}
		}
		
		public static string RmsServerUrl
		{
			get { return Get("RmsServerUrl"); }
		}
		
		public static int RmsServerPort
		{
			// Parsed as a 32-bit value; a missing key gives null,
			// which converts to 0.
			get { return System.Convert.ToInt32(Get("RmsServerPort")); }
		}
		
		public static bool ShowConnectionFail
		{
			// Convert.ToBoolean maps a missing key's null to false and accepts "True"/"false" in
			// any case; any other text throws FormatException. A JSON true comes back from
			// GetValue as "True" and parses.
			get { return System.Convert.ToBoolean(Get("ShowConnectionFail")); }
		}
		
		public static bool OutputDebugLog
		{
			get { return System.Convert.ToBoolean(Get("OutputDebugLog")); }
		}
		
		public static bool UseImageUploadingSystem
		{
			get { return System.Convert.ToBoolean(Get("UseImageUploadingSystem")); }
		}
		#endregion
			
		public static string Get(string name)
		{
			return GetInstance().GetValue(name);
		}
		
		public string GetValue(string name)
		{
			// Values are returned through ToString, so numbers and booleans decoded from JSON come
			// back as their string forms. A key that is absent returns null.
			if (config.Contains (name))
			{
				return config [name].ToString();
			}
			return null;
		}

		private Hashtable ReadConfig(string path,bool raiseError)
		{
			string text = GetTextResource(path);
			// When raiseError is false, a missing resource skips the throw and falls through to
			// the empty table, which callers can iterate without a null check.
			if (text == null)
			{
				if (raiseError)
				{
					Debug.LogError("Config File is missing. Please create ConfigFile For " + path);
					throw new UnityException();
				}
			}
			if (text != null)
			{
				// The cast requires the file's top-level JSON to decode to a Hashtable.
				Hashtable table = (Hashtable)SyMiniJSON.JsonDecode(text);
				return table;
			}
			return new Hashtable();
		}

		public string GetTextResource(string path)
		{
			// Resources.Load takes a path with no extension and returns null when nothing exists
			// there. The as cast also gives null for assets that are not text. Both cases make
			// this method return null.
			TextAsset configFile = Resources.Load (path) as TextAsset;
			if (configFile != null)
			{
				try
				{
					// The asset text must be Base64 ciphertext produced by Convert. Plain JSON
					// fails here: a bad Base64 string raises FormatException, which this catch
					// does not handle.
					return SyEncrypt.DecryptString(configFile.text, encrypt);
				}
				catch(CryptographicException e)
				{
					Debug.Log("Check ConfigFile: Assets/Config/* : and Convert :Menu/Sollevik/ConvertConfigFile "); 
					throw e;
				}
			}
			return null;
		}

		public static void Convert()
		{
			// Runs against relative project paths and skips Unity's .meta files, so it works from
			// the project root in the editor.
			string []fileNames = Directory.GetFiles("Assets/SollevikSDK/Config");
			foreach(string fileName in fileNames)
			{
				if (!fileName.EndsWith(".meta"))
				{
					Debug.Log (fileName);
					string src = File.ReadAllText(fileName);
					string encrypted = SyEncrypt.EncryptString(src,encrypt);
					// Strips the source folder prefix and puts the rest under the Resources/Config
					// folder. For example, Production.json is written to
					// Resources/Config/Production.json, where Resources.Load("Config/Production")
					// finds it.
					string newFileName = "Assets/SollevikSDK/Config/Resources/Config" + fileName.Replace("Assets/SollevikSDK/Config",string.Empty);
					Debug.Log (encrypted);
					Debug.Log (newFileName);
					File.WriteAllText(newFileName,encrypted);
				}
			}
		}
	}
}
