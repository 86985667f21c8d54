/*
 * GuildEventStage holds one stage marker of the event map as sent by the server. It includes the
 * stage's type, lock status, the players on it, and the key needed to pass a gate. canOpen
 * combines the stage's own status and key requirement with the key counts held by a
 * GuildEventArea. keyResourceId maps the key type to an image resource id.
 */
using App.Model.Friend;
using App.Service;
using UnityEngine;
// 地力攻略採掘のステージ情報
namespace App.Model.Feature 
{
    /// <summary>
    /// ステージ情報1つ分
    /// </summary>
    public class GuildEventStage : ModelBase
    {
        [JsonFx.JsonName(Name = "stage_id")]
        public int stageId;

        [JsonFx.JsonName(Name = "node_id")]
        public int nodeId;

        public string name;

        public StageType type;

        public int pos_x;
        public int pos_y;

        public int level;

        public int use_ap;

        public int party_num;

        [JsonFx.JsonName(Name = "is_new")]
        public bool isNew;

        /// <summary>
        /// マーカーの状態
        /// </summary>
        public StageStatus status;

        public Profile[] profile;

        /// <summary>
        /// Bronze and silver each have their own id; every other key type, gold included, falls
        /// through to the third id.
        /// </summary>
        public string keyResourceId
        {
            get
            {
                if (keyType == KeyType.bronze)
                {
                    return "oikey00001";
                }
                else if (keyType == KeyType.silver)
                {
                    return "oikey00002";
                }

                return "oikey00003";
            }
        }

        /// <summary>
        /// A null profile array counts as no players and gives 0.
        /// </summary>
        public int playerCount
        {
            get
            {
                return profile == null ? 0 : profile.Length;
            }
        }

        public string resource_id;

        [JsonFx.JsonName(Name = "monster_id")]
        public int monsterId;
        [JsonFx.JsonName(Name = "unlock_node_ids")]
        public int[] unlockNodeIds;

        [JsonFx.JsonName(Name = "key_type")]
        public KeyType keyType;
        [JsonFx.JsonName(Name = "key_num")]
        public int keyNum;

        /// <summary>
        /// A locked stage never opens. A gate opens only if the area holds at least keyNum keys of
        /// the stage's key type; for example, silver with keyNum 2 fails when area.silver_key is 1.
        /// A gate whose key type is none of bronze, silver or gold returns true, and so does every
        /// stage that is not a gate and not locked.
        /// </summary>
        public bool canOpen(GuildEventArea area)
        {
            if (status == StageStatus.locked)
            {
                return false;
            }

            if (type == StageType.gate)
            {
                if (keyType == KeyType.bronze)
                {
                    return area.bronze_key >= keyNum;
                }
                else if (keyType == KeyType.silver)
                {
                    return area.silver_key >= keyNum;
                }
                else if (keyType == KeyType.gold)
                {
                    return area.gold_key >= keyNum;
                }
            }
            return true;
        
        }

        /// <summary>
        /// ステージの状態
        /// </summary>
        public enum StageStatus
        {
            /// <summary>
            /// クリア
            /// </summary>
            clear,
            /// <summary>
            /// ロック
            /// </summary>
            locked,
            /// <summary>
            /// 解放
            /// </summary>
            unlocked,
        }

        /// <summary>
        /// ステージの種類
        /// </summary>
        public enum StageType
        {
            /// <summary>
            /// 宝箱
            /// </summary>
            treasure,
            /// <summary>
            /// ボス
            /// </summary>
            boss,
            /// <summary>
            /// 門
            /// </summary>
            gate,
            /// <summary>
            /// 鍵
            /// </summary>
            key,
            /// <summary>
            /// 通常
            /// </summary>
            normal,
        }
    }
}
