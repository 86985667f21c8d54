/*
 * Shows one monster in a quest battle and keeps its on-screen state in step with battle events.
 * Initialize creates two status panels, an enemy panel and a detail panel shown while pressed,
 * then loads the model asynchronously; the load callback builds the avatar and either hides a dead
 * monster or shows its health. Event handlers for damage, healing, status, death, revival, escape
 * and hate play voices and motions and push the same numbers to both panels, and to the raid boss
 * panel when IsRaidBoss. Update moves the panels to follow the model each frame. isDead and
 * reviveCount decide whether a death runs again and whether it drops loot, and two flags together
 * gate placing the detail panel.
 */
using System.Collections;
using Sy;
using Sy.Util;
using App;
using App.Util;
using App.Model.Master;
using App.View.Actor;
using App.View.Common;
using App.View.Battle;
using App.View.Skill;
using App.Controller.Quest;
using BattleServer.Shared.Model;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleClient.Logic;
using UnityEngine;
using Feature = App.Model.Master.Feature;
using BattleServer.Shared.Message;

namespace App.View.Quest
{
    /// <summary>
    /// Battle event handlers receive their payload as an untyped object and cast it to the type
    /// each event carries.
    /// </summary>
    public class QuestProcessMonsterView : QuestProcessViewBase
    {
        // SerializeField
        [SerializeField]
        Object[] shadows = null;
        [SerializeField]
        Transform lookAtPosition = null;
        [HideInInspector]
        public ActorMonster actor = null;
        [HideInInspector]
        public int DropEp = 0;
        [HideInInspector]
        public bool IsBoss = false;
        [HideInInspector]
        public bool IsRaidBoss = false;       
        [SerializeField]
        GameObject enemyStatusPrefab = null;
        [SerializeField]
        GameObject monsterStatusPrefab = null;

         //NonSerialized
        EnemyStatusView enemyStatusView = null;
        /// <summary>
        /// Incremented on each revive; drops spawn only while it is zero, so a monster that was
        /// revived drops nothing on later deaths.
        /// </summary>
        int reviveCount = 0;
        MonsterStatusView monsterStatusView = null;
        /// <summary>
        /// Set by the ShowStatus coroutine after its delay and cleared by HideStatus.
        /// </summary>
        bool isSetupMonsterStatusView = false;
        /// <summary>
        /// Set on press and cleared on release, and also by Update after one placement, so the
        /// detail panel is positioned once per press and then stays put.
        /// </summary>
        bool canLockMonsterStatusView = false;
        /// <summary>
        /// Stops OnDead from running twice for one death; Initialize and OnRevive clear it.
        /// </summary>
        bool isDead = false;
        bool lockStatusPosition = false;   //ステータスをロックする際のフラグ、ロックしている場合はfalseに
        /// <summary>
        /// The 'as' cast yields null when the parameter is not a monster parameter, and every
        /// member that reads monsterParam would then throw.
        /// </summary>
        BattleServer.Shared.Model.MonsterParameter monsterParam { get { return character.Model.Param as BattleServer.Shared.Model.MonsterParameter; } }  //ステータスのロックのため独自で定義
        /// <summary>
        /// Added to the enemy panel position every frame; BuildAvatar replaces the default with the
        /// monster's own three-value name offset.
        /// </summary>
        Vector3 vectorNameOffset = new Vector3(0f, 60f);
        /// <summary>
        /// Shifts the detail panel 160 units left of the spine center.
        /// </summary>
        Vector3 vectorMonsterStatusOffset = new Vector3(-160f, 0f);

        // Property
        override public Color HealthColor { get { return enemyStatusView.HealthColor; } }
        bool CanMonsterStatusView { get { return isSetupMonsterStatusView && canLockMonsterStatusView; } }

        #region Public function

