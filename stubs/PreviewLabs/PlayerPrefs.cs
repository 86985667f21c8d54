// Stand-in for PreviewLabs.PlayerPrefs (a PlayerPrefs kept in one file): values read back as stored;
// Flush writes them to PreviewLabs.PlayerPrefs.json under the engine's Application.persistentDataPath,
// which is read at the first use (and again when that folder changes).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		const string FileName = "PreviewLabs.PlayerPrefs.json";
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					loadedFrom = path;
					values = File.Exists(path)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
						: new Dictionary<string, object>();
				}
				return values;
			}
		}

		public static void Flush()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = (long)value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is long ? (int)(long)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			Values[key] = value;
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is bool ? (bool)value : defaultValue;
		}
	}
}
