/*
 * Wraps one battle participant's shared BattleCharacterModel on the client, for either a player or
 * a monster. The constructors build the skill lists and the AbilityCollection, either from master
 * data or by carrying them over from a base character. A skill request goes out through
 * SendUseSkill and a callback, and the reply comes back through RecvUseSkill and RecvCastSkill,
 * with a single pending-request flag between them. HP, MP, status and skill-token updates pass
 * through UpdateTicks, which discards any update that is older than the last one accepted for the
 * same key. SendEvent applies local side effects first and then forwards the event to the one
 * registered handler. Update is driven per frame and advances the model, plasma, tokens, counters
 * and skill timers.
 */
using System;
using System.Collections.Generic;
using App.Model;
using App.Model.Master;
using App.Util;
using BattleClient.Logic.Event;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using System.Linq;

namespace BattleClient.Logic {
    /// <summary>
    /// バトルキャラクター
    /// </summary>
    public class BattleCharacter {
        /// <summary>
        /// データモデル
        /// </summary>
        public BattleCharacterModel Model;
        /// <summary>
        /// ターゲット
        /// </summary>
        public BattleCharacter TargetingCharacter;
        /// <summary>
        /// ターゲット
        /// </summary>
        public BattleCharacter TargetingAllyCharacter;
        /// <summary>
        /// 攻撃コマンド
        /// </summary>
        public BattleSkill AttackSkill;
        /// <summary>
        /// スキルリスト
        /// </summary>
        public List<BattleSkill> SkillList = new List<BattleSkill>();
        /// <summary>
        /// パッシブスキルリスト
        /// </summary>
        public List<BattleSkill> PassiveSkillList = new List<BattleSkill>();
        /// <summary>
        /// アビリティコレクション
        /// </summary>
        public AbilityCollection AbilityCollection;
        /// <summary>
        /// MPに変化が合った時に呼ばれる
        /// </summary>
        public System.Action<BattleCharacter> OnChangeMP;
        /// <summary>
        /// スキルトークンの数に変化があった時に呼ばれる
        /// </summary>
        public System.Action<BattleCharacter> OnChangeSkillTokenCount;

        /// <summary>
        /// イベント通知（次の状態遷移へ進める）
        /// </summary>
        System.Action<int, BattleSkill, CharacterEvent, object> eventHandler;

        /// <summary>
        /// スキル使用のリクエストを送ったか
        /// </summary>
        bool isSkillUseRequested = false;

        /// <summary>
        /// MPの増減を検知するための変数
        /// </summary>
        int oldMp = 0;
        /// <summary>
        /// コンティニュースキル
        /// </summary>
        BattleSkill continueSkill;
        /// <summary>
        /// レビアイテムスキル
        /// </summary>
        BattleSkill reviveItemSkill;
        /// <summary>
        /// レイドボス離脱スキル
        /// </summary>
        BattleSkill raidBossEscapeSkill;
        /// <summary>
        /// プレイヤー付随フラグ
        /// </summary>
        public bool IsPlayer { get { return Model.Param.IsPlayer; } }
        /// <summary>
        /// 詠唱状態かどうか
        /// </summary>
        public bool IsActionWait {
            // True only while a skill is in use and its remaining cast time is above zero; once
            // RecvCastSkill clears UsingSkill this is false even if a timer remains.
            get {
                return UsingSkill != null && UsingSkill.Model.ActionWait > 0;
            }
        }
        /// <summary>
        /// 次に行動できるまでの時間を取得します
        /// </summary>
        /// <returns></returns>
        public float GetRechargeWait()
        {
            // Starting at 0 keeps the result at zero or above. For example, skills with ActionWait
            // 1.5 and 0.4 and a command wait of 2.0 return 2.0, and an empty or all-null SkillList
            // returns only the command wait.
            float wait = 0;
            //残りの行動可能時間(クールタイム)が最大のものを返す
            SkillList.ForEach(skill =>
            {
                if (skill == null)
                    return;
                if (skill.Model.ActionWait > wait)
                    wait = skill.Model.ActionWait;
            });
            //コマンドウェイトを比較する
            return Math.Max(wait, Model.GetCommandWait());
        }

        /// <summary>
        /// Snapshot compared in Update so that OnChangeSkillTokenCount fires once per change in
        /// token count.
        /// </summary>
        int oldSkillTokenCount = 0;