        /// <summary>
        /// Panels are built synchronously, but the avatar and motions arrive through two nested
        /// callbacks, so health is shown only once both have finished.
        /// </summary>
        override public void Initialize(BattleCharacter aCharacter, string appearMotionId = null)
        {
            base.Initialize(aCharacter, appearMotionId);

            // A null character hides this object and the actor and skips panel creation and
            // loading.
            if (aCharacter == null)
            {
                actor.gameObject.SetActive(false);
                gameObject.SetActive(false);
                return;
            }

            // 表示
            Monster monster = monsterParam.monster;
            string path = monster.GetResourcePath();
            string filename = monster.GetResourceFileName();

            // Created before loading so that handlers firing during the load still have a panel;
            // it stays hidden until motions load for a living monster.
            enemyStatusView = CreateEnemyStatusView();
            enemyStatusView.Hide();

            CreateMonsterStatusView();
            isDead = false;

			SyResourcesSlot.Instance.MonsterModel.Request( monster.GetResourcePath(), false );
            SyResources.LoadRequest(
                path,
                (h) =>
                {
                    // The load may finish after this object is destroyed; Unity's overloaded
                    // equality reports a destroyed object as null, which skips the build.
                    if (this.gameObject != null)
                    {
                        BuildAvatar(h.GetObject<GameObject>(filename));
                        gameObject.SetActive(true);
						
						actor.IsBigModel = monster.IsBig;
                        // アクター用モーション読み込み
                        actor.LoadMotionAndSettings(monster.species, () =>
                        {
                            // A monster already dead at load time gets no collider and no visible
                            // actor, and its panel stays hidden.
                            if (aCharacter.Model.IsDead() == true)
                            {
                                Collider col = GetComponent<Collider>();
                                if (col != null)
                                {
                                    GetComponent<Collider>().enabled = false;
                                }
                                actor.gameObject.SetActive(false);
                            }
                            else
                            {

                                // A caller-supplied appear motion replaces the default "appear"
                                // entry and starts the actor in the event-appear action.
                                if (appearMotionId != null)
                                {
                                    actor.OverrideMotion("appear", appearMotionId);                   //出現モーションをデフォルトで初期化                                
                                    actor.SetInitialActionType(ActorCommon.ActionType.EventAppear);   //初期値をセット
                                }

                                if (monster.appear != null)
                                {
                                    actor.SetAppearEffect(monster.appear.effect);  //モンスターの出現エフェクトを
                                }
                                enemyStatusView.ChangeHealth(aCharacter.Model.Param.Hp);
                                enemyStatusView.Show();

                                // The detail panel receives the health value as well but stays
                                // inactive until pressed.
                                monsterStatusView.ChangeHealth(aCharacter.Model.Param.Hp);

                                if (IsRaidBoss && QuestProcessWrap.RaidBossStatus != null)
                                {
                                    QuestProcessWrap.RaidBossStatus.ChangeHealth(aCharacter.Model.Param.Hp);
                                    QuestProcessWrap.RaidBossStatus.gameObject.SetActive(true);
                                }
                            }
                        });
                    }
                });
        }

        public void SetBasePosition(Vector3 localPosition, Transform lookPosition)
        {
            lookAtPosition = lookPosition;
            transform.localPosition = localPosition;

            if (lookAtPosition != null)
            {
                var target = lookAtPosition.position;
                // The target is flattened to this object's height, so LookAt turns the monster
                // only around the vertical axis and keeps it level.
                target.y = this.gameObject.transform.position.y;
                this.gameObject.transform.LookAt(target);
            }
        }

        GameObject BuildAvatar(Object prefab)
        {
            // The model is added as a child of this object; GetAvatar later returns this child
            // through the actor.
            GameObject avatar = UnityUtil.AddChild(this.gameObject, prefab as GameObject);
            actor = avatar.AddComponent<ActorMonster>();
            actor.SetModelScale(character.Model.Param.GetScale());

            // Expects the prefab's first child to hold a "root/scale/center" node; without it the
            // actor keeps its default center.
            Transform modelCenter = (Transform)avatar.transform.GetChild(0).Find("root/scale/center");
            if (modelCenter != null)
            {
                actor.CenterNode = modelCenter;
            }

            // The avatar takes this object's layer so that it renders and is hit-tested together
            // with it.
            UnityUtil.ChangeLayersRecursively(avatar.transform, this.gameObject.layer);
            avatar.SetActive(true);

            // Without a location component no shadow, head-top or spine-center node is set, and
            // Update then never places the detail panel.
            CharacterEffectLocation loc = GetAvatar().GetComponent<CharacterEffectLocation>();
            if (loc != null)
            {
                GameObject nodeShadow = loc.GetLocation(LocationType.shadow);

                transformHeadTop = loc.GetLocation(LocationType.effect_head_top).transform;
                transformSpineCenter = loc.GetLocation(LocationType.effect_spine_center).transform;
                AddShadow(nodeShadow);

				AvatarCache.Instance.AttachParts(this.monsterParam.GetMonsterData(), this.gameObject);
            }
	        // Expects at least three name offset values, used as x, y and z.
	        vectorNameOffset = new Vector3(monsterParam.monster.name_offset[0], monsterParam.monster.name_offset[1], monsterParam.monster.name_offset[2]);
            return avatar;
        }

