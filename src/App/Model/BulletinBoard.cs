/*
 * Represents one recruitment board post with its sender, text, like data and target, and builds a
 * board's title from the master data for its target type.
 */
using System;
using JsonFx;
using App.Model.Chat;
using App.Model.Master;

using BattleServer.Shared.Logic;

namespace App.Model
{
    /// <summary>
    /// 仲間募集掲示板
    /// </summary>
    [Serializable]
    public class BulletinBoard : ModelBase
    {
        /// <summary>
        /// ID
        /// </summary>
        public Int32 id;

        public Sender sender;

        /// <summary>
        /// 掲載内容
        /// </summary>
        public String text;
        
        /// <summary>
        /// いいねの数
        /// </summary>
        public Int32 like_count;

        /// <summary>
        /// 掲載日時
        /// </summary>
        [JsonName(Name = "ins_date")]
        public string insDate;

        /// <summary>
        /// 掲示板タイプ
        /// </summary>
        public Type type; 
        /// <summary>
        /// Selects which master table targetId refers to when a title is built.
        /// </summary>
        public enum Type
        {
            artifact,//!< 装備
            area,//!< エリア
            stage,//!< ステージ
            artifact_series,//!< 偶成策
        }

        /// <summary>
        /// 表示用のいいねの文字列
        /// </summary>
        public string likeCount
        {
            get
            {
                // Above 99 the full count gets a plus sign, so 150 shows as "150+" while 99 shows
                // as "99".
                if (like_count > 99)
                {
                    return like_count.ToString() + "+";
                }
                return like_count.ToString();
            }
        }

        /// <summary>
        /// ターゲットのid
        /// </summary>
        [JsonName(Name = "target_id")]
        public int targetId;
        public bool like;

        public BulletinBoard()
        {
        }

        /// <summary>
        /// Looks target_id up in the area, artifact, series or stage master according to type; any
        /// other type gives an empty string.
        /// </summary>
        public static string GetBulletinBoardTitle(BulletinBoard.Type type, int target_id)
        {
            switch (type)
            {
                case Type.area:
                    return MasterCacher<AreaCacher, Area>.Instance().FindFromID(target_id).name;
                case Type.artifact:
                    return MasterCacher<ArtifactCacher, Master.Artifact>.Instance().FindFromID(target_id).name;
                case Type.artifact_series:
                    return MasterCacher<ArtifactSeriesCacher, ArtifactSeries>.Instance().FindFromID(target_id).name;
                case Type.stage:
                    var stageMaster = MasterCacher<StageCacher, Stage>.Instance().FindFromID(target_id);
                    // Stages in an adventure-map world take their title from the explore mission
                    // whose stageId matches, instead of the stage name.
                    if (stageMaster.area.world.isAdventureMap) {
                        var exploreMissionData = Array.Find(Global.MasterService.missionExplore, a => a.stageId == target_id);
                        return exploreMissionData.name;
                    } else {
                        return stageMaster.name;
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// True for the two types whose target is artifact data.
        /// </summary>
        public static bool IsArtifactType(BulletinBoard.Type type)
        {
            return type == Type.artifact || type == Type.artifact_series;
        }
    }
}
