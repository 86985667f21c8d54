/*
 * Defines one skill module as read from JSON: JsonName attributes map snake_case keys onto fields,
 * and nested classes describe the trigger, HP and MP damage, HP and MP healing, hate, status
 * effects, release skills and skill tokens. Every section field is created when the module is
 * constructed. A module built in code, or read from JSON that leaves a section out, still holds an
 * object with that section's defaults. SkillChangeBoosts adds or replaces whole modules, so a
 * module is handled as a unit. Several integer fields start at int.MinValue rather than zero.
 */
namespace BattleServer.Shared.Model
{
    using System;

    using BattleServer.Shared.Ai;
    using JsonFx;

    /// <summary>
    /// スキルモジュール
    /// </summary>
    [Serializable]
    public class SkillModule
    {
        /// <summary>MPの適用の仕方</summary>
        public enum MpType
        {
            /// <summary>
            /// Explicit values keep each member's stored integer fixed regardless of declaration
            /// order.
            /// </summary>
            Constant = 0,
            MaxPercentage = 1,
            NowPercentage = 2,
        }

        /// <summary>ターゲットタイプの設定</summary>
        public enum TriggerTargetType
        {
            /// <summary>
            /// Target is 0, so TriggerModule.Target defaults to Target.
            /// </summary>
            Target = 0,
            Self = 1,
            None = 2,
        }

        /// <summary>トリガーの種類</summary>
        public enum TriggerParamType
        {
            /// <summary>
            /// None is 0, the default of TriggerModule.Type when the JSON leaves type out.
            /// </summary>
            None = 0,
            Status = 1,
            Hp = 2,
            HpPercent = 3,
            Mp = 4,
            MpPercent = 5,
        }

        /// <summary>参照する基礎ステータスの種類</summary>
        public enum ReferencedParameterType
        {
            /// <summary>
            /// Default is 0, so a damage section without a param key uses Default, while
            /// StatusModule.HitType is initialized to PhyAtk instead.
            /// </summary>
            Default = 0,
            PhyAtk = 1,
            MagAtk = 2,
            PhyDef = 3,
            MagDef = 4,
            Heal = 5,
            Accu = 6,
            Dodge = 7,
            Crit = 8,
            Speed = 9,
        }

        /// <summary>
        /// Trigger condition fields: Target, Type and Status default to value 0 of their enums, Min
        /// and Max to 0, and Percent keeps int.MinValue unless the JSON supplies percent.
        /// </summary>
        [Serializable]
        public class TriggerModule
        {
            /// <summary>ターゲットタイプの設定</summary>
            [JsonName(Name = "target")]
            public TriggerTargetType Target;
            /// <summary>パラメータの指定</summary>
            [JsonName(Name = "type")]
            public TriggerParamType Type;
            /// <summary>ステータス</summary>
            [JsonName(Name = "status")]
            public StatusType Status;
            /// <summary>条件範囲の下限値(Inclusive)</summary>
            [JsonName(Name = "min")]
            public int Min;
            /// <summary>条件範囲の上限値(Inclusive)</summary>
            [JsonName(Name = "max")]
            public int Max;
            /// <summary>発動確率</summary>
            [JsonName(Name = "percent")]
            public int Percent = int.MinValue;
        }

        /// <summary>
        /// Shared fields of both damage sections. Mul, Critical, Accuracy, HateMul and MaxCount
        /// start at 1, and Count starts at int.MinValue. The additive, fixed, drain, limit and
        /// metal fields start at 0 and the ignore flags at false; keys map through JsonName, e.g.
        /// IgnoreDefense from ignore_def.
        /// </summary>
        [Serializable]
        public class DamageModuleBase
        {
            /// <summary>参照する基礎ステータスの種類</summary>
            [JsonName(Name = "param")]
            public ReferencedParameterType Param;
            /// <summary>計算式の追加値</summary>
            [JsonName(Name = "add")]
            public int Add;
            /// <summary>固定値</summary>
            [JsonName(Name = "fixed_type")]
            public int FixedType;
            /// <summary>固定値の追加値</summary>
            [JsonName(Name = "fixed_add")]
            public float FixedAdd;
            /// <summary>階層係数</summary>
            [JsonName(Name = "random")]
            public float Random;
            /// <summary>防御無視</summary>
            [JsonName(Name = "ignore_def")]
            public bool IgnoreDefense;
            /// <summary>回避無視</summary>
            [JsonName(Name = "ignore_dod")]
            public bool IgnoreDodge;
            /// <summary>憎しみ加算値</summary>
            [JsonName(Name = "hate_add")]
            public float HateAdd;
            /// <summary>ダメージ吸収</summary>
            [JsonName(Name = "drain_hp")]
            public float DrainHpRate;
            /// <summary>ダメージ吸収</summary>
            [JsonName(Name = "drain_mp")]
            public float DrainMpRate;
            /// <summary>最大ダメージ</summary>
            [JsonName(Name = "max")]
            public int Max;
            /// <summary>メタル金属による補正値</summary>
            [JsonName(Name = "metal")]
            public int Metal;
            /// <summary>連撃数</summary>
            [JsonName(Name = "count")]
            public int Count = int.MinValue;
            /// <summary>繰り下がらない連撃数(カンスト連撃数)</summary>
            [JsonName(Name = "max_count")]
            public int MaxCount = 1;
            /// <summary>乗算数</summary>
            [JsonName(Name = "mul")]
            public float Mul = 1f;
            /// <summary>クリティカル倍率</summary>
            [JsonName(Name = "critical")]
            public float Critical = 1f;
            /// <summary>命中率倍率</summary>
            [JsonName(Name = "accuracy")]
            public float Accuracy = 1f;
            /// <summary>憎しみ乗算値</summary>
            [JsonName(Name = "hate_mul")]
            public float HateMul = 1f;
        }

