/*
 * Base view for one battle character. It holds the bound BattleCharacter, keeps an averaged
 * head-top position for placing a target cursor, and turns CharacterEvent values into calls on
 * virtual handlers of the same name. Awake reflects over the runtime type once to build a handler
 * table. SendBattleEvent then goes through OnBattleEvent to invoke the matching handler with the
 * skill and its argument. The handlers show balloons, spawn or clear a cast-wait effect, change
 * avatar motions and play sounds. Subclasses supply the avatar, the actor and message display
 * through members that here return null or do nothing.
 */
using System.Collections;
using System.Reflection;
using App.Controller.Quest;
using App.Model.Master;
using App.Util;
using App.View;
using App.View.Actor;
using BattleClient.Logic;
using BattleClient.Logic.Event;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Model;
using Sy.Util;
using PreviewLabs;
using UnityEngine;
using System;
using App.View.Common;
using App.View.Battle;


namespace App.View.Quest
{
    /// <summary>
    /// キャラクターを操作するViewの基底クラス
    /// </summary>
    public class QuestProcessViewBase : ViewBase
    {
        /// <summary>
        /// Prefab that TargetCursorVisibled clones into cursor the first time it is called.
        /// </summary>
        [SerializeField]
        private GameObject cursorPrefab;

        // 操作するキャラクター
        protected BattleCharacter            character;
        // イベントハンドラ
        protected MethodInfo[]               eventHandler;
        // モンスター配置円エフェクト
        protected GameObject                  targetCircleEffect;
        // エフェクト素材
        protected UnityEngine.Object                     targetCircleEffectResource;
        // ターゲットカーソルの表示状態(アラートで使っているのでモンスター側からも必要)
        protected bool      isVisibleTargerCursor;

        /// <summary>
        /// When set, its position feeds the head-top queue in Update; otherwise the view's own
        /// position is used.
        /// </summary>
        protected Transform transformHeadTop;
        protected Transform transformSpineCenter;

        /// <summary>
        /// Created on first use by TargetCursorVisibled and destroyed in OnDestroy; Update moves it
        /// only while isVisibleTargerCursor is true.
        /// </summary>
        protected GameObject cursor;

        /// <summary>
        /// Cache filled by characterEffectLocation; GetEffectPosition reads it directly once that
        /// property has returned non-null.
        /// </summary>
        private CharacterEffectLocation effectLocation;

        /// <summary>
        /// At most one cast-wait effect is tracked here; clearing it only deactivates the object
        /// and drops the reference.
        /// </summary>
        protected GameObject actionWaitEffect;

        /// <summary>
        /// Queue of recent head-top positions, built with size argument 10; headTopPosition is its
        /// Average, so the cursor follows a running mean rather than the raw point.
        /// </summary>
        private Util.VectorQueue queueHeadTopPosition = new App.Util.VectorQueue(10);
        /// <summary>
        /// Added to the averaged head position so the cursor sits 3 units higher.
        /// </summary>
        private Vector3 offset = new Vector3(0f, 3f); 


        #region MEMBER_ACCESSOR

        /// <summary>
        /// BattleCharacter を返す
        /// </summary>
        public virtual BattleCharacter GetBattleCharacter()
        {
            return character;
        }
        public virtual PlasmaView GetPlasmaView()
        {
            return null;
        }
        public virtual SkillTokenView GetSkillTokenView()
        {
            return null;
        }

        public int userId
        {
            // 0 while no character is bound; GetBalloonSourceType compares this value with the
            // room's own user id.
            get { return character == null ? 0 : character.Model.Param.UserID; }
        }

        public Vector3 headTopPosition
        {
            get { return this.queueHeadTopPosition.Average(); }
        }

        /// <summary>
        /// 画面上に表示するHPバーの色を取得する
        /// </summary>
        public virtual Color HealthColor
        {
            get { return Color.white; }
        }

        /// <summary>
        /// Looks up the CharacterEffectLocation under the avatar and caches it. While the avatar is
        /// null it returns null without caching, and a null lookup is tried again on the next
        /// access.
        /// </summary>
        public virtual CharacterEffectLocation characterEffectLocation
        {
            get
            {
                if (GetAvatar() == null)
                {
                    return null;
                }

                if (effectLocation == null)
                {
                    effectLocation = GetAvatar().GetComponentInChildren<CharacterEffectLocation>();
                }

                return effectLocation;
            }
        }

