/*
 * Wraps the Growth Push SDK: Awake initializes it, and tags and events are sent only when their
 * importance level is within the configured TagEventSendingLevel and a device token has been
 * requested. Push permission is asked through a confirm dialog at most once per calendar day; the
 * day of the last ask is kept in PlayerPrefs under "PushConfirm", and int.MaxValue there means the
 * user accepted. After acceptance RequestDeviceToken marks the token available, then sends the
 * basic and user tags and any pending notification-open event. The notification setting is also
 * written to ActLog whenever it changes.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model.Master;
using BattleServer.Shared;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;

namespace App.Util
{
/// <summary>
/// A lower number means more important; an item is sent when the configured level is at least its
/// level, e.g. a config of 300 sends UID (200) and AvatarGender (300) but not unlisted tags (9999).
/// </summary>
internal class TagEventImportanceLevel
{
    public const int BootEvent = 100;
    public const int Identifiers = 200;
    public const int Static = 300;
    public const int All = 9999;

    public static int GetTagLevel(PushTag tag)
    {
        switch (tag) {
        case PushTag.None:
        case PushTag.UID:
            return Identifiers;

        case PushTag.iOSDeviceGen:
        case PushTag.AvatarGender:
        case PushTag.EventEntry:
            return Static;

        default:
            return All;
        }
    }

    public static int GetEventLevel(PushEvent @event)
    {
        switch (@event) {
        case PushEvent.None:
            return BootEvent;

        case PushEvent.MakeCharacter:
            return Static;

        default:
            return All;
        }
    }
}

public class GrowthbeatManager : SySingleton<GrowthbeatManager>
{
#region 定数
    private const bool EnableTagEventWhenConfigIsNull = false;

    private const string applicationId = "YOUR_APPLICATION_ID";
    private const string credentialId = "YOUR_CREDENTIAL_ID";
    // サンドボックスではSandbox
    private const GrowthPush.Environment environment = GrowthPush.Environment.Production;

    private const double TimeoutGetDeviceToken = 3;

    /// <summary>
    /// Queries Android notification settings through JNI; SDK levels below 19, a missing activity
    /// or compat object, and any Java exception all give Unknown.
    /// </summary>
    public OSNotificationStatus NotificationStatus
    {
        get
        {
            try {
                var buildVersionClass = new AndroidJavaClass("android.os.Build$VERSION");
                var sdkInt = buildVersionClass.GetStatic<int>("SDK_INT");
                if (sdkInt < 19) {
                    return OSNotificationStatus.Unknown;
                }

                var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
                if (currentActivity == null) {
                    DebugWrap.LogError("Cannot get the currentActivity.");
                    return OSNotificationStatus.Unknown;
                }

                var notificationManagerCompatClass = new AndroidJavaClass("android.support.v4.app.NotificationManagerCompat");
                var notificationManagerCompat = notificationManagerCompatClass.CallStatic<AndroidJavaObject>("from", currentActivity);
                if (notificationManagerCompat == null) {
                    DebugWrap.LogError("Cannot get a NotificationManagerCompat.");
                    return OSNotificationStatus.Unknown;
                }

                var isEnabled = notificationManagerCompat.Call<bool>("areNotificationsEnabled");

                return isEnabled ? OSNotificationStatus.Enabled : OSNotificationStatus.Disabled;
            } catch (AndroidJavaException e) {
                DebugWrap.LogException(e);
                return OSNotificationStatus.Unknown;
            }
        }
    }
#endregion

    /// <summary>
    /// Set only by RequestDeviceToken, and it gates every tag and event send.
    /// </summary>
    public bool tokenIsAvailable { get; private set; }

    #region ログ送信
    void Awake()
    {
        this.tokenIsAvailable = false;

        GrowthPush.GetInstance().Initialize(GrowthbeatManager.applicationId, GrowthbeatManager.credentialId, GrowthbeatManager.environment);
        Growthbeat.GetInstance().SetLoggerSilent(true);

        GrowthPush.GetInstance().ClearBadge();

        IntentHandler.GetInstance().AddNoopIntentHandler();
        IntentHandler.GetInstance().AddUrlIntentHandler();
        IntentHandler.GetInstance().AddCustomIntentHandler("GrowthbeatComponent", "HandleCustomIntent");

        GrowthLink.GetInstance().Initialize(GrowthbeatManager.applicationId, GrowthbeatManager.credentialId);

        // Forced so the notification setting is recorded at every launch, even when it matches the
        // last logged value.
        this.LogNotificationStatus(true);
    }

    // Use it like this:
    // GrowthbeatManager.Instance.SetTagWithSubKey(PushTag.UID, null, "MyUID");
    public void SetTagWithSubKey(PushTag tag, string key, string value)
    {
        // The level filter runs before the readiness check, so filtered tags are dropped without a
        // warning.
        if (!GrowthbeatManager.IsTagEnabled(tag)) {
            return;
        }

        if (!this.IsReadyToSendTagEvent()) {
            DebugWrap.LogWarning("Growth Push isn't ready to send tags or events.");
            return;
        }

        DebugWrap.LogWarning("Growth Push ready to send tags or events. " + tag.ToString() + " " + key + " " + value);

        // The sub key is appended after a dot, e.g. tag UID with key "a" becomes "UID.a".
        var tagKey = tag.ToString();
        if (key != null) {
            tagKey += "." + key;
        }

        // A null value sets a tag with no value rather than an empty one.
        if (value != null) {
            DebugWrap.LogInfoFormat("[Push Tag] {0} = {1}", tagKey, value);
            GrowthPush.GetInstance().SetTag(tagKey, value);
        }
        else {
            DebugWrap.LogInfoFormat("[Push Tag] {0}", tagKey);
            GrowthPush.GetInstance().SetTag(tagKey);
        }
    }

    public void SetTagWithSubKey(PushTag tag, string key)
    {
        this.SetTagWithSubKey(tag, key, null);
    }

    // Use it like this:
    // GrowthbeatManager.Instance.SetTag(PushTag.UID, "MyUID");
    public void SetTag(PushTag tag, string value)
    {
        this.SetTagWithSubKey(tag, null, value);
    }

    public void SetTag(PushTag tag)
    {
        this.SetTagWithSubKey(tag, null, null);
    }

    public void TrackEventWithSubKey(PushEvent @event, string key, string value)
    {
        if (!GrowthbeatManager.IsEventEnabled(@event)) {
            return;
        }

        if (!this.IsReadyToSendTagEvent()) {
            DebugWrap.LogWarning("Growth Push isn't ready to send tags or events.");
            return;
        }

        // Event names follow the same "Event.key" pattern as tags.
        var eventName = @event.ToString();
        if (key != null) {
            eventName += "." + key;
        }

        if (value != null) {
            DebugWrap.LogInfoFormat("[Push Event] {0} = {1} @ {2}", eventName, value, DateTime.Now);
            GrowthPush.GetInstance().TrackEvent(eventName, value);
        }
        else {
            DebugWrap.LogInfoFormat("[Push Event] {0} @ {1}", eventName, DateTime.Now);
            GrowthPush.GetInstance().TrackEvent(eventName);
        }
    }

    public void TrackEventWithSubKey(PushEvent @event, string key)
    {
        this.TrackEventWithSubKey(@event, key, null);
    }

    public void TrackEvent(PushEvent @event, string value)
    {
        this.TrackEventWithSubKey(@event, null, value);
    }

    public void TrackEvent(PushEvent @event)
    {
        this.TrackEventWithSubKey(@event, null, null);
    }

	public void SetBasicTags()
	{
        if (!this.IsReadyToSendTagEvent()) {
            return;
        }
        GrowthPush.GetInstance().SetDeviceTags();
        // The build stream tag is sent through SetTag, so it still passes the importance-level
        // filter.
        SetTag(PushTag.BuildStream, "production");
	}

    #region プライベート
    // UnityのIntent経由でのNotificationDismissやNotificationClickは機能がないので、
    // UnityアプリのOnApplicationPauseかinitializeでこれを呼んで手動の送信をおこなう
    void HandlePushOpen()
    {
        if (!this.IsReadyToSendTagEvent()) {
            return;
        }

        // GetInt yields 0 when the key is absent, so 0 means no pending open; the key is deleted
        // after sending so each open is tracked once.
        int notifyIdAsInt = PlayerPrefs.GetInt("gpNotificationId");
        if (notifyIdAsInt != default(int)) {
            TrackEventWithSubKey(PushEvent.OpenPushNotification, notifyIdAsInt.ToString());
            PlayerPrefs.DeleteKey("gpNotificationId");
            PlayerPrefs.Save();
        }
    }

    bool IsReadyToSendTagEvent()
    {
        if (!this.tokenIsAvailable) {
            return false;
        }

        return true;
    }

	/// <summary>
	/// Runs once the token is marked available: basic tags first, then user-specific tags when the
	/// user service exists, then any pending notification open.
	/// </summary>
	void OnGetReadyToSendTagEvent()
	{
		if (!this.IsReadyToSendTagEvent()) {
			return;
		}

        this.SetBasicTags();

        if (Global.UserService != null) {
            Global.UserService.SetFixedPushTags();
        }

        this.HandlePushOpen();
	}

    /// <summary>
    /// On resume the OS setting may have changed and a notification may have been tapped, so both
    /// are rechecked.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused) {
            this.LogNotificationStatus(false);
            this.HandlePushOpen();
        }
    }

    static bool IsTagEnabled(PushTag tag)
    {
        // With no config loaded nothing is sent, which keeps tags and events silent until the
        // config cacher is initialized.
        if (SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config == null) {
            DebugWrap.LogError("ConfigCacher is not initialized yet.");
            return false;
        }

        var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.TagEventSendingLevel;
        return config >= TagEventImportanceLevel.GetTagLevel(tag);
    }

    static bool IsEventEnabled(PushEvent @event)
    {
        if (SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config == null) {
            DebugWrap.LogError("ConfigCacher is not initialized yet.");
            return false;
        }

        var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.TagEventSendingLevel;
        return config >= TagEventImportanceLevel.GetEventLevel(@event);
    }
    #endregion

    /// <summary>
    /// Does nothing unless the user has accepted, and it marks the token available right after
    /// requesting it without waiting for a token to arrive.
    /// </summary>
    private IEnumerator RequestDeviceToken()
    {
        if (this.LastConfirmationOADate != int.MaxValue) {
            yield break;
        }

        GrowthPush.GetInstance().RequestDeviceToken(Sollevik.SdkConfig.Config.GcmSenderId);

        this.tokenIsAvailable = true;
        this.OnGetReadyToSendTagEvent();
    }
    #endregion

    /// <summary>
    /// Accepted users only get a one-time token request; silent callers never see the dialog;
    /// anyone else is asked at most once per day.
    /// </summary>
    public IEnumerator RequestDeviceTokenAndPermission(bool silent = false)
    {
        if (this.LastConfirmationOADate == int.MaxValue) {
            if (this.tokenIsAvailable == false) {
                yield return CoroutineWrapper.BeginCoroutine(this.RequestDeviceToken(), this);
            }
            yield break;
        }

        if (silent) {
            yield break;
        }

        // Truncating the OLE Automation date gives a day number, e.g. 45000.75 becomes 45000, so a
        // second call on the same day exits below.
        var currentDate = (int)DateTime.Now.ToOADate();
        if (this.LastConfirmationOADate >= currentDate) {
            yield break;
        }
        // The day is stored before the dialog shows, so closing it by either button still blocks
        // another ask until the next day.
        this.LastConfirmationOADate = currentDate;

        var done = false;
        CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
            "PushConfirmDialogTitle", "PushConfirmDialogText",
            "PushConfirmDialogYes", "PushConfirmDialogNo",
            () => this.OnPermissionAllowed(() => { done = true; }),
            () => this.OnPermissionDenied(() => { done = true; }),
            true, false), this);
        // Both button callbacks set done, so this coroutine waits until the user answers.
        yield return new WaitUntil(() => done);
    }

    private int LastConfirmationOADate
    {
        get
        {
            return PreviewLabs.PlayerPrefs.GetInt("PushConfirm");
        }

        // Every write also logs the notification setting, so accepting or being asked updates
        // ActLog.
        set
        {
			PreviewLabs.PlayerPrefs.SetInt("PushConfirm", value);
            this.LogNotificationStatus(value, false);
        }
    }

    private IEnumerator OnPermissionAllowed(System.Action callback)
    {
        // Must be set before the request, because RequestDeviceToken exits unless the stored value
        // is int.MaxValue.
        this.LastConfirmationOADate = int.MaxValue;
        yield return this.RequestDeviceToken();
        callback();
    }

    private IEnumerator OnPermissionDenied(System.Action callback)
    {
        // Denial only ends the wait; the stored day keeps the dialog away until tomorrow.
        callback();
        yield break;
    }

    private void LogNotificationStatus(bool isForceWrite)
    {
        this.LogNotificationStatus(this.LastConfirmationOADate, isForceWrite);
    }

    private void LogNotificationStatus(int lastConfirmationOADate, bool isForceWrite)
    {
		try {
			if (Global.UserService.OwnUser == null) {
				return;
			}
			int setting;
			// Codes: 2 means not accepted in the app, 1 OS enabled, 3 OS disabled, 4 unknown.
			if (lastConfirmationOADate != int.MaxValue) {
				setting = 2;
			}
			else switch (this.NotificationStatus) {
			default: setting = 4; break;
			case OSNotificationStatus.Disabled: setting = 3; break;
			case OSNotificationStatus.Enabled: setting = 1; break;
			}
			// The default is setting XOR 1, which always differs from setting (2 gives 3, 4 gives
			// 5), so the first check always logs.
			var lastLogged = PreviewLabs.PlayerPrefs.GetInt("LastLoggedNotificationStatus", setting ^ 1);
            if (isForceWrite || setting != lastLogged) {
				ActLog.AddEvent("user::notification", new Dictionary<string, string> {
					{ "setting", setting.ToString() },
				});
				PreviewLabs.PlayerPrefs.SetInt("LastLoggedNotificationStatus", setting);
            }
		}
		catch (Exception e) {
			// Failures are logged and swallowed, so status logging never breaks Awake, resume or
			// the permission flow.
			DebugWrap.LogException(e);
		}
    }
}
}
