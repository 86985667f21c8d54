/*
 * Holds fixed battle settings shared across the battle code: wait lengths, side and buff group
 * ids, resource folder names, option key names and three lookup tables. The tables are static
 * dictionaries filled by their initializers the first time the class is used, and callers read
 * them by key; nothing in this class changes them afterwards. Constant fields are compiled into
 * the code that reads them, so changing one means rebuilding that code as well.
 */
using System.Collections.Generic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Packer;

namespace BattleServer.Shared.Logic
{
    public static class Const
    {
        /// <summary>
        /// Wait lengths kept as floats, which allows fractional values such as 1.7.
        /// </summary>
        public const float BattleStartWaitSec		= 5.0f;
        public const float BattleStartBgmWaitSec	= 1.0f;
        public const float BossAppearEndWait = 1.7f;

        /// <summary>
        /// Distinct ids for the player side and the monster side; code that compares groups depends
        /// on these two values differing.
        /// </summary>
        public const int PlayerGroupID = 0;
        public const int MonsterGroupID = 1;

        /// <summary>
        /// Buff group ids kept as named constants so the raw numbers appear in one place.
        /// </summary>
        public const int CoverBuffGroupId = 1040;
        public const int AllCoverBuffGroupId = 1041;

        /// <summary>
        /// Relative resource folder names. AvatarAnimatorPath alone ends with a slash, so a name
        /// can be appended to it directly, while joining a name to the others needs a separator.
        /// </summary>
        public const string MonsterPrefabPath = "Monster";
        public const string AvatarRootPath = "avatar";
        public const string AvatarMotionPath = "avatar/motion";
        public const string SkillMotionPath = "avatar/extramotion";
        public const string AvatarAnimatorPath = "common/";
        public const string AudioPath = "Audio";
        public const string EffectPath = "Effect";
        public const string InbuildEffectPath = "InBuild/Effect";
        public const string CameraRootPath = "Camera";

        /// <summary>
        /// A project-relative folder for built-in resources, unlike the relative folder names
        /// above.
        /// </summary>
        public const string InbuildResourceRootPath = "Assets/Data/InBuild/Resources";

        /// <summary>
        /// String keys for on/off option settings. Each value must stay distinct, or two options
        /// would collide under one key.
        /// </summary>
        public const string OptionSkillEffectKey = "IsSkillEffectCut";
        public const string OptionMonsterAppearKey = "IsMonsterAppearCut";
        public const string OptionMonsterDisappearKey = "IsMonsterDisappearCut";
        public const string OptionDropObjectKey = "IsDropObjectCut";
        public const string OptionDropTreasureKey = "IsDropTreasureCut";
        public const string OptionPlayCriticalKey = "IsPlayCriticalCut";
        public const string OptionPlasmaAuraKey = "IsPlasmaAuraCut";
        public const string OptionActionWaitEffectKey = "IsActionWaitEffectCut";
        public const string OptionLobbyAvatarAnimKey = "IsLobbyAvatarAnimCut";
        public const string OptionQuestTopAvatarKey = "IsQuestTopAvatarCut";
        public const string OptionLowFpsModeKey = "IsFrameRateCut";
        public const string OptionChatSoundKey = "IsChatSoundCut";