        /// <summary>
        /// Returns the world position of the requested anchor, or Vector3.zero when there is no
        /// location component or no object of that type, so a missing anchor reads the same as the
        /// origin.
        /// </summary>
        public Vector3 GetEffectPosition(LocationType location)
        {
            if (characterEffectLocation != null)
            {
                // エフェクトを指定位置
                GameObject obj = effectLocation.GetLocation(location);
                if (obj != null)
                {
                    return obj.transform.position;
                }
            }
            return Vector3.zero;
        }
        #endregion


        #region MonoBehaviour

        public override void Awake()
        {
            base.Awake();

            // イベントハンドラーの生成
            eventHandler = new MethodInfo[Enum.GetValues(typeof(CharacterEvent)).Length];
            Type thisType = this.GetType();
            int index = 0;
            // Slots are filled in Enum.GetValues order, while OnBattleEvent indexes by
            // (int)charaEvent, so the table lines up only while the enum's values run 0, 1, 2 and
            // so on with no gaps.
            foreach (CharacterEvent characterEvent in Enum.GetValues(typeof(CharacterEvent)))
            {
                // GetMethod without binding flags finds only public methods, so a handler must be
                // public, be named exactly like the event and take (BattleSkill, object) to be
                // called.
                eventHandler[index++] = thisType.GetMethod(characterEvent.ToString(), new Type[] { typeof(BattleSkill), typeof(object) });
            }
        }

        public override void Start()
        {

            base.Start ();
            // Starts the status polling loop, bound to this view.
            CoroutineWrapper.BeginCoroutine(this.EffectSpawnLoop(), this);
        }

        public override void OnDestroy()
        {
            // Clears the wait effect and then destroys the cursor explicitly before base cleanup.
            DestroyActionWaitEffect();

            if (this.cursor != null)
            {
                GameObject.Destroy(this.cursor.gameObject);
            }
            base.OnDestroy();
        }
        #endregion

        #region Public

        protected void SpawnActionWaitEffect(string name)
        {
            // When the IsActionWaitEffectCut preference is set, nothing happens, and any existing
            // wait effect is left in place.
            if (PreviewLabs.PlayerPrefs.GetBool("IsActionWaitEffectCut")) 
            {
                return;
            }

            // The previous effect is cleared first, so at most one is tracked.
            DestroyActionWaitEffect();

            if (!string.IsNullOrEmpty(name))
            {
                // The spawned effect arrives in the callback; actionWaitEffect is set only when
                // both the effect and the shadow anchor exist.
                QuestProcessWrap.ForceSpawnEffect(name, this.character, this.character, (GameObject go) =>
                    {
                        var parent = GetEffectParent();
                        if (go == null || parent == null)
                        {
                            return;
                        }
                        actionWaitEffect = go;
                        EffectManager.SetPool(actionWaitEffect);
                        SyUtil.GetOrAddConponent<cEffectorAttach>(actionWaitEffect).targetObject = parent.gameObject;
                        // The effect sits at the shadow anchor's origin. Its local scale becomes
                        // the inverse of the parent's lossy scale, so it draws at unit size; e.g.
                        // a parent at scale 2 gives 0.5. When any axis is near zero, the scale is
                        // one.
                        actionWaitEffect.transform.localPosition = Vector3.zero;
                        // 親オブジェクトのスケールは不確定なので、攻撃時など安定した状態のときに呼んでください
                        if (actionWaitEffect.transform.parent.lossyScale.x > float.Epsilon &&
                           actionWaitEffect.transform.parent.lossyScale.y > float.Epsilon &&
                           actionWaitEffect.transform.parent.lossyScale.z > float.Epsilon) actionWaitEffect.transform.localScale = new Vector3(1.0f / actionWaitEffect.transform.parent.lossyScale.x, 1.0f / actionWaitEffect.transform.parent.lossyScale.y, 1.0f / actionWaitEffect.transform.parent.lossyScale.z);   // キャラなどのスケール変更を解除して描画
                        else actionWaitEffect.transform.localScale = Vector3.one;
                    });
            }
        }

