// Stands in for the Unity engine's platform bridges: Android JNI (AndroidJavaClass/Object), Social and
// SocialPlatforms (Game Center), CrashLog.CrashReporting, Handheld and Input's location service. Off this device
// they answer as an unsigned-in, feature-less platform: JNI calls return defaults, sign-in fails.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public string className { get; }
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterfaceName;
		public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }
	}

	/// <summary>A Java exception surfaced by a JNI call (none is thrown off the device).</summary>
	public class AndroidJavaException : Exception
	{
	}

	public static class Social
	{
		public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
		public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
		public static void LoadAchievements(Action<SocialPlatforms.IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { }
	}

	public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public double timestamp { get; set; }
	}

	public sealed class LocationService
	{
		public bool isEnabledByUser { get; set; }
		public LocationServiceStatus status { get; set; } = LocationServiceStatus.Stopped;
		public LocationInfo lastData { get; set; }
		public void Start() { status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed; }
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { Start(); }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public static class Handheld
	{
		public static void Vibrate() { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
		void ReportProgress(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadAchievements(Action<IAchievement[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}

	// The platform when none is signed in: authentication fails, nothing is reported.
	public class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public string userName { get { return ""; } }
		public string id { get { return ""; } }
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		public void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
	}

	public static class GKAchievementReporter
	{
		public static void ReportAchievement(string id, float percent, bool showsCompletionBanner) { }
	}
}

namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static string appId { get; private set; }
		public static void Init(string appID, string version, string id) { appId = appID; }
	}
}