        void AddShadow(GameObject nodeShadow)
        {
            // The size value is the index into shadows, so it must be below the array length.
            int idx = character.Model.Param.GetSize();
            if (nodeShadow != null && shadows[idx] != null)
            {
                UnityUtil.AddChild(nodeShadow, shadows[idx] as GameObject);
            }
        }

        public void Shake()
        {
            // Shaking runs only when the player-damage shake option is enabled in the battle
            // config.
            if (BattleConfigModel.isPlayerDamageAvatarShake)
            {
                CoroutineWrapper.BeginCoroutine(this.ShakeAvatar(0.5f, 0.2f), this);
            }
        }

        override public void OnDestroy()
        {
            // Both panels were cloned through QuestProcessWrap, so they are destroyed explicitly
            // here along with the avatar.
            if (this.enemyStatusView != null)
            {
                Destroy(this.enemyStatusView.gameObject);
            }
            if (this.monsterStatusView != null)
            {
                Destroy(this.monsterStatusView.gameObject);
            }
            if (GetAvatar() != null)
            {
                Destroy(GetAvatar());
            }

            base.OnDestroy();
        }

        /// <summary>
        /// 敵ステータス型の作成
        /// </summary>
        /// <returns></returns>
        EnemyStatusView CreateEnemyStatusView()
        {
            var baseObject = QuestProcessWrap.CloneEnemyStatus(this.transform.position, enemyStatusPrefab);

            var view = baseObject.GetComponentInChildren<EnemyStatusView>();

            // Stand positions count from zero and the panel number from one, so stand position 0
            // is shown as target 1.
            int targetNo = this.character.Model.StandPosition + 1;
            string name = monsterParam.Name;
            view.Setup(name, targetNo, monsterParam.MaxHp, monsterParam.monster.strength);

            // The shared raid boss panel is set up from this monster's max and current health when
            // it exists.
            if (IsRaidBoss && QuestProcessWrap.RaidBossStatus != null)
            {
                QuestProcessWrap.RaidBossStatus.Setup(monsterParam.monster, monsterParam.MaxHp, character.Model.Param.Hp);
            }

            return view;
        }

        void CreateMonsterStatusView()
        {
            // Cloned the same way as the enemy panel, but the component is taken from the clone's
            // root, not from its children.
            var baseObject = QuestProcessWrap.CloneEnemyStatus(this.transform.position, monsterStatusPrefab);

            monsterStatusView = baseObject.GetComponent<MonsterStatusView>();
            monsterStatusView.Setup(monsterParam.monster, monsterParam.MaxHp);
            monsterStatusView.gameObject.SetActive(false);  //最初は無効
        }
        #endregion

        /// <summary>
        /// ステータス表示
        /// </summary>
        /// <param name="delay"></param>
        public void ShowStatus(float delay = 0)
        {
            // A positive delay activates the enemy panel through a coroutine; otherwise it appears
            // at once.
            if (delay > 0)
            {
                CoroutineWrapper.BeginCoroutine(DelayAndActivate(delay, enemyStatusView.gameObject, true)); //モンスター個別
            }
            else
            {
                enemyStatusView.gameObject.SetActive(true);
            }

            // The detail panel flag is always set through the coroutine, so the panel can be
            // positioned only after the delay has passed.
            CoroutineWrapper.BeginCoroutine(DelayAndSetupMonsterStatusView(delay, true), this); //長押し表示用
        }

        /// <summary>
        /// ステータス非表示
        /// </summary>
        public void HideStatus()
        {
            // Clearing the flag stops Update from placing the detail panel; the detail panel's own
            // active state is left unchanged.
            enemyStatusView.gameObject.SetActive(false);
            isSetupMonsterStatusView = false;
        }