        /// <summary>
        /// Returns the shadow anchor of the avatar, or null when there is no avatar. The avatar
        /// must contain a CharacterEffectLocation that has a shadow location.
        /// </summary>
        protected Transform GetEffectParent()
        {
            var avatar = GetAvatar();
            if (avatar == null)
            {
                return null;
            }
            return avatar.GetComponentInChildren<CharacterEffectLocation>().GetLocation(LocationType.shadow).transform;
        }

        protected void DestroyActionWaitEffect()
        {
            if (actionWaitEffect != null)
            {
                // SetActive使ってるので即破壊の場合後々常に見えなくなるので、
                actionWaitEffect.SetActive(false);
                actionWaitEffect = null;
            }
        }

        /// <summary>
        /// On first use, clones cursorPrefab at this view's position. It then shows or hides the
        /// cursor and records the state that Update checks.
        /// </summary>
        public virtual void TargetCursorVisibled(bool visibled)
        {
            if(this.cursor == null){
                cursor = QuestProcessWrap.CloneEnemyStatus(this.transform.position, this.cursorPrefab);
            }
            this.cursor.SetActive(visibled);
            this.isVisibleTargerCursor = visibled;
        }

        /// <summary>
        /// actionの発動元キャラから赤色の吹き出しの種類を判別
        /// </summary>
        /// <returns>The balloon source type.</returns>
        public BalloonSourceType GetBalloonSourceType(int sourceUserID)
        {
            // Until the room is initialised, every source counts as the local player.
            if (!Room.Instance.IsInitialized)
            {
                return BalloonSourceType.Player;
            }

            if (sourceUserID == Room.Instance.OwnUserId)
            {
                return BalloonSourceType.Player;
            }
            else
            {
                // Another player's action gives Friend. Otherwise the source is treated as a
                // monster, split by whether this view shows the local user; e.g. an unknown id
                // acting on one's own character gives MonsterToPlayer.
                BattleCharacter sourceCharacter = Room.Instance.FindFromUserID(sourceUserID);
                if (sourceCharacter != null && sourceCharacter.IsPlayer)
                {
                    return BalloonSourceType.Friend;
                }
                else if (userId == Room.Instance.OwnUserId)
                {
                    return BalloonSourceType.MonsterToPlayer;
                }
                else
                {
                    return BalloonSourceType.MonsterToOther;
                }
            }
        }

        /// <summary>
        /// Empty hooks for subclasses that display balloons and chat; on the base view these calls
        /// show nothing.
        /// </summary>
        public virtual void AddActionMessage(string text, float time, BalloonSourceType type, int priority, BalloonSubType subType=BalloonSubType.Normal)
        {
        }

        public virtual void AddChatMessage(string text, float time = 4f)
        {
        }
        
        public virtual void ChatInputIconVisible(bool visible)
        {
        }

        public virtual void Initialize(BattleCharacter character, string appearMotionId = null)
        {
            this.character = character;
        }

        /// <summary>
        /// Public entry for events, routed through the overridable OnBattleEvent.
        /// </summary>
        public virtual void SendBattleEvent(BattleSkill skill, CharacterEvent charaEvent, object arg)
        {
            OnBattleEvent(skill, charaEvent, arg);
        }

        protected virtual void Update()
        {
            if (this.transformHeadTop != null)
            {
                // One position is queued per frame, so headTopPosition averages the most recent
                // frames.
                this.queueHeadTopPosition.Enqueue(this.transformHeadTop.position);
            }
            else
            {
                this.queueHeadTopPosition.Enqueue(this.transform.position);
            }

            if (this.isVisibleTargerCursor && this.cursor != null)
            {
                // The cursor follows the averaged head position, raised by offset.
                Vector3 position = this.headTopPosition + this.offset;
                QuestProcessWrap.RepositionEnemyStatus(position, this.cursor.gameObject);
            }
        }

        public virtual void UpdateCharacter(BattleCharacter character)
        {
            this.character = character;
        }

        /// <summary>
        /// レベルが変わった時に表示
        /// レベルアップ演出をするかどうかを返す
        /// </summary>
        public virtual bool UpdateLevel(int level, int hp, int mp)
        {
            // The base view never plays a level-up effect.
            return false; // レベルアップ処理をしていないのでfalse
        }
        #endregion

        #region AutoAttack