        /// <summary>
        /// コンストラクタ（プレイヤーキャラクター用）
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="group"></param>
        /// <param name="baseCharacter">ベースキャラクター</param>
        /// <param name="callbackUseSkill"></param>
        public BattleCharacter(PlayerParameter chara, int group, int standPos, BattleCharacter baseCharacter = null, Action<int, int> callbackUseSkill = null) {
            // A base character supplies its model to the new model; otherwise the model is built
            // from the player parameters alone.
            this.Model = new BattleCharacterModel(chara, group, standPos, baseCharacter == null ? null : baseCharacter.Model);
            this.CallbackUseSkill = callbackUseSkill;

            //攻撃スキル生成
            this.AttackSkill = new BattleSkill(chara.AttackSkill, -1);

            // A copied character reuses the base character's ability collection instead of
            // building a new one from the model's ability list.
            if (baseCharacter != null) {
                AbilityCollection = baseCharacter.AbilityCollection;
            }
            else {
                AbilityCollection = new AbilityCollection(Model.AbilityList);
            }

            // Runs only after AbilityCollection is assigned, because the parameters are computed
            // from it.
            Model.UpdateParam(AbilityCollection);

            // Seeding the snapshots with the initial values stops the first Update from reporting
            // MP and token counts as changed.
            oldMp = Model.Param.Mp;
            oldSkillTokenCount = Model.SkillTokens.Count;

            //基本スキル生成
            var skillsMasters = new List<App.Model.Master.Skill>(chara.SkillList);
            skillsMasters.AddRange(chara.SpecialSkillList);
            // Counts every entry, null ones included, so a skill's slot ID equals its position in
            // the combined master list.
            int skillSlotID = 0;
            foreach (var skillMaster in skillsMasters) {
                if (skillMaster != null) {
                    // コピーしたスキルを利用する
                    BattleSkill skill;
                    if (baseCharacter != null) {
                        // When copying, a slot that is missing or null in the base character
                        // leaves skill null, and nothing is appended for that slot.
                        if (baseCharacter.SkillList.Count <= skillSlotID || baseCharacter.SkillList[skillSlotID] == null)
                            skill = null;
                        else
                            skill = new BattleSkill(baseCharacter.SkillList[skillSlotID].Model);
                    }
                    else {
                        //スキルが道具だったら所持数
                        int targetItemCount = 0;
                        // Only item skills carry a quantity, which is the count of that item the
                        // player owns. Every other skill gets 0.
                        if (skillMaster.isItem) {
                            App.Model.Master.Item item_master = ItemCacher.Instance().FindFromSkillID(skillMaster.id);
                            // Array.Find returns null for a class element when nothing matches.
                            // With no owned item the count stays 0.
                            App.Model.Item ownedItem = Array.Find(chara.items, (App.Model.Item a) => a.id == item_master.id);
                            targetItemCount = ownedItem != null ? ownedItem.quantity : 0;
                        }
                        skill = new BattleSkill(skillMaster, skillSlotID, targetItemCount);
                    }
                    if (skill != null) {
                        // The passive cast-time saving rate is computed from the master entry and
                        // is applied to copied skills as well.
                        skill.Model.PassiveCastTimeSavingRate = chara.CalcPassiveCastTimeSavingRate(skillMaster);
                        this.SkillList.Add(skill);
                        this.Model.SkillList.Add(skill.Model);
                    }
                }
                else {
                    // A null master entry keeps a null placeholder in both lists, so later slots
                    // stay aligned with their slot IDs. This is why every loop over SkillList
                    // skips nulls.
                    this.SkillList.Add(null);
                    this.Model.SkillList.Add(null);
                }
                skillSlotID++;
            }

            //パッシブスキル生成
            this.PassiveSkillList = new List<BattleSkill>();
            // Passive entries with no content, skill block or ID list are skipped. Each ID in a
            // list becomes its own skill with slot -1.
            foreach (var passive in chara.PassiveSkills) {
                if (passive.passive_content == null ||
                    passive.passive_content.skill == null ||
                    passive.passive_content.skill.skill_ids == null)
                    continue;

                foreach (int skillID in passive.passive_content.skill.skill_ids) {
                    var skillMaster = SkillCacher.Instance().FindMasterFromID(skillID);
                    // Unknown skill IDs are skipped silently.
                    if (skillMaster == null)
                        continue;
                    var skill = new BattleSkill(skillMaster, -1);
                    // Only the atk_dmg boost type sets IsExecuteDirect. Passives of every other
                    // type keep it false.
                    if (passive.passive_content.skill.type == SkillBoostType.atk_dmg) {
                        // 攻撃ダメージの特性スキルは予約で登録する
                        skill.IsExecuteDirect = true;
                    }
                    this.PassiveSkillList.Add(skill);
                }
            }

            // The continue and revive-item skills come from config IDs and can be found through
            // GetSkill. They are not in SkillList, so Update never counts down their timers.
            continueSkill = new BattleSkill(SkillCacher.Instance().FindMasterFromID(ConfigCacher.Instance().Config.continueConfig.skillID), 0);
            reviveItemSkill = new BattleSkill(SkillCacher.Instance().FindMasterFromID(ConfigCacher.Instance().Config.reviveSkillId), chara.ReviveSkillCount);
        }

