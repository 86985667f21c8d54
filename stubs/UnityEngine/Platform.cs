// Stands in for the Unity engine's platform bridges: Android JNI (AndroidJavaClass/Object), Social and
// SocialPlatforms (Game Center) and Input's location service. Off this device
// they answer as an unsigned-in, feature-less platform: JNI calls return defaults (a static object field, such as
// the current activity, is an object whose calls do so too), sign-in fails. The activity's store purchase,
// Call_Recharge, is the billing service: it answers unpaid ("0", unless a test sets RechargeAnswer) as the activity
// does, by a RunupRechargeReceiver message to the active behaviours that take it.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public string className { get; }
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public static string RechargeAnswer = "0";
		public void Call(string methodName, params object[] args)
		{
			if (className != "currentActivity" || methodName != "Call_Recharge") return;
			foreach (GameObject go in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled && b.GetType().GetMethod("RunupRechargeReceiver") != null).Select(b => b.gameObject).Distinct().ToArray())
				go.SendMessage("RunupRechargeReceiver", RechargeAnswer);
		}
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	/// <summary>A Java exception surfaced by a JNI call (none is thrown off the device).</summary>
	public class AndroidJavaException : Exception
	{
	}

	// No platform is signed in here: authentication fails, there are no achievements, nothing is reported.
	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.Local();
		public static void LoadAchievements(Action<SocialPlatforms.IAchievement[]> callback) { callback?.Invoke(new SocialPlatforms.IAchievement[0]); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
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

}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		DateTime lastReportedDate { get; }
	}

	internal sealed class Local : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
	}

	public static class GKAchievementReporter
	{
		public static void ReportAchievement(string id, float percent, bool showsCompletionBanner) { }
	}
}