        /// <summary>
        /// オートゲージの場合の時間開幕
        /// </summary>
        public virtual void RechargeAutoAttack(float duration)
        {
        }

        // ビューを振動させるコルーチン
        protected IEnumerator ShakeView(float power, float timeLength)
        {
            // Each frame the angle steps by 144 degrees and the view moves to a point on a circle
            // of radius power in x and y; after the frame the move is undone, so the view ends
            // where it started. E.g. power 2 gives an offset of about (1.18, -1.62). The loop ends
            // once timeLength seconds of frame time have passed.
            float timer     = timeLength;
            float angle     = 0;
            Vector3 difPos  = Vector3.zero;
            while (timer > 0.0f)
            {
                angle += 360f / 2.5f;
                difPos.x = Mathf.Sin(angle * Mathf.Deg2Rad) * power;
                difPos.y = Mathf.Cos(angle * Mathf.Deg2Rad) * power;

                // 位置加算
                this.gameObject.transform.localPosition += difPos;
                // フレーム待機
                yield return 0;
                // 位置戻し
                this.gameObject.transform.localPosition -= difPos;
                timer -= Time.deltaTime;
            }
        }

        // アバターを振動させるコルーチン
        protected IEnumerator ShakeAvatar(float power, float timeLength)
        {
            // Same as ShakeView, but it moves the actor's object in x and z, so GetActor must stay
            // non-null for the whole shake.
            float timer     = timeLength;
            float angle     = 0;
            Vector3 difPos  = Vector3.zero;
            while (timer > 0.0f)
            {
                angle += 360f / 2.5f;
                difPos.x = Mathf.Sin(angle * Mathf.Deg2Rad) * power;
                difPos.z = Mathf.Cos(angle * Mathf.Deg2Rad) * power;

                // 位置加算
                this.GetActor().gameObject.transform.localPosition += difPos;
                // フレーム待機
                yield return 0;
                // 位置戻し
                this.GetActor().gameObject.transform.localPosition -= difPos;
                timer -= Time.deltaTime;
            }
        }
        #endregion

        #region CharacterEvent

        // カーソルを合わせた時の処理
        private void OnAim()
        {
            App.Controller.Quest.QuestProcessWrap.OnTouchCharacter(this.character);
        }

        protected virtual void OnBattleEvent(BattleSkill skill, CharacterEvent charaEvent, object arg)
        {
            // キャラクターと対になる見た目情報がない時はだめー
            if (GetActor() == null || character == null)
            {
                return;
            }
            // オーバーライドされていたら
            if (eventHandler != null && eventHandler[(int)charaEvent] != null)
            {
                eventHandler[(int)charaEvent].Invoke(this, new object[] { skill, arg });
            }
        }
        #endregion Protected

        #region CharacterEvent

        // コマンド選択時の処理
        public virtual void OnSelectCommand(BattleSkill skill, object aArg)
        {
            // When the room reports a dual-weapon module view for this user and skill, module view
            // 0 replaces the skill's own.
            SkillModuleView smv = SkillModuleUtil.FindSkillModuleView(skill.Model.Data.id);
            if (Room.Instance.IsDualWeaponModuleView(character.Model.Param.UserID, skill.Model.Data.id))
            {
                smv = SkillModuleUtil.FindSkillModuleView(0);
            }
            // Without a module view there is no talk and no cast effect.
            if (smv == null)
            {
                return;
            }
            // セリフ
            if (!string.IsNullOrEmpty(skill.Model.Data.wait.talk))
            {
                this.AddChatMessage(skill.Model.Data.wait.talk);
            }

            // キャストタイムがあるスキルはエフェクト
            if (skill.Model.CastTime > 0.0f)
            {
                // エフェクト
                string waitEffectName = smv.Wait.Effect;
                if (string.IsNullOrEmpty(waitEffectName))
                {
                    waitEffectName = ((int)skill.Model.Data.damage_type == 0) ?
                                                        "circle_physic" : "circle_magic";
                }
                SpawnActionWaitEffect(waitEffectName);
                // SE
                SyAudio.PlaySystemSE("status_up_a");
            }
        }

        public virtual void OnRevive(BattleSkill skill, object arg)
        {
            AddActionMessage(Localization.Get("BattleLogRevive" ), 2f, GetBalloonSourceType(userId), 2);
        }