        /// <summary>
        /// Only the player constructor sets this. For monsters it stays null, and SendUseSkill then
        /// marks a request as pending without sending anything.
        /// </summary>
        Action<int, int> CallbackUseSkill;
        /// <summary>
        /// コンストラクタ（モンスター用）
        /// </summary>
        /// <param name="monsterParam"></param>
        /// <param name="group"></param>
        /// <param name="standPos"></param>
        /// <param name="baseCharacter">ベースキャラクター</param>
        public BattleCharacter(MonsterParameter monsterParam, int group, int standPos, BattleCharacter baseCharacter = null) {
            // Monsters never pass a base model into the new model. Instead, the state below is
            // copied field by field.
            this.Model = new BattleCharacterModel(monsterParam, group, standPos);

            // Carrying over the counters, command stock and plasma lets a copied monster keep its
            // attack timing and plasma state instead of restarting them.
            if (baseCharacter != null) {
                Model.AbilityList = baseCharacter.Model.AbilityList;
                AbilityCollection = baseCharacter.AbilityCollection;
                //Modelのコピー
                Model.AutoAttackCounter = baseCharacter.Model.AutoAttackCounter;
                Model.AbilitySlipCounter = baseCharacter.Model.AbilitySlipCounter;
                Model.CommandIntervalCounter = baseCharacter.Model.CommandIntervalCounter;
                Model.CommandStock = baseCharacter.Model.CommandStock;
                Model.PlasmaList = baseCharacter.Model.PlasmaList;
                Model.MyPlasma = baseCharacter.Model.MyPlasma;
            }
            else {
                AbilityCollection = new AbilityCollection(Model.AbilityList);
            }
            // Must come after AbilityCollection is set, for the same reason as in the player
            // constructor.
            Model.UpdateParam(AbilityCollection);

            oldMp = Model.Param.Mp;
            oldSkillTokenCount = Model.SkillTokens.Count;

            //基本スキル生成
            for (int i = 0; i < monsterParam.GetMonsterData().skill_ids.Length; i++) {
                var skillMaster = SkillCacher.Instance().FindMasterFromID(monsterParam.GetMonsterData().skill_ids[i]);
                if (skillMaster != null) {
                    var skill = new BattleSkill(skillMaster, i);
                    SkillList.Add(skill);
                }
            }

            // With no resolvable skills, AttackSkill stays null, and SendUseSkill then treats
            // every skill as a non-attack skill.
            if (SkillList.Count > 0) {
                // 最初のスキルを通常攻撃
                AttackSkill = SkillList[0];
            }

            // The raid boss escape skill exists only on monsters and, like the continue skill, is
            // reachable only through GetSkill.
            raidBossEscapeSkill = new BattleSkill(SkillCacher.Instance().FindMasterFromID(ConfigCacher.Instance().Config.raidBossEscapeSkillId), 0);
        }

        /// <summary>
        /// 使用中のスキル
        /// </summary>
        public BattleSkill UsingSkill { get; protected set; }

        /// <summary>
        /// 移動中かどうか
        /// </summary>
        public bool IsMoving { get; protected set; }

        /// <summary>
        /// アビリティをセット
        /// </summary>
        /// <param name="abilities"></param>
        public void SetAbilities(Abilities abilities) {
            // Rebuilds the collection from the new abilities. Recalculation of the parameters is
            // left to later events such as OnStatus.
            Model.AbilityList = abilities;
            AbilityCollection = new AbilityCollection(Model.AbilityList);
        }

        /// <summary>
        /// イベントハンドラ設定
        /// </summary>
        /// <param name="hEvent"></param>
        public void SetEventHandler(System.Action<int, BattleSkill, CharacterEvent, object> hEvent) {
            // Only one handler is held, so each call replaces the previous one. A null handler
            // means events get only their local side effects.
            this.eventHandler = hEvent;
        }

