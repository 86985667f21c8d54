namespace App.View.Quest
{
    /// <summary>
    /// The monster master's strength value.
    /// </summary>
    public enum MonsterStrength
    {
        NORMAL = 0,
        BOSS = 1,
    }
}
