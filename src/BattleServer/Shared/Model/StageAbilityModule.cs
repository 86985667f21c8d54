/*
 * Stage ability settings read from JSON through short keys. The initializers give rate 1.0, damage
 * 0.05, recover rate 1.0, and zero for the rest.
 */
using System;
using JsonFx;

namespace BattleServer.Shared.Model
{
    [Serializable]
    public class StageAbilityModule
    {
        [JsonName(Name = "t")]
        public StageStatusType type;
        [JsonName(Name = "r")]
        public float rate = 1.0f;
        [JsonName(Name = "da")]
        public float damage = 0.05f;
        [JsonName(Name = "dar_min")]
        public float damageRateMin;
        [JsonName(Name = "dar_max")]
        public float damageRateMax;
        [JsonName(Name = "rr")]
        public float recoverRate = 1.0f;
        [JsonName(Name = "ra")]
        public float recoverAddValue;
        /// <summary>
        /// Zero or less means healing has no cap.
        /// </summary>
        [JsonName(Name = "r_max")]
        public float recoverMaxLimit;
    }
}