        /// <summary>
        /// イベントの送信
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="chara_event"></param>
        /// <param name="arg"></param>
        public void SendEvent(BattleSkill skill, CharacterEvent chara_event, object arg = null) {
            // Local state is updated before the handler is called, so the handler already sees the
            // new values.
            switch (chara_event) {
                case CharacterEvent.OnStepIn:
                    OnStepIn(skill);
                    break;
                case CharacterEvent.OnActionEnd:
                case CharacterEvent.OnEscape:
                    IsMoving = false;
                    break;
                case CharacterEvent.OnDead:
                    IsMoving = false;
                    //残っているプラズマも破棄
                    foreach (var plasma in Model.PlasmaList) {
                        SendEvent(null, CharacterEvent.OnPlasmaDead, plasma);
                    }
                    Model.PlasmaList.Clear();
                    //スキルトークンクリア
                    Model.SkillTokens.RemoveAll();
                    break;
                case CharacterEvent.OnStatus:
                case CharacterEvent.OnRemoveStatus:
                    // Both adding and removing a status recompute the parameters from the current
                    // abilities.
                    Model.UpdateParam(AbilityCollection);
                    break;
                case CharacterEvent.OnLevelUp:
                    // Expects arg to be a boxed int, and any other value makes the cast throw. Any
                    // casts in progress are cancelled and cooldowns reset, exactly as for
                    // OnRevive.
                    Model.Param.LevelUp((int)arg);
                    //スキルキャンセル
                    foreach (var skill_ in this.SkillList) {
                        if (skill_ == null)
                            continue;
                        skill_.Cancel(true);
                    }
                    break;
                case CharacterEvent.OnRevive:
                    //スキルキャンセル
                    foreach (var skill_ in this.SkillList) {
                        if (skill_ == null)
                            continue;
                        skill_.Cancel(true);
                    }
                    break;
            }

            // Every event is forwarded with this character's user ID, including events that have
            // no local case.
            if (this.eventHandler != null)
                this.eventHandler(Model.Param.UserID, skill, chara_event, arg);
        }

        private void OnStepIn(BattleSkill skill) {
            // Movement starts only when a module view exists for the skill and the character is
            // alive. A null skill changes nothing.
            if (skill == null)
                return;

            //移動
            SkillModuleView skillModule = SkillModuleUtil.FindSkillModuleView(skill.Model.Data.id);

            //2刀流ターンの場合は、片方に移動モジュールアニメーションを使用しない。
            if (Room.Instance.IsDualWeaponModuleView(this.Model.Param.UserID, skill.Model.Data.id))
                skillModule = SkillModuleUtil.FindSkillModuleView(0);

            // 死亡している時はモジュールを実行しない
            if (skillModule != null && !Model.IsDead())
                this.IsMoving = true;
        }

        /// <summary>
        /// 行動リミットまでの正規化した値を取得
        /// </summary>
        /// <returns></returns>
        public float GetNormalizeActionWait() {
            // Returns 0 when nothing is being cast. Otherwise it returns the complement of the
            // model's normalized wait; for example, a model value of 0.25 gives 0.75.
            if (this.UsingSkill == null)
                return 0f;

            return 1f - this.UsingSkill.Model.GetNormalizeActionWait();
        }
        
        /// <summary>
        /// ターゲットの選択をしてスキルをセット
        /// </summary>
        public bool SendUseSkill(BattleSkill skill, BattleCharacter target) {
            // Allows only one request to be pending at a time, until RecvUseSkill clears the flag.
            // The normal attack skips the free-state and skill-seal checks below.
            if (this.isSkillUseRequested) {
                return false;
            }
            //死んでいたら何も出来ない
            if (Model.IsDead())
                return false;

            //通常攻撃以外使うときは、キャストタイムを消化しきっていないといけない
            if (skill != this.AttackSkill) {
                if (Model.IsFree() == false)
                    return false;
            }

            //通常攻撃以外使うときは、スキル使用不可状態では不可
            if (skill != this.AttackSkill) {
                if (this.AbilityCollection.CanUseSkill() == false)
                    return false;
            }

            // The flag is set before the callback is sent, so a second call made during the
            // callback is refused.
            this.isSkillUseRequested = true;

            if (CallbackUseSkill != null) {
                // A missing target is sent as user ID 0. The skill must not be null here, because
                // its ID is read.
                CallbackUseSkill(target != null ? target.Model.Param.UserID : 0, skill.Model.Data.id);
            }
            return true;
        }

        public bool SendUseSkill(int skillID, BattleCharacter target) {
            // Resolves the ID through GetSkill, so it also reaches the continue, revive, escape
            // and passive skills. An unknown ID returns false with no request sent.
            BattleSkill skill = this.GetSkill(skillID);
            if (skill == null)
                return false;
            return this.SendUseSkill(skill, target);
        }

        public void RecvUseSkill(BattleSkill skill, bool isSuccess) {
            // The pending flag is cleared on failure as well, so another request can be sent.
            this.isSkillUseRequested = false;

            if (!isSuccess)
                return;

            // Trigger is evaluated first, so the normal attack's timers start too. Only a
            // non-attack skill uses up command stock and becomes UsingSkill.
            if (skill.Trigger() && skill != this.AttackSkill) {
                // 通常攻撃以外は消費
                Model.CommandStock--;
                this.UsingSkill = skill;
            }
        }

