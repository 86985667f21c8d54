/*
 * Holds a character's active status abilities and folds them into battle calculations. Ability is
 * the base class: its virtual properties give default flags, names and timings, and most of its
 * virtual event methods hand their input back unchanged, so the subclasses built by the Create
 * factory override only what differs. Abilities wraps a list of them. Its query methods scan the
 * list for the first match, or for any or all abilities carrying a flag. Its OnCalc methods pass a
 * value through every ability in list order, so each ability's output becomes the next one's
 * input. Timer starts at the concrete class's TimeLimit, and IsEndOfLife turns true once Timer
 * reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model.Master;
using JsonFx;
using BattleServer.Shared.Message.SkillModule;

namespace BattleServer.Shared.Model
{
    /// <summary>
    /// アビリティリストクラス
    /// </summary>
    /// <remarks>
    /// バトルに伴って加算済みの能力情報です。
    /// </remarks>
    public class Abilities
    {
        /// <summary>
        /// アビリティリスト
        /// </summary>
        public List<Ability> AbilityList = new List<Ability>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Abilities()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="list">アビリティ使用リスト</param>
        public Abilities(List<Ability> list)
        {
            // The caller's list is stored by reference, not copied, so later changes on either
            // side are seen by both; a null list makes every later loop over AbilityList throw
            // NullReferenceException.
            this.AbilityList = list;
        }

        /// <summary>
        /// 送信用Abilities生成
        /// </summary>
        /// <returns></returns>
        public Abilities GetSendAbilities()
        {
            // Builds a separate Abilities so the removal below never touches this instance's list.
            Abilities ret = new Abilities();
            // The List copy constructor copies only the references, so the returned list holds the
            // same Ability objects as this one; changing an ability through the copy changes it
            // here too.
            ret.AbilityList = new List<Ability>(AbilityList);

            // Drops every ability whose IsStage is true from the copy only, so the result holds
            // just the non-stage abilities.
            ret.AbilityList.RemoveAll(delegate(Ability a) { return a.IsStage; });

            return ret;
        }

        /// <summary>
        /// 状態異常アビリティ取得
        /// </summary>
        public Ability GetAbility(StatusType status)
        {
            // Linear scan that returns the first ability whose Status matches; if several share a
            // status, the later ones are never returned. An empty list gives null.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.Status == status)
                {
                    return ability;
                }
            }

            return null;
        }

        /// <summary>
        /// 状態異常アビリティ取得
        /// </summary>
        public Ability GetAbilityFromGroupId(int groupId)
        {
            // Matches on GroupId rather than Status. In the base class GroupId is the status cast
            // to int, but subclasses may override it, so this can find abilities that GetAbility
            // would not, and the reverse. The first match wins and no match gives null.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.GroupId == groupId)
                {
                    return ability;
                }
            }

            return null;
        }

        /// <summary>
        /// スキル発動阻害アビリティ取得
        /// </summary>
        public SkillReleaseAbility GetSkillReleaseAbility(int skillId)
        {
            // The as-cast yields null when nothing matches, and also when the first ability in
            // that group is some other Ability type.
            return this.GetAbilityFromGroupId(skillId) as SkillReleaseAbility;
        }

        /// <summary>
        /// 各ステータスの値取得
        /// </summary>
        /// <param name="status">アビリティのステータス</param>
        /// <returns>各ステータスの値</returns>
        public int GetValue(StatusType status)
        {
            // Missing status counts as 0 rather than null, so callers can add or scale the result
            // without a null check.
            Ability ability = GetAbility(status);
            if (ability != null)
            {
                return ability.Value;
            }

            return 0;
        }

        /// <summary>
        /// 各ステータスのパーセント値取得
        /// </summary>
        /// <param name="status">アビリティのステータス</param>
        /// <returns>パーセント値（1.0で100％）</returns>
        public float GetValuePercent(StatusType status)
        {
			// A stored value of 25 returns 0.25f and 150 returns 1.5f; a missing status returns
			// 0f.
			int value = GetValue(status);
			return value * 0.01f;
        }

        /// <summary>
        /// 状態異常判定
        /// </summary>
        public bool CheckIllness()
        {
            // True as soon as one ability is neither good nor neutral; an empty list, or one
            // holding only good or neutral abilities, gives false.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.isGood == false && ability.IsNeutral == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 石化・睡眠状態判定
        /// </summary>
        public bool IsIllnessFreeze()
        {
            // Any single freezing ability is enough to return true; an empty list gives false.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.IsIllnessFreeze)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// スキル使用判定
        /// </summary>
        public bool CanUseSkill()
        {
            // Every ability must allow skills: one refusing ability returns false, and an empty
            // list returns true.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.CanUseSkill == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// かばう可能判定
        /// </summary>
        public bool CanCover()
        {
            // Same all-must-agree rule as CanUseSkill: one ability with CanCover false blocks
            // covering, and an empty list allows it.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.CanCover == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// CP関連のモーション抑制
        /// </summary>
        /// <returns></returns>
        public bool IsStopAutoAttackCounter()
        {
            // Any ability that stops the auto-attack counter makes this true; an empty list
            // returns false.
            foreach (Ability ability in this.AbilityList)
            {
                if (ability.IsStopAutoAttackCounter)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// スキル使用確定イベント
        /// </summary>
        /// <param name="character">キャラクター</param>
        /// <param name="skill">スキル</param>
        /// <returns>true:成功 false:失敗</returns>
        public bool OnSkillUse(BattleCharacterModel character, BattleSkillModel skill)
        {
            // Starts from success, so an empty list returns true.
            bool ret = true;

            // The loop does not stop at the first failure, so every ability's OnSkillUse runs even
            // after one returns false; the result is false if any of them failed.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                if (ability.OnSkillUse(character, skill) == false)
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// パラメータ更新イベント
        /// </summary>
        /// <param name="param">パラメータ</param>
        public void OnUpdateParam(FinalParameter param)
        {
            // Each ability may change the same FinalParameter in turn, so list order decides which
            // change is applied last.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                ability.OnUpdateParam(param);
            }
        }

        /// <summary>
        /// 命中率計算
        /// </summary>
        /// <param name="probability">確率</param>
        public float OnCalcHitProbability(float probability)
        {
            // Chained fold: with abilities A then B the result is B(A(probability)), so list order
            // can matter when an override does more than add. An empty list returns the input
            // unchanged.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                probability = ability.OnCalcHitProbability(probability);
            }

            return probability;
        }

        /// <summary>
        /// クリティカル率計算
        /// </summary>
        /// <param name="probability">確率</param>
        public float OnCalcCriticalProbability(float probability)
        {
            // Same chained fold as the hit probability, in list order; an empty list returns the
            // input as given.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                probability = ability.OnCalcCriticalProbability(probability);
            }

            return probability;
        }

        /// <summary>
        /// レジスト率計算
        /// </summary>
        /// <param name="probability">確率</param>
        public float OnCalcResistProbability(float probability)
        {
            // Same chained fold in list order; an empty list leaves the probability unchanged.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                probability = ability.OnCalcResistProbability(probability);
            }

            return probability;
        }

        /// <summary>
        /// キャスト短縮率計算
        /// </summary>
        /// <param name="savingRate">短縮率</param>
        /// <param name="skill">スキル</param>
        public float OnCalcCastTimeSavingRate(float savingRate, BattleSkillModel skill)
        {
            // Each ability gets the running rate plus the skill, so an override can apply only to
            // certain skills; an empty list returns savingRate as passed in.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                savingRate = ability.OnCalcCastTimeSavingRate(savingRate, skill);
            }

            return savingRate;
        }

        /// <summary>
        /// CT短縮率計算
        /// </summary>
        /// <param name="savingRate">短縮率</param>
        /// <param name="skill">スキル</param>
        public float OnCalcCoolTimeSavingRate(float savingRate, BattleSkillModel skill)
        {
            // Same per-skill chained fold as the cast-time rate, in list order; an empty list
            // leaves the rate unchanged.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                savingRate = ability.OnCalcCoolTimeSavingRate(savingRate, skill);
            }

            return savingRate;
        }

        /// <summary>
        /// オートアタック間隔計算
        /// </summary>
        /// <param name="interval">秒</param>
        public float OnCalcAutoAttackInterval(float interval)
        {
            // Chained fold over the interval in list order; an empty list returns the interval
            // unchanged.
            for (int i = 0; i < this.AbilityList.Count; ++i)
            {
                Ability ability = this.AbilityList[i];
                interval = ability.OnCalcAutoAttackInterval(interval);
            }

            return interval;
        }

        /// <summary>
        /// スキル封印ステータスにより使用可能かチェック
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        public bool CanUseBySkillReleaseAbility(int skillId)
        {
            // Unlike GetSkillReleaseAbility, this needs both the SkillRelease status and a GroupId
            // equal to skillId, and null entries in the list are skipped rather than dereferenced.
            Ability ability = AbilityList.FirstOrDefault(a =>
                a != null && a.Status == StatusType.SkillRelease && a.GroupId == skillId);
            
            if (ability == null)
            {
                // With no matching entry the skill counts as not usable, so a skill gated this way
                // stays blocked until such an ability is added.
                return false;
            }
            // A direct cast, so a matching entry that is not a SkillReleaseAbility throws
            // InvalidCastException here instead of returning false.
            SkillReleaseAbility skillReleaseAbility = (SkillReleaseAbility)ability;
            return skillReleaseAbility.CanUseSkill;
        }
    }

    /// <summary>
    /// アビリティクラス
    /// </summary>
    [Serializable]
    public class Ability
    {
        /// <summary>
        /// 付与したキャラクター
        /// </summary>
        [JsonIgnore]
        public BattleCharacterModel SourceCharacter;

        /// <summary>
        /// 状態
        /// </summary>
        public StatusType Status;

        /// <summary>
        /// 状態異常時間
        /// </summary>
        public float Timer;
        
        /// <summary>
        /// Public backing field for Value; the virtual Value property reads and writes it directly
        /// in the base class, and subclasses may override that property.
        /// </summary>
        public int _Value;
        
        /// <summary>
        /// Used only by the factory and subclasses; it sets Value through the virtual property, so
        /// a subclass override of Value runs during construction.
        /// </summary>
        protected Ability(StatusType status, int value, BattleCharacterModel sourceCharacter)
        {
            Status = status;
            Value = value;
            // TimeLimit is virtual, so the subclass's override is read here even inside the base
            // constructor: a plain Ability starts at 30.0, while a subclass returning
            // float.MaxValue effectively never runs out.
            Timer = TimeLimit;
            SourceCharacter = sourceCharacter;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks>
        /// JSON変換用のコンストラクタ
        /// </remarks>
        public Ability()
        {
        }

        /// <summary>
        /// Value プロパティ
        /// </summary>
        public virtual int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                    _Value = value;
            }
        }

        /// <summary>
        /// 制限時間プロパティ
        /// </summary>
        public virtual float TimeLimit
        {
            get { return 30.0f; }
        }

        /// <summary>
        /// グループIDプロパティ
        /// </summary>
        public virtual int GroupId
        {
            // Defaults to the status's numeric value, so abilities of the same status fall into
            // the same group unless a subclass overrides this.
            get { return (int)this.Status; }
        }

        /// <summary>
        /// グループランクIDプロパティ
        /// </summary>
        public virtual int GroupRank
        {
            get { return 0; }
        }

        /// <summary>
        /// ネームキープロパティ
        /// </summary>
        public virtual string NameStringKey
        {
            // Builds the name key from the enum member's name, for example Status Sleep gives
            // "StatusTypeSleep".
            get { return "StatusType" + this.Status.ToString(); }
        }

        /// <summary>
        /// アイコンプロパティ
        /// </summary>
        public virtual string IconName
        {
            get { return string.Empty; }
        }

		/// <summary>
		/// キャラクターアイコンエフェクト名プロパティ
		/// </summary>
		public virtual string IconEffectSpriteName
		{
			get { return string.Empty; }
		}		
        /// <summary>
        /// 開始時エフェクトプロパティ
        /// </summary>
        public virtual string StartEffectName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// ループエフェクトプロパティ
        /// </summary>
        public virtual string LoopEffectName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 開始時SEプロパティ
        /// </summary>
        public virtual string StartSeName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 開始時SE表示スタイルプロパティ
        /// </summary>
        public virtual bool IsStartSeSystem
        {
            get { return false; }
        }

        /// <summary>
        /// グッドアビリティかどうか
        /// </summary>
        public virtual bool isGood
        {
            get { return false; }
        }

		/// <summary>
		/// ニュートラルアビリティかどうか
		/// </summary>
		public virtual bool IsNeutral
		{
			get { return false; }
		}

        /// <summary>
        /// 開始時ヘイトプロパティ
        /// </summary>
        public virtual int StartHate
        {
            get { return 0; }
        }

        /// <summary>
        /// ステータスリストのみがもっている抵抗ステータスを返す
        /// </summary>
        public virtual StatusType ResistType
        {
            get { return StatusType.None; }
        }

        /// <summary>
        /// 開始時吹き出し優先度
        /// </summary>
        public virtual int StartBalloonPriority
        {
            get { return 4; }
        }

        /// <summary>
        /// 開始時吹き出し文字列キー
        /// </summary>
        public virtual string StartBalloonStringKey
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 上書きするかどうかプロパティ
        /// </summary>
        public virtual bool IsOverwrite
        {
            get { return true; }
        }

        /// <summary>
        /// アクション待機キャンセルプロパティ
        /// </summary>
        public virtual SkillModuleErrorType IsActionWaitCancel
        {
            get { return SkillModuleErrorType.Success; }
        }

        /// <summary>
        /// スキル使用可能判定
        /// </summary>
        public virtual bool CanUseSkill
        {
            get { return true; }
        }

        /// <summary>
        /// CP関連のモーション抑制
        /// </summary>
        public virtual bool IsStopAutoAttackCounter
        {
            get { return false; }
        }

        /// <summary>
        /// かばう可能判定
        /// </summary>
        public virtual bool CanCover
        {
            get { return true; }
        }

        /// <summary>
        /// 石化・睡眠状態判定
        /// </summary>
        public virtual bool IsIllnessFreeze
        {
            get { return false; }
        }

        /// <summary>
        /// ステージアビリティかどうか
        /// </summary>
        public virtual bool IsStage
        {
            get { return false; }
        }

        /// <summary>
        /// チャージダメージ倍率
        /// </summary>
        public virtual float ChargeDamageMag
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// アビリティ寿命終了判定
        /// </summary>
        public virtual bool IsEndOfLife
        {
            // A plain Ability built by the parameterless constructor has Timer 0, so this reports
            // true until Timer is assigned.
            get { return this.Timer <= 0.0f; }
        }
        
        /// <summary>
        /// アビリティの寿命をゼロにする
        /// </summary>
        public virtual void ClearLife()
        {
            //何もしない
        }

        /// <summary>
        /// 空かどうかのチェック
        /// </summary>
        public virtual bool IsEmpty
        {
            // In the base class this holds only when the status casts to int.MinValue; subclasses
            // that override GroupId change what counts as empty.
            get { return GroupId == int.MinValue; }
        }

        /// <summary>
        /// アビリティ複製
        /// </summary>
        public virtual Ability Duplicate(BattleCharacterModel sourceCharacter)
        {
            // Builds a plain Ability, not an instance of the caller's subclass, copying only
            // Status and Value with the new source character; Timer restarts at the base TimeLimit
            // of 30.0 rather than carrying over the current Timer.
            return new Ability(Status, Value, sourceCharacter);
        }

        /// <summary>
        /// 開始時のイベント
        /// </summary>
        public virtual void OnStart(BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleSkill skill)
        {
        }

        /// <summary>
        /// 状態異常時間終了時のイベント
        /// </summary>
        public virtual void OnTimeLimit(BattleServer.Logic.BattleCharacter character)
        {
        }

        /// <summary>
        /// Removeされる時のイベント（寿命切れでも無敵でもこれが飛ぶので注意）
        /// </summary>
        public virtual void OnRemove(BattleServer.Logic.BattleCharacter character)
        {
        }

        /// <summary>
        /// パラメータ更新のイベント
        /// </summary>
        public virtual void OnUpdateParam(FinalParameter param)
        {
        }

        /// <summary>
        /// オートアタック間隔のイベント
        /// </summary>
        public virtual void OnAutoAttackInterval(BattleServer.Logic.BattleCharacter character)
        {
        }
        
        /// <summary>
        /// ダメージが発生する時のイベント
        /// </summary>
        public virtual int OnDamage(int damage, BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleCharacter damageSourceCharacter)
        {
            // Default passes the damage through unchanged; subclasses return a changed amount.
            return damage;
        }
        
        /// <summary>
        /// ダメージが実際に発生した時のイベント
        /// </summary>
        public virtual int OnDamageEnd(int damage, BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleCharacter damageSourceCharacter)
        {
            return damage;
        }

        /// <summary>
        /// 回復が発生する時のイベント
        /// </summary>
        public virtual int OnHeal(int heal, BattleServer.Logic.BattleCharacter character)
        {
            return heal;
        }

        /// <summary>
        /// スキル消費MP支払い時のイベント
        /// </summary>
        /// <param name="useMp">消費MP</param>
        /// <param name="character">キャラクター</param>
        /// <param name="skill">スキル</param>
        /// <returns>消費MP</returns>
        public virtual int OnPaySkillMp(int useMp, BattleCharacterModel character, BattleSkillModel skill)
        {
            // Default charges the MP as given; an override can return a different amount to pay.
            return useMp;
        }

        /// <summary>
        /// スキル使用確定イベント
        /// </summary>
        /// <param name="character">キャラクター</param>
        /// <param name="skill">スキル</param>
        /// <returns>true:成功 false:失敗</returns>
        public virtual bool OnSkillUse(BattleCharacterModel character, BattleSkillModel skill)
        {
            // Default success; Abilities.OnSkillUse reports failure if any ability returns false
            // here.
            return true;
        }

        /// <summary>
        /// スキル終了時イベント
        /// </summary>
        /// <param name="character">キャラクター</param>
        /// <param name="skill">スキル</param>
        public virtual void OnSkillEnd(BattleCharacterModel character, BattleSkillModel skill)
        {
        }

        /// <summary>
        /// スキル発動承認時のイベント
        /// </summary>
        public virtual SkillModuleErrorType OnSkillCast(BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleSkill skill)
        {
            // Default approves the cast; other SkillModuleErrorType values come only from
            // overrides.
            return SkillModuleErrorType.Success;
        }
        
        /// <summary>
        /// かばう判定時のイベント
        /// </summary>
        public virtual bool OnJudgeCover(BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleCharacter skillTargetCharacter, BattleServer.Logic.BattleCharacter skillUseCharacter, BattleServer.Logic.BattleSkill skill, int groupId)
        {
            // Default never takes the cover role.
            return false;
        }
        
		
		/// <summary>
		/// Scales damageValue in place for a charge effect and returns true only when it did;
		/// refrectDamage is never touched here. The skill whose id equals the attacker's
		/// AttackSkillId is excluded.
		/// </summary>
		public virtual bool OnCalcAttackDamage(BattleServer.Logic.BattleCharacter attacker, BattleServer.Logic.BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleServer.Logic.BattleSkill skill)
		{
		
            //チャージ補正
			if(attacker.Model.Param.AttackSkillId != skill.Model.Data.id)
			{
				// With the base ChargeDamageMag of 1.0 this never runs, so only subclasses that
				// override the multiplier and have a positive Value change damage.
				if(ChargeDamageMag != 1.0f && Value > 0)
				{
					float damage = (float)damageValue;
					//つかまった数
					for(int i = 0; i < Value; ++i)
					{
						// Multiplies once per unit of Value, giving damage times ChargeDamageMag
						// to the power Value; for example 100 with a multiplier of 1.5 and Value 2
						// goes 100, then 150, then 225.
						damage *= ChargeDamageMag;
					}
					
					// The cast truncates toward zero, so fractional results are cut off rather
					// than rounded; 112.9 becomes 112.
					damageValue = (int)damage;
					
					return true;
				}
            }
            return false;
		}
		
		/// <summary>
		/// Default leaves both ref values as they were and reports no change.
		/// </summary>
		public virtual bool OnCalcDefenseDamage(BattleServer.Logic.BattleCharacter attacker, BattleServer.Logic.BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleServer.Logic.BattleSkill skill)
		{
			return false;
		}

        /// <summary>
        /// 命中率計算のイベント
        /// </summary>
        /// <param name="probability">確率</param>
        public virtual float OnCalcHitProbability(float probability)
        {
            // Default returns the probability untouched so it adds nothing to the chain in
            // Abilities.OnCalcHitProbability.
            return probability;
        }

        /// <summary>
        /// クリティカル率計算のイベント
        /// </summary>
        /// <param name="probability">確率</param>
        public virtual float OnCalcCriticalProbability(float probability)
        {
            return probability;
        }

        /// <summary>
        /// レジスト率計算のイベント
        /// </summary>
        /// <param name="probability">確率</param>
        public virtual float OnCalcResistProbability(float probability)
        {
            return probability;
        }

        /// <summary>
        /// キャスト短縮率計算のイベント
        /// </summary>
        /// <param name="savingRate">短縮率</param>
        /// <param name="skill">スキル</param>
        public virtual float OnCalcCastTimeSavingRate(float savingRate, BattleSkillModel skill)
        {
            return savingRate;
        }

        /// <summary>
        /// CT短縮率計算のイベント
        /// </summary>
        /// <param name="savingRate">短縮率</param>
        /// <param name="skill">スキル</param>
        public virtual float OnCalcCoolTimeSavingRate(float savingRate, BattleSkillModel skill)
        {
            return savingRate;
        }

        /// <summary>
        /// オートアタック間隔計算のイベント
        /// </summary>
        /// <param name="interval">秒</param>
        public virtual float OnCalcAutoAttackInterval(float interval)
        {
            return interval;
        }

        /// <summary>
        /// グッドのアビリティかどうか取得
        /// </summary>
        /// <param name="status">アビリティのステータス</param>
        /// <param name="value">Value</param>
        /// <returns>グッドかどうか</returns>
        public static bool IsGood(StatusType status, int value)
        {
            // Builds a throwaway instance with no source character just to read its isGood flag;
            // any status that Create does not know yields null and so counts as not good.
            Ability ability = Create(status, value, null);

            return (ability != null) ? ability.isGood : false; 
        }

        /// <summary>
        /// アビリティ生成ファクトリーメソッド
        /// </summary>
        /// <param name="status">アビリティのステータス</param>
        /// <param name="value">Value</param>
        /// <param name="sourceCharacter">sourceCharacter</param>
        /// <returns>アビリティ</returns>
        public static Ability Create(StatusType status, int value, BattleCharacterModel sourceCharacter)
        {
            // Each known status maps to its own subclass, and the status is passed along so the
            // instance keeps the exact value it was created for.
            switch (status)
            {
                case StatusType.Death: return new AbilityDeath(status, value, sourceCharacter);
                case StatusType.Fate: return new AbilityFate(status, value, sourceCharacter);
                case StatusType.Stone: return new AbilityStone(status, value, sourceCharacter);
                case StatusType.Petrification: return new AbilityPetrification(status, value, sourceCharacter);
                case StatusType.Sleep: return new AbilitySleep(status, value, sourceCharacter);
                case StatusType.Venom: return new AbilityVenom(status, value, sourceCharacter);
                case StatusType.Confusion: return new AbilityConfusion(status, value, sourceCharacter);
                case StatusType.Virus: return new AbilityVirus(status, value, sourceCharacter);
                case StatusType.Poison: return new AbilityPoison(status, value, sourceCharacter);
                case StatusType.Paralysis: return new AbilityParalysis(status, value, sourceCharacter);
                case StatusType.Blind: return new AbilityBlind(status, value, sourceCharacter);
                case StatusType.Seal: return new AbilitySeal(status, value, sourceCharacter);
                case StatusType.Stun: return new AbilityStun(status, value, sourceCharacter);
                case StatusType.Delusion: return new AbilityDelusion(status, value, sourceCharacter);
				case StatusType.Spoil: return new AbilitySpoil(status, value, sourceCharacter);
				case StatusType.Cheer: return new AbilityCheer(status, value, sourceCharacter);
				case StatusType.Regeneration: return new AbilityRegeneration(status, value, sourceCharacter);
				case StatusType.Cover: return new AbilityCover(status, value, sourceCharacter);
				case StatusType.Sanctuary: return new AbilitySanctuary(status, value, sourceCharacter);
				case StatusType.AtkPhyUp: return new AbilityAtkPhyUp(status, value, sourceCharacter);
				case StatusType.AtkMagUp: return new AbilityAtkMagUp(status, value, sourceCharacter);
				case StatusType.DefPhyUp: return new AbilityDefPhyUp(status, value, sourceCharacter);
				case StatusType.DefMagUp: return new AbilityDefMagUp(status, value, sourceCharacter);
				case StatusType.HealUp: return new AbilityHealUp(status, value, sourceCharacter);
				case StatusType.SpdUp: return new AbilitySpdUp(status, value, sourceCharacter);
				case StatusType.AccuUp: return new AbilityAccuUp(status, value, sourceCharacter);
				case StatusType.DodgeUp: return new AbilityDodgeUp(status, value, sourceCharacter);
				case StatusType.CritUp: return new AbilityCritUp(status, value, sourceCharacter);
				case StatusType.CastTimeUp: return new AbilityCastTimeUp(status, value, sourceCharacter);
				case StatusType.Thrift: return new AbilityThrift(status, value, sourceCharacter);
				// The physical, magical and full counter statuses share one class, so only the
				// Status field stored in the instance tells them apart.
				case StatusType.PhyCounter: return new AbilityDamageExchange(status, value, sourceCharacter);
				case StatusType.MagCounter: return new AbilityDamageExchange(status, value, sourceCharacter);
				case StatusType.FullCounter: return new AbilityDamageExchange(status, value, sourceCharacter);
				case StatusType.ResDeath: return new AbilityResDeathUp(status, value, sourceCharacter);
				case StatusType.ResStone: return new AbilityResStoneUp(status, value, sourceCharacter);
				case StatusType.ResSleep: return new AbilityResSleepUp(status, value, sourceCharacter);
				case StatusType.ResPoison: return new AbilityResPoisonUp(status, value, sourceCharacter);
				case StatusType.ResConfusion: return new AbilityResConfusionUp(status, value, sourceCharacter);
				case StatusType.ResVirus: return new AbilityResVirusUp(status, value, sourceCharacter);
				case StatusType.ResParalysis: return new AbilityResParalysisUp(status, value, sourceCharacter);
				case StatusType.ResBlind: return new AbilityResBlindUp(status, value, sourceCharacter);
				case StatusType.ResSeal: return new AbilityResSealUp(status, value, sourceCharacter);
				case StatusType.ResStun: return new AbilityResStunUp(status, value, sourceCharacter);
				case StatusType.ResDelusion: return new AbilityResDelusionUp(status, value, sourceCharacter);
				case StatusType.ResFire: return new AbilityResFireUp(status, value, sourceCharacter);
				case StatusType.ResWater: return new AbilityResWaterUp(status, value, sourceCharacter);
				case StatusType.ResEarth: return new AbilityResEarthUp(status, value, sourceCharacter);
				case StatusType.ResWind: return new AbilityResWindUp(status, value, sourceCharacter);
				case StatusType.ResCold: return new AbilityResColdUp(status, value, sourceCharacter);
				case StatusType.ResThunder: return new AbilityResThunderUp(status, value, sourceCharacter);
				case StatusType.ResLight: return new AbilityResLightUp(status, value, sourceCharacter);
				case StatusType.ResDark: return new AbilityResDarkUp(status, value, sourceCharacter);
				case StatusType.ResPhy: return new AbilityResPhyUp(status, value, sourceCharacter);
				case StatusType.ResMag: return new AbilityResMagUp(status, value, sourceCharacter);
				case StatusType.BoostElemFire: return new AbilityBoostElemFireUp(status, value, sourceCharacter);
				case StatusType.BoostElemWater: return new AbilityBoostElemWaterUp(status, value, sourceCharacter);
				case StatusType.BoostElemEarth: return new AbilityBoostElemEarthUp(status, value, sourceCharacter);
				case StatusType.BoostElemWind: return new AbilityBoostElemWindUp(status, value, sourceCharacter);
				case StatusType.BoostElemCold: return new AbilityBoostElemColdUp(status, value, sourceCharacter);
				case StatusType.BoostElemThunder: return new AbilityBoostElemThunderUp(status, value, sourceCharacter);
				case StatusType.BoostElemLight: return new AbilityBoostElemLightUp(status, value, sourceCharacter);
				case StatusType.BoostElemDark: return new AbilityBoostElemDarkUp(status, value, sourceCharacter);
                case StatusType.DeathNeutral: return new AbilityDeathNeutral(status, value, sourceCharacter);
                case StatusType.FateNeutral: return new AbilityFateNeutral(status, value, sourceCharacter);
                case StatusType.StoneNeutral: return new AbilityStoneNeutral(status, value, sourceCharacter);
                case StatusType.PetrificationNeutral: return new AbilityPetrificationNeutral(status, value, sourceCharacter);
                case StatusType.SleepNeutral: return new AbilitySleepNeutral(status, value, sourceCharacter);
                case StatusType.VenomNeutral: return new AbilityVenomNeutral(status, value, sourceCharacter);
                case StatusType.ConfusionNeutral: return new AbilityConfusionNeutral(status, value, sourceCharacter);
                case StatusType.VirusNeutral: return new AbilityVirusNeutral(status, value, sourceCharacter);
                case StatusType.PoisonNeutral: return new AbilityPoisonNeutral(status, value, sourceCharacter);
                case StatusType.ParalysisNeutral: return new AbilityParalysisNeutral(status, value, sourceCharacter);
                case StatusType.BlindNeutral: return new AbilityBlindNeutral(status, value, sourceCharacter);
                case StatusType.SealNeutral: return new AbilitySealNeutral(status, value, sourceCharacter);
                case StatusType.StunNeutral: return new AbilityStunNeutral(status, value, sourceCharacter);
                case StatusType.DelusionNeutral: return new AbilityDelusionNeutral(status, value, sourceCharacter);
                case StatusType.SpoilNeutral: return new AbilitySpoilNeutral(status, value, sourceCharacter);
                case StatusType.CheerNeutral: return new AbilityCheerNeutral(status, value, sourceCharacter);
                case StatusType.RegenerationNeutral: return new AbilityRegenerationNeutral(status, value, sourceCharacter);
                case StatusType.CoverNeutral: return new AbilityCoverNeutral(status, value, sourceCharacter);
                case StatusType.SanctuaryNeutral: return new AbilitySanctuaryNeutral(status, value, sourceCharacter);
                case StatusType.AtkPhyUpNeutral: return new AbilityAtkPhyUpNeutral(status, value, sourceCharacter);
                case StatusType.AtkMagUpNeutral: return new AbilityAtkMagUpNeutral(status, value, sourceCharacter);
                case StatusType.DefPhyUpNeutral: return new AbilityDefPhyUpNeutral(status, value, sourceCharacter);
                case StatusType.DefMagUpNeutral: return new AbilityDefMagUpNeutral(status, value, sourceCharacter);
                case StatusType.HealUpNeutral: return new AbilityHealUpNeutral(status, value, sourceCharacter);
                case StatusType.SpdUpNeutral: return new AbilitySpdUpNeutral(status, value, sourceCharacter);
                case StatusType.AccuUpNeutral: return new AbilityAccuUpNeutral(status, value, sourceCharacter);
                case StatusType.DodgeUpNeutral: return new AbilityDodgeUpNeutral(status, value, sourceCharacter);
                case StatusType.CritUpNeutral: return new AbilityCritUpNeutral(status, value, sourceCharacter);
                case StatusType.CastTimeUpNeutral: return new AbilityCastTimeUpNeutral(status, value, sourceCharacter);
                case StatusType.ThriftNeutral: return new AbilityThriftNeutral(status, value, sourceCharacter);
                case StatusType.PhyCounterNeutral: return new AbilityDamageExchangeNeutral(status, value, sourceCharacter);
                case StatusType.MagCounterNeutral: return new AbilityDamageExchangeNeutral(status, value, sourceCharacter);
                case StatusType.FullCounterNeutral: return new AbilityDamageExchangeNeutral(status, value, sourceCharacter);
                case StatusType.ResDeathNeutral: return new AbilityResDeathUpNeutral(status, value, sourceCharacter);
                case StatusType.ResStoneNeutral: return new AbilityResStoneUpNeutral(status, value, sourceCharacter);
                case StatusType.ResSleepNeutral: return new AbilityResSleepUpNeutral(status, value, sourceCharacter);
                case StatusType.ResPoisonNeutral: return new AbilityResPoisonUpNeutral(status, value, sourceCharacter);
                case StatusType.ResConfusionNeutral: return new AbilityResConfusionUpNeutral(status, value, sourceCharacter);
                case StatusType.ResVirusNeutral: return new AbilityResVirusUpNeutral(status, value, sourceCharacter);
                case StatusType.ResParalysisNeutral: return new AbilityResParalysisUpNeutral(status, value, sourceCharacter);
                case StatusType.ResBlindNeutral: return new AbilityResBlindUpNeutral(status, value, sourceCharacter);
                case StatusType.ResSealNeutral: return new AbilityResSealUpNeutral(status, value, sourceCharacter);
                case StatusType.ResStunNeutral: return new AbilityResStunUpNeutral(status, value, sourceCharacter);
                case StatusType.ResDelusionNeutral: return new AbilityResDelusionUpNeutral(status, value, sourceCharacter);
                case StatusType.ResFireNeutral: return new AbilityResFireUpNeutral(status, value, sourceCharacter);
                case StatusType.ResWaterNeutral: return new AbilityResWaterUpNeutral(status, value, sourceCharacter);
                case StatusType.ResEarthNeutral: return new AbilityResEarthUpNeutral(status, value, sourceCharacter);
                case StatusType.ResWindNeutral: return new AbilityResWindUpNeutral(status, value, sourceCharacter);
                case StatusType.ResColdNeutral: return new AbilityResColdUpNeutral(status, value, sourceCharacter);
                case StatusType.ResThunderNeutral: return new AbilityResThunderUpNeutral(status, value, sourceCharacter);
                case StatusType.ResLightNeutral: return new AbilityResLightUpNeutral(status, value, sourceCharacter);
                case StatusType.ResDarkNeutral: return new AbilityResDarkUpNeutral(status, value, sourceCharacter);
                case StatusType.ResPhyNeutral: return new AbilityResPhyUpNeutral(status, value, sourceCharacter);
                case StatusType.ResMagNeutral: return new AbilityResMagUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemFireNeutral: return new AbilityBoostElemFireUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemWaterNeutral: return new AbilityBoostElemWaterUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemEarthNeutral: return new AbilityBoostElemEarthUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemWindNeutral: return new AbilityBoostElemWindUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemColdNeutral: return new AbilityBoostElemColdUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemThunderNeutral: return new AbilityBoostElemThunderUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemLightNeutral: return new AbilityBoostElemLightUpNeutral(status, value, sourceCharacter);
                case StatusType.BoostElemDarkNeutral: return new AbilityBoostElemDarkUpNeutral(status, value, sourceCharacter);
		
                // Any status not listed gets null, so callers must check the result before using
                // it; IsGood already treats null as false.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 特定アイコンかどうか判定
        /// </summary>
        /// <param name="iconName">アイコン名</param>
        public static bool isTogegerIcon(string iconName)
        {
            // Exact, case-sensitive comparison against a single icon name; null or any other
            // string returns false.
            if (iconName == "icon_mode_25")
            {
                return true;
            }
            return false;
        }
    }
}
