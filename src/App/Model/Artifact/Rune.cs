/*
 * Represents a rune the player holds, its quantity, and the slot and artifact it sits in. rate
 * gives its percentage chance within its potential group, with each member's weight scaled by the
 * attached artifact's level. isStability and equipRate depend on whether its slot is forbidden on
 * that artifact, so artifact must be set before any of these are read.
 */
using System;
using System.Text;

namespace App.Model.Artifact
{
    /// <summary>Rune Model</summary>
    public class Rune : ModelBase
    {
        private const int WEIGHT_MAX_LEVEL = 100;
        // なめらかの度合い
        private const int WEIGHT_CURVE_N = 1;

        /// <summary>所持ルーンId</summary>
        [JsonFx.JsonName(Name = "i")]
        public int id;

        /// <summary>所持数</summary>
        [JsonFx.JsonName(Name = "q")]
        public int quantity;

        /// <summary>装着されているスロット番号</summary>
        public int slotId;

        /// <summary>解放されているスロットのカウント(禁忌の外しカウント)</summary>
        public int slotCount;
        /// <summary>確率計算に利用するグループID;</summary>
        public int potentialGroupId;

        private App.Model.Master.Rune master;
        /// <summary>装着しているアーティファクトモデル</summary>
        public Artifact artifact;
        public bool canEquip = true;

        /// <summary>装着確率(アーティファクトのレベルで変化する)</summary>
        public double rate
        {
            get
            {
                // A group id of 0 means no potential group, and the rate is 0.
                if (potentialGroupId == 0) return 0;
                var groups = Global.MasterService.runePotential[potentialGroupId.ToString()];

                var ret = 0.0;
                var totalWeight = 0.0;
                foreach (var rune in groups)
                {
                    // With WEIGHT_CURVE_N at 1 the weight runs linearly from weightMin at level 1
                    // to weightMax at level 100. For example, weightMin 10, weightMax 109 and
                    // level 50 give 99 / 99 * 49 + 10 = 59.
                    var weight = (rune.weightMax - rune.weightMin) / (System.Math.Pow(WEIGHT_MAX_LEVEL, WEIGHT_CURVE_N) - 1) * (System.Math.Pow(artifact.level, WEIGHT_CURVE_N) - 1) + rune.weightMin;
                    totalWeight += weight;
                    if (rune.runeId == id) ret = weight;
                }
                // Returns this rune's weight as a percentage of the group total, or 0 when its id
                // is not in the group.
                return ret / totalWeight * 100;
            }
        }

        public App.Model.Master.Rune Master
        {
            get
            {
                // Looked up once by id and then kept, so later changes to id do not refetch it.
                if (master == null) master = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.RuneCacher, App.Model.Master.Rune>.Instance().FindFromID(id);
                return master;
            }
        }

        /// <summary>禁忌スロット以外に装着しているか</summary>
        public bool isStability
        {
            get
            {
                return artifact.Master.IsForbiddenSlot(slotId) == false;
            }
        }

        /// <summary>禁忌以外にルーンを装着する確率(ルーンをつける数に応じて失敗確率が上がる)</summary>
        /// <value>The equip rate.</value>
        public double equipRate
        {
            get
            {
                if (isStability) return 100;
                App.Model.Master.RuneSuccessConfig runeSuccess = BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.runeSuccess;
                // The count comes from artifact.equipTabooSlot; for example, a = -0.1, n = 1 and b
                // = 0.9 with 2 filled forbidden slots give round(0.7 * 100) = 70.
                return System.Math.Round((runeSuccess.a * System.Math.Pow(artifact.equipTabooSlot, runeSuccess.n) + runeSuccess.b) * 100);
            }
        }

        public string SlotSprite
        {
            get
            {
                return isStability ? "btn_hole_003" : "btn_hole_002";
            }
        }
    }
}
