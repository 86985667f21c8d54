/*
 * Tracks one skill slot's runtime state: cast progress (ActionWait), cooldown (CoolWait), item
 * uses, and rate multipliers set by the owning character. A slot is ready only when both waits are
 * zero, it still has item uses if it is an item, and it has not been locked by a one-time
 * execution. Cast and cool times interpolate between master minimum and maximum values using those
 * multipliers.
 */
using BattleServer.Shared.Util;
using System.Linq;

namespace BattleServer.Shared.Model
{
    /// <summary>
    /// スキルの詳細情報。
    /// スキルはスロットで管理する
    /// </summary>
    public class BattleSkillModel
    {
        /// <summary>
        /// 生データ
        /// </summary>
        public App.Model.Master.Skill Data;
        /// <summary>
        /// スキルスロットID
        /// </summary>
        public int SlotID;
        /// <summary>
        /// 全体使用回数
        /// </summary>
        public int Quantity;
        /// <summary>
        /// 使用回数
        /// </summary>
        public int UseCount;
        /// <summary>
        /// クールタイムの待ち時間
        /// </summary>
        public float CoolWait;
        /// <summary>
        /// 発動するのに必要な時間
        /// </summary>
        public float ActionWait;

        /// <summary>
        /// 状態異常にかかることによる詠唱短縮率
        /// </summary>
        public float StatusCastTimeSavingRate = 1f;

        /// <summary>
        /// パッシブ特性による詠唱短縮率
        /// </summary>
        public float PassiveCastTimeSavingRate = 1f;

        /// <summary>
        /// 状態異常にかかることによる冷却短縮率
        /// </summary>
        public float StatusCoolTimeSavingRate = 1f;


        /// <summary>
        /// マルチリンクプラズマによる詠唱短縮率
        /// </summary>
        public float PlasmaCastTimeSavingRate = 1f;


        /// <summary>
        /// Once set, this permanently blocks IsFree; ClearWaitTime does not reset it.
        /// </summary>
        private bool OneTimeExec = false;

        public BattleSkillModel(App.Model.Master.Skill skill, int slotID, int quantity)
        {
            this.Data = skill;
            this.SlotID = slotID;
            this.Quantity = quantity;

            this.ActionWait = 0f;
            this.CoolWait = 0f;
        }

        /// <summary>
        /// 残りの使用回数
        /// </summary>
        public int ItemCount
        {
            get { return this.Quantity - this.UseCount; }
        }

        /// <summary>
        /// 詠唱時間
        /// </summary>
        public float CastTime
        {
            get
            {
                // The rates scale only the span above the minimum: min 1, max 3 and a combined
                // rate of 0.5 give 1 + 2 * 0.5 = 2, and the result never drops below the minimum
                // while the rates stay non-negative.
                return Data.cast_time_min + (Data.cast_time_max - Data.cast_time_min) * PassiveCastTimeSavingRate * StatusCastTimeSavingRate * PlasmaCastTimeSavingRate;
            }
        }

        /// <summary>
        /// クールタイム
        /// </summary>
        public float CoolTime
        {
            // Only the status rate scales cooldown, using the same min-plus-scaled-span form as
            // CastTime.
            get { return Data.cool_time_min + (Data.cool_time_max - Data.cool_time_min) * StatusCoolTimeSavingRate; }
        }

        /// <summary>
        /// 正規化された待ち時間
        /// </summary>
        public float GetNormalizeActionWait()
        {
            return ActionWait / CastTime;
        }

        /// <summary>
        /// 正規化されたCTの待ち時間
        /// </summary>
        public float GetNormalizeCoolWait()
        {
            return CoolWait / CoolTime;
        }

        /// <summary>
        /// 発動が可能か
        /// </summary>
        public bool IsFree()
        {
            // 1回きりの行動は出来ない
            if (OneTimeExec)
            {
                return false;
            }
            // アイテムを使い切っていたら
            if (Data.isItem && ItemCount <= 0)
            {
                return false;
            }
            // 待ち状態では出来ない
            if (ActionWait > 0f || CoolWait > 0f)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 発動行動中かどうか
        /// </summary>
        public bool IsUsing()
        {
            // A positive ActionWait means the skill is mid-cast; BattleCharacterModel uses this to
            // decide whether the character is acting.
            if (ActionWait > 0f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 経過時間を排除
        /// </summary>
        public void ClearWaitTime()
        {
            CoolWait = 0f;
            ActionWait = 0f;
        }

        /// <summary>
        /// 一時的なスキルか判定
        /// </summary>
        /// <returns></returns>
        public bool IsOneTime()
        {
            if (Data.ai == null)
            {
                return false;
            }
            // A skill counts as one-time if any of its AI entries is flagged OneTime; a null AI
            // list means it is not.
            return Data.ai.Any(a => a.OneTime == true);
        }

        /// <summary>
        /// 一時的なスキルをセット
        /// </summary>
        public void SetOneTimeExec()
        {
            // Only one-time skills get locked; for any other skill the call has no effect.
            if (!IsOneTime())
            {
                return;
            }
            this.OneTimeExec = true;
        }
    }
}