        public void RecvCastSkill(BattleSkill skill) {
            // Only the skill currently in use is released. A cast of any other skill leaves
            // UsingSkill unchanged.
            if (skill == this.UsingSkill) {
                this.UsingSkill = null;
            }
        }

        public void CancelSkill(bool resetCoolTime = false) {
            // The cancel event is sent before UsingSkill is cleared, so the handler receives the
            // cancelled skill, or null, with the reset flag as its argument.
            SendEvent(this.UsingSkill, CharacterEvent.OnCommandCancel, resetCoolTime);

            if (this.UsingSkill != null) {
                this.UsingSkill.Cancel(resetCoolTime);
                this.UsingSkill = null;
            }
        }

        public BattleSkill GetSkill(int skillID) {
            // The search order is attack, continue, revive, escape, then slot skills and then
            // passives. If two skills share an ID, the first one found in that order is returned.
            if (this.AttackSkill != null && this.AttackSkill.Model.Data.id == skillID)
                return this.AttackSkill;
            if (this.continueSkill != null && this.continueSkill.Model.Data.id == skillID)
                return this.continueSkill;
            if (this.reviveItemSkill != null && this.reviveItemSkill.Model.Data.id == skillID)
                return this.reviveItemSkill;
            if (this.raidBossEscapeSkill != null && this.raidBossEscapeSkill.Model.Data.id == skillID)
                return this.raidBossEscapeSkill;

            var skill_ = this.SkillList.Find(s => s != null && s.Model.Data.id == skillID);
            if (skill_ != null)
                return skill_;
            return this.PassiveSkillList.Find(s => s != null && s.Model.Data.id == skillID);
        }
        
        /// <summary>
        /// エネミーキャラクター(自分から見て)
        /// </summary>
        /// <param name="target"></param>
        public void SetTargetingCharacter(BattleCharacter target) {
            // The previous target's cursor is hidden before the target changes. A null target
            // therefore only hides the old cursor and sends OnTargetChange with null.
            if (this.TargetingCharacter != null)
                this.TargetingCharacter.SendEvent(null, CharacterEvent.OnTargetCursorVisible, false);

            this.TargetingCharacter = target;

            this.SendEvent(null, CharacterEvent.OnTargetChange, this.TargetingCharacter);

            if (this.TargetingCharacter != null)
                this.TargetingCharacter.SendEvent(null, CharacterEvent.OnTargetCursorVisible, true);
        }

        /// <summary>
        /// 自分が選択しているキャラを検証して、死んでいたら再設定します
        /// </summary>
        /// <param name="characters"></param>
        public void CheckTargetAiming(List<BattleCharacter> characters) {
            //選択キャラがいなくなったら選び直し
            //※ここでは一番最初の敵を選択しています
            if (this.TargetingCharacter == null || this.TargetingCharacter.Model.IsDead()) {
                // Picks the first living enemy in list order. If there is none, the target becomes
                // null.
                BattleCharacter select = null;
                foreach (BattleCharacter chara in characters) {
                    if (chara.Model.IsDead() == false && this.Model.IsEnemy(chara.Model)) {
                        select = chara;
                        break;
                    }
                }
                this.SetTargetingCharacter(select);
            }
        }

        /// <summary>
        /// 味方キャラクター(自分から見て)
        /// </summary>
        /// <param name="target"></param>
        public void SetAllyCharacter(BattleCharacter target) {
            // Enemies are ignored with no event sent. A null target clears the ally selection.
            if (target != null && Model.IsEnemy(target.Model)) {
                return;
            }
            if (this.TargetingAllyCharacter != null)
                this.TargetingAllyCharacter.SendEvent(null, CharacterEvent.OnTargetCursorVisible, false);

            this.TargetingAllyCharacter = target;
            if (this.TargetingAllyCharacter != null)
                this.TargetingAllyCharacter.SendEvent(null, CharacterEvent.OnTargetCursorVisible, true);
        }

        /// <summary>
        /// HPを変更します
        /// </summary>
        public bool ChangeHP(int newHp, long ticks, int index = 0) {
            // Updates older than the last accepted HP change return false and leave HP untouched.
            if (!UpdateTicks("param.Hp", ticks, index)) {
                return false;
            }
            Model.Param.Hp = newHp;
            return true;
        }

        /// <summary>
        /// MPを変更します
        /// </summary>
        public bool ChangeMP(int newMp, long ticks, int index = 0) {
            // Uses the same ordering rule as ChangeHP, but under a separate key.
            if (!UpdateTicks("param.Mp", ticks, index)) {
                return false;
            }
            Model.Param.Mp = newMp;
            return true;
        }