        public override void AddActionMessage(string text, float showSec, BalloonSourceType type, int priority, BalloonSubType subType = BalloonSubType.Normal)
        {
            enemyStatusView.AddActionMessage(text, showSec, type, priority, subType);
        }

        override public void AddChatMessage(string text, float time = 4f)
        {
            enemyStatusView.AddChatMessage(text, time);
        }

        override protected void Update()
        {
            base.Update();

            if (enemyStatusView != null)
            {
				// While this flag is false the enemy panel follows the head top every frame, then
				// the name offset is added.
				if (!lockStatusPosition)
				{
                	Transform trans = QuestProcessWrap.RepositionEnemyStatus(this.headTopPosition, enemyStatusView.gameObject);
					trans.localPosition += vectorNameOffset;
				}
                if (cursor != null)
                {
                    // The target cursor shows only when the enemy panel is active and the target
                    // cursor is meant to be visible.
                    cursor.gameObject.SetActive(enemyStatusView.gameObject.activeSelf == true && isVisibleTargerCursor == true);
                }
            }

            // Places the detail panel at the spine center, then clears canLockMonsterStatusView so
            // placement happens once per press.
            if (CanMonsterStatusView && monsterStatusView != null && transformSpineCenter != null)
            {
                Transform trans = QuestProcessWrap.RepositionEnemyStatus(this.transformSpineCenter.position, this.monsterStatusView.gameObject);
                trans.localPosition += vectorMonsterStatusOffset;
                canLockMonsterStatusView = false;
            }

            // Writes parameter text to the panel only when monster debug display is on.
            ShowHpMpStatus();
        }

        /// <summary>
        /// 遅延表示
        /// </summary>
        /// <param name="delay"></param>
        /// <param name="obj"></param>
        /// <param name="isActive"></param>
        /// <returns></returns>
        private IEnumerator DelayAndActivate(float delay, GameObject obj, bool isActive)
        {
            yield return new WaitForSeconds(delay);
            if (obj != null)
            {
                obj.SetActive(isActive);
            }
        }

        private IEnumerator DelayAndSetupMonsterStatusView(float delay, bool isActive)
        {
            yield return new WaitForSeconds(delay);
            isSetupMonsterStatusView = isActive;
        }

        /// <summary>
        /// Only positive amounts play hit voices and effects; amounts of zero or less play a
        /// separate voice. Every case still passes the amount to the panels and shows a damage
        /// number.
        /// </summary>
        public void OnDamage(BattleSkill aSkill, object aArg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}
            BattleDamageParam damage = aArg as BattleDamageParam;

            // ダメージ情報を更新
            if (damage.amount > 0)
            {
                // Both miss types count as positive-amount events here, with their own voice and
                // system sound and no critical handling.
                if (damage.type == DamageCommandType.MissOwner || damage.type == DamageCommandType.MissOther)
                {
                    this.PlayCV("0250");
                    SyAudio.PlaySystemSE("sys_up");
                }
                else
                {
                    // クリティカルの時の声を変更
                    if (damage.critical)
                    {
                        this.PlayCV("0070", "0080");
                    }
                    else
                    {
                        this.PlayCV("0050", "0060");
                    }

                    if (damage.critical == true)
                    {
                        QuestProcessWrap.CriticalCameraShake();
                    }
                    // Damage over time also plays a slash hit sound.
                    if (damage.type == DamageCommandType.DamageOfTime)
                    {
                        SyAudio.PlaySE("se_01_hit_slash");
                    }
                }
                if (character.AbilityCollection.GetAbility(StatusType.Stone) == null)
                {
                    // 石化でなく強制移動中でもなく技待ちでもない場合はダメージモーションを実行
                    if (!character.IsMoving && !character.IsActionWait)
                    {
                        // effectDamageを超えたらダメージモーション実行
                        MonsterParameter param = character.Model.Param as MonsterParameter;
                        // The damage motion needs an amount at least equal to the monster's
                        // effectDamage: with effectDamage 100, a hit of 100 plays it and a hit of
                        // 99 does not.
                        if (param.monster.effectDamage <= damage.amount)
                        {
                            this.actor.ChangeAction((int)ActorMonster.ActionType.Damage);
                        }
                    }
                }
                // Reached for every positive amount, misses included.
                Shake();
            }
            else
            {
                PlayCV("0260");
            }