        /// <summary>
        /// Adds no members; it gives the hp_damage section its own type, with the same fields as
        /// MpDamageModule from DamageModuleBase.
        /// </summary>
        [Serializable]
        public class HpDamageModule : DamageModuleBase
        {
        }

        /// <summary>
        /// Same fields as HpDamageModule, used for the mp_damage section.
        /// </summary>
        [Serializable]
        public class MpDamageModule : DamageModuleBase
        {
        }

        /// <summary>
        /// HP heal fields: Add starts at int.MinValue, Mul and Critical at 1, FixedAdd, Random and
        /// Max at 0, and Revive at false. FixedAdd is an int here, whereas the damage sections
        /// declare it as a float.
        /// </summary>
        [Serializable]
        public class HpHealModule
        {
            /// <summary>回復量の追加値</summary>
            [JsonName(Name = "add")]
            public int Add = int.MinValue;
            /// <summary>固定値</summary>
            [JsonName(Name = "fixed_add")]
            public int FixedAdd;
            /// <summary>階層係数</summary>
            [JsonName(Name = "random")]
            public float Random;
            /// <summary>リヴァイブ回復</summary>
            [JsonName(Name = "revive")]
            public bool Revive;
            /// <summary>最大回復量</summary>
            [JsonName(Name = "max")]
            public int Max;
            /// <summary>乗算数</summary>
            [JsonName(Name = "mul")]
            public float Mul = 1f;
            /// <summary>クリティカル倍率</summary>
            [JsonName(Name = "critical")]
            public float Critical = 1f;
        }

        /// <summary>
        /// MP heal fields: Value and MaxValue are floats starting at 0, and Type starts at
        /// int.MinValue. Type is a plain int and is not declared as the MpType enum above.
        /// </summary>
        [Serializable]
        public class MpHealModule
        {
            /// <summary>回復量</summary>
            [JsonName(Name = "value")]
            public float Value;
            /// <summary>回復量の最大値</summary>
            [JsonName(Name = "max_value")]
            public float MaxValue;
            /// <summary>回復タイプ</summary>
            [JsonName(Name = "type")]
            public int Type = int.MinValue;
        }

        /// <summary>
        /// Used twice per module, for hate and hate_self, each a separate instance; Add starts at
        /// int.MinValue and Mul at 1.
        /// </summary>
        [Serializable]
        public class HateModule
        {
            /// <summary>憎しみ加算数</summary>
            [JsonName(Name = "add")]
            public int Add = int.MinValue;
            /// <summary>乗算数</summary>
            [JsonName(Name = "mul")]
            public float Mul = 1f;
        }

        /// <summary>
        /// Status effect section. Value, RandomNum and HitRateMul start at 1, HitRatePow at 0.5,
        /// HitRateAdd at 750 and HitType at PhyAtk, and every flag starts false. Types stays null
        /// unless the JSON gives types. The three hit constants are read from the single-letter
        /// keys a, b and n.
        /// </summary>
        [Serializable]
        public class StatusModule
        {
            /// <summary>状態の種類</summary>
            [JsonName(Name = "types")]
            public StatusType[] Types;
            /// <summary>状態の値</summary>
            [JsonName(Name = "value")]
            public int Value = 1;
            /// <summary>状態を解除するフラグ</summary>
            [JsonName(Name = "is_removed")]
            public bool IsRemoved;
            /// <summary>状態を全て付与するフラグ</summary>
            [JsonName(Name = "all_good")]
            public bool allGood = false;
            /// <summary>状態を全てマイナスにするフラグ</summary>
            [JsonName(Name = "all_bad")]
            public bool allBad = false;
            /// <summary>値を固定するフラグ</summary>
            [JsonName(Name = "is_fixed")]
            public bool IsFixedValue;
            /// <summary>ステータス抵抗力を無視するフラグ</summary>
            [JsonName(Name = "ignore_resist")]
            public bool IsIgnoreResist;
            /// <summary>参照する基礎パラメータの種類</summary>
            [JsonName(Name = "hit_type")]
            public ReferencedParameterType HitType = ReferencedParameterType.PhyAtk;
            /// <summary>命中計算: 加算定数</summary>
            [JsonName(Name = "b")]
            public float HitRateAdd = 750;
            /// <summary>命中計算: 乗算定数</summary>
            [JsonName(Name = "a")]
            public float HitRateMul = 1f;
            /// <summary>命中計算: 指数</summary>
            [JsonName(Name = "n")]
            public float HitRatePow = 0.5f;
            /// <summary>ランダム状態付与の付与回数</summary>
            [JsonName(Name = "random_num")]
            public int RandomNum = 1;
            /// <summary>ランダムな状態を付与するかどうかフラグ</summary>
            [JsonName(Name = "is_random")]
            public bool IsRandom;
        }