        /// <summary>
        /// 状態異常を更新(付与・削除）
        /// </summary>
        /// <param name="sourceUserID"></param>
        /// <param name="statusType"></param>
        /// <param name="ticks"></param>
        /// <param name="isRemove"></param>
        /// <param name="value"></param>
        /// <param name="resultValue"></param>
        /// <param name="timeLimit"></param>
        /// <param name="index"></param>
        public void ChangeStatus(int sourceUserID, StatusType statusType, int groupId, long ticks, bool isRemove, int value, int resultValue, float timeLimit, BattleSkill skill, int index = 0, int SubDualAttackSkillID = 0) {
            // There is one ordering key for each pair of status type and group ID. A ticks value
            // of 0 skips the check and is not recorded.
            string key = string.Format("status.{0}.{1}", statusType, groupId);
            if (ticks != 0 && !UpdateTicks(key, ticks, index)) {
                return;
            }

            if (isRemove) {
                // Ordinary statuses are removed by type. SkillRelease and Custom are removed by
                // group ID.
                if (statusType != StatusType.Custom && statusType != StatusType.SkillRelease) {
                    var removeAbility = this.AbilityCollection.RemoveAbility(statusType);
                    // The removal event is sent only when an ability was actually removed.
                    if (removeAbility != null) {
                        // 状態異常解除
                        this.SendEvent(null, CharacterEvent.OnRemoveStatus, new StatusParam(sourceUserID, Ability.Create(statusType, value, null), resultValue, timeLimit));
                    }
                }
                else if (statusType == StatusType.SkillRelease) {   // スキル解放
                    var removeAbility = this.AbilityCollection.RemoveSkillReleaseAbility(groupId);
                    this.SendEvent(null, CharacterEvent.OnRemoveStatus, new StatusParam(sourceUserID, removeAbility, resultValue, timeLimit));
                    // 閉じたスキルを使用不可にする
                    this.ExecuteReleaseSkill(groupId, false);
                }
                else {
                    // 一時効果解除
                    var removeAbility = this.AbilityCollection.RemoveGroup(groupId, StatusType.Custom);
                    this.SendEvent(null, CharacterEvent.OnRemoveStatus, new StatusParam(sourceUserID, removeAbility, resultValue, timeLimit));
                }

            }
            else {
                // Ordinary statuses are added with resultValue as a fixed value. Custom and
                // SkillRelease need the causing skill and do nothing when skill is null.
                if (statusType != StatusType.Custom && statusType != StatusType.SkillRelease) {
                    this.AbilityCollection.AddFixedValueAbility(statusType, null, resultValue);
                    // 状態異常付与
                    this.SendEvent(null, CharacterEvent.OnStatus, new StatusParam(sourceUserID, Ability.Create(statusType, value, null), resultValue, timeLimit));
                }
                else if (skill != null) {
                    // The source character must be found by its user ID, because its skill modules
                    // are read next.
                    var character = Room.Instance.FindFromUserID(sourceUserID);

                    // 特殊スキル効果取得（自分のスキルとONされた特殊スキル）
                    var skillmodule = character.GetSkillModuleList(skill);

                    // 解放効果
                    if (statusType == StatusType.SkillRelease) {
                        // スキル解放
                        var targetSksill = skillmodule.ToArray().FirstOrDefault(a => a != null && a.SkillRelease != null && a.SkillRelease.targetSkillId == groupId);
                        if (targetSksill != null) {
                            var releaseAbility = (SkillReleaseAbility)this.AbilityCollection.AddSkillReleaseAbility(null, targetSksill.SkillRelease, skill.Model.Data.id);
                            this.SendEvent(null, CharacterEvent.OnStatus, new StatusParam(sourceUserID, releaseAbility, resultValue, timeLimit));
                            // 開いたスキルを使用可能にする
                            if (releaseAbility.CanOpen)
                                this.ExecuteReleaseSkill(releaseAbility.TargetSkillId, true);
                        }
                    }
                    else {
                        // 一時効果付与
                        bool isSkillCustomBuff = false;
                        // Every module whose buff matches the group is applied, not just the first
                        // one.
                        foreach (var module in skillmodule) {
                            if (module.CustomBuff.IsEmpty == false && module.CustomBuff.GroupId == groupId) {
                                this.AbilityCollection.AddCustomAbility(module.CustomBuff, null, 1);
                                this.SendEvent(null, CharacterEvent.OnStatus, new StatusParam(sourceUserID, module.CustomBuff, resultValue, timeLimit));
                                isSkillCustomBuff = true;
                            }
                        }

                        // 主スキルに一時効果がなければサブスキルをチェック
                        if (!isSkillCustomBuff && character.Model.Param.SubDualAttackSkill != null && SubDualAttackSkillID > 0) {
                            var subskill = new BattleSkill(character.Model.Param.SubDualAttackSkill, -2);
                            if (skill.TargetCharacter != null) {
                                subskill.TargetCharacter = skill.TargetCharacter;
                            }
                            var skillmodule_sub = character.GetSkillModuleList(subskill);
                            foreach (var module in skillmodule_sub) {
                                if (module.CustomBuff.IsEmpty == false && module.CustomBuff.GroupId == groupId) {
                                    this.AbilityCollection.AddCustomAbility(module.CustomBuff, null, 1);
                                    this.SendEvent(null, CharacterEvent.OnStatus, new StatusParam(sourceUserID, module.CustomBuff, resultValue, timeLimit));
                                }
                            }
                        }
                    }
                }

                //死んだら
                if (statusType == StatusType.Death) {
                    // ticks + 1 makes sure the zero HP is accepted. For example, after HP was set
                    // at tick 100 with index 5, a call at tick 100 with index 0 would be rejected,
                    // but tick 101 passes.
                    this.ChangeHP(0, ticks + 1);
                    this.SendEvent(null, CharacterEvent.OnDead);
                }
            }

            // Runs after every accepted change. A stale update returns earlier and skips it.
            Model.CalculateStatusCastTime();
        }

