/*
 * Holds an owned item in the one-letter JSON fields i, q, b and e, and exposes readable properties
 * that forward to those fields. It also looks up the item's master record on demand and keeps it
 * in a field that is not serialized.
 */
using System;
using App.Model.Master;
using BattleServer.Shared.Logic;

namespace App.Model
{
    [Serializable]
    public class Item : ModelBase
    {
        [Obsolete("Used for JSON; Use id instead.")]
        public int i;
        [Obsolete("Used for JSON; Use quantity instead.")]
        public int q;
        [Obsolete("Used for JSON; Use bonus instead.")]
        public int b;
        [Obsolete("Used for JSON; Use endTimeString instead.")]
        public string e;

        /// <summary>
        /// This is rebuilt from the item cache by Master and is not kept when the item is
        /// serialized.
        /// </summary>
        [NonSerialized]
        private App.Model.Master.Item master;

        public Item()
        {
        }

        [JsonFx.JsonIgnore]
        public int id {
            get { return i; }
            set { i = value; }
        }

        [JsonFx.JsonIgnore]
        public int quantity {
            get { return q; }
            set { q = value; }
        }

        [JsonFx.JsonIgnore]
        public int bonus {
            get { return b; }
            set { b = value; }
        }

        [JsonFx.JsonIgnore]
        public string endTimeString {
            get { return e; }
            set { e = value; }
        }

        [JsonFx.JsonIgnore]
        public DateTime endTime {
            // The string is parsed again on every read, and DateTime.Parse throws when the string
            // is null or cannot be parsed.
            get { return DateTime.Parse(endTimeString); }
        }

        [JsonFx.JsonIgnore]
        public App.Model.Master.Item Master {
            get {
                //マスターを持っていないか、idが違うものならキャッシュに取得しに行く
                if (master == null || master.id != id)
                {
                        master = MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().
                                 FindFromID(id);
                }
                return master;
            }
            // A value set here lasts only while its id matches id; otherwise the next get replaces
            // it with a fresh lookup.
            set {
                //入力でセットする
                master = value;
            }
        }
    }
}
