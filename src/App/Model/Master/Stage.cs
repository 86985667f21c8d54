/*
 * Stage master record read from JSON, with JsonName attributes renaming snake_case keys. The area
 * is looked up in the area master cache on first use and then kept. Every display-text property
 * branches on that area's world: adventure-map stages take the name of the explore mission whose
 * stageId equals this id, event, week, guild-event and labyrinth stages combine area and stage
 * names, and the rest use a world-area number pattern. IsInfinity combines the is_infinity flag
 * with whether the configured infinite-AP stage has been cleared. One static atlas list is shared
 * by all stages.
 */
using BattleServer.Shared.Logic;
using System;


namespace App.Model.Master
{
    /// <summary>
    /// 戦闘のマスターデータ構造体
    /// </summary>
    [System.Serializable]
    public class Stage : ModelBase
    {
        public const int RANDOMMATCH_STAGE_ID = 9000001;
        public int id;
        public int area_id;
        public StageGradeType grade;
        [JsonFx.JsonName(Name = "scenario_id")]
        public string scenarioId;
        [JsonFx.JsonName(Name = "participant_limit")]
        public int participantLimit;
        [JsonFx.JsonName(Name = "recommended_level")]
        public int recommendedLevel;

        public int ap;
        public BattleServer.Shared.Model.QuestMode mode;
        public bool can_closed;
        [JsonFx.JsonName(Name = "npc_num")]
        public int npcNum;
        public string name;
        [JsonFx.JsonName(Name = "bg_img")]
        public string bgImg;
        public int landscape_id;
        public string normal_bgm;
        public string boss_bgm;
        public int number;
        public string description;
        [JsonFx.JsonName(Name = "continue_count")]
        public int continueCount;
        [JsonFx.JsonName(Name = "continue_orb")]
        public int continueOrb;
        //03.23 ステージ挑戦に必要なクエストクリア情報の追加
        [JsonFx.JsonName(Name = "is_infinity")]
        public bool isInfinity;

        public int plasma_mode;

        public int friend_diff;

        //各ステージの基礎値に追加される設定値
        public int cost_diff;
        public int ap_diff;

        //Stage内のステージ効果
        public BattleServer.Shared.Model.StageAbilityModule[] abilities;

        /// <summary>
        /// Marked NonSerialized so the cached lookup stays out of serialized data and is rebuilt on
        /// first access.
        /// </summary>
        [NonSerialized]
        private Area _area;
        public Area area
        {
            get
            {
                // Only a non-null result is kept, so a failed lookup is repeated on each read.
                if (_area == null)
                {
                    _area = MasterCacher<AreaCacher, Area>.Instance().FindFromID(this.area_id);
                }
                return _area;
            }
        }

        public bool IsInfinity
        {
            get
            {
                // A stage without the flag never counts as infinite, and the config is not read.
                if(isInfinity == false)
                {
                    return false;
                }

                QuestConfig questConfig = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.questConfig;
                // Counts as infinite only until the stage named by questConfig.apInfiniteStageId
                // is cleared; after that every flagged stage returns false.
                return !App.Model.Quest.World.IsCleard(questConfig.apInfiniteStageId);
            }
        }

        /// <summary>
        /// 戦闘開始演出テキスト
        /// </summary>
        public string BattleTelopText
        {
            get
            {
                // All four text properties use the same three-way split; area and area.world must
                // resolve for any of them.
                if (area.world.isAdventureMap)
                {
                    // Array.Find returns the first explore mission whose stageId matches this id;
                    // the branch reads its name directly, so a matching mission is expected to
                    // exist.
                    var mission = System.Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a => 
                    {
                        return a.stageId == id;
                    });
                    return mission.name;
                }
                else if (area.world.IsEventWorld || area.world.IsWeekWorld || area.world.IsGuildEventWorld || area.world.IsLabyrinthWorld)
                {
                    // Special worlds use the area name and stage name separated by a space.
                    return string.Format("{0} {1}", area.name, name);
                }

                // Example: world_id 2, area number 3 and name "Cave" give "2-3 Cave / " followed
                // by the grade enum's name in upper case.
                return string.Format("{0}-{1} {2} / {3}",
                    area.world_id,
                    area.number,
                    name,
                    grade.ToString().ToUpper());
            }
        }

        /// <summary>
        /// バトルメニュー画面のテキスト
        /// </summary>
        public string BattleMenuText
        {
            get
            {
                if (area.world.isAdventureMap)
                {
                    var mission = System.Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a =>
                    {
                        return a.stageId == id;
                    });
                    return mission.name;
                }
                else if (area.world.IsEventWorld || area.world.IsWeekWorld || area.world.IsGuildEventWorld || area.world.IsLabyrinthWorld)
                {
                    // Same parts as the telop text, but on separate lines.
                    return string.Format("{0}\n{1}", area.name, name);
                }

                // Four-part pattern split over three lines: "2-3", then the name, then the
                // upper-case grade.
                return string.Format("{0}-{1}\n{2}\n{3}",
                    area.world_id,
                    area.number,
                    name,
                    grade.ToString().ToUpper());
            }
        }

        /// <summary>
        /// ロビー画面のテキスト
        /// </summary>
        public string LobbyText
        {
            get
            {
                if (area.world.isAdventureMap)
                {
                    var mission = System.Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a =>
                    {
                        return a.stageId == id;
                    });
                    return mission.name;
                }
                else if (area.world.IsEventWorld || area.world.IsWeekWorld || area.world.IsGuildEventWorld || area.world.IsLabyrinthWorld)
                {
                    return string.Format("{0} {1}", area.name, name);
                }

                // Unlike the telop, menu and selector texts, the lobby text leaves out the grade.
                return string.Format("{0}-{1} {2}",
                    area.world_id,
                    area.number,
                    name);
            }
        }

        /// <summary>
        /// ステージ選択時のテキスト
        /// </summary>
        public string SelectorText
        {
            get
            {
                if (area.world.isAdventureMap)
                {
                    var mission = System.Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a =>
                    {
                        return a.stageId == id;
                    });
                    return mission.name;
                }
                else if (area.world.IsEventWorld || area.world.IsWeekWorld || area.world.IsGuildEventWorld || area.world.IsLabyrinthWorld)
                {
                    // Special worlds show only the stage name here, without the area name.
                    return string.Format("{0}", name);
                }

                return string.Format("{0}-{1} {2} / {3}",
                    area.world_id,
                    area.number,
                    name,
                    grade.ToString().ToUpper());
            }
        }


        /// <summary>
        /// Shared by every Stage and set through SetAtlasList.
        /// </summary>
        public static App.View.Common.IconAtlasList iconAtlasList;
        public static string iconAtlasListPath = "WorldMap" ;

        public static void SetAtlasList(App.View.Common.IconAtlasList atlas) { iconAtlasList = atlas; }
    }
}
