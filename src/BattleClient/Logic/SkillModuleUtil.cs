/*
 * Plays one battle skill on the client from a server SkillModuleMessage. It applies the HP, MP,
 * status and token results to characters and stages the matching motion, effects, sound and speech
 * balloon. Execute is the main path: it either falls back to ExecuteDirect, which applies every
 * result at once, or registers a SkillModuleExecuteHandle and runs the staged sequence. That
 * sequence waits for movement, schedules each result on DelaySkillView timers, then steps in,
 * plays the action and steps back. The static list SkillExecuteHandles is the shared record of
 * skills in progress, and UpdateHandles ticks each handle's timeout. CacheSkillResources fills the
 * per-skill view dictionary and preloads motions and effects, and ClearSkillCache empties both
 * caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.View.Common;
using BattleServer.Shared.Message;
using BattleServer.Shared.Util;
using UnityEngine;
using Sy.Util;
using App.Util;
using App.Model.Users;
using StatusType = BattleServer.Shared.Model.StatusType;
using App.Controller.Quest;
using BattleServer.Shared.UnityWrap;
using BattleClient.Logic.Event;
using App.Model.Master;
using App.View.Quest;
using App.View.Battle;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message.SkillModule;
using App.View.Actor;

namespace BattleClient.Logic
{
    /// <summary>
    /// 技モジュールユーティリティ
    /// </summary>
    public class SkillModuleUtil
    {
        /// <summary> 二刀流の技ID </summary>
        public const int DualWeaponSkillId = 0;

        /// <summary> 踏み込み移動時間 </summary>
        const float ActionStepInOutTimeLength = 0.5f;

        #region static変数

        /// <summary>
        /// key : skill_id
        /// v : skillmoduleview
        /// </summary>
        static Dictionary<int, BattleServer.Shared.Model.SkillModuleView> dictSkillModuleView = new Dictionary<int, BattleServer.Shared.Model.SkillModuleView>();

        #endregion

        #region public関数

        #region 静的

        /// <summary>
        /// 全キャラクターの技処理終了を待つ
        /// </summary>
        /// <param name="callback">終了時に呼ばれるコールバック</param>
        /// <param name="timeoutInterval">タイムアウトまでの時間</param>
        public static IEnumerator WaitAllCharactersActionEnd(Action callback = null, float timeoutInterval = 3f)
        {
            // Polls the shared handle list once per frame. Each handle is removed by the Execute
            // coroutine that owns it, not by this method, so the wait ends only when every running
            // Execute has reached one of its removal points.
            BattleServer.Shared.UnityWrap.DebugWrap.Log("WaitAllCharactersActionEnd");
            float waitInterval = 0f;
            // Elapsed time is summed from frame deltas rather than read from a clock. With the
            // default 3 seconds at 60 fps, this loop yields about 180 times before giving up.
            while (SkillExecuteHandles.Count > 0 && waitInterval < timeoutInterval)
            {
                waitInterval += UnityEngine.Time.deltaTime;
                yield return 0;
            }

            // On timeout the handles are only flagged with Skip; they stay in the list until their
            // own Execute coroutines notice skipRequest and remove them.
            if (waitInterval >= timeoutInterval)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogWarning("WaitAllCharactersActionEnd Timeout SkillExecuteHandles.Count " + SkillExecuteHandles.Count);
                SkillExecuteHandles.ForEach((handle) =>
                {
                    handle.Skip();
                });
            }

            // The callback runs whether the wait finished normally or timed out, so callers cannot
            // tell the two cases apart from it.
            if (callback != null)
            {
                callback();
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("WaitAllCharactersActionEnd end");
        }

        /// <summary>
        /// 現在実行中の技を強制キャンセル
        /// </summary>
        public static void SkipSkillInUse(int userID)
        {
            // Matches on the message's UserID, so every running skill of that user is flagged, not
            // only the newest one. Skip leaves the handle in the list, so IsSkillEffected stays
            // true until Execute finishes.
            SkillExecuteHandles.ForEach((handle) =>
            {
                if (handle.skillModuleMessage.UserID == userID)
                {
                    handle.Skip();
                }
            });
        }

        /// <summary>
        /// 全スキル実行リクエスト
        /// </summary>
        public static void SkipAllSkill()
        {
            // Flags every running handle. Each flagged Execute then drops out of its move, step-in
            // and action waits and sends its end event without playing the rest of the motion.
            SkillExecuteHandles.ForEach((handle) =>
            {
                handle.Skip();
            });
        }

        /// <summary>
        /// プレイヤーの技処理中？
        /// </summary>
        /// <returns></returns>
        public static bool IsPlayerSkillEffected()
        {
            // Uses the local player's own user id from the room, so it answers whether any staged
            // skill of this client's player is still running.
            return IsSkillEffected(Room.Instance.OwnUserId);
        }

        /// <summary>
        /// 技処理中？
        /// </summary>
        /// <param name="userID">キャラクタID</param>
        /// <returns></returns>
        public static bool IsSkillEffected(int userID)
        {
            // True while at least one handle for the user is in the list, including handles
            // already flagged with Skip but not yet removed.
            return SkillExecuteHandles.Exists(a => a.skillModuleMessage.UserID == userID);
        }

        /// <summary>
        /// 即時発動
        /// </summary>
        /// <param name="smm">技モジュールメッセージ </param>
        private static void ExecuteDirect(BattleServer.Shared.Message.SkillModuleMessage smm)
        {
            // A failed message changes nothing here: no damage, no events and no balloon are
            // produced.
            if (smm.ErrorType != BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success)
            {
                // 実行失敗
                return;
            }
            // The user character may be missing. In that case battleSkill stays null, but the
            // per-module results below still reach every target that can be found, and only the
            // user-side events are dropped.
            BattleCharacter battleCharacter = Room.Instance.FindFromUserID(smm.UserID);
            BattleSkill battleSkill = null;
            if (battleCharacter != null)
            {
                battleSkill = battleCharacter.GetSkill(smm.SkillID);
                if (battleSkill != null)
                {
                    battleSkill.TargetCharacter = Room.Instance.FindFromUserID(smm.TargetUid);
                }
            }

            // Results are applied in a fixed order: HP damage, HP heal, MP damage, MP heal,
            // statuses, then skill tokens. Null view arrays are passed, so no hit effects or hit
            // sounds are played on this path.
            if (smm.HpDamages != null && smm.HpDamages.Length > 0)
            {
                for (int i = 0; i < smm.HpDamages.Length; i++)
                {
                    SendHpDamageEvent(null, null, smm, i, battleSkill);
                }
            }

            if (smm.HpHeals != null && smm.HpHeals.Length > 0)
            {
                for (int i = 0; i < smm.HpHeals.Length; i++)
                {
                    SendHpHealEvent(smm, i, battleSkill);
                }
            }
            if (smm.MpDamages != null && smm.MpDamages.Length > 0)
            {
                for (int i = 0; i < smm.MpDamages.Length; i++)
                {
                    SendMpDamageEvent(smm, i, battleSkill);
                }
            }

            if (smm.MpHeals != null && smm.MpHeals.Length > 0)
            {
                for (int i = 0; i < smm.MpHeals.Length; i++)
                {
                    SendMpHealEvent(smm, i, battleSkill);
                }
            }

            if (smm.Statuses != null && smm.Statuses.Length > 0)
            {
                for (int i = 0; i < smm.Statuses.Length; i++)
                {
                    SendStatusEvent(smm, i, battleSkill);
                }
            }

            if (smm != null && smm.SkillTokens.Length > 0)
            {
                for (int i = 0; i < smm.SkillTokens.Length; i++)
                {
                    SendSkillTokenEvent(smm, i, battleSkill);
                }
            }

            // With no staging, the step-in event, balloon and action-end event are sent back to
            // back. Reflection damage runs last, as it does at the end of the staged path.
            if (battleCharacter != null)
            {
                battleCharacter.SendEvent(battleSkill, CharacterEvent.OnStepIn, smm);
                ShowActionBalloon(smm);
                battleCharacter.SendEvent(battleSkill, CharacterEvent.OnActionEnd);
                ExecuteReflection(smm, battleCharacter, battleSkill);
            }
        }

        /// <summary>
        /// 技発動実行リクエスト
        /// </summary>
        public static IEnumerator Execute(BattleServer.Shared.Message.SkillModuleMessage smm, Action callback)
        {
            // If the battle scene has already ended, the callback is still invoked so the caller's
            // sequence can continue, but nothing is applied.
            if (!QuestProcessWrap.IsInitialized())
            {
                // 戦闘シーンを終了していたら何もしない
                callback();
                yield break;
            }

            // A missing user or a missing skill is logged with the current quest debug state. The
            // results are then applied at once through ExecuteDirect.
            BattleCharacter useCharacter = Room.Instance.FindFromUserID(smm.UserID);

            if (useCharacter == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("SkillModuleUtil::Execute(" + smm.SkillID + "); error. useCharacter is null. debugProcess = " + QuestProcessWrap.debugProcess);
                ExecuteDirect(smm);
                yield break;
            }

            BattleSkill battleSkill = useCharacter.GetSkill(smm.SkillID);

            if (battleSkill == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("SkillModuleUtil::Execute(" + smm.SkillID + "); error. battleSkill is null. debugProcess = " + QuestProcessWrap.debugProcess);
                ExecuteDirect(smm);
                yield break;
            }

            battleSkill.TargetCharacter = Room.Instance.FindFromUserID(smm.TargetUid);

            // Skills marked IsExecuteDirect skip staging entirely, even when the user and view
            // exist.
            if (battleSkill.IsExecuteDirect)
            {
                ExecuteDirect(smm);
                yield break;
            }

            // Looks up a handle of the same user that is already in progress. It decides below
            // whether the new skill is applied at once or replaces the running one.
            SkillModuleExecuteHandle existingHandle = SkillExecuteHandles.Find(a => a.character.Model.Param.UserID == smm.UserID);

            // A normal attack never interrupts anything. If the user is waiting on an action or
            // already has a running skill, the attack's results are applied directly instead of
            // being staged.
            if (useCharacter.AttackSkill == battleSkill)
            {
                if (useCharacter.IsActionWait || existingHandle != null)
                {
                    // 実行中は即時発動
                    ExecuteDirect(smm);
                    yield break;
                }
            }
            else
            {
                // A skill with an empty view_id has no presentation, so it is applied at once.
                if (string.IsNullOrEmpty(battleSkill.Model.Data.view_id))
                {
                    // 演出がないなら即時
                    ExecuteDirect(smm);
                    yield break;
                }

                // For other skills, the running skill of the same user is flagged to skip. This
                // coroutine then yields each frame until that Execute removes its handle, so two
                // staged skills of one user never overlap.
                if (existingHandle != null)
                {
                    existingHandle.Skip();
                    while (SkillExecuteHandles.IndexOf(existingHandle) >= 0)
                    {
                        yield return 0;
                    }
                }
            }

            // From here the handle is in the shared list. Every exit below must remove it, or
            // WaitAllCharactersActionEnd would wait until timeout and IsSkillEffected would stay
            // true.
            SkillModuleExecuteHandle handle = new SkillModuleExecuteHandle(useCharacter, battleSkill, smm);
            SkillExecuteHandles.Add(handle);

            // Resolves the view for the skill, taking the dual-weapon variant into account,
            // through the same loader ShowActionBalloon uses.
            SkillObject skillObj = SkillObjectList.LoadWithDualWeaponSkill(battleSkill, useCharacter);
            BattleServer.Shared.Model.SkillModuleView smv = skillObj.View;

            QuestProcessViewBase characterView = QuestProcessWrap.FindUIFromCharacter(useCharacter);

            // Without a UI view or an actor the skill cannot be staged. The handle is withdrawn
            // before ExecuteDirect so the results are not left marked as in progress.
            if (characterView == null)
            {
                SkillExecuteHandles.Remove(handle);
                ExecuteDirect(smm);
                callback();
                yield break;
            }

            ActorCommon actor = characterView.GetActor();

            if (actor == null)
            {
                SkillExecuteHandles.Remove(handle);
                ExecuteDirect(smm);
                callback();
                yield break;
            }

            handle.debugPhase = "Resource Load Wait";

            // When the view names an extra motion, the clip is loaded from the avatar extramotion
            // folder and bound to the actor's "skill00" slot before any motion plays. The short
            // wait after it gives the override a moment to take effect.
            if (ActorCommon.IsExtraMotion(smv.Action.Motion, smv.Action.ExtraMotion))
            {
                var path = BattleServer.Shared.Util.Util.PathCombine("avatar/extramotion", smv.Action.ExtraMotion);

                yield return SyResources.Load(path, false, (_handle) =>
                {
                    AnimationClip animationClip = _handle.GetObject<AnimationClip>(smv.Action.ExtraMotion);
                    actor.OverrideMotion("skill00", animationClip);
                }).BeginCoroutine(QuestProcessWrap.controller);

                yield return new WaitForSeconds(0.1f);
            }

            // The handle's debugPhase records the stage Execute has reached, which is useful when
            // a handle is found stuck.
            handle.debugPhase = "Move Start Wait";
            //移動開始待ち（キャラクターによっては、移動中にさわキャラが使うと動きが会わなくなるため。）
            yield return MoveWait(handle, useCharacter, battleSkill).BeginCoroutine(QuestProcessWrap.controller);

            // An escape message sets HP to 0, adds the Death status and sends OnEscape, then ends
            // the skill. Reflections and the module schedule are not run for it.
            if (smm.IsEscape)
            {
                //hp減らす
                useCharacter.ChangeHP(0, smm.DateTimeTicks, 0);

                //死を付与する
                useCharacter.AbilityCollection.AddAbility(StatusType.Death, null, 1);

                //死亡イベント発動
                useCharacter.SendEvent(battleSkill, CharacterEvent.OnEscape);

                //実行中リストから消す
                SkillExecuteHandles.Remove(handle);

                callback();
                yield break;
            }

            // The last argument is true when this skill is the user's normal attack, compared by
            // master id. It affects only the motion chosen for anima actors.
            ActorCommon.MotionType motionType = GetMotionType(actor, smv, battleSkill, useCharacter.AttackSkill.Model.Data.id == battleSkill.Model.Data.id);

            //技モジュール再生
            string voiceId = (actor.IsAnima ? actor.Anima.voice_id : useCharacter.Model.Param.VoiceId);
            // Result timers start here, before the success check and before step-in. Damage,
            // heals, effects and audio therefore fire on their own delays even when the action
            // below is skipped or cut short.
            RequestEachModules(smv, smm, battleSkill, actor.FindMotionDelayList((int)motionType), voiceId);

            // The staged step-in and action run only on success and only when the skill is not the
            // configured continue skill. Otherwise the coroutine goes straight to cleanup.
            handle.debugPhase = "Action Start";
            //実行モードが成功のとき
            if (  smm.ErrorType == BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success
               && smm.SkillID != SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.continueConfig.skillID)
            {
                handle.debugPhase = "Step In";
                //技開始イベント発動
                useCharacter.SendEvent(battleSkill, CharacterEvent.OnStepIn, smm);

                //バルーンのメッセージを発動
                ShowActionBalloon(smm);

                // et starts as the view's move position. A charging Assault toward a target that
                // is not an enemy is turned into OnSite and the action is skipped, so helping an
                // ally never runs toward them.
                bool is_action_skip = false;
                BattleServer.Shared.Model.SkillModuleView.MovePosition et = (BattleServer.Shared.Model.SkillModuleView.MovePosition)smv.Move.Position;
                BattleCharacter target_battle_critical = battleSkill.TargetCharacter;
                if (target_battle_critical != null && !useCharacter.Model.IsEnemy(target_battle_critical.Model) && et == BattleServer.Shared.Model.SkillModuleView.MovePosition.Assault)
                {
                    et = BattleServer.Shared.Model.SkillModuleView.MovePosition.OnSite;
                    is_action_skip = true;
                }
                // A user who died before acting still gets the end event but plays no step-in or
                // action.
                if (useCharacter.Model.IsDead())
                {
                    is_action_skip = true;
                }

                if (!is_action_skip)
                {
                    // アクション（踏み込み）
                    if (!handle.skipRequest)
                    {
                        // WaitStepIn only starts the step-in motion and returns at once. The real
                        // wait happens in WaitAction.
                        WaitStepIn(handle, characterView, battleSkill, et, smv.Move.Distance, actor, (int)motionType);
                    }

                    handle.debugPhase = "Action";
                    // ここでの待ちで、以降のエフェクト・SEなどが全部決まる。
                    if (!handle.skipRequest)
                    {
                        // A skip requested at any earlier stage jumps past the action wait, and
                        // WaitAction itself also watches skipRequest every frame.
                        yield return WaitAction(handle, useCharacter, battleSkill, smv, actor).BeginCoroutine(QuestProcessWrap.controller);
                    }

                    handle.debugPhase = "Step Out";
                    // アクション（戻り）
                    if (!handle.skipRequest && et != BattleServer.Shared.Model.SkillModuleView.MovePosition.OnSite)
                    {
                        // OnSite skills never moved, so only moving skills are sent back. A skip
                        // has already triggered GoBack through Skip.
                        actor.ChangeAction(ActorCommon.ActorActionType.GoBack);
                    }
                }

                handle.debugPhase = "Action End";
                //技終了イベント発動
                useCharacter.SendEvent(battleSkill, CharacterEvent.OnActionEnd, smv.Move);
            }

            // Normal end of the staged path: the handle is released first, then reflected damage
            // is applied to the user, then the caller is told.
            SkillExecuteHandles.Remove(handle);
            ExecuteReflection(smm, useCharacter, battleSkill);
            callback();
        }
        #endregion
        /// <summary>
        /// Shows the localized action text over the user's view. It looks up the user, skill and
        /// view again from the message, so it works the same from both the direct and the staged
        /// path.
        /// </summary>
        private static void ShowActionBalloon(BattleServer.Shared.Message.SkillModuleMessage smm)
        {
            BattleCharacter battleCharacter = Room.Instance.FindFromUserID(smm.UserID);
            BattleSkill battleSkill = null;
            if (battleCharacter != null)
            {
                battleSkill = battleCharacter.GetSkill(smm.SkillID);
                if (battleSkill != null)
                {
                    battleSkill.TargetCharacter = Room.Instance.FindFromUserID(smm.TargetUid);

                    SkillObject skillObj = SkillObjectList.LoadWithDualWeaponSkill(battleSkill, battleCharacter);
                    BattleServer.Shared.Model.SkillModuleView smv = skillObj.View;

                    // Skills whose view has no balloon text key show nothing.
                    if (!string.IsNullOrEmpty(smv.BalloonTextKey))
                    {
                        QuestProcessViewBase characterView = QuestProcessWrap.FindUIFromCharacter(battleCharacter);

                        if (characterView != null)
                        {
                            var msgChangeBalloonText = "";
                            // The localized format receives the user name as {0} and the target
                            // name as {1}. An absent target gives an empty name rather than a null
                            // one.
                            var target_name = battleSkill.TargetCharacter != null ? battleSkill.TargetCharacter.Model.Param.Name : string.Empty;
                            msgChangeBalloonText = string.Format(Localization.Get(smv.BalloonTextKey), battleCharacter.Model.Param.Name, target_name);

                            // The balloon source depends on the user id, and the sub type depends
                            // on that source plus the skill's use type and category. Priority
                            // comes from the skill master data.
                            BalloonSourceType balloonSourceType = characterView.GetBalloonSourceType(smm.UserID);
                            BalloonSubType balloonSubType = ChatBalloonView.GetBalloonSubType(balloonSourceType, battleSkill.Model.Data.use_type, battleSkill.Model.Data.category);

                            characterView.AddActionMessage(msgChangeBalloonText, 2f, balloonSourceType, battleSkill.Model.Data.priority, balloonSubType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MotionTypeを取得する
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="smv"></param>
        /// <returns></returns>
        private static ActorCommon.MotionType GetMotionType(ActorCommon actor, BattleServer.Shared.Model.SkillModuleView smv, BattleSkill skill, bool isNormalAttack)
        {
            // Missing actor or view data falls back to the plain Attack motion.
            if (actor == null || smv == null || smv.Action == null)
            {
                return ActorCommon.MotionType.Attack;
            }

            // Extra-motion branch. For anima actors and for actors that are not ActorAvatar,
            // special skills use the category default, while normal attacks and NPC skills use
            // Skill0. An anima's normal attack or NPC skill uses Skill0 only if it is the anima's
            // first skill.
            if (ActorCommon.IsExtraMotion(smv.Action.Motion, smv.Action.ExtraMotion))
            {
                //avatar/extramotion/xxx
                if (actor.IsAnima || !(actor is ActorAvatar))
                {
                    if (skill.Model.Data.use_type != App.Model.Master.Skill.SkillUseType.normalAttack
                        && skill.Model.Data.use_type != App.Model.Master.Skill.SkillUseType.npc)
                    {
                        return GetAnimaDefaultMotion(skill.Model.Data.category);
                    }
                    else
                    {
                        if (!actor.IsAnima)
                        {
                            return ActorCommon.MotionType.Skill0;
                        }
                        else
                        {
                            return actor.IsAnima1Skill(skill.Model.Data.id) ? ActorCommon.MotionType.Skill0 : GetAnimaDefaultMotion(skill.Model.Data.category);
                        }
                    }
                }
                else
                {
                    // A player avatar with an extra motion plays it through Skill0, except for
                    // normal attacks and NPC skills, which use the category default.
                    if (skill.Model.Data.use_type == App.Model.Master.Skill.SkillUseType.normalAttack
                        || skill.Model.Data.use_type == App.Model.Master.Skill.SkillUseType.npc)
                    {
                        return GetAnimaDefaultMotion(skill.Model.Data.category);
                    }
                    return ActorCommon.MotionType.Skill0;
                }
            }
            else
            {
                // Without an extra motion, an anima's normal attack always uses Attack. Other
                // anima skills keep the view motion only when it is Attack, Magic1 or Magic2. For
                // example, a view motion of Skill0 on a damage skill becomes Magic1.
                if (actor.IsAnima)
                {
                    if (isNormalAttack)
                    {
                        return ActorCommon.MotionType.Attack;
                    }
                    switch ((ActorCommon.MotionType)smv.Action.Motion)
                    {
                        case ActorCommon.MotionType.Attack:
                        case ActorCommon.MotionType.Magic1:
                        case ActorCommon.MotionType.Magic2:
                            return (ActorCommon.MotionType)smv.Action.Motion;
                        default:
                            return GetAnimaDefaultMotion(skill.Model.Data.category);
                    }
                }
                else
                {
                    // For other actors, the view motion is used if the actor has it; otherwise
                    // ActorCommon supplies a replacement motion type.
                    if (actor.ExistsMotion(smv.Action.Motion))
                    {
                        return (ActorCommon.MotionType)smv.Action.Motion;
                    }
                    return ActorCommon.GetInsteadMotionType((ActorCommon.MotionType)smv.Action.Motion);
                }
            }
        }
        /// <summary>
        /// Damage and debuff skills map to Magic1; every other category, healing and buffs
        /// included, maps to Magic2.
        /// </summary>
        private static ActorCommon.MotionType GetAnimaDefaultMotion(App.Model.Master.Skill.Category category)
        {
            switch (category)
            {
                case App.Model.Master.Skill.Category.damage:
                case App.Model.Master.Skill.Category.debuff:
                    return ActorCommon.MotionType.Magic1;
                default:
                    return ActorCommon.MotionType.Magic2;
            }
        }

        /// <summary>
        /// 反射ダメージの処理
        /// </summary>
        private static void ExecuteReflection(BattleServer.Shared.Message.SkillModuleMessage smm, BattleCharacter skillUser, BattleSkill battleSkill)
        {
            // Each reflection module changes the skill user's own HP. The reflecting character
            // only receives OnReflection for its visuals.
            foreach (var refrectionModule in smm.Reflections)
            {
                var target = Room.Instance.FindFromUserID(refrectionModule.UserID);
                if (target != null)
                {
                    target.SendEvent(null, CharacterEvent.OnReflection);
                }

                // HP is set to the absolute value from the server, not reduced by Value. The
                // previous HP is kept only to detect the change from alive to dead.
                int beforeHp = skillUser.Model.Param.Hp;
                skillUser.ChangeHP(refrectionModule.HP, smm.DateTimeTicks, 0);
                // Value is signed: zero or more is damage, and below zero is healing shown as a
                // positive amount. For example, Value -30 sends OnHeal with 30.
                if (refrectionModule.Value >= 0)
                {
                    skillUser.SendEvent(battleSkill, CharacterEvent.OnDamage, CreateDamageParam(refrectionModule.Value, skillUser.Model.Param.Hp, refrectionModule.UserID, skillUser, DamageCommandType.HealthDamage));
                    // Death is raised only on the transition from above 0 to 0 or below. Breaking
                    // out of the loop stops any remaining reflections from being applied to the
                    // now-dead user.
                    if (beforeHp > 0 && skillUser.Model.Param.Hp <= 0)
                    {
                        skillUser.AbilityCollection.AddAbility(StatusType.Death, null, 1);
                        skillUser.SendEvent(battleSkill, CharacterEvent.OnDead);
                        Room.Instance.PlayerBattleCharacter.CheckTargetAiming(Room.Instance.AllBattleMembers);
                        break;
                    }
                }
                else
                {
                    skillUser.SendEvent(battleSkill, CharacterEvent.OnHeal, CreateDamageParam(-refrectionModule.Value, skillUser.Model.Param.Hp, refrectionModule.UserID, skillUser, DamageCommandType.HealthHeal));
                }
            }
        }

        /// <summary>
        /// 動いてるやつは待ってくれよな
        /// その他キャラは戦闘開始時にモーションを設定しているため、それを待つ
        /// また、その他キャラが２体で、互いに移動処理をすると、かたっぽが終わってないのにかたっぽ行ったり、その辺がずれる。
        /// </summary>
        /// <param name="character">使用キャラ</param>
        /// <param name="skill">スキル</param>
        private static IEnumerator MoveWait(SkillModuleExecuteHandle handle, BattleCharacter character, BattleSkill skill)
        {
            // For the local player, moving opponents are not waited for. If the player's target is
            // moving and is not a big model, the target's running skill is skipped, and any moving
            // skill aimed at the player is skipped too.
            if (character == Room.Instance.PlayerBattleCharacter)
            {
                // ターゲットが移動中なら、強制Skipする
                if (skill.TargetCharacter != null && skill.TargetCharacter.IsMoving && !skill.TargetCharacter.Model.Param.IsBigModel)
                {
                    SkillModuleUtil.SkipSkillInUse(skill.TargetCharacter.Model.Param.UserID);
                }

                // プレイヤーならターゲットのスキルを強制Skip
                foreach (SkillModuleExecuteHandle h in SkillExecuteHandles)
                {
                    if (h.skill.TargetCharacter == character && h.character.IsMoving)
                    {
                        h.Skip();
                    }
                }
            }

            // Skills aimed at the player never wait here. Every other skill waits below until its
            // target stops moving and no moving skill is aimed at its user.
            if (skill.TargetCharacter != Room.Instance.PlayerBattleCharacter)
            {
                // The loop re-checks every frame, and a skip request, for example from the handle
                // timeout, ends the wait at once.
                while (!handle.skipRequest)
                {
                    if (skill.TargetCharacter != null && skill.TargetCharacter.IsMoving)
                    {
                        yield return 0;
                        continue;
                    }

                    bool isWait = false;
                    // プレイヤー以外ならターゲットのスキルを待つ
                    foreach (SkillModuleExecuteHandle h in SkillExecuteHandles)
                    {
                        // This wait covers characters that are still travelling toward this user,
                        // so two characters do not step into each other at the same time.
                        if (h.skill.TargetCharacter == character && h.character.IsMoving)
                        {
                            isWait = true;
                            break;
                        }
                    }
                    if (!isWait)
                    {
                        break;
                    }
                    yield return 0;
                }
            }
        }

        /// <summary>
        /// 各モジュールリクエスト
        /// </summary>
        /// <param name="smv">技の見た目</param>
        /// <param name="smm">技モジュールリクエストメッセージ</param>
        /// <param name="skill">実行している技</param>
        /// <param name="delaylist">遅延リスト</param>
        /// <param name="voiceId">声VoiceID</param>
        private static void RequestEachModules(BattleServer.Shared.Model.SkillModuleView smv, SkillModuleMessage smm, BattleSkill skill, float[] delaylist, string voiceId)
        {
            // HpDamage
            if (smv.HpDamage != null && smv.HpDamage.Length > 0)
            {
                // When the view defines timing for a module kind, each result fires after the view
                // delay plus the motion delay. Otherwise every result of that kind is applied at
                // once, which covers views that carry no modules for that kind.
                DelaySkillView(delaylist, smv.HpDamage, smm.HpDamages,
                    (index) =>
                    {
                        SendHpDamageEvent(smv.HpDamage, smv.HitEffects, smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.HpDamages != null)
            {
                // These immediate loops send the results with no view data, so no hit effects are
                // played for them.
                for (int i = 0; i < smm.HpDamages.Length; i++)
                {
                    SendHpDamageEvent(null, null, smm, i, skill);
                }
            }

            // HpHeal
            if (smv.HpHeal != null && smv.HpHeal.Length > 0)
            {
                DelaySkillView(delaylist, smv.HpHeal, smm.HpHeals,
                    (index) =>
                    {
                        SendHpHealEvent(smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.HpHeals != null)
            {
                for (int i = 0; i < smm.HpHeals.Length; i++)
                {
                    SendHpHealEvent(smm, i, skill);
                }
            }

            // MpDamage
            if (smv.MpDamage != null && smv.MpDamage.Length > 0)
            {
                DelaySkillView(delaylist, smv.MpDamage, smm.MpDamages,
                    (index) =>
                    {
                        SendMpDamageEvent(smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.MpDamages != null)
            {
                for (int i = 0; i < smm.MpDamages.Length; i++)
                {
                    SendMpDamageEvent(smm, i, skill);
                }
            }

            // MpHeal
            if (smv.MpHeal != null && smv.MpHeal.Length > 0)
            {
                DelaySkillView(delaylist, smv.MpHeal, smm.MpHeals,
                    (index) =>
                    {
                        SendMpHealEvent(smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.MpHeals != null)
            {
                for (int i = 0; i < smm.MpHeals.Length; i++)
                {
                    SendMpHealEvent(smm, i, skill);
                }
            }

            // Status
            if (smv.Status != null && smv.Status.Length > 0)
            {
                DelaySkillView(delaylist, smv.Status, smm.Statuses,
                    (index) =>
                    {
                        SendStatusEvent(smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.Statuses != null)
            {
                for (int i = 0; i < smm.Statuses.Length; i++)
                {
                    SendStatusEvent(smm, i, skill);
                }
            }

            // SkillToken
            if (smv.SkillToken != null && smv.SkillToken.Length > 0)
            {
                DelaySkillView(delaylist, smv.SkillToken, smm.SkillTokens,
                    (index) =>
                    {
                        SendSkillTokenEvent(smm, index, skill);
                    });
            }
            // 技打つ側には技モジュール含まれんぞ。
            else if (smm != null && smm.SkillTokens.Length > 0)
            {
                for (int i = 0; i < smm.SkillTokens.Length; i++)
                {
                    SendSkillTokenEvent(smm, i, skill);
                }
            }

            // Effect
            if (smv.Effect != null && smv.Effect.Length > 0)
            {
                // Effects and audio are driven only by the view. With no result list, exactly one
                // timer is started per view entry.
                DelaySkillView(delaylist, smv.Effect, null,
                    (index) =>
                    {
                        SpawnEffect(smm, smv.Effect[index]);
                    });
            }

            // Audio
            if (smv.Audio != null && smv.Audio.Length > 0)
            {
                DelaySkillView(delaylist, smv.Audio, null,
                    (index) =>
                    {
                        // The voice id is the anima's voice for anima actors and the character's
                        // own voice otherwise. It is used only for clips that start with cv_.
                        PlaySE(voiceId, smv.Audio[index]);
                    });
            }

            // AnimaAudio
            if (smv.AnimaAudio != null && smv.AnimaAudio.Length > 0 && CanExecuteAnimaSkillAudio(smm.UserID, skill.Model.Data.id))
            {
                // Anima voice lines are also filtered by CanExecuteAnimaSkillAudio, so some anima
                // skills play their ordinary audio but not this extra track.
                DelaySkillView(delaylist, smv.AnimaAudio, null,
                    (index) =>
                    {
                        PlaySE(voiceId, smv.AnimaAudio[index]);
                    });
            }
        }

        /// <summary>
        /// アニマ技の音声を再生するか判定する
        /// </summary>
        /// <param name="userId">使用者のuid</param>
        /// <param name="skillId">技ID</param>
        /// <returns>再生する？</returns>
        static bool CanExecuteAnimaSkillAudio(int userId, int skillId)
        {
            // Finds the status of the user among the room's users. A user with no status, such as
            // one not in the room list, always allows the audio.
            UserStatus top = Room.Instance.Users.Select(a => a.Value.status).FirstOrDefault(a => a != null && a.uid == userId);
            if(top == null)
            {
                return true;
            }
            // With soul_id 0, the anima's first skill is silenced. The second anima skill is
            // silenced whatever the soul_id is.
            if (top.soul_id == 0)
            {
                if (top.IsAnima1Skill(skillId))
                {
                    return false;
                }
            }

            if (top.IsAnima2Skill(skillId))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 遅延スキルにViewを登録
        /// </summary>
        /// <param name="delaylist">遅延リスト</param>
        /// <param name="delayModules">表示モジュールさん</param>
        /// <param name="modules">技モジュールさん</param>
        /// <param name="action"></param>
        private static void DelaySkillView(float[] delaylist, BattleServer.Shared.Model.SkillModuleView.DelayModule[] delayModules, SkillModuleBase[] modules, Action<int> action)
        {
            // Builds one fire time per view module: the module's own time plus a motion delay.
            // delaylist must hold at least one entry, and delayModules at least one so the padding
            // below has a last value to copy.
            List<float> delayTimeList = new List<float>(Array.ConvertAll(delayModules, a => a.Time));

            // When the motion supplies a delay for each module, they pair up by index. For
            // example, view times [0.2, 0.5] with motion delays [0.1, 0.3, 0.4] give [0.3, 0.8].
            if (delaylist.Length >= delayModules.Length)
            {
                for (int i = 0; i < delayTimeList.Count && i < delayTimeList.Count; i++)
                {
                    delayTimeList[i] += delaylist[i];
                }
            }
            else
            {
                // With fewer motion delays than modules, only the first delay is added to all of
                // them. For example, [0.2, 0.5] with [0.1] gives [0.3, 0.6].
                for (int i = 0; i < delayTimeList.Count && i < delayTimeList.Count; i++)
                {
                    delayTimeList[i] += delaylist[0];
                }
            }

            // If the server sent more results than the view has timings, the extra results reuse
            // the last time. For example, [0.3, 0.8] with four results becomes [0.3, 0.8, 0.8,
            // 0.8], firing indexes 0 to 3.
            if (modules != null)
            {
                while (delayTimeList.Count < modules.Length)
                {
                    delayTimeList.Add(delayTimeList[delayTimeList.Count - 1]);
                }
            }
            // Each index gets its own coroutine on the quest controller. Ordering between modules
            // therefore comes only from their delays, and results at equal times fire in start
            // order within the same frame.
            for (int i = 0; i < delayTimeList.Count; i++)
            {
                _DelayCoroutine(delayTimeList[i], action, i).BeginCoroutine(QuestProcessWrap.controller);
            }
        }

        /// <summary>
        /// 遅延実行
        /// </summary>
        /// <param name="delay">遅延時間</param>
        /// <param name="callback">遅延後に呼ばれるコールバック</param>
        /// <param name="index">モジュールのインデックス</param>
        /// <returns></returns>
        private static IEnumerator _DelayCoroutine(float delay, Action<int> callback, int index)
        {
            // The callback receives the module index, which the Send methods use both as the
            // result index and as the order value passed to ChangeHP, ChangeMP and the status
            // calls.
            yield return new WaitForSeconds(delay);
            callback(index);
        }

        /// <summary>
        /// 踏み込み開始
        /// </summary>
        /// <returns></returns>
        private static void WaitStepIn(SkillModuleExecuteHandle handle, QuestProcessViewBase characterView, BattleSkill skill, BattleServer.Shared.Model.SkillModuleView.MovePosition movePosition, float moveDistance, ActorCommon actor, int actionId)
        {
            // targetPos is where the actor steps toward, and distance is the step length handed to
            // StepIn. Distance stays 0 unless the skill is an Assault on an enemy.
            Vector3 targetPos = Vector3.zero;
            float distance = 0;
            // Only enemy targets produce a real approach. With no target, or a non-enemy target,
            // the actor faces one unit ahead of its avatar and stays in place.
            if (skill.TargetCharacter != null && characterView.GetBattleCharacter().Model.IsEnemy(skill.TargetCharacter.Model))
            {
                QuestProcessViewBase targetView = QuestProcessWrap.FindUIFromCharacter(skill.TargetCharacter);
                switch (movePosition)
                {
                    // An Assault needs the target's view. Without it targetPos stays at the origin
                    // with distance 0.
                    case BattleServer.Shared.Model.SkillModuleView.MovePosition.Assault:
                        if (targetView != null)
                        {
                            targetPos = targetView.GetBasePosition();
                            distance = moveDistance;
                        }
                        break;
                    case BattleServer.Shared.Model.SkillModuleView.MovePosition.Front:
                        // Front moves along the forward direction of the avatar's parent transform
                        // by the view's move distance, regardless of where the target stands.
                        targetPos = characterView.GetAvatar().transform.position + characterView.GetAvatar().transform.parent.forward * moveDistance;
                        break;
                    default:
                        if (targetView != null)
                        {
                            targetPos = targetView.GetBasePosition();
                        }
                        break;
                }
            }
            else
            {
                targetPos = characterView.GetAvatar().transform.position + characterView.GetAvatar().transform.forward;
            }
            // The step always starts from the user's base position, not from the avatar's current
            // transform.
            actor.StepIn(characterView.GetBasePosition(), targetPos, distance, actionId);
        }

        /// <summary>
        /// アクション終了まで待ち
        /// </summary>
        /// <returns></returns>
        private static IEnumerator WaitAction(SkillModuleExecuteHandle handle, BattleCharacter character, BattleSkill skill, BattleServer.Shared.Model.SkillModuleView smv, ActorController actor)
        {
            // Runs once per frame until the action leaves action id 600 or a skip is requested.
            // Loop counting only advances while the actor is not in a transition.
            int loop_counter = 0;
            while (true)
            {
                if (!actor.IsTransition())
                {
                    // ループ
                    if (loop_counter < smv.Action.LoopCount)
                    {
                        // Repeats the LoopStart to LoopEnd section LoopCount times. For example,
                        // with LoopCount 2 the motion is rewound twice when it passes LoopEnd, and
                        // on the third pass it plays on.
                        if (actor.GetMotionTime() >= smv.Action.LoopEnd)
                        {
                            actor.SetMotionTime(smv.Action.LoopStart);
                            loop_counter = loop_counter + 1;
                        }
                    }

                    // Any action id other than 600, such as GoBack or idle, means the skill motion
                    // has finished, so the coroutine ends.
                    if (actor.GetCurrentActionID() != 600)
                    {
                        break;
                    }
                }

                // リクエストでスキップ
                if (handle.skipRequest)
                {
                    break;
                }

                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// HPダメージDelayメソッド
        /// </summary>
        /// <param name="listHpDamageView"></param>
        /// <param name="hitEffects"></param>
        /// <param name="smm"></param>
        /// <param name="index"></param>
        /// <param name="battleSkill"></param>
        private static void SendHpDamageEvent(BattleServer.Shared.Model.SkillModuleView.HpDamageModule[] listHpDamageView, BattleServer.Shared.Model.SkillModuleView.HitEffect[] hitEffects, BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            // The view and the server list pair up by index. Results beyond the end of the view
            // array are still applied, just without hit effect or hit sound.
            if (listHpDamageView != null && listHpDamageView.Length > index)
            {
                // サーバーから送られてきたHpDamageとクライアントのView情報にいれたHpDamageが一緒。
                _SendHpDamageEvent(listHpDamageView[index], hitEffects, smm, index, battleSkill);
            }
            else
            {
                // サーバーから送られてきたHpDamageとクライアントのView情報にいれたHpDamageが不一致。
                _SendHpDamageEvent(null, null, smm, index, battleSkill);
            }
        }

        /// <summary>
        /// The index is bounds-checked against the server list, so extra timer indexes created by
        /// padding cannot read past it.
        /// </summary>
        private static void _SendHpDamageEvent(BattleServer.Shared.Model.SkillModuleView.HpDamageModule hpDamageView, BattleServer.Shared.Model.SkillModuleView.HitEffect[] hitEffects, BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.HpDamages == null || index >= smm.HpDamages.Length)
            {
                return;
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("UserID[" + smm.HpDamages[index].UserID + "] is " + smm.HpDamages[index].Value + " HP damaged");
            BattleCharacter target = Room.Instance.FindFromUserID(smm.HpDamages[index].UserID);

            if (target == null)
            {
                //技射つ側にHpDamageない。
                return;
            }

            // A hit effect is used only when the view's EffectIndex points inside hitEffects. An
            // index that is negative or out of range still applies the damage, with no visuals.
            if (hpDamageView != null && hpDamageView.EffectIndex >= 0)
            {
                if (hpDamageView.EffectIndex >= 0 && hpDamageView.EffectIndex < hitEffects.Length)
                {
                    BattleServer.Shared.Model.SkillModuleView.HitEffect hitEffect = hitEffects[hpDamageView.EffectIndex];
                    // MEMO: 完全回避時は演出を出さないように
                    if (!smm.HpDamages[index].IsDodge)
                    {
                        if (!string.IsNullOrEmpty(hitEffect.EffectName)
                                && !PreviewLabs.PlayerPrefs.GetBool("IsSkillEffectCut"))  // カットOFFの時だけ有効
                        {
                            // MEMO: HpMeterで表示されるHP/exp演出のタイミングを調整したいので、少しずらす
                            SpawnHpDamageEffect(target, hitEffect.EffectName, hitEffect.EffectTime).BeginCoroutine(QuestProcessWrap.controller);
                        }
                        // The hit sound is not affected by the effect-cut setting; only the visual
                        // effect is suppressed by it.
                        if (!string.IsNullOrEmpty(hitEffect.SeName))
                        {
                            PlayHpDamageSE(hitEffect.SeName, hitEffect.SeTime).BeginCoroutine(QuestProcessWrap.controller);
                        }
                    }

                    SendHpDamageEvent(target, smm, index, battleSkill);
                }
                else
                {
                    // 作り間違い
                    SendHpDamageEvent(target, smm, index, battleSkill);
                }
            }
            else
            {
                SendHpDamageEvent(target, smm, index, battleSkill);
            }
        }

        /// <summary>
        /// Waits the hit effect's own delay before spawning it on the target. This delay is in
        /// addition to the module timer that called it.
        /// </summary>
        private static IEnumerator SpawnHpDamageEffect(BattleCharacter target, string name, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            QuestProcessWrap.SpawnEffect(name, target);
        }

        /// <summary>
        /// Plays the hit sound after its own delay, independent of whether the effect was spawned.
        /// </summary>
        private static IEnumerator PlayHpDamageSE(string name, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            SyAudio.PlaySE(name);
        }

        /// <summary>
        /// Applies one HP damage result to a target that is already known to exist.
        /// </summary>
        private static void SendHpDamageEvent(BattleCharacter target, BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            // The HP before the change is captured so that death is raised only when this hit
            // crosses from alive to 0 or below.
            int targetHp = target.Model.Param.Hp;
            // The server sends the resulting absolute HP, so applying the same result twice does
            // not deal damage twice. The index is passed along with the message ticks.
            target.ChangeHP(smm.HpDamages[index].HP, smm.DateTimeTicks, index);
            target.SendEvent(battleSkill, CharacterEvent.OnDamage, CreateDamageParam(smm.HpDamages[index].Value, target.Model.Param.Hp, smm.UserID, target, smm.HpDamages[index].IsCritical, smm.HpDamages[index].IsDodge, smm.HpDamages[index].WeakMagfication, DamageCommandType.HealthDamage));

            // OnGuts is sent after the damage event, for a hit the target survived through guts.
            if (smm.HpDamages[index].IsGuts)
            {
                target.SendEvent(battleSkill, CharacterEvent.OnGuts);
            }

            // Some hits also restore MP to the target. The MP is set to the absolute value from
            // the server and reported as a magic heal attributed to the target itself.
            if (smm.HpDamages[index].MpHealValue > 0)
            {
                target.ChangeMP(smm.HpDamages[index].MP, smm.DateTimeTicks, index);
                target.SendEvent(battleSkill, CharacterEvent.OnHealMP, CreateDamageParam(smm.HpDamages[index].MpHealValue, target.Model.Param.Mp, target.Model.Param.UserID, target, DamageCommandType.MagicHeal));
            }

            // On death, the Death status is added, OnDead is sent and the player's aim is
            // rechecked against all battle members, so the player does not keep aiming at a dead
            // character.
            if (targetHp > 0 && target.Model.Param.Hp <= 0)
            {
                target.AbilityCollection.AddAbility(StatusType.Death, null, 1);
                target.SendEvent(battleSkill, CharacterEvent.OnDead);
                Room.Instance.PlayerBattleCharacter.CheckTargetAiming(Room.Instance.AllBattleMembers);
            }
        }

        /// <summary>
        /// Applies one HP heal result. Like the other Send methods, it ignores out-of-range indexes
        /// and targets not present in the room.
        /// </summary>
        private static void SendHpHealEvent(BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.HpHeals == null || index >= smm.HpHeals.Length)
            {
                return;
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("UserID[" + smm.HpHeals[index].UserID + "] is " + smm.HpHeals[index].Value + " HP healed");
            BattleCharacter target = Room.Instance.FindFromUserID(smm.HpHeals[index].UserID);

            if (target == null)
            {
                //技射つ側にHpHealない
                return;
            }

            // A revive heal first clears the target's statuses, credited to the user, then sets HP
            // and sends OnRevive. The critical flag is not carried on this path.
            if (smm.HpHeals[index].IsRivive)
            {
                //魂状態回復
                target.ClearStatus(smm.UserID, smm.DateTimeTicks);
                target.ChangeHP(smm.HpHeals[index].HP, smm.DateTimeTicks, index);
                var bdp = CreateDamageParam(smm.HpHeals[index].Value, target.Model.Param.Hp, smm.UserID, target, DamageCommandType.HealthHeal);
                target.SendEvent(battleSkill, CharacterEvent.OnRevive, bdp);
            }
            else
            {
                // An ordinary heal sets the absolute HP from the server and reports Value as the
                // amount, with the critical flag and no dodge.
                target.ChangeHP(smm.HpHeals[index].HP, smm.DateTimeTicks, index);
                var bdp = CreateDamageParam(smm.HpHeals[index].Value, target.Model.Param.Hp, smm.UserID, target, smm.HpHeals[index].IsCritical, false, DamageCommandType.HealthHeal);
                target.SendEvent(battleSkill, CharacterEvent.OnHeal, bdp);
            }
        }

        private static IEnumerator SkillViewMpDamage(BattleServer.Shared.Model.SkillModuleView smv, BattleServer.Shared.Message.SkillModuleMessage smm, BattleSkill battleSkill)
        {
            yield return new WaitForSeconds(smv.MpDamage[0].Time);
            SendMpDamageEvent(smm, 0, battleSkill);

            for (int i = 1; i < smv.MpDamage.Length; i++)
            {
                yield return new WaitForSeconds(smv.MpDamage[i].Time - smv.MpDamage[i - 1].Time);
                SendMpDamageEvent(smm, i, battleSkill);
            }

            if (smm != null && smm.MpDamages != null)
            {
                for (int i = smv.MpDamage.Length; i < smm.MpDamages.Length; i++)
                {
                    SendMpDamageEvent(smm, i, battleSkill);
                }
            }
        }

        /// <summary>
        /// Applies one MP damage result by setting the target's MP to the server value. The event
        /// carries Value, the critical and dodge flags, and the new MP.
        /// </summary>
        private static void SendMpDamageEvent(BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.MpDamages == null || index >= smm.MpDamages.Length)
            {
                return;
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("UserID[" + smm.MpDamages[index].UserID + "] is" + smm.MpDamages[index].Value + " MP damaged");
            BattleCharacter target = Room.Instance.FindFromUserID(smm.MpDamages[index].UserID);

            if (target == null)
            {
                return;
            }

            target.ChangeMP(smm.MpDamages[index].MP, smm.DateTimeTicks, index);
            target.SendEvent(battleSkill, CharacterEvent.OnDamageMP, CreateDamageParam(smm.MpDamages[index].Value, target.Model.Param.Mp, smm.UserID, target, smm.MpDamages[index].IsCritical, smm.MpDamages[index].IsDodge, DamageCommandType.MagicDamage));

        }

        private static IEnumerator SkillViewMpHeal(BattleServer.Shared.Model.SkillModuleView smv, BattleServer.Shared.Message.SkillModuleMessage smm, BattleSkill battleSkill)
        {
            yield return new WaitForSeconds(smv.MpHeal[0].Time);
            SendMpHealEvent(smm, 0, battleSkill);

            for (int i = 1; i < smv.MpHeal.Length; i++)
            {
                yield return new WaitForSeconds(smv.MpHeal[i].Time - smv.MpHeal[i - 1].Time);

                SendMpHealEvent(smm, i, battleSkill);
            }

            if (smm != null && smm.MpHeals != null)
            {
                for (int i = smv.MpHeal.Length; i < smm.MpHeals.Length; i++)
                {
                    SendMpHealEvent(smm, i, battleSkill);
                }
            }
        }

        /// <summary>
        /// Applies one MP heal result the same way, with no critical or dodge flags.
        /// </summary>
        private static void SendMpHealEvent(BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.MpHeals == null || index >= smm.MpHeals.Length)
            {
                return;
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("UserID[" + smm.MpHeals[index].UserID + "] is " + smm.MpHeals[index].Value + "MP healed");
            BattleCharacter target = Room.Instance.FindFromUserID(smm.MpHeals[index].UserID);

            if (target == null)
            {
                return;
            }

            target.ChangeMP(smm.MpHeals[index].MP, smm.DateTimeTicks, index);
            target.SendEvent(battleSkill, CharacterEvent.OnHealMP, CreateDamageParam(smm.MpHeals[index].Value, target.Model.Param.Mp, smm.UserID, target, DamageCommandType.MagicHeal));
        }

        private static IEnumerator SkillViewStatus(BattleServer.Shared.Model.SkillModuleView smv, BattleServer.Shared.Message.SkillModuleMessage smm, BattleSkill battleSkill)
        {
            if (smm == null)
            {
                yield break;
            }
            yield return new WaitForSeconds(smv.Status[0].Time);
            SendStatusEvent(smm, 0, battleSkill);

            for (int i = 1; i < smv.Status.Length; i++)
            {
                yield return new WaitForSeconds(smv.Status[i].Time - smv.Status[i - 1].Time);

                SendStatusEvent(smm, i, battleSkill);
            }

            if (smm.Statuses != null)
            {
                for (int i = smv.Status.Length; i < smm.Statuses.Length; i++)
                {
                    SendStatusEvent(smm, i, battleSkill);
                }
            }
        }

        /// <summary>
        /// Applies one status change. The user id is passed as the source and the index as the
        /// order value.
        /// </summary>
        private static void SendStatusEvent(BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.Statuses == null || index >= smm.Statuses.Length)
            {
                return;
            }
            BattleServer.Shared.UnityWrap.DebugWrap.Log("UserID[" + smm.Statuses[index].UserID + "] is " + smm.Statuses[index].Type + " took");
            var target = Room.Instance.FindFromUserID(smm.Statuses[index].UserID);
            if (target == null)
            {
                return;
            }

            StatusType abilityType = smm.Statuses[index].Type;
            // Removal passes zeros and a null skill, since only the type and group matter when
            // removing.
            if (smm.Statuses[index].IsRemoved)
            {
                target.ChangeStatus(smm.UserID, abilityType, smm.Statuses[index].GroupId, smm.DateTimeTicks, true, 0, 0, 0f, null, index);
            }
            else
            {
                // Adding passes the value, the result value, the time limit, the skill and the
                // dual-weapon sub attack id.
                target.ChangeStatus(smm.UserID, abilityType, smm.Statuses[index].GroupId, smm.DateTimeTicks, false, smm.Statuses[index].Value, smm.Statuses[index].ResultValue, smm.Statuses[index].TimeLimit, battleSkill, index, smm.SubDualAttackSkillID);
            }
        }

        private static IEnumerator SkillViewSkillToken(BattleServer.Shared.Model.SkillModuleView smv, BattleServer.Shared.Message.SkillModuleMessage smm, BattleSkill battleSkill)
        {
            yield return new WaitForSeconds(smv.SkillToken[0].Time);
            SendSkillTokenEvent(smm, 0, battleSkill);

            for (int i = 1; i < smv.SkillToken.Length; i++)
            {
                yield return new WaitForSeconds(smv.SkillToken[i].Time - smv.SkillToken[i - 1].Time);

                SendSkillTokenEvent(smm, i, battleSkill);
            }

            if (smm != null && smm.SkillTokens != null)
            {
                for (int i = smv.SkillToken.Length; i < smm.SkillTokens.Length; i++)
                {
                    SendSkillTokenEvent(smm, i, battleSkill);
                }
            }
        }

        /// <summary>
        /// Adds or removes one skill token by its Index on the target. A time limit is passed only
        /// when adding.
        /// </summary>
        private static void SendSkillTokenEvent(BattleServer.Shared.Message.SkillModuleMessage smm, int index, BattleSkill battleSkill)
        {
            if (smm.SkillTokens == null || index >= smm.SkillTokens.Length)
            {
                return;
            }
            var target = Room.Instance.FindFromUserID(smm.SkillTokens[index].UserID);
            if (target == null)
            {
                return;
            }

            int tokenId = smm.SkillTokens[index].Index;

            if (smm.SkillTokens[index].IsRemoved)
            {
                target.RemoveSkillToken(smm.SkillTokens[index].Index, smm.DateTimeTicks, index);
            }
            else
            {
                target.AddSkillToken(smm.SkillTokens[index].Index, smm.SkillTokens[index].TimeLimit, smm.DateTimeTicks, index);
            }
        }

        private static IEnumerator SkillViewEffect(BattleServer.Shared.Model.SkillModuleView smv, BattleServer.Shared.Message.SkillModuleMessage smm)
        {
            BattleCharacter user = Room.Instance.FindFromUserID(smm.UserID);
            BattleCharacter target = Room.Instance.FindFromUserID(smm.TargetUid);

            yield return new WaitForSeconds(smv.Effect[0].Time);
            SpawnEffect(smm, user, target, smv.Effect[0].Prefab, smv.Effect[0].Position);

            for (int i = 1; i < smv.Effect.Length; i++)
            {
                yield return new WaitForSeconds(smv.Effect[i].Time - smv.Effect[i - 1].Time);
                SpawnEffect(smm, user, target, smv.Effect[i].Prefab, smv.Effect[i].Position);
            }
        }

        /// <summary>
        /// Resolves the user and target from the message and spawns the view effect. Either may be
        /// null if that character is not in the room.
        /// </summary>
        public static void SpawnEffect(BattleServer.Shared.Message.SkillModuleMessage smm, BattleServer.Shared.Model.SkillModuleView.EffectModule effect)
        {
            BattleCharacter user = Room.Instance.FindFromUserID(smm.UserID);
            BattleCharacter target = Room.Instance.FindFromUserID(smm.TargetUid);
            SpawnEffect(smm, user, target, effect.Prefab, effect.Position);
        }

        /// <summary>
        /// Clips that are null or empty play nothing.
        /// </summary>
        public static void PlaySE(string voiceId, BattleServer.Shared.Model.SkillModuleView.AudioModule audio)
        {
            if (audio == null || audio.Clip == null || audio.Clip.Equals(""))
            {
                return;
            }

            // cv_で頭始まって`は`技ボイスやで。
            if (audio.Clip.ToLower().StartsWith("cv_"))
            {
                if (string.IsNullOrEmpty(voiceId))
                {
                    return;
                }

                // Voice clips start with cv_ in any case and are played as the speaker's voice id
                // joined to the rest of the name. For example, voiceId "v01" with clip "CV_attack"
                // plays "v01_attack". If there is no voice id, nothing plays.
                SyAudio.PlayCV(voiceId + "_" + audio.Clip.Substring(3));
            }
            else
            {
                SyAudio.PlaySE(audio.Clip);
            }
        }

        /// <summary>
        /// The effect-cut setting suppresses every skill effect. An effect name of "0" means no
        /// effect.
        /// </summary>
        public static void SpawnEffect(BattleServer.Shared.Message.SkillModuleMessage smm, BattleCharacter user, BattleCharacter target, string name, BattleServer.Shared.Model.SkillModuleView.EffectPosition position)
        {
            // エフェクト『カット』
            if (PreviewLabs.PlayerPrefs.GetBool("IsSkillEffectCut"))
            {
                return;
            }

            if (name == "0")
            {
                return;
            }

            // Position picks the anchor. Aim spawns on the target with the user as the second
            // argument, Self spawns on the user, and World spawns with no character.
            switch (position)
            {
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.Aim:
                    QuestProcessWrap.SpawnEffect(name, target, user);
                    break;
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.Self:
                    QuestProcessWrap.SpawnEffect(name, user);
                    break;
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.World:
                    QuestProcessWrap.SpawnEffect(name, null);
                    break;
                // AllTarget spawns once per user id found in any of the message's result modules,
                // so the effect follows exactly who was affected.
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.AllTarget:
                    if (smm == null)
                    {
                        return;
                    }
                    foreach (BattleCharacter battleCharacter in smm.GetTargetUsersFromAllModules().ConvertAll(delegate (int user_id) {
                        return Room.Instance.FindFromUserID(user_id);
                    }))
                    {
                        QuestProcessWrap.SpawnEffect(name, battleCharacter, user);
                    }
                    break;
                // AllAlly and AllEnemy split the room's battle members by whether they are enemies
                // of the user. AllAlly includes the user itself.
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.AllAlly:
                    if (smm == null)
                    {
                        return;
                    }
                    foreach (BattleCharacter battleCharacter in Room.Instance.AllBattleMembers)
                    {
                        if (!user.Model.IsEnemy(battleCharacter.Model))
                        {
                            QuestProcessWrap.SpawnEffect(name, battleCharacter, user);
                        }
                    }
                    break;
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.AllEnemy:
                    if (smm == null)
                    {
                        return;
                    }
                    foreach (BattleCharacter battleCharacter in Room.Instance.AllBattleMembers)
                    {
                        if (user.Model.IsEnemy(battleCharacter.Model))
                        {
                            QuestProcessWrap.SpawnEffect(name, battleCharacter, user);
                        }
                    }
                    break;
                // AllCharacter spawns on every battle member, including the user.
                case BattleServer.Shared.Model.SkillModuleView.EffectPosition.AllCharacter:
                    if (smm == null)
                    {
                        return;
                    }
                    foreach (BattleCharacter battleCharacter in Room.Instance.AllBattleMembers)
                    {
                        QuestProcessWrap.SpawnEffect(name, battleCharacter, user);
                    }
                    break;
            }
        }

        private static IEnumerator SkillViewAudio(BattleServer.Shared.Model.SkillModuleView smv)
        {
            yield return new WaitForSeconds(smv.Audio[0].Time);
            SyAudio.PlaySE(smv.Audio[0].Clip);

            for (int i = 1; i < smv.Audio.Length; i++)
            {
                yield return new WaitForSeconds(smv.Audio[i].Time - smv.Audio[i - 1].Time);
                SyAudio.PlaySE(smv.Audio[i].Clip);
            }
        }

        /// <summary>
        /// Shorthand overload that uses a weak magnification of 1.0.
        /// </summary>
        private static BattleDamageParam CreateDamageParam(int damage, int value, int sourceUserID, BattleCharacter targetBattleCharacter, bool isCritical, bool isDodge, BattleServer.Shared.Model.DamageCommandType type)
        {
            return CreateDamageParam(damage, value, sourceUserID, targetBattleCharacter, isCritical, isDodge, 1.0f, type);
        }

        /// <summary>
        /// Shorthand overload for results with no critical, dodge or weakness data.
        /// </summary>
        private static BattleDamageParam CreateDamageParam(int damage, int value, int sourceUserID, BattleCharacter targetBattleCharacter, BattleServer.Shared.Model.DamageCommandType type)
        {
            return CreateDamageParam(damage, value, sourceUserID, targetBattleCharacter, false, false, type);
        }

        /// <summary>
        /// damage is the displayed amount and value is the resulting HP or MP. The two flags mark
        /// whether the source and the target are this client's own user, which lets the view treat
        /// its own player's numbers differently.
        /// </summary>
        private static BattleDamageParam CreateDamageParam(int damage, int value, int sourceUserID, BattleCharacter targetBattleCharacter, bool isCritical, bool isDodge, float weakMagnification, BattleServer.Shared.Model.DamageCommandType type)
        {

            int ownUserID = Room.Instance.OwnUserId;
            return new BattleDamageParam(damage, value, sourceUserID == ownUserID, targetBattleCharacter.Model.Param.UserID == ownUserID, isCritical, isDodge, weakMagnification, type);
        }

        #endregion

        #region 複数スレッドからアクセスしてるオブジェクトをリストに詰めている

        /// <summary>
        /// Tracks one staged skill: who used which skill with which message, whether a skip was
        /// requested, and how long it may run before it skips itself. Execute creates it, adds it
        /// to the shared list and removes it; the other static methods only read it or call Skip.
        /// </summary>
        public class SkillModuleExecuteHandle
        {
            #region static const変数

            /// <summary> タイムアウトまで </summary>
            private static readonly float DEFAULT_TIMEOUT = 6.0f;
            /// <summary>
            /// Big models get 30 seconds instead of 6 before an automatic skip, since their actions
            /// run longer.
            /// </summary>
            private static readonly float LONG_TIMEOUT = 30.0f;

            #endregion

            #region チェック関数・アクセサ

            /// <summary>
            /// Chooses the timeout from the using character. A null character falls back to the
            /// default.
            /// </summary>
            float TimeOut { get { return character != null ? (character.Model.Param.IsBigModel ? LONG_TIMEOUT : DEFAULT_TIMEOUT) : DEFAULT_TIMEOUT; } }

            #endregion

            /// <summary>
            /// The server message is kept so the user id can be matched by SkipSkillInUse and
            /// IsSkillEffected.
            /// </summary>
            public BattleServer.Shared.Message.SkillModuleMessage skillModuleMessage { get; protected set; }

            /// <summary>
            /// Set only by Skip and never cleared. Execute, MoveWait and WaitAction all poll it to
            /// stop early.
            /// </summary>
            public bool skipRequest { get; protected set; }

            /// <summary>
            /// The using character and the skill are read by Execute and MoveWait to find existing
            /// handles and the skills aimed at a character.
            /// </summary>
            public BattleCharacter character;
            public BattleSkill skill;

            /// <summary> 見た目 </summary>
            QuestProcessViewBase view;

            /// <summary>
            /// Remaining seconds before Update calls Skip. It is set once in the constructor from
            /// TimeOut.
            /// </summary>
            float timeOut = DEFAULT_TIMEOUT;

            public string debugPhase = "Init";

            /// <summary>
            /// The view is looked up once at creation. If it is missing, Skip can still set the
            /// flag but cannot send the actor back.
            /// </summary>
            public SkillModuleExecuteHandle(BattleCharacter useCharacter, BattleSkill useSkill, BattleServer.Shared.Message.SkillModuleMessage smm)
            {
                character = useCharacter;
                skill = useSkill;
                skillModuleMessage = smm;

                view = QuestProcessWrap.FindUIFromCharacter(useCharacter);
                timeOut = TimeOut;
            }

            /// <summary>
            /// Counts down only while not skipped. For example, a normal character whose skill is
            /// still running after 6 seconds of summed deltas is skipped here.
            /// </summary>
            public void Update(float deltaTime)
            {

                if (skipRequest)
                {
                    return;
                }

                timeOut -= deltaTime;
                if (timeOut <= 0f)
                {
                    Skip();
                }
            }

            /// <summary>
            /// Idempotent: a second call does nothing, so the timeout, other skills and the skip
            /// methods can all call it freely. The actor is sent back to its place at once, and the
            /// handle stays in the list until Execute removes it.
            /// </summary>
            public void Skip()
            {
                if (skipRequest)
                {
                    return;
                }

                skipRequest = true;
                if (view != null)
                {
                    ActorController actor = view.GetActor();
                    if (actor != null)
                    {
                        actor.ChangeAction(ActorCommon.ActorActionType.GoBack);
                    }
                }
            }
        }

        #endregion
        #region スレッドセーフ変数アクセサ

        /// <summary>
        /// 実行中の技モジュールハンドル
        /// </summary>
        private static List<SkillModuleExecuteHandle> SkillExecuteHandles = new List<SkillModuleExecuteHandle>();

        #endregion

        /// <summary>
        /// Keys already requested through CacheInstantiate, formed as path plus name.
        /// </summary>
        private static List<string> cachedSkillResources = new List<string>();

        /// <summary>
        /// Number of entries recorded by CacheInstantiate since the last ClearSkillCache.
        /// </summary>
        public static int CachedSkillResourceCount
        {
            get {
                return cachedSkillResources.Count;
            }
        }

        /// <summary>
        /// Advances every handle's timeout by deltaTime. Automatic skips happen only as often as
        /// this is called.
        /// </summary>
        public static void UpdateHandles(float deltaTime)
        {
            SkillExecuteHandles.ForEach((SkillModuleExecuteHandle handle) =>
            {
                handle.Update(deltaTime);
            });
        }

        /// <summary>
        /// Returns the view registered by CacheSkillResources for the skill id, or null if none was
        /// registered since the last clear.
        /// </summary>
        public static BattleServer.Shared.Model.SkillModuleView FindSkillModuleView(int skillId)
        {
            if (dictSkillModuleView.ContainsKey(skillId))
            {
                return dictSkillModuleView[skillId];
            }
            return null;
        }

        /// <summary>
        /// View関連のキャッシュ
        /// </summary>
        /// <param name="skillId">技ID</param>
        /// <param name="smv">技のビューデータ</param>
        public static void CacheSkillResources(int skillId, BattleServer.Shared.Model.SkillModuleView smv)
        {
            // 技のview情報を登録
            if (!dictSkillModuleView.ContainsKey(skillId))
            {
                // The first view registered for a skill id is kept, and later calls do not replace
                // it, although their resources are still preloaded.
                dictSkillModuleView.Add(skillId, smv);
            }

            //モーションのキャッシュ、事前読み込みとか
            if (ActorCommon.IsExtraMotion(smv.Action.Motion, smv.Action.ExtraMotion))
            {
                var path = BattleServer.Shared.Util.Util.PathCombine("avatar/extramotion", smv.Action.ExtraMotion);

                // Extra motions are requested through the skill motion slot so that Execute's
                // later load of the same path can be served sooner.
                SySingleton<SyResourcesSlot>.Instance.SkillMotion.Request(path, false, null);
            }

            // エフェクトカット
            if (PreviewLabs.PlayerPrefs.GetBool("IsSkillEffectCut"))
            {
                // With effect cut enabled, neither skill effects nor hit effects are preloaded,
                // matching SpawnEffect, which would not show them anyway.
                return;
            }

            // エフェクトのキャッシュ、事前読み込みとか
            if (smv.Effect != null)
            {
                foreach (BattleServer.Shared.Model.SkillModuleView.EffectModule moduleView in smv.Effect)
                {
                    if (moduleView.Prefab == "0")
                    {
                        return;
                    }

                    // Each skill effect and each named hit effect is preloaded from the Effect
                    // folder.
                    CacheInstantiate("Effect", moduleView.Prefab);
                }
            }

            // HitEffectのキャッシュ、事前読み込みとか
            if (smv.HitEffects != null)
            {
                foreach (BattleServer.Shared.Model.SkillModuleView.HitEffect hitEffect in smv.HitEffects)
                {
                    if (string.IsNullOrEmpty(hitEffect.EffectName))
                    {
                        continue;
                    }

                    CacheInstantiate("Effect", hitEffect.EffectName);
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous load and, for game objects, spawns one instance through
        /// EffectManager and deactivates it at once, so the asset is loaded and instanced before
        /// the skill needs it.
        /// </summary>
        public static void CacheInstantiate(string path, string name, bool isGameObject = true)
        {
            // The key joins path and name with no separator, for example "Effect" and "fire01"
            // give "Effectfire01".
            var key = path + name;

            if (!cachedSkillResources.Contains(key))
            {
                if (path == "Effect")
                {
                    // Effect assets are loaded by the combined folder and name path, and the
                    // object is read with an empty name.
                    SyResources.LoadRequest(BattleServer.Shared.Util.Util.PathCombine(path, name), false, (h) =>
                    {
                        if (isGameObject)
                        {
                            GameObject prefab = h.GetObject<GameObject>(string.Empty, true);
                            if (prefab != null)
                            {
                                GameObject effectInstance = EffectManager.Spawn(prefab);
                                effectInstance.SetActive(false);
                            }
                        }
                    });
                }
                else
                {
                    // Other paths are loaded as a whole with the second argument true, and the
                    // object is then picked out by name.
                    SyResources.LoadRequest(path, true, (h) =>
                    {
                        if (isGameObject)
                        {
                            GameObject prefab = h.GetObject<GameObject>(name, true);
                            if (prefab != null)
                            {
                                GameObject effectInstance = EffectManager.Spawn(prefab);
                                effectInstance.SetActive(false);
                            }
                        }
                    });
                }
            }

            cachedSkillResources.Add(key);
        }

        /// <summary>
        /// キャッシュをクリア
        /// </summary>
        public static void ClearSkillCache()
        {
            // Clears both the view dictionary and the preload keys. Preloaded instances already
            // spawned are not touched here.
            dictSkillModuleView.Clear();
            cachedSkillResources.Clear();
        }
    }
}
