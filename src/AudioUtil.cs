/// <summary>
/// Voice helpers shared by the audio and the quest/scenario screens.
/// </summary>
public static class AudioUtil
{
    /// <summary>
    /// The voice of one speaker and one line: voice "v10" and type "0250" give "v10_0250".
    /// </summary>
    public static string GetVoiceFileName(string voice, string type)
    {
        return voice + "_" + type;
    }

    /// <summary>
    /// NPC, avatar and boss appear voices are all requested into the one voice slot
    /// ("audio/voice/..."), so each of these frees that slot.
    /// </summary>
    public static void AllNpcVoiceDestroy()
    {
        DestroyVoiceSlot();
    }

    public static void AllAvatarVoiceDestroy()
    {
        DestroyVoiceSlot();
    }

    public static void AllBossAppearVoiceDestroy()
    {
        DestroyVoiceSlot();
    }

    private static void DestroyVoiceSlot()
    {
        SySingleton<SyResourcesSlot>.Instance.Voice.Destroy();
    }
}
