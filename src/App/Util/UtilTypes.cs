/*
 * Enums for push notification events and tags and for OS notification permission state.
 */
namespace App.Util
{
    /// <summary>
    /// Unknown is -1 rather than 0, so default(OSNotificationStatus) is Disabled, not Unknown.
    /// </summary>
    public enum OSNotificationStatus
    {
        Disabled = 0,
        Enabled = 1,
        Unknown = -1
    }

    public enum PushEvent
    {
        Boot,
        OpenPushNotification,
        MakeCharacter,
        PurchaseOrb,
        PurchaseItem,
        PurchasePremium,
        PurchaseGuild,
        None
    }

    public enum PushTag
    {
        BuildStream,
        UID,
        iOSDeviceGen,
        AvatarGender,
        LTV,
        TotalPayment,
        FriendNum,
        CurrentJob,
        JobLevel,
        ArtifactNum,
        GuildPosition,
        EventEntry,
        EventRank,
        None
    }
}
