/*
 * Shared battle model enums for elements, equip parts, jobs, races, statuses, stage statuses,
 * targets and more. ElementType, EquipPartType and JobType each end in a Count member equal to the
 * number of members before it, and StatusType ends in COUNT. RaceType gives each race its own bit,
 * and StageStatusType starts at 151, the same number as StatusType.COUNT.
 */
namespace BattleServer.Shared.Model
{
    public enum AiType
    {
        Default,
        Tutrial
    }

    public enum CameraClipType
    {
        Base,
        Appear,
        Skill
    }

    public enum DamageCommandType
    {
        HealthDamage,
        HealthHeal,
        MagicDamage,
        MagicHeal,
        MissOwner,
        MissOther,
        DamageOfTime
    }

    public enum ElementType
    {
        None,
        Fire,
        Water,
        Earth,
        Wind,
        Cold,
        Thunder,
        Light,
        Dark,
        /// <summary>
        /// Count is 9, the number of members from None to Dark, so it can size an array indexed by
        /// ElementType; it is not an element itself.
        /// </summary>
        Count
    }

    public enum EquipPartType
    {
        Hand,
        Head,
        Body,
        Leg,
        Shoes,
        Arm,
        Hip,
        Face,
        Finger,
        Wrist,
        /// <summary>
        /// Count is 10 (Hand is 0 through Wrist at 9), one past the last part.
        /// </summary>
        Count
    }

    public enum JobType
    {
        None,
        Novice,
        Warrior,
        Magician,
        Priest,
        Knight,
        Thief,
        Sorcerer,
        Shaman,
        Bishop,
        Geomancer,
        Darknight,
        Paladin,
        Magus,
        SkySeer,
        Bard,
        Tamer,
        /// <summary>
        /// Count is 17, with None at 0 and Tamer at 16.
        /// </summary>
        Count
    }

    public enum JoinMotivation
    {
        create,
        invite,
        gps,
        qr
    }

    public enum MatchingState
    {
        /// <summary>
        /// matching is 0, so an unset MatchingState reads as matching rather than done or failed.
        /// </summary>
        matching,
        done,
        failed
    }

    public enum MonsterDeadType
    {
        Disappear,
        NoDisappear
    }

    public enum PlasmaType
    {
        None,
        Crit,
        AtkPhy,
        AtkMag,
        Heal,
        SpCharge,
        MpHeal,
        HpHeal
    }

    public enum QuestMode
    {
        single,
        opened,
        closed,
        scenario,
        story
    }

    /// <summary>
    /// Each race except None and Count is a distinct power of two, so races combine with | and are
    /// tested with &amp;: Beast | Bird is 18. No Flags attribute is applied, so ToString prints
    /// such a combination as a number.
    /// </summary>
    public enum RaceType
    {
        None = 0,
        Humanoid = 1,
        Beast = 2,
        Plant = 4,
        Aquatic = 8,
        Bird = 16,
        Insect = 32,
        Undead = 64,
        Inorganic = 128,
        Evil = 256,
        Holy = 512,
        Dragon = 1024,
        Odin = 2048,
        fma = 4096,
        /// <summary>
        /// Count, 4097, is not a single bit: it equals fma | Humanoid, so a bitwise test for either
        /// of those succeeds on it.
        /// </summary>
        Count = 4097
    }

    public enum RarityType
    {
        /// <summary>
        /// none is 0, the default for an unset RarityType.
        /// </summary>
        none,
        normal,
        medium,
        rare
    }

    public enum StageStatusType
    {
        /// <summary>
        /// Starts explicitly at 151, the same number as StatusType.COUNT; the rest count up
        /// implicitly, Volcano 152 through DarkUp 164.
        /// </summary>
        None = 151,
        Volcano,
        SnowMountain,
        Marsh,
        Miasma,
        Thicket,
        FireUp,
        WaterUp,
        EarthUp,
        WindUp,
        ColdUp,
        ThunderUp,
        LightUp,
        DarkUp
    }

