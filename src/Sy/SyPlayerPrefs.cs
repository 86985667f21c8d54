/*
 * Keeps every setting in one in-memory Hashtable, loaded lazily from a single PlayerPrefs JSON
 * string and written back only by Save. The typed getters fall back to their default when a key is
 * missing or holds another type, and setters change memory only until Save runs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Sy
{
	/**
	 * PlayerPrefs:
	 * 設定値を一つのテーブルとして保存する
	 * The table is kept as JSON under one PlayerPrefs key: Initialize reads it (once), Save writes it.
	 */
	public class SyPlayerPrefs
	{
		private const string PrefsKey = "SyPlayerPrefs";

		protected static Hashtable table;

		public static void Initialize()
		{
			if (table != null)
			{
				return;
			}
			// Stored text that does not decode to a table starts an empty one.
			table = SyMiniJSON.JsonDecode(PlayerPrefs.GetString(PrefsKey, "{}")) as Hashtable ?? new Hashtable();
		}

		public static void Save()
		{
			// Loads first, so a Save before any read never writes a null table over the stored
			// one.
			Initialize();
			PlayerPrefs.SetString(PrefsKey, SyMiniJSON.JsonEncode(table));
			PlayerPrefs.Save();
		}

		public static void DeleteAll()
		{
			table = new Hashtable();
			Save();
		}

		protected static object Get(string key)
		{
			Initialize();
			// A missing key gives null, which the getters turn into their default.
			return table[key];
		}

		protected static void Set(string key, object value)
		{
			Initialize();
			table[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			var value = Get(key) as string;
			return value ?? defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static int GetInt(string key, int defaultValue)
		{
			var value = Get(key);
			// Numbers come back from the stored JSON as double.
			return value is double || value is int ? Convert.ToInt32(value) : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			var value = Get(key);
			return value is bool ? (bool)value : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			Set(key, value);
		}

		public static Hashtable GetHash(string key, Hashtable defaultValue)
		{
			var value = Get(key) as Hashtable;
			// Returns the stored table itself, so changing it changes the setting without a Set
			// call.
			return value ?? defaultValue;
		}

		public static void SetHash(string key, Hashtable value)
		{
			Set(key, value);
		}
	}
}