        // skillStepIn
        public virtual void OnStepIn(BattleSkill skill, object arg)
         {
            // arg must be a SkillModuleMessage; for cast-time skills the wait effect is cleared
            // before the result is handled.
            SkillModuleMessage smm = arg as SkillModuleMessage;

            // キャストタイムがあるスキルはエフェクトの後始末
            if (skill.Model.CastTime > 0.0f)
            {
                DestroyActionWaitEffect();
            }

            // Success shows the generated skill balloon. MP lack and paralysis show failure text
            // at priority 3, and wave move and illegal target show it at priority 2. Death, stone,
            // sleep, seal and stun show nothing.
            switch (smm.ErrorType)
            {
                case SkillModuleErrorType.Success:
                    string balloonText = GenerateActionMessage(skill, smm.IsCritical);
                    if (!string.IsNullOrEmpty(balloonText)) {
                        var sourceType = GetBalloonSourceType(userId);
                        BalloonSubType subType = ChatBalloonView.GetBalloonSubType(sourceType, skill.Model.Data.use_type, skill.Model.Data.category);
                        AddActionMessage(balloonText, 2f, sourceType, skill.Model.Data.priority, subType);
                    }
                    break;
                case SkillModuleErrorType.MpLack:
                    AddActionMessage(Localization.Get("BattleLogSkillFailureMP"), 2f, GetBalloonSourceType(userId), 3);
                    break;
                case SkillModuleErrorType.Paralysis:
                    AddActionMessage(Localization.Get("BattleLogSkillFailureParalyze"), 2f, GetBalloonSourceType(userId), 3);
                    break;
                case SkillModuleErrorType.Death:
                case SkillModuleErrorType.Stone:
                case SkillModuleErrorType.Sleep:
                case SkillModuleErrorType.Seal:
                case SkillModuleErrorType.Stun:                    
                    break;
                case SkillModuleErrorType.WaveMove:
                    AddActionMessage(Localization.Get("BattleLogSkillFailureWaveMove"), 2f, GetBalloonSourceType(userId), 2);
                    break;
                case SkillModuleErrorType.IllegalTarget:                    
                    AddActionMessage(Localization.Get("BattleLogSkillFailureIllegalTarget"), 2f, GetBalloonSourceType(userId), 2);
                    break;
            }
        }

        // モーション終わった時に呼ばれる
        public virtual void OnActionEnd(BattleSkill skill, object arg)
        {
            // If the character is still waiting after a motion, the wait motion of the skill in
            // use is played, taken from module view 0 for dual weapons; a Motion of 0 means none.
            if (character.IsActionWait)
            {
                // モーションが存在したら再生
                SkillModuleView smv = SkillModuleUtil.FindSkillModuleView(character.UsingSkill.Model.Data.id);
                if (Room.Instance.IsDualWeaponModuleView(character.Model.Param.UserID, character.UsingSkill.Model.Data.id))
                {
                    smv = SkillModuleUtil.FindSkillModuleView(0);
                }
                if (smv != null && smv.Wait.Motion != 0)
                {
                    ChangeAvatarAction((ActorCommon.ActionType)smv.Wait.Motion);
                }
            }
        }

