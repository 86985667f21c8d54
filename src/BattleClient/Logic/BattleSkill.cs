/*
 * Holds one skill's shared BattleSkillModel and runs its two timers: ActionWait for the cast and
 * CoolWait for the cooldown. Trigger starts both timers, Update counts them down toward zero, and
 * Cancel clears the cast and can optionally clear the cooldown.
 */
using System;
using System.Collections.Generic;
using App.Model;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleClient.Logic;

namespace BattleClient.Logic {
    /// <summary>
    /// バトルスキル
    /// </summary>
    public class BattleSkill {
        /// <summary>
        /// 共有モデル
        /// </summary>
        public BattleSkillModel Model;
        /// <summary>
        /// ターゲット(自分じゃないやつ)
        /// </summary>
        public BattleCharacter TargetCharacter;

        /// <summary>
        /// 直接実行するかどうか
        /// </summary>
        public bool IsExecuteDirect;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="skill"></param>
        public BattleSkill(App.Model.Master.Skill skill, int slotID, int quantity = 0) {
            // The quantity is the number of items owned and is used only by item skills.
            Model = new BattleSkillModel(skill, slotID, quantity);
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="model"></param>
        public BattleSkill(BattleSkillModel model) {
            // Takes the given model as it is, including its current timers.
            this.Model = model;
        }

        /// <summary>
        /// スキルキャンセル
        /// </summary>
        public bool Cancel(bool resetCoolTime = false) {
            bool isCancel = false;
            // Returns true only if a cast was still running. A skill in cooldown only is not
            // counted as cancelled.
            if (Model.ActionWait > 0) {
                Model.ActionWait = 0;
                isCancel = true;
            }
            if (resetCoolTime) {
                Model.CoolWait = 0;
            }
            return isCancel;
        }

        /// <summary>
        /// 発動(コマンド入力直後にやること)
        /// </summary>
        public bool Trigger() {
            // 使用できるかどうか判定する
            if (!Model.IsFree())
                return false;

            // The cooldown includes the cast time. For example, a cast of 2 and a cool time of 5
            // give a CoolWait of 7.
            Model.ActionWait = Model.CastTime;
            Model.CoolWait = Model.ActionWait + Model.CoolTime;
            return true;
        }

        /// <summary>
        /// 選択したターゲット群を取得
        /// </summary>
        /// <returns></returns>
        public List<BattleCharacter> GetSelectTargets(BattleCharacter user, List<BattleCharacter> characters) {
            List<BattleCharacter> ret = new List<BattleCharacter>();
            // Auto-target skills return an empty list.
            if (this.IsAutoTarget())
                return ret;

            foreach (BattleCharacter target in characters) {
                // Only ONE_PLAYER_OR_SELF skills collect targets, and they collect every
                // non-enemy, the user included.
                if (Model.Data.target_type == (int)TargetType.ONE_PLAYER_OR_SELF &&
                    user.Model.IsEnemy(target.Model) == false) {
                    ret.Add(target);
                }
            }
            return ret;
        }

        public bool IsAutoTarget() {
            foreach (var ai in Model.Data.ai) {
                if (ai.Type == SkillAi.AiType.AutoTarget)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ここではクールタイムの消化だけ行います。詠唱は別。
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Update(float deltaTime) {
            // クールダウンは発動時に詠唱込みでセットされているので詠唱で減算してクールタイムを消化する
            if (Model.CoolWait > 0) {
                // Both timers are clamped at zero, so a large deltaTime cannot push them negative.
                Model.CoolWait = Math.Max(Model.CoolWait - deltaTime, 0);
            }
            
            if (Model.ActionWait > 0) {
                Model.ActionWait = Math.Max(Model.ActionWait - deltaTime, 0);
            }
        }
    }
}