    public enum StatusType
    {
        None,
        Death,
        Fate,
        Stone,
        Petrification,
        Sleep,
        Venom,
        Confusion,
        Virus,
        Poison,
        Paralysis,
        Blind,
        Seal,
        Stun,
        Delusion,
        Spoil,
        Cheer,
        Regeneration,
        Cover,
        Sanctuary,
        AtkPhyUp,
        AtkMagUp,
        DefPhyUp,
        DefMagUp,
        HealUp,
        SpdUp,
        AccuUp,
        DodgeUp,
        CritUp,
        CastTimeUp,
        Thrift,
        PhyCounter,
        MagCounter,
        FullCounter,
        ResDeath,
        ResStone,
        ResSleep,
        ResPoison,
        ResConfusion,
        ResVirus,
        ResParalysis,
        ResBlind,
        ResSeal,
        ResStun,
        ResDelusion,
        ResFire,
        ResWater,
        ResEarth,
        ResWind,
        ResCold,
        ResThunder,
        ResLight,
        ResDark,
        ResPhy,
        ResMag,
        RaceHumanoid,
        RaceBeast,
        RacePlant,
        RaceAquatic,
        RaceBird,
        RaceInsect,
        RaceUndead,
        RaceInorganic,
        RaceEvil,
        RaceHoly,
        RaceDragon,
        RaceOdin,
        BoostElemFire,
        BoostElemWater,
        BoostElemEarth,
        BoostElemWind,
        BoostElemCold,
        BoostElemThunder,
        BoostElemLight,
        BoostElemDark,
        /// <summary>
        /// Each Neutral member sits 74 above its base member, because this block lists Death
        /// through BoostElemDark in the same order: Sleep is 5 and SleepNeutral is 79, and
        /// BoostElemDarkNeutral is 148.
        /// </summary>
        DeathNeutral,
        FateNeutral,
        StoneNeutral,
        PetrificationNeutral,
        SleepNeutral,
        VenomNeutral,
        ConfusionNeutral,
        VirusNeutral,
        PoisonNeutral,
        ParalysisNeutral,
        BlindNeutral,
        SealNeutral,
        StunNeutral,
        DelusionNeutral,
        SpoilNeutral,
        CheerNeutral,
        RegenerationNeutral,
        CoverNeutral,
        SanctuaryNeutral,
        AtkPhyUpNeutral,
        AtkMagUpNeutral,
        DefPhyUpNeutral,
        DefMagUpNeutral,
        HealUpNeutral,
        SpdUpNeutral,
        AccuUpNeutral,
        DodgeUpNeutral,
        CritUpNeutral,
        CastTimeUpNeutral,
        ThriftNeutral,
        PhyCounterNeutral,
        MagCounterNeutral,
        FullCounterNeutral,
        ResDeathNeutral,
        ResStoneNeutral,
        ResSleepNeutral,
        ResPoisonNeutral,
        ResConfusionNeutral,
        ResVirusNeutral,
        ResParalysisNeutral,
        ResBlindNeutral,
        ResSealNeutral,
        ResStunNeutral,
        ResDelusionNeutral,
        ResFireNeutral,
        ResWaterNeutral,
        ResEarthNeutral,
        ResWindNeutral,
        ResColdNeutral,
        ResThunderNeutral,
        ResLightNeutral,
        ResDarkNeutral,
        ResPhyNeutral,
        ResMagNeutral,
        RaceHumanoidNeutral,
        RaceBeastNeutral,
        RacePlantNeutral,
        RaceAquaticNeutral,
        RaceBirdNeutral,
        RaceInsectNeutral,
        RaceUndeadNeutral,
        RaceInorganicNeutral,
        RaceEvilNeutral,
        RaceHolyNeutral,
        RaceDragonNeutral,
        RaceOdinNeutral,
        BoostElemFireNeutral,
        BoostElemWaterNeutral,
        BoostElemEarthNeutral,
        BoostElemWindNeutral,
        BoostElemColdNeutral,
        BoostElemThunderNeutral,
        BoostElemLightNeutral,
        BoostElemDarkNeutral,
        SkillRelease,
        Custom,
        /// <summary>
        /// COUNT is 151, after SkillRelease at 149 and Custom at 150.
        /// </summary>
        COUNT
    }

    public enum TargetType
    {
        /// <summary>
        /// Numbering starts at 1, so default(TargetType), which is 0, matches no member.
        /// </summary>
        ALL_ENEMY = 1,
        ALL_PLAYER_ADN_SELF = 2,
        ALL_ENEMY_AND_PLAYER_ADN_SELF = 3,
        ONE_ENEMY = 4,
        ONE_PLAYER_OR_SELF = 5,
        ONE_SELF = 6,
        ONE_ENEMY_OR_PLAYER = 7,
        ALL_PLAYER = 8,
        ALL_OTHER_PLAYER = 9,
        ALL_CHARACTER = 10
    }
}
