/*
 * World master record whose id decides its kind. Fixed ids mark the event, adventure-map, week,
 * guild-event and labyrinth worlds, and the bool properties test id against them. UnlockCondition
 * picks between two unlock-condition strings by world kind. Separately, a small set of
 * release-toggle ids is recognized by IsReleaseContentsLockWorld and mapped to message strings by
 * ReleaseMsg.
 */
using System;

namespace App.Model.Master
{

    [Serializable]
    public class World : ModelBase
    {
        public const int EVENT_WORLD_ID_1 = 1001;
        public const int ADVENTURE_MAP_WORLD_ID_1 = 2001;
        public const int WEEK_MAP_WORLD_ID_1 = 3001;
        public const int GUILD_EVENT_WORLD_ID_1 = 4001;

        /// <summary>
        /// Labyrinth world id, used by UnlockCondition and IsLabyrinthWorld.
        /// </summary>
        public const int LABYRINTH_WORLD_ID_1 = 5001;

        //解放トグル
        //マップ解放トグル
        public const int MAP_RELEASE_WORLD_ID_1 = 3;
        //ギルド解放トグル
        public const int GUILD_RELEASE_WORLD_ID_1 = 4;
        //週間攻略トグル
        public const int WEEKLY_RELEASE_WORLD_ID_1 = 5;
        //装備強化トグル
        public const int ENHANCE_RELEASE_WORLD_ID_1 = 6;
        //ルーン装備
        public const int RUNE_RELEASE_WORLD_ID_1 = 6;
        //Labyrinth解放トグル
        public const int LABYRINTH_RELEASE_WORLD_ID_1 = 7;


        public int id;
        public string name;
        public string chapter;
        [JsonFx.JsonName(Name = "slot_diff")]
        public int slotDiff;
        [JsonFx.JsonName(Name = "unlock_condition")]
        public string unlockCondition;
        [JsonFx.JsonName(Name = "contents_lock_unlock_condition")]
        public string contentsUnlockCondition;
        [JsonFx.JsonName(Name="bg_img")]
        public string bgImg;

        /// <summary>
        /// Labyrinth and week worlds return contentsUnlockCondition; every other id, including the
        /// event world, returns unlockCondition.
        /// </summary>
        public string UnlockCondition()
        {
            bool isType2 = (this.id == LABYRINTH_WORLD_ID_1);
            if (isType2)
            {
                return contentsUnlockCondition;
            }
            bool isType3 = (this.id == WEEK_MAP_WORLD_ID_1);
            if (isType3)
            {
                return contentsUnlockCondition;
            }
            else
            {
                return unlockCondition;
            }
        }

        public bool IsEventWorld
        {
            get
            {
                return this.id == EVENT_WORLD_ID_1;
            }
        }

        public bool isAdventureMap
        {
            get
            {
                return this.id == ADVENTURE_MAP_WORLD_ID_1;
            }
        }

        public bool IsWeekWorld
        {
            get
            {
                return this.id == WEEK_MAP_WORLD_ID_1;
            }
        }

        public bool IsGuildEventWorld
        {
            get
            {
                return this.id == GUILD_EVENT_WORLD_ID_1;
            }
        }

        public bool IsLabyrinthWorld
        {
            get
            {
                return this.id == LABYRINTH_WORLD_ID_1;
            }
        }

        public bool IsNormalWorld
        {
            get
            {
                // Labyrinth is not excluded here, so a labyrinth world also reports normal.
                return !this.IsEventWorld && !this.isAdventureMap && !this.IsWeekWorld && !this.IsGuildEventWorld;
            }
        }

        /// <summary>
        /// 解放トグルデータに該当するかどうか
        /// </summary>
        public static bool IsReleaseContentsLockWorld(int worldId)
        {
            // Accepts ids 3 through 7; the rune toggle shares 6 with the enhance toggle, so it
            // matches through that comparison.
            return worldId == World.MAP_RELEASE_WORLD_ID_1
                || worldId == World.GUILD_RELEASE_WORLD_ID_1
                || worldId == World.WEEKLY_RELEASE_WORLD_ID_1
                || worldId == World.LABYRINTH_RELEASE_WORLD_ID_1
                || worldId == World.ENHANCE_RELEASE_WORLD_ID_1;
        }

        /// <summary>
        /// メッセージにいれるchapter名
        /// </summary>
        /// <param name="worldId"></param>
        /// <returns></returns>
        public static string ReleaseMsg(int worldId)
        {
            // Cases use constant values, so the rune toggle's 6 lands on the enhance case and
            // returns "Release_Enhance"; any other id gives an empty string.
            switch (worldId)
            {
                case MAP_RELEASE_WORLD_ID_1:
                    return "Release_Map";
                case GUILD_RELEASE_WORLD_ID_1:
                    return "Release_Guild";
                case WEEKLY_RELEASE_WORLD_ID_1:
                    return "Release_Weekly";
                case LABYRINTH_RELEASE_WORLD_ID_1:
                    return "Release_Labyrinth";
                case ENHANCE_RELEASE_WORLD_ID_1:
                    return "Release_Enhance";
            }
            return string.Empty;
        }
    }
}