        /// <summary>リリーススキルモジュール</summary>
        [Serializable]
        public class SkillReleaseModule
        {
            /// <summary>制限時間</summary>
            [JsonName(Name = "time_limit")]
            public float timeLimit;

            /// <summary>対象スキルID</summary>
            [JsonName(Name = "skill_id")]
            public int targetSkillId;

            /// <summary>リリーススキルアイコン</summary>
            [JsonName(Name = "icon_name")]
            public string iconName = String.Empty;

            /// <summary>リリーススキル開始エフェクト</summary>
            [JsonName(Name = "start_effect")]
            public string startEffectName = String.Empty;

            /// <summary>リリーススキル開始SE</summary>
            [JsonName(Name = "start_se")]
            public string startSeName = String.Empty;

            /// <summary>status変更可能回数</summary>
            [JsonName(Name = "trigger_count")]
            public int limitTriggerCount = 1;
        }

        /// <summary>スキルトークンモジュール</summary>
        [Serializable]
        public class SkillTokenModule
        {
            /// <summary>スキルトークンの量</summary>
            [JsonName(Name = "quantity")]
            public int Quantity;

            /// <summary>スキルトークンを返還するか</summary>
            [JsonName(Name = "is_remove")]
            public bool IsRemoved;
        }

        /// <summary>ターゲット人数</summary>
        [JsonName(Name = "target_count")]
        public int TargetCount = 0;
        /// <summary>ターゲット人数を増やすかどうかフラグ</summary>
        [JsonName(Name = "target_count_ext")]
        public bool TargetCountExtend;
        /// <summary>降順に並び変えるかどうかフラグ</summary>
        [JsonName(Name = "reverse_order")]
        public bool ReverseOrder;
        /// <summary>ターゲットタイプ</summary>
        [JsonName(Name = "target_type")]
        public int TargetType = 4;
        /// <summary>属性</summary>
        [JsonName(Name = "element")]
        public int Element = 0;
        /// <summary>属性ランク</summary>
        [JsonName(Name = "element_level")]
        public int ElementLevel = 1;
        /// <summary>種族</summary>
        [JsonName(Name = "race")]
        public int Race = 0;
        /// <summary>種族ランク</summary>
        [JsonName(Name = "race_level")]
        public int RaceLevel = 1;
        /// <summary>エスケープフラグ</summary>
        [JsonName(Name = "escape")]
        public bool IsEscape;
        /// <summary>攻撃範囲</summary>
        [JsonName(Name = "range")]
        public int Range = 1;

        /// <summary>トリガー</summary>
        [JsonName(Name = "trigger")]
        public TriggerModule Trigger = new TriggerModule();
        /// <summary>HPダメージ</summary>
        [JsonName(Name = "hp_damage")]
        public HpDamageModule HpDamage = new HpDamageModule();
        /// <summary>MPダメージ</summary>
        [JsonName(Name = "mp_damage")]
        public MpDamageModule MpDamage = new MpDamageModule();
        /// <summary>HP回復</summary>
        [JsonName(Name = "hp_heal")]
        public HpHealModule HpHeal = new HpHealModule();
        /// <summary>MP回復</summary>
        [JsonName(Name = "mp_heal")]
        public MpHealModule MpHeal = new MpHealModule();
        /// <summary>憎しみ計算</summary>
        [JsonName(Name = "hate")]
        public HateModule Hate = new HateModule();
        /// <summary>自己憎しみ計算</summary>
        [JsonName(Name = "hate_self")]
        public HateModule HateSelf = new HateModule();
        /// <summary>状態異常</summary>
        [JsonName(Name = "status")]
        public StatusModule Status = new StatusModule();
        /// <summary>カスタムバフ</summary>
        [JsonName(Name = "custom_buff")]
        public CustomAbility CustomBuff = new CustomAbility();
        /// <summary>リリーススキル</summary>
        [JsonName(Name = "skill_release")]
        public SkillReleaseModule SkillRelease = new SkillReleaseModule();
        /// <summary>スキルトークン</summary>
        [JsonName(Name = "skill_token")]
        public SkillTokenModule SkillToken = new SkillTokenModule();
        /// <summary>敵のレベルIDによる指定</summary>
        [JsonName(Name = "monster_level_ids")]
        public int[] MonsterLevelIds;
    }
}