        /// <summary>
        /// スキルモジュールリストを取得する
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        List<SkillModule> GetSkillModuleList(BattleSkill skill) {
            // Applies any skill-change boost registered for this skill ID to the skill's module
            // list.
            var boost = Model.Param.SkillChangeBoosts;
            var current = boost.Get(skill.Model.Data.id);
            return boost.GetSkillModuleListReflectSkillChange(skill.Model.Data.module.ToList(), current);
        }
        
        /// <summary>
        /// ステージ効果以外の状態異常を解除する
        /// </summary>
        public void ClearStatus(int sourceUserID, long ticks) {
            // The loop runs from the end so that removals made by ChangeStatus cannot shift
            // entries that have not been visited yet. Stage effects are kept.
            for (int i = AbilityCollection.AbilityList.Count - 1; i >= 0; i--) {
                Ability ability = AbilityCollection.AbilityList[i];
                //ステージ効果は消さないものとする
                if (ability.IsStage)
                    continue;
                //状態異常解除通知
                this.ChangeStatus(sourceUserID, ability.Status, ability.GroupId, ticks, true, 0, 0, 0f, null);
            }
        }

        /// <summary>
        /// ステージ効果以外のよくない状態異常を解除する
        /// </summary>
        public void RemoveAllBadStatus(int sourceUserID, long ticks) {
            // Only abilities that are neither neutral, good nor stage effects are removed. Null
            // entries are skipped.
            for (int i = AbilityCollection.AbilityList.Count - 1; i >= 0; i--) {
                Ability ability = AbilityCollection.AbilityList[i];
                //ステージ効果は消さないものとする
                if (ability != null && !ability.IsNeutral && !ability.isGood && !ability.IsStage) {
                    this.ChangeStatus(sourceUserID, ability.Status, ability.GroupId, ticks, true, 0, 0, 0f, null);
                }
            }
        }

        /// <summary>
        /// 存在確認用（ティック順番保証処理）
        /// </summary>
        Dictionary<string, long> dictUpdateTicks = new Dictionary<string, long>();
        /// <summary>
        /// 存在確認用（ティック順番保証処理）
        /// ※ index を使うときだけ使ってください
        /// </summary>
        Dictionary<string, int> dictUpdateTicksIndex = new Dictionary<string, int>();
        /// <summary>
        /// ティックの更新チェック
        /// </summary>
        /// <returns>忘却データならfalse</returns>
        bool UpdateTicks(string key, long ticks, int index) {
            // Ordering is compared only once both the tick and the index are recorded for the key.
            // For example, with tick 100 and index 2 stored, tick 99 is rejected, tick 100 with
            // index 1 is rejected, and tick 100 with index 2 or tick 101 is accepted.
            if (dictUpdateTicks.ContainsKey(key) && dictUpdateTicksIndex.ContainsKey(key)) {
                //古いデータは反映しない
                if (ticks < dictUpdateTicks[key]) {
                    return false;
                }
                if (ticks == dictUpdateTicks[key] && index < dictUpdateTicksIndex[key]) {
                    return false;
                }
            }
            // An accepted update records both values together, so the two dictionaries stay in
            // step for every key.
            dictUpdateTicks[key] = ticks;
            dictUpdateTicksIndex[key] = index;
            return true;
        }