        /// <summary>
        /// Maps each resistance status to a short alias. Every Neutral entry gets the same alias as
        /// its plain counterpart, and some plain entries also share an alias. Because of this, the
        /// map cannot be inverted into an alias-to-status dictionary without key collisions.
        /// </summary>
        public static Dictionary<StatusType, string> StatusTypeToAlias = new Dictionary<StatusType, string>
        {
            {StatusType.ResDeath, "rd"},
            {StatusType.ResStone, "rt"},
            {StatusType.ResSleep, "rs"},
            {StatusType.ResPoison, "ro"},
            {StatusType.ResConfusion, "rc"},
            {StatusType.ResVirus, "ro"},
            {StatusType.ResParalysis, "ry"},
            {StatusType.ResBlind, "rb"},
            {StatusType.ResSeal, "rl"},
            {StatusType.ResStun, "rn"},
            {StatusType.ResDelusion, "rz"},
            {StatusType.ResFire, "fr"},
            {StatusType.ResWater, "wr"},
            {StatusType.ResEarth, "er"},
            {StatusType.ResWind, "nr"},
            {StatusType.ResCold, "cr"},
            {StatusType.ResThunder, "tr"},
            {StatusType.ResLight, "lr"},
            {StatusType.ResDark, "dr"},
            {StatusType.ResPhy, "rp"},
            {StatusType.ResMag, "rm"},
            {StatusType.ResDeathNeutral, "rd"},
            {StatusType.ResStoneNeutral, "rt"},
            {StatusType.ResSleepNeutral, "rs"},
            {StatusType.ResPoisonNeutral, "ro"},
            {StatusType.ResConfusionNeutral, "rc"},
            {StatusType.ResVirusNeutral, "ro"},
            {StatusType.ResParalysisNeutral, "ry"},
            {StatusType.ResBlindNeutral, "rb"},
            {StatusType.ResSealNeutral, "rl"},
            {StatusType.ResStunNeutral, "rn"},
            {StatusType.ResDelusionNeutral, "rz"},
            {StatusType.ResFireNeutral, "fr"},
            {StatusType.ResWaterNeutral, "wr" },
            {StatusType.ResEarthNeutral, "er" },
            {StatusType.ResWindNeutral, "nr" },
            {StatusType.ResColdNeutral, "cr" },
            {StatusType.ResThunderNeutral, "tr"},
            {StatusType.ResLightNeutral, "lr"},
            {StatusType.ResDarkNeutral, "dr"},
            {StatusType.ResPhyNeutral, "rp"},
            {StatusType.ResMagNeutral, "rm"}
        };

        /// <summary>
        /// Maps each of the twelve races to its race status. Looking up a race that has no entry
        /// with the indexer throws KeyNotFoundException; TryGetValue avoids that.
        /// </summary>
        public static Dictionary<RaceType, StatusType> RaceStatusTypes = new Dictionary<RaceType, StatusType>
        {
            {RaceType.Humanoid, StatusType.RaceHumanoid},
            {RaceType.Beast, StatusType.RaceBeast},
            {RaceType.Plant, StatusType.RacePlant},
            {RaceType.Aquatic, StatusType.RaceAquatic},
            {RaceType.Bird, StatusType.RaceBird},
            {RaceType.Insect, StatusType.RaceInsect},
            {RaceType.Undead, StatusType.RaceUndead},
            {RaceType.Inorganic, StatusType.RaceInorganic},
            {RaceType.Evil, StatusType.RaceEvil},
            {RaceType.Holy, StatusType.RaceHoly},
            {RaceType.Dragon, StatusType.RaceDragon},
            {RaceType.Odin, StatusType.RaceOdin},
        };

        /// <summary>
        /// Maps every element boost status, plain and Neutral alike, to its element. Both variants
        /// give the same ElementType; for example, BoostElemFire and BoostElemFireNeutral both give
        /// Fire.
        /// </summary>
        public static Dictionary<StatusType, ElementType> BoostElemStatusTypes = new Dictionary<StatusType, ElementType>
        {
            {StatusType.BoostElemFire , ElementType.Fire},
            {StatusType.BoostElemWater , ElementType.Water},
            {StatusType.BoostElemEarth , ElementType.Earth},
            {StatusType.BoostElemWind , ElementType.Wind},
            {StatusType.BoostElemCold , ElementType.Cold},
            {StatusType.BoostElemThunder , ElementType.Thunder},
            {StatusType.BoostElemLight , ElementType.Light},
            {StatusType.BoostElemDark , ElementType.Dark},
            {StatusType.BoostElemFireNeutral , ElementType.Fire},
            {StatusType.BoostElemWaterNeutral , ElementType.Water},
            {StatusType.BoostElemEarthNeutral , ElementType.Earth},
            {StatusType.BoostElemWindNeutral , ElementType.Wind},
            {StatusType.BoostElemColdNeutral , ElementType.Cold},
            {StatusType.BoostElemThunderNeutral , ElementType.Thunder},
            {StatusType.BoostElemLightNeutral , ElementType.Light},
            {StatusType.BoostElemDarkNeutral , ElementType.Dark}
        };
    }
}