        protected IEnumerator EffectSpawnLoop()
        {
            while(true)
            {
                // Until a character is bound, the loop retries every frame.
                if (character == null)
                {
                    yield return 0;
                    continue;
                }
                
                var ability = character.AbilityCollection.GetAbility (StatusType.Sleep);
                if (ability != null)
                {
                }
                // Sleep, Fate and Delusion are checked in turn with 0.5 seconds between checks, so
                // one full cycle takes 1.5 seconds.
                yield return new WaitForSeconds(0.5f);
                
                
                
                ability = character.AbilityCollection.GetAbility (StatusType.Fate);
                if (ability != null) {
                }
                yield return new WaitForSeconds(0.5f);
                
                ability = character.AbilityCollection.GetAbility (StatusType.Delusion);
                if (ability != null)
                {
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        // ターゲットカーソルに変更が入った
        public virtual void OnTargetCursorVisible(BattleSkill skill, object arg)
        {
            // arg must be a boxed bool.
            this.TargetCursorVisibled((bool)arg);
        }

        /// <summary>
        /// キャラクター本体となるゲームオブジェクトの取得
        /// </summary>
        public virtual GameObject GetAvatar()
        {
            return null;
        }

        /// <summary>
        /// アバター操作パーツのビューの取得
        /// </summary>
        /// <returns>アバター操作パーツのビュー</returns>
        public virtual ActorCommon GetActor()
        {
            return null;
        }

        public virtual Vector3 GetBasePosition()
        {
            return this.gameObject.transform.position;
        }

        public virtual void ChangeAvatarAction(ActorCommon.ActionType actionType)
        {
            // Does nothing without an actor; the action type is passed on as its int value.
            if (this.GetActor() == null)
            {
                return;
            }
            this.GetActor().ChangeAction((int)actionType);
        }

        public IEnumerator DelayChangeAvatarAction(float delay, ActorCommon.ActionType actionType)
        {
            // Coroutine form: waits delay seconds, then changes the action.
            yield return new WaitForSeconds(delay);
            ChangeAvatarAction(actionType);
        }

        public virtual void OnReflection(BattleSkill skill, object arg)
        {
        }

        public virtual void OnThrift(BattleSkill skill, object arg)
        {
            // Priority comes from the thrift entry in the cached config.
            AddActionMessage(Localization.Get("BattleLogThrift"), 2f, GetBalloonSourceType(userId), ConfigCacher.Instance().Config.abnormalState.thrift.priority);
        }

        public virtual void OnCover(BattleSkill skill, object arg)
        {
            // arg must be the target's name string, which fills the BattleLogCover format.
            var targetName = (string) arg;
            var msg = string.Format(Localization.Get("BattleLogCover"), targetName);
            AddActionMessage(msg, 2f, GetBalloonSourceType(userId), 3);
        }

        public string GenerateActionMessage(BattleSkill skill, bool isCritical)
        {
            if (isCritical)
            {
                // A critical plain attack formats the critical text with an empty skill name and
                // strips the newlines.
                if (this.character.AttackSkill == skill)
                {
                    string message = string.Format(Localization.Get("BattleLogActionCritical"), string.Empty);
                    return message.Replace("\n", string.Empty); // スキル名がない時に発動したら何もない行ができる
                }
                else
                {
                    return string.Format(Localization.Get("BattleLogActionCritical"), skill.Model.Data.name);    
                }
            }
            else
            {
                // Non-critical plain attacks and skills without a name give no balloon.
                if (this.character.AttackSkill == skill)
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(skill.Model.Data.name))
                {
                    return string.Empty;
                }
                if (skill.TargetCharacter == null)
                {
                    return skill.Model.Data.name;
                }


                // Only ONE_ENEMY, ONE_PLAYER_OR_SELF and ONE_ENEMY_OR_PLAYER name the target,
                // through BattleLogAction filled with the target name and the skill name; every
                // other type gives the bare skill name.
                TargetType targetType = (TargetType)skill.Model.Data.target_type;
                if (targetType != TargetType.ONE_ENEMY && 
                    targetType != TargetType.ONE_PLAYER_OR_SELF &&
                    targetType != TargetType.ONE_ENEMY_OR_PLAYER)
                {
                    return skill.Model.Data.name;
                }
                return string.Format(Localization.Get("BattleLogAction"), skill.TargetCharacter.Model.Param.Name, skill.Model.Data.name);
            }
        }

        /// <summary>
        /// 名前を色付きで取得する
        /// </summary>
        /// <param name="targetCharacter"></param>
        /// <returns></returns>
        private string GenerateColorCharacterName(BattleCharacter targetCharacter)
        {
            // The view found for the target must be non-null. Its HealthColor becomes a tag of the
            // form [rrggbb]name[-]; e.g. white gives [ffffff].
            var ui = QuestProcessWrap.FindUIFromCharacter(targetCharacter);
            var baseColor = (Color32)ui.HealthColor;

            return string.Format("[{0:x2}{1:x2}{2:x2}]{3}[-]",
                                 baseColor.r, baseColor.g, baseColor.b,
                                 targetCharacter.Model.Param.Name);

        }

        public virtual void OnStatus(BattleSkill aSkill, object aArg)
        {
            // arg must be a StatusParam. The start effect spawns on this character unless
            // IsSkillEffectCut is set. The start sound goes to the system or normal channel per
            // IsStartSeSystem, a nonzero IsActionWaitCancel clears the wait effect, and Stun plays
            // the damage motion.
            StatusParam statusParam = (StatusParam) aArg;

            // エフェクト
            if (!string.IsNullOrEmpty(statusParam.ability.StartEffectName) && !PreviewLabs.PlayerPrefs.GetBool("IsSkillEffectCut"))
            {
                // 状態異常の場合統一のためすべて自分から発生させています
                QuestProcessWrap.SpawnEffect(statusParam.ability.StartEffectName, this.character);
            }
            // SE
            if (!string.IsNullOrEmpty(statusParam.ability.StartSeName))
            {
                if (statusParam.ability.IsStartSeSystem)
                {
                    SyAudio.PlaySystemSE(statusParam.ability.StartSeName);
                }
                else
                {
                    SyAudio.PlaySE(statusParam.ability.StartSeName);
                }
            }
            // 待機エフェクトを消す
            if ((int)statusParam.ability.IsActionWaitCancel != 0)
            {
                DestroyActionWaitEffect();
            }

            // ダメージモーション(マヒ)
            if (statusParam.ability.Status == StatusType.Stun)
            {
                ChangeAvatarAction(ActorCommon.ActionType.Damage);
            }

            // The balloon's source type comes from the status's sourceUserID, not from this view's
            // user.
            string balloonText = GetStatusBalloonText(statusParam.ability);
            if (!string.IsNullOrEmpty(balloonText))
            {
                AddActionMessage(balloonText, 2f, GetBalloonSourceType(statusParam.sourceUserID), statusParam.ability.StartBalloonPriority);
            }
        }

        public static string GetStatusBalloonText(Ability ability)
        {
            // Without a balloon key, the text is the localised status name; otherwise the name
            // fills argument 0 of the balloon format.
            var name = Localization.Get(ability.NameStringKey);
            string balloonText = string.Empty;
            if (string.IsNullOrEmpty(ability.StartBalloonStringKey))
            {
                balloonText = name;
            }
            else
            {
                balloonText = string.Format(Localization.Get(ability.StartBalloonStringKey), name);
            }
            return balloonText;
        }

        public virtual void OnTargetChange(BattleSkill aSkill, object aArg)
        {
            // A null arg does nothing. The actor turns only toward a new target that is an enemy
            // and has a view with an avatar.
            if (aArg != null)
            {
                BattleCharacter ResultTarget = (BattleCharacter)aArg;
                QuestProcessViewBase target = QuestProcessWrap.FindUIFromCharacter(ResultTarget);
                if (target != null)
                {
                    if (character.Model.IsEnemy(ResultTarget.Model))
                    {
                        GameObject targetAvatar = target.GetAvatar();
                        if (targetAvatar != null)
                        {
                            GetActor().LookAt(targetAvatar.gameObject.transform.position);
                        }
                    }
                }
            }
        }

        public virtual void OnDead(BattleSkill skill, object arg)
        {
            DestroyActionWaitEffect();

            // Clears the wait effect and skips any skill this user has in use.
            SkillModuleUtil.SkipSkillInUse(character.Model.Param.UserID);
        }

        public virtual void OnCommandCancel(BattleSkill skill, object arg)
        {
            DestroyActionWaitEffect();
        }

        public void PlayCV(params string[] names)
        {
            // VoiceIDが設定されていなかったら鳴らさない
            if (String.IsNullOrEmpty(character.Model.Param.VoiceId))
            {
                return;
            }
            // 名前の設定がなかったら鳴らさない
            if (names.Length <= 0)
            {
                return;
            }
            // The VoiceId check above applies even when an anima's voice_id is used here.
            var voiceId = this.GetActor().IsAnima ? this.GetActor().Anima.voice_id : character.Model.Param.VoiceId;
            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Length-1 can be picked; e.g. names {a, b} plays voiceId_a or voiceId_b.
            string name = names [UnityEngine.Random.Range (0, names.Length)];
            SyAudio.PlayCV (voiceId + "_" + name);
        }

        public IEnumerator PlayDelayCV(float delay, params string[] names)
        {
            // Waits delay seconds, then plays one of the names.
            yield return new WaitForSeconds(delay);
            PlayCV(names);
        }
        #endregion

    }
}
