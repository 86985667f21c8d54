// Stands in for the Unity engine's services: Time, Debug (to the console), Application, PlayerPrefs (kept in
// PlayerPrefs.json under Application.persistentDataPath), Screen, SystemInfo, Input (no touches), QualitySettings,
// Profiler, LayerMask, Hash128 and UnityException. The host sets the paths through Engine (Engine.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}
	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float timeScaleValue = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value; }
		}
		internal static float levelLoadTime;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			// Unlike Unity, which caps deltaTime at maximumDeltaTime, this ignores
			// maximumDeltaTime. A step of 1 second with timeScale 1 gives deltaTime 1, not
			// 0.3333333.
			deltaTime = dt * timeScaleValue;
			smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
			time += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = smoothDeltaTime = time = unscaledTime = levelLoadTime = 0f;
			frameCount = 0;
			timeScaleValue = 1f;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context object is ignored here. Unity uses it to point the editor at that object.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void LogAssertion(object message) { Write(LogType.Assert, message); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		/// <summary>
		/// The DrawLine and DrawRay overloads draw nothing here, unlike Unity, which shows the
		/// lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		/// <summary>
		/// Break does nothing here, unlike Unity, which pauses the editor.
		/// </summary>
		public static void Break() { }

		static void Write(LogType type, object message, string stackTrace = null)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log) Console.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text + (stackTrace != null ? Environment.NewLine + stackTrace : ""));
			Application.Raise(text, stackTrace ?? "", type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		// As in Unity, logMessageReceived hears the main thread's logs only; the threaded event hears all.
		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			if (Engine.OnMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}

		public static string dataPath { get { return Engine.DataPath; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		public static string temporaryCachePath { get { return Path.Combine(Engine.PersistentDataPath, "Cache"); } }
		public static string streamingAssetsPath { get { return Path.Combine(Engine.DataPath, "StreamingAssets"); } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string version { get; set; } = "1.0.0";
		public static string unityVersion { get { return "5.6.0f1"; } }
		public static string bundleIdentifier { get; set; } = "";
		public static string identifier { get { return bundleIdentifier; } }
		public static string productName { get; set; } = "";
		public static string companyName { get; set; } = "";
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
		public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { Engine.QuitRequested = true; Engine.Quit(); }
		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
		public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
		public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string FilePath { get { return Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, JsonElement>();
					if (File.Exists(FilePath))
						values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? values;
				}
				return values;
			}
		}

		internal static void Reload() { values = null; }

		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			// Every Set writes the whole file at once. Unity keeps changes in memory until Save or
			// quit, so a crash there can lose them, but not here.
			Save();
		}

		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Engine.PersistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static float dpi { get; set; } = 326f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
		/// <summary>
		/// The refresh rate is ignored. Size and fullscreen take effect at once.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) { SetResolution(w, h, fullscreen); }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceModel { get { return "Stand-in"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
		public static bool supportsImageEffects { get { return false; } }
		/// <summary>
		/// These two memory sizes are fixed values here, not the device's as in Unity.
		/// </summary>
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}

	public static class QualitySettings
	{
		public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Gamma;
		public static int qualityLevel { get; private set; }
		public static int vSyncCount { get; set; }
		public static void SetQualityLevel(int index) { qualityLevel = index; }
		/// <summary>
		/// The flag is ignored. Only the level number is kept.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { qualityLevel = index; }
	}

	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetMonoHeapSize() { return (uint)GC.GetGCMemoryInfo().HeapSizeBytes; }
		public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetTotalReservedMemory() { return (uint)GC.GetGCMemoryInfo().TotalCommittedBytes; }
		/// <summary>
		/// Always 0 here, unlike Unity, which reports the object's memory size.
		/// </summary>
		public static int GetRuntimeMemorySize(Object o) { return 0; }
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}

	public struct LayerMask
	{
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>
		/// Only the six built-in slots are known here, so a layer defined in the project gives -1,
		/// unlike Unity. GetMask then leaves that layer's bit clear.
		/// </summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(builtIn, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < builtIn.Length ? builtIn[layer] : ""; }
		public static int GetMask(params string[] names) { return names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l)); }
	}

	[Serializable]
	public struct Hash128
	{
		readonly string hex;
		Hash128(string hex) { this.hex = hex; }
		public bool isValid { get { return !string.IsNullOrEmpty(hex) && hex.Any(c => c != '0'); } }
		public static Hash128 Parse(string hashString) { return new Hash128((hashString ?? "").ToLowerInvariant()); }
		public override string ToString() { return hex ?? "00000000000000000000000000000000"; }
		public static bool operator ==(Hash128 a, Hash128 b) { return a.ToString() == b.ToString(); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Hash128 h && h == this; }
		public override int GetHashCode() { return ToString().GetHashCode(); }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception innerException) : base(message, innerException) { }
	}
}