            enemyStatusView.DamageHealth(damage.amount);
            // The detail panel is updated even while hidden, so it shows current health when next
            // pressed.
            monsterStatusView.DamageHealth(damage.amount);
            if (IsRaidBoss && QuestProcessWrap.RaidBossStatus != null)
            {
                QuestProcessWrap.RaidBossStatus.DamageHealth(damage.amount);
            }

            Vector3 position = GetEffectPosition(LocationType.effect_spine);
            QuestProcessWrap.CreateDamageNumber(damage, position);
        }

        public void OnHeal(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}
            BattleDamageParam damage = arg as BattleDamageParam;
            // ダメージ情報を更新
            Vector3 position = GetEffectPosition(LocationType.effect_spine);
            // The number shows before the panels add the healed amount.
            QuestProcessWrap.CreateDamageNumber(damage, position);

            // UI更新
            enemyStatusView.HealHealth(damage.amount);
            monsterStatusView.HealHealth(damage.amount);
            if (IsRaidBoss && QuestProcessWrap.RaidBossStatus != null)
            {
                QuestProcessWrap.RaidBossStatus.HealHealth(damage.amount);
            }
        }

        public void OnDamageMP(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}
            // MP changes show only a floating number; no panel is updated.
            Vector3 position = GetEffectPosition(LocationType.effect_spine);
            QuestProcessWrap.CreateDamageNumber(arg as BattleDamageParam, position);
        }

        public void OnHealMP(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}
            Vector3 position = GetEffectPosition(LocationType.effect_spine);
            QuestProcessWrap.CreateDamageNumber(arg as BattleDamageParam, position);
        }

        public override void OnDead(BattleSkill skill, object arg)
        {
			// The isDead guard makes repeated death events for the same death do nothing.
			if (gameObject == null || character == null || this.isDead)
			{
				return;
			}
            isDead = true;
            base.OnDead(skill, arg);

            //ActionWaitEffectがあれば削除
            DestroyActionWaitEffect();

            // A no-disappear death type and any race with the Odin bit both keep the monster
            // standing; other monsters fall with the large or normal down motion.
            if (character.Model.Param.DeadType == MonsterDeadType.NoDisappear)
            {
                actor.ChangeAction(ActorMonster.ActionType.IdleNoDisappear);
            }
            else if ((character.Model.Param.Race & RaceType.Odin) == RaceType.None)
            {
                if (IsBoss && monsterParam.monster.strength > 0)
                {
                    actor.ChangeAction(ActorMonster.ActionType.DownBig);
                }
                else
                {
                    actor.ChangeAction(ActorMonster.ActionType.Down);
                }
            }
            else
            {
                actor.ChangeAction(ActorMonster.ActionType.IdleNoDisappear);
            }

            PlayCV("0150");

            // Loot drops only on a death before any revive.
            if (reviveCount == 0)
            {
                CoroutineWrapper.BeginCoroutine(DropObjects(), this);
            }
            // Turning off the collider keeps the dead monster from being picked as a target.
            GetComponent<Collider>().enabled = false;
            enemyStatusView.Hide();
        }

        public override void OnRevive(BattleSkill skill, object arg)
        {
            // Clearing isDead lets a later OnDead run again; the raised reviveCount stops it from
            // dropping loot.
            this.isDead = false;
            // 蘇生回数をインクリメント
            reviveCount++;

            //vanishイベントされた時にIdleに戻す
            actor.ChangeAction((int)ActorMonster.ActionType.Idle);

            this.actor.gameObject.SetActive(true);
            this.gameObject.SetActive(true);
            GetComponent<Collider>().enabled = true;
            enemyStatusView.Show();
            // Both panels receive the current health through their heal call.
            enemyStatusView.HealHealth(character.Model.Param.Hp);
            monsterStatusView.HealHealth(character.Model.Param.Hp);

            base.OnRevive(skill, arg);
        }

        public void OnRemoveStatus(BattleSkill skill, object arg)
        {
			if (this.gameObject == null || this.character == null || this.actor == null)
			{
				return;
			}

			StatusParam statusParam = (StatusParam)arg;
            // Events without an ability are ignored; after removal, the weakness display is
            // recomputed from the remaining abilities.
            if (statusParam.ability != null)
            {
                //状態異常のみに限定
                this.enemyStatusView.RemoveStatus(statusParam.ability.GroupId);
                this.actor.SetWeakness(character.AbilityCollection.CheckIllness(), character.AbilityCollection.IsIllnessFreeze());
            }
        }

        override public void OnStatus(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}

			base.OnStatus(skill, arg);

            //	パラメーター値によってコモンダーメージは異なってくるが、一時的なものなので
            //	UIDataSyncでアビリティが再設定されるまでは元に戻しておく
			StatusParam status = (StatusParam)arg;
            // The ability object is shared, so its Value is restored right after the panel reads
            // the swapped result value.
            int backupValue = status.ability.Value;
            status.ability.Value = status.ResultValue;
            this.enemyStatusView.SetStatus(status.ability);
            status.ability.Value = backupValue;
            this.actor.SetWeakness(character.AbilityCollection.CheckIllness(), character.AbilityCollection.IsIllnessFreeze());
        }

        override public void OnStepIn(BattleSkill skill, object arg)
        {
            base.OnStepIn(skill, arg);
        }

        override public void OnActionEnd(BattleSkill skill, object arg)
        {
            base.OnActionEnd(skill, arg);
        }

        override public GameObject GetAvatar() { return actor == null ? null : actor.gameObject; }
        override public ActorCommon GetActor() { return this.actor; }


        /// <summary>
        /// ドロップオブジェクト表示
        /// </summary>
        /// <returns></returns>
        private IEnumerator DropObjects()
        {
            yield return new WaitForSeconds(1.2f);

            //強敵はdown後にもう少し待つ
            if (IsBoss && monsterParam.monster.strength > 0)
            {
                yield return new WaitForSeconds(2f);
            }

            SyAudio.PlaySystemSE("sys_enemy_down_d");

            // A treasure chest entry is added only when the drop rarity is not none.
            if ((character.Model.Param.DropRarity) != RarityType.none)
            {
                QuestProcessWrap.AddTreasureChestList(character.Model.Param.DropRarity);
            }

            Feature feature = MasterCacher<FeatureCacher, App.Model.Master.Feature>.Instance().FindFromID(Global.FeatureService.CurrentFeatureId);

            // Spawns at the actor's position with lupi and experience indices from the client
            // config and an EP effect index, or -1 when no current feature is found.
            DropObjectManager.Instance.Spawn(
                this.actor.transform.position,
                character.Model.Param.DropRarity,
                SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.dropConfig.GetLupiIndex(monsterParam.GetMonsterData().lupi),
                SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.dropConfig.GetExpIndex(monsterParam.GetMonsterData().exp),
                feature != null ? feature.GetEpEffectIndex(DropEp) : -1,
                this.GetAvatar()
            );
        }

        public override void OnTargetChange(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}

			// A cleared target or a target on the same side makes the monster face its base look
			// position; only enemy targets use the base class behaviour.
			BattleCharacter targetCharacter = (BattleCharacter)arg;

            if (targetCharacter == null)
            {
                if (lookAtPosition != null)
                {
                    this.GetActor().LookAt(lookAtPosition.position);
                }
            }
			else if( character.Model.IsEnemy( targetCharacter.Model ) == false )
			{
				if( lookAtPosition != null )
				{
					this.GetActor().LookAt( lookAtPosition.position );
				}
			}
			else
			{
				base.OnTargetChange(skill, arg);
			}
        }

        public void OnEscape(BattleSkill skill, object arg)
        {
			if (gameObject == null || character == null)
			{
				return;
			}

			// The localized format receives the monster name as its only argument.
			string str = (IsRaidBoss ? "BattleLogRaidBossEscape" : "BattleLogEscape");
			var text = string.Format(Localization.Get(str), character.Model.Param.Name);
			// The message lasts two seconds, matching the wait before the panel is hidden.
			this.AddActionMessage(text, 2f, this.GetBalloonSourceType(this.userId), 3);

			DestroyActionWaitEffect();
			actor.ChangeAction((int)ActorMonster.ActionType.Escape);
			GetComponent<Collider>().enabled = false;

			CoroutineWrapper.BeginCoroutine(EscapeBalloonHidewait(), this);

			// A raid boss escape is also reported to QuestProcessWrap.
			if (IsRaidBoss)
			{
				QuestProcessWrap.SetRaidBossEscape();
			}
        }

		private IEnumerator EscapeBalloonHidewait()
		{
			yield return new WaitForSeconds(2f);
			enemyStatusView.Hide();
		}

        public virtual void OnBossAppear(BattleSkill skill, object arg)
        {
            // True marks the start of the boss appearance, which hides the panel; false shows it
            // again after 0.3 seconds and returns the monster to idle.
            bool aIsStart = (bool)arg;
            
            if (aIsStart)
            {
                HideStatus();
                return;
            }

            const float show_time = 0.3f;
            ShowStatus(show_time);
            ChangeAvatarAction(ActorMonster.ActionType.Idle);
        }

		public virtual void OnUpdateHate(BattleSkill skill, object arg)
		{
			UpdateHateMessage message = (UpdateHateMessage)arg;
			string text = string.Empty;

			// Users not found in the room are skipped. Each line pads the name to 6 with
			// full-width spaces and left-pads the value to 6, so a value of 42 becomes four
			// full-width spaces then 42.
			foreach (var hateStatus in message.HateTargetList)
			{
				BattleCharacter chara = Room.Instance.FindFromUserID(hateStatus.UserId);

				if (chara == null)
				{
					continue;
				}
				text += string.Format("{0}{1}\n", chara.Model.Param.Name.PadRight(6, '　'), hateStatus.Value.ToString().PadLeft(6, '　'));
			}
			enemyStatusView.SetHateValue(text);
		}

		/// <summary>
		/// Press shows the detail panel and allows Update to place it once.
		/// </summary>
		private void OnShowStatusPress()
		{
			monsterStatusView.gameObject.SetActive(true);
			canLockMonsterStatusView = true;
		}

		private void OnShowStatusRelease()
		{
			monsterStatusView.gameObject.SetActive(false);
			canLockMonsterStatusView = false;
		}

		//ツリー開き開始時のパラメータを更新
		public void UpdateMaxParams(BattleCharacter bc)
		{
			if (gameObject == null || character == null)
			{
				return;
			}

			enemyStatusView.ChangeHealthAndMaxHp(bc.Model.Param.MaxHp, bc.Model.Param.Hp);
			monsterStatusView.ChangeHealthAndMaxHp(bc.Model.Param.MaxHp, bc.Model.Param.Hp);
		}

		/// <summary>
		/// Only the All debug type adds the attack, defense, heal, accuracy, dodge, critical and
		/// speed lines.
		/// </summary>
		private void ShowHpMpStatus()
		{
			if (!BattleDebug.IsMonsterParamDebug)
			{
				return;
			}

			string text = string.Format("Hp:{0}/:{1}\nMp:{2}/{3}\n", monsterParam.Hp, monsterParam.MaxHp, monsterParam.Mp, monsterParam.MaxMp);
			if (BattleDebug.MonsterDebugType == BattleDebug.MonsterParamDebugType.All)
			{
				text += string.Format("{2}:{0}, {3}:{1}\n", monsterParam.Atk, monsterParam.MAtk, Localization.Get("App_Status_BattleParams_Ap"), Localization.Get("App_Status_BattleParams_Am"));
				text += string.Format("{2}:{0}, {3}:{1}\n", monsterParam.Def, monsterParam.MDef, Localization.Get("App_Status_BattleParams_Dp"), Localization.Get("App_Status_BattleParams_Dm"));
				text += string.Format("{2}:{0}, {3}:{1}\n", monsterParam.MHeal, monsterParam.Accu, Localization.Get("App_Status_BattleParams_Hm"), Localization.Get("App_Status_BattleParams_Ac"));
				text += string.Format("{2}:{0}, {3}:{1}\n", monsterParam.Dodge, monsterParam.Crit, Localization.Get("App_Status_BattleParams_D"), Localization.Get("App_Status_BattleParams_C"));
				text += string.Format("{1}:{0}\n", monsterParam.Speed, Localization.Get("App_Status_BattleParams_S"));
			}
			enemyStatusView.SetHpMpValue(text);
		}
    }

}
