/*
 * Holds eleven float stats with short JSON names and combines them with element-wise + and *
 * operators that change their left operand in place. GetLabel picks one positive stat to describe
 * as a skill label, and ToString prints every stat under its JSON name.
 */
using System;
using JsonFx;

namespace App.Model
{
    /// <summary>
    /// 基本パラメータ
    /// </summary>
    [Serializable]
    public class BasicStatus
    {
        /// <summary>
        /// 体力
        /// </summary>
        [JsonName(Name = "h")]
        public Single hp;

        /// <summary>
        /// 魔力
        /// </summary>
        [JsonName(Name = "m")]
        public Single mp;

        /// <summary>
        /// 物理攻撃力
        /// </summary>
        [JsonName(Name = "ap")]
        public Single attack_physical;

        /// <summary>
        /// 魔法攻撃力
        /// </summary>
        [JsonName(Name = "am")]
        public Single attack_magic;

        /// <summary>
        /// 物理防御力
        /// </summary>
        [JsonName(Name = "dp")]
        public Single defance_physical;

        /// <summary>
        /// 魔法防御力
        /// </summary>
        [JsonName(Name = "dm")]
        public Single defance_magic;

        /// <summary>
        /// 回復魔力
        /// </summary>
        [JsonName(Name="hm")]
        public Single heal_magic;

        /// <summary>
        /// 素早さ
        /// </summary>
        [JsonName(Name = "s")]
        public Single speed;

        /// <summary>
        /// 回避係数
        /// </summary>
        [JsonName(Name = "d")]
        public Single dodge;

        /// <summary>
        /// クリティカル係数
        /// </summary>
        [JsonName(Name = "c")]
        public Single critical;

        /// <summary>
        /// 命中係数
        /// </summary>
        [JsonName(Name = "ac")]
        public Single accuracy;

        public BasicStatus() { }

        private SkillLabelInfo CreateLabel(string format, string key, float value)
        {
            // The stat is turned into text with float's default ToString under the current
            // culture, so 12 becomes "12" rather than "12.0".
            return new SkillLabelInfo(format, key, value.ToString());
        }

        /// <summary>
        /// Returns a label for the first stat above zero, checked in the order hp, mp, physical and
        /// magic attack, physical and magic defense, heal, speed, dodge, critical, accuracy. Later
        /// positive stats are ignored: with hp 0, attack_physical 15 and speed 3, the key is
        /// "StatusTypePhyUp" with value "15". Returns null when no stat is positive.
        /// </summary>
        public SkillLabelInfo GetLabel(string format) 
        {
            SkillLabelInfo skillLabelInfo = null;
            if (this.hp > 0)
            {
                skillLabelInfo = CreateLabel(format, "HP", this.hp);
            } 
            else if (this.mp > 0)
            {
                skillLabelInfo = CreateLabel(format, "MP",  this.mp);
            }
            else if (this.attack_physical > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypePhyUp", this.attack_physical);
            }
            else if (this.attack_magic > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeMagUp", this.attack_magic);
            } 
            else if (this.defance_physical > 0) 
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeDefPhyUp", this.defance_physical); 
            } 
            else if (this.defance_magic > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeDefMagUp", this.defance_magic);
            }
            else if (this.heal_magic > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeHealUp", this.heal_magic);
            }
            else if (this.speed > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeSpdUp", this.speed);
            }
            else if (this.dodge > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeDodgeUp", this.dodge);
            }
            else if (this.critical > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeCritUp", this.critical);
            }
            else if (this.accuracy > 0)
            {
                skillLabelInfo = CreateLabel(format, "StatusTypeAccuUp", this.accuracy);
            }

            return skillLabelInfo;
        }

        public override string ToString()
        {
            // Uses the same short names as the JSON attributes.
            return String.Format("h={0}, m={1}, ap={2}, am={3} dp={4}, dm={5}, hm={6}, s={7}, d={8}, c={9}, ac={10}", hp, mp, attack_physical, attack_magic, defance_physical, defance_magic, heal_magic, speed, dodge, critical, accuracy);
        }

        /// <summary>
        /// Adds bs2 into bs1 field by field and returns bs1 itself, so a + b changes a. A null bs2
        /// leaves bs1 unchanged, while a null bs1 throws.
        /// </summary>
        public static BasicStatus operator +(BasicStatus bs1, BasicStatus bs2)
        {
            if (bs2 == null)
            {
                return bs1;
            }

            // Each of the eleven fields has to appear here and in the * operator, or that stat
            // stops combining.
            bs1.hp += bs2.hp;
            bs1.mp += bs2.mp;
            bs1.attack_physical += bs2.attack_physical;
            bs1.attack_magic += bs2.attack_magic;
            bs1.defance_physical += bs2.defance_physical;
            bs1.defance_magic += bs2.defance_magic;
            bs1.heal_magic += bs2.heal_magic;
            bs1.speed += bs2.speed;
            bs1.dodge += bs2.dodge;
            bs1.critical += bs2.critical;
            bs1.accuracy += bs2.accuracy;

            return bs1;
        }

        /// <summary>
        /// Multiplies bs1 by bs2 field by field in place and returns bs1; a null bs2 returns bs1 as
        /// is. With bs1.hp 0.1 and bs2.hp 1000, bs1.hp becomes 100, which is how CalcParams turns
        /// multiplier rates into amounts.
        /// </summary>
        public static BasicStatus operator *(BasicStatus bs1, BasicStatus bs2)
        {
            if (bs2 == null)
            {
                return bs1;
            }
            
            bs1.hp *= bs2.hp;
            bs1.mp *= bs2.mp;
            bs1.attack_physical *= bs2.attack_physical;
            bs1.attack_magic *= bs2.attack_magic;
            bs1.defance_physical *= bs2.defance_physical;
            bs1.defance_magic *= bs2.defance_magic;
            bs1.heal_magic *= bs2.heal_magic;
            bs1.speed *= bs2.speed;
            bs1.dodge *= bs2.dodge;
            bs1.critical *= bs2.critical;
            bs1.accuracy *= bs2.accuracy;

            return bs1;
        }
    }
}