        /// <summary>
        /// スキル解放時に対象スキルを使用可能/不可にする
        /// </summary>
        /// <param name="skillId"></param>
        /// <param name="isRelease"></param>
        private void ExecuteReleaseSkill(int skillId, bool isRelease) {
            // 解放するスキル情報
            var targetSkill = this.SkillList.FirstOrDefault(a => a != null && a.Model.Data.id == skillId && !a.Model.Data.IsOpen);
            // Only a slot skill that is not already open triggers OnSkillRelease. Unknown IDs do
            // nothing.
            if (targetSkill == null)
                return;

            if (this.OnSkillRelease != null)
                this.OnSkillRelease(skillId, isRelease);
        }
        public Action<int, bool> OnSkillRelease;

        /// <summary>
        /// スキルトークンを除去(個数指定)
        /// </summary>
        public bool RemoveSkillTokens(List<int> targetIndexs, long ticks, int index = 0) {
            // Always returns true, even when some removals were rejected as stale.
            foreach (int targetIndex in targetIndexs) {
                RemoveSkillToken(targetIndex, ticks, index);
            }
            return true;
        }

        /// <summary>
        /// スキルトークンを除去
        /// </summary>
        public bool RemoveSkillToken(int targetIndex, long ticks, int index = 0) {
            // All removals share one key, so a batch sent with the same tick and index passes each
            // time, because equal values are not rejected.
            if (!UpdateTicks("skilltoken.remove", ticks, index)) {
                return false;
            }
            Model.SkillTokens.Remove(targetIndex);
            this.SendEvent(null, CharacterEvent.OnRemoveSkillToken, targetIndex);
            return true;
        }

        /// <summary>
        /// スキルトークンを追加
        /// </summary>
        public bool AddSkillToken(int targetIndex, float timeLimit, long ticks, int index = 0) {
            if (!UpdateTicks("skilltoken.add", ticks, index)) {
                return false;
            }
            // A new token is stored under the given index with its time limit, and the view is
            // told the index.
            SkillTokenParam item = new SkillTokenParam(timeLimit);
            Model.SkillTokens.Add(targetIndex, item);
            this.SendEvent(null, CharacterEvent.OnGenerateSkillToken, targetIndex);
            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Update(float deltaTime) {
            // Model.Update returns the plasma that expired during this step, and each one is
            // reported below.
            var deadPlalsmaList = Model.Update(deltaTime);
            // チュートリアル中はプラズマの期限を経過時間分延ばす
            if (TutorialManager.Instance.BattleTutorialEnabled) {
                foreach (var plasma in Model.PlasmaList) {
                    plasma.TimeLimit += deltaTime;
                }
            }
            foreach (var plasma in deadPlalsmaList) {
                this.SendEvent(null, CharacterEvent.OnPlasmaDead, plasma);
            }

            // A token that crosses a threshold is reported as its index and its view scale in
            // hundredths. For example, a scale of 1.25 is sent as 125.
            Model.SkillTokens.Update(deltaTime, (index, skillToken, viewConfig) => {
                int[] array = new int[] {
                    index,
                    (int)(viewConfig.scale * 100.0f),
                };
                this.SendEvent(null, CharacterEvent.OnExceedThresholdSkillToken, array);
            });

            // The change callbacks fire at most once per frame and compare against the snapshot
            // instead of watching every change.
            if (this.oldMp != Model.Param.Mp) {
                if (OnChangeMP != null)
                    this.OnChangeMP(this);
                this.oldMp = Model.Param.Mp;
            }

            if (this.oldSkillTokenCount != Model.SkillTokens.Count) {
                if (OnChangeSkillTokenCount != null)
                    this.OnChangeSkillTokenCount(this);
                this.oldSkillTokenCount = Model.SkillTokens.Count;
            }

            // The counters advance only while the character is not acting. The auto-attack counter
            // resets to 0 at the interval and drops the remainder; for example, with an interval
            // of 3, 2.9 + 0.2 becomes 0.
            if (!Model.IsAction()) {
                //通常攻撃の計算
                if (this.AbilityCollection.IsStopAutoAttackCounter() == false)
                    Model.AutoAttackCounter += deltaTime;

                Model.AbilitySlipCounter += deltaTime;

                if (Model.AutoAttackCounter >= Model.AutoAttackInterval)
                    Model.AutoAttackCounter = 0;
            }

            // Only slot skills have their timers counted down here. Placeholders are skipped.
            foreach (var skill in SkillList) {
                if (skill == null)
                    continue;
                skill.Update(deltaTime);
            }
        }
    }
}
