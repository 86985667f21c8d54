/*
 * Drives how a battle monster looks on screen: its appear, disappear, escape and anima-appear
 * animations, its animator controller, and the effects spawned around it. Each animation is a
 * nested ActorState subclass. Start registers them by FieldActiveCharacterViewStatus id, links
 * each to its follow-up action, finds the effect and shadow nodes, and then enters
 * initialActionType. The setters (SetAnima, SetInitialActionType, SetAppearEffect, SetModelScale,
 * isShowAppearEffect) only take effect if they run before Start, because Start reads their values
 * when it enters the first state. Loads run asynchronously through SyResources, so appearEffect,
 * the animator controller and the motion settings may not be ready when a state starts.
 */
using App.Model.Master; //Npc
using App.Model.Users;
using App.Util;
using App.View.Common;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using Sy;
using Sy.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Actor {
    using Npc = App.Model.Master.Npc;
    public class ActorMonster : ActorCommon {
        /// <summary>
        /// Prefab names looked up in the "InBuild/Effect" bundle. The appear prefab is used only
        /// when no custom appearEffect has loaded; the two disappear prefabs are loaded every time
        /// unless the player pref that cuts them is set.
        /// </summary>
        private const string PathPrefabMonsterAppear = "monster_appear"; //「召喚時エフェクト」デフォルト
        private const string PathPrefabMonsterDisappear = "monster_disappear"; //「消滅エフェクト」デフォルト
        private const string PathPrefabBossMonsterDisappear = "boss_monster_disappear"; //「ボス消滅エフェクト」デフォルト

        /// <summary>
        /// These nodes are taken from the CharacterEffectLocation child in Start and stay null
        /// until then.
        /// </summary>
        private Transform effectNode;
        private Transform shadowNode;
        private Transform effectScaleNode;

        /// <summary>
        /// Backing cache for controllerName. An empty value means no name has been cached yet.
        /// </summary>
        private string _controllerName = string.Empty;

        ///魔物初期アクション、ここを指定して初期アクションを変えます
        private ActionType initialActionType = ActionType.Appear;

        ///魔物擬態情報
        private Npc anima;
        /// <summary>
        /// Set only by SetAnima. The IsAnima1Skill and IsAnima2Skill checks return false while this
        /// is null.
        /// </summary>
        private UserStatus status;

        /// <summary>
        /// The final uniform scale the appear states grow toward and restore on Exit. It starts at
        /// 1, which keeps the prefab at unit scale.
        /// </summary>
        private float modelScale = 1;

        ///魔物出現エフェクト
        private GameObject appearEffect;

        /// <summary>
        /// Scale multiplier passed to every EffectManager.Spawn call. It is the x component of the
        /// effect_scale node's local scale, or 1 when the model has no such node.
        /// </summary>
        private float effectScale {
            get {
                if (effectScaleNode != null) {
                    return effectScaleNode.localScale.x;
                }
                return 1.0f;
            }
        }

        /// <summary>
        /// Filled lazily from the animator's controller name and kept once it is non-empty, so a
        /// later ChangeAnimator does not update it. It stays empty while there is no animator.
        /// </summary>
        private string controllerName {
            get {
                if (string.IsNullOrEmpty(_controllerName) && animator != null) {
                    _controllerName = animator.runtimeAnimatorController.name;
                }
                return _controllerName;
            }
        }

        /// <summary>
        /// When false, ActionAppear skips the zero-scale start and the effect, and ends on its
        /// first frame.
        /// </summary>
        public bool isShowAppearEffect = true;

        public override bool IsAnima {
            get {
                return anima != null;
            }
        }

        public override Npc Anima {
            get {
                return anima;
            }
        }

        /// <summary>
        /// Also switches the initial action to AnimaAppear. This only matters if it is called
        /// before Start, which enters initialActionType.
        /// </summary>
        public void SetAnima(Npc anima, UserStatus status) {
            this.anima = anima;
            SetInitialActionType(ActionType.AnimaAppear);
            this.status = status;
        }

        /// <summary>
        /// Fixed spline control values for the base class; P2 is 0 and P3 is 0.5.
        /// </summary>
        protected override float stepInSplineP2 {
            get {
                return 0.0f;
            }
        }

        protected override float stepInSplineP3 {
            get {
                return 0.5f;
            }
        }

        public override Transform GetEffectNode() {
            return this.effectNode;
        }

        public override Transform GetShadowNode() {
            return this.shadowNode;
        }

        /// <summary>
        /// Without a status from SetAnima the answer is false; otherwise the status decides.
        /// IsAnima2Skill below works the same way.
        /// </summary>
        public override bool IsAnima1Skill(int skillId) {
            if (status == null) {
                return false;
            }

            return status.IsAnima1Skill(skillId);
        }

        public override bool IsAnima2Skill(int skillId) {
            if (status == null) {
                return false;
            }

            return status.IsAnima2Skill(skillId);
        }

        /// <summary>
        /// Runs two independent loads from "Monster/Motion/&lt;name&gt;": a coroutine that stores
        /// the motion settings in settings, and a resource request that yields the controller asset
        /// named name. The controller goes through SetAnimator, so callback fires only after the
        /// controller is applied, and only if the actor still exists.
        /// </summary>
        public void LoadMotionAndSettings(string name, Action callback = null) {
            var path = BattleServer.Shared.Util.Util.PathCombine("Monster/Motion", name);
            SySingleton<SyResourcesSlot>.Instance.MonsterMotion.Request(path);
            CoroutineWrapper.BeginCoroutine(
                App.View.Common.ActorCommonObject.Load(
                    path,
                    name,
                    (App.View.Common.MotionSetting[] _settings) => { settings = _settings; }
                ),
                null
            );
            // The controller is fetched from the loaded handle by the same name as the asset path.
            SyResources.LoadRequest(path, (SyResources.Handle handle) => {
                CoroutineWrapper.BeginCoroutine(SetAnimator(handle.GetObject<RuntimeAnimatorController>(name), callback), this);
            });
        }

        /// <summary>
        /// Waits one frame at a time until the base class has an animator, then applies the
        /// controller and invokes the callback.
        /// </summary>
        private IEnumerator SetAnimator(RuntimeAnimatorController runtimeAnimatorController, Action callback) {
            while (true) {
                // Unity's null check on this and gameObject ends the coroutine without calling
                // back if the actor has gone while the load was pending.
                if (this == null || this.gameObject == null) {
                    yield break;
                }

                if (animator != null) {
                    break;
                }

                yield return 0;
            }

            ChangeAnimator(runtimeAnimatorController);

            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// Only affects the action entered at the end of Start, so it must be called before then.
        /// </summary>
        public override void SetInitialActionType(ActionType initialAtionType) {
            this.initialActionType = initialAtionType;
        }

        /// <summary>
        /// An empty or null name leaves appearEffect unchanged. Because the load is asynchronous,
        /// an ActionAppear that starts before it finishes falls back to the default appear prefab.
        /// </summary>
        public void SetAppearEffect(string effectName) {
            if (String.IsNullOrEmpty(effectName)) {
                return;
            }
            var path = BattleServer.Shared.Util.Util.PathCombine("Effect", effectName);
            SyResources.LoadRequestAssetBundle(path, (SyResources.Handle handle) => {
                this.appearEffect = handle.GetObject<GameObject>();
            });
        }

        /// <summary>
        /// Read by ActionAppear and ActionAnimaAppear when they size the model.
        /// </summary>
        public void SetModelScale(float aScale) {
            this.modelScale = aScale;
        }

        /// <summary>
        /// Nothing happens until the controller name is known, that is, until an animator with a
        /// controller exists.
        /// </summary>
        public void OverrideMotion(string motionName, string overrideMotionName) {
            if (string.IsNullOrEmpty(this.controllerName)) {
                return;
            }
            // Clips are named "<controller>@<motion>". For a controller "Slime", motion "Attack"
            // and override "Attack2", this swaps "Slime@Attack" for the clip "Slime@Attack2" from
            // the same Monster/Motion/Slime asset.
            var clipName = controllerName + "@" + motionName;
            var overrideClipName = controllerName + "@" + overrideMotionName;
            var path = BattleServer.Shared.Util.Util.PathCombine("Monster/Motion", this.controllerName);
            SyResources.LoadRequest(path, (SyResources.Handle handle) => {
                var clip = handle.GetObject<AnimationClip>(overrideClipName);
                // A missing override clip is logged and the current motion is left as it is.
                if (clip == null) {
                    DebugWrap.LogError(path + "/" + overrideClipName + " not found.");
                    return;
                }
                OverrideMotion(clipName, clip);
            });
        }

        #region 魔物アクション
        // 魔物出現
        class ActionAppear : ActorState {
            /// <summary>
            /// Length of the grow-in in seconds. Run drives the scale from this countdown.
            /// </summary>
            const float DURATION = 0.5f;
            GameObject effect = null;
            ActorMonster owner;
            float timer;

            public ActionAppear(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            /// <summary>
            /// Shrinks the model to zero, then spawns either the custom appear effect or the
            /// default prefab, unless the "IsMonsterAppearCut" player pref is set.
            /// </summary>
            public override void Start(ActorState prev_action) {
                if (owner.isShowAppearEffect) {
                    owner.gameObject.transform.localScale = Vector3.zero;
                    timer = DURATION;
                    effect = null;

                    if (!PreviewLabs.PlayerPrefs.GetBool("IsMonsterAppearCut")) {
                        if (owner.appearEffect != null) {
                            EffectManager.Spawn(owner.appearEffect, owner.gameObject, null, null, owner.effectScale);
                        }
                        else {
                            SyResources.LoadRequest("InBuild/Effect", (SyResources.Handle h) => {
                                var go = h.GetObject<GameObject>(PathPrefabMonsterAppear);
                                EffectManager.Spawn(go, owner.gameObject, null, null, owner.effectScale);
                            });
                        }
                    }
                }

                // Idle starts at a random normalized time so that monsters appearing together do
                // not animate in lockstep.
                owner.animator.Play(ActionType.Idle.ToString(), 0, UnityEngine.Random.Range(0, 1f));
                base.Start(prev_action);
            }

            public override ActorState Exit(ActorState next_action) {
                // Leaving the state early still restores full size, so an interrupted grow-in
                // never leaves the model shrunken.
                owner.gameObject.transform.localScale = Vector3.one * owner.modelScale;
                return base.Exit(next_action);
            }

            public override bool Run() {
                if (effect != null) {
                    effect.transform.position = owner.shadowNode.position;
                }

                // If Start skipped the reset because isShowAppearEffect was false, timer is
                // already at or below 0 (0 on first use, non-positive after an earlier run), so
                // the state ends on its first frame.
                timer -= Time.deltaTime;
                if(timer <= 0) {
                    ChangeAction(owner.BattleStandAction);
                }
                else {
                    // Lerp clamps its parameter to 0..1, so this grows from 0.505 to 1 times
                    // modelScale. For example, with 0.25 s left the scale is (1 − 0.99 × 0.25) =
                    // 0.7525 × modelScale.
                    var scale = Mathf.Lerp(1f, 0.01f, timer / 1) * owner.modelScale;
                    owner.gameObject.transform.localScale = new Vector3(scale, scale, scale);
                }

                return base.Run();
            }
        }

        // イベント魔物出現
        class ActionEventAppear : ActorState {
            private const float FADE_TIME = 1.0f;
            Transform parent;
            Vector3 position;
            Vector3 angles;
            private bool isFadeOut;
            ActorMonster owner;

            public ActionEventAppear(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            /// <summary>
            /// Saves the parent, world position and rotation, then detaches the model to the world
            /// origin for the event. Exit puts all three back.
            /// </summary>
            public override void Start(ActorState prev_action) {
                parent = owner.transform.parent;
                position = owner.transform.position;
                angles = owner.transform.eulerAngles;
                owner.transform.parent = null;
                owner.transform.position = Vector3.zero;
                owner.transform.eulerAngles = Vector3.zero;

                base.Start(prev_action);
                // Giving every skinned mesh, including inactive ones, a 100-unit local bounds box
                // keeps culling from hiding the model while the Appear motion moves it away from
                // its usual bounds.
                SkinnedMeshRenderer[] renderers = owner.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                foreach (var renderer in renderers) {
                    renderer.localBounds = new Bounds(Vector3.zero, new Vector3(100, 100, 100));
                }
                // Plays the Appear motion directly from its start on layer 0.
                owner.animator.Play(MotionType.Appear.ToString(), 0 ,0);
                isFadeOut = false;

                if (owner.appearEffect != null) {
                    EffectManager.Spawn(owner.appearEffect, owner.gameObject, null, null, owner.effectScale);
                }
            }

            public override ActorState Exit(ActorState next_action) {
                owner.transform.parent = parent;
                owner.transform.position = position;
                owner.transform.eulerAngles = angles;
                owner.animator.Play(ActionType.Idle.ToString(), 0, 0);
                // The screen is faded back in only if Run faded it out, so an early exit does not
                // trigger a fade-in with no fade-out before it.
                if (isFadeOut) {
                    CameraMask.FadeIn(FADE_TIME);
                }
                return base.Exit(next_action);
            }

            public override bool Run() {
                //演出開始
                if (!isFadeOut && owner.animator != null) {
                    // Once the Appear motion reaches the end of its first loop (normalizedTime 1),
                    // the camera fades out over 1.7 s. The flag makes this happen only once.
                    if (owner.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
                        CameraMask.FadeOut(1.7f);
                        isFadeOut = true;
                    }
                }
                // In CUSTOM mode the base Run never returns false, so this state lasts until
                // another action is chosen from outside.
                return base.Run();
            }
        }

        // 魔物擬態
        class ActionAnimaAppear : ActorState {
            const float DURATION = 0.5f;
            ActorMonster owner;
            float timer;

            public ActionAnimaAppear(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            public override void Start(ActorState prev_action) {
                // Unlike ActionAppear, the model stays at zero scale for the whole countdown and
                // only appears at full modelScale in Exit.
                owner.gameObject.transform.localScale = Vector3.zero;
                timer = DURATION;

                owner.animator.Play(ActionType.Idle.ToString(), 0, UnityEngine.Random.Range(0, 1f));
                base.Start(prev_action);
            }

            public override ActorState Exit(ActorState next_action) {
                owner.gameObject.transform.localScale = Vector3.one * owner.modelScale;
                return base.Exit(next_action);
            }

            public override bool Run() {
                timer -= Time.deltaTime;
                if (timer <= 0) {
                    // After 0.5 s, control passes to the action registered under id 5, the same id
                    // Start sets as this state's next action.
                    ChangeAction(5);
                }

                return base.Run();
            }
        }

        // 魔物消滅
        class ActionDisappear : ActorState {
            ActorMonster owner;
            private GameObject disappearObject;

            public ActionDisappear(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            public override void Start(ActorState prev_action) {

                // The disappear prefab loads asynchronously and is spawned only in Exit. If the
                // load has not finished by then, no effect appears.
                if (!PreviewLabs.PlayerPrefs.GetBool("IsMonsterDisappearCut")) {
                    SyResources.LoadRequest("InBuild/Effect", (SyResources.Handle h) => {
                        this.disappearObject = h.GetObject<GameObject>(PathPrefabMonsterDisappear);
                    });
                }

                owner.animator.Play(MotionType.Damage.ToString(), 0, 0);
                // Records motion 300 without writing it to the animator. base.Start then sets
                // MotionID to 0 because this state runs in TIME_LENGTH mode, ending after its 1.0
                // s length.
                ChangeMotion(300, false);
                base.Start(prev_action);
            }

            public override ActorState Exit(ActorState next_action) {
                if (this.disappearObject != null) {
                    EffectManager.Spawn(disappearObject, owner.gameObject, null, null, owner.effectScale);
                }
                // Hides the monster after the effect is spawned on it.
                owner.gameObject.SetActive(false);
                return base.Exit(next_action);
            }
        }

        // ボス消滅
        class ActionBossDisappear : ActorState {
            ActorMonster owner;
            private GameObject disappearObject;
            private bool isEffectPlay;

            public ActionBossDisappear(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            public override void Start(ActorState prev_action) {
                if (!PreviewLabs.PlayerPrefs.GetBool("IsMonsterDisappearCut")) {
                    SyResources.LoadRequest("InBuild/Effect", (SyResources.Handle h) => {
                        this.disappearObject = h.GetObject<GameObject>(PathPrefabBossMonsterDisappear);
                    });
                }

                isEffectPlay = false;
                owner.animator.Play(MotionType.Damage.ToString(), 0, 0);
                // Plays the damage motion at quarter speed for the 2.5 s state length. Exit sets
                // the speed back to 1 before hiding the boss.
                owner.SetMotionSpeed(0.25f);
                base.Start(prev_action);
            }

            public override bool Run() {
                //まだボスの消滅エフェクトが表示されていない時
                if (this.disappearObject != null && !isEffectPlay && this.nowTime >= this.timeLength - 1.83f) {
                    EffectManager.Spawn(disappearObject, owner.gameObject, null, null, owner.effectScale);
                    isEffectPlay = true;
                }
                return base.Run();
            }

            public override ActorState Exit(ActorState next_action) {
                owner.SetMotionSpeed(1.0f);
                owner.gameObject.SetActive(false);
                return base.Exit(next_action);
            }
        }
        class ActionEscape : ActorState {
            ActorMonster owner;

            public ActionEscape(ActorMonster aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg) {
                owner = aOwner;
            }

            /// <summary>
            /// Hides the monster at once. Its CUSTOM mode never ends the state on its own.
            /// </summary>
            public override void Start(ActorState prev_action) {
                owner.gameObject.SetActive(false);
                base.Start(prev_action);
            }
        }
        #endregion

        /// <summary>
        /// Status ids double as action ids. The damage states use SYNC_MOTION with the status value
        /// as the motion tag, and the disappear states are TIME_LENGTH states of 1.0 s and 2.5 s.
        /// </summary>
        protected override void Start() {
            base.Start();
            #region 魔物アクション設定
            //-- 魔物出現
            AddAction((int)FieldActiveCharacterViewStatus.BattleAppearFirstHalf, new ActionAppear(this, ActorState.MODE.CUSTOM, 0));
            //-- 魔物消滅
            AddAction((int)FieldActiveCharacterViewStatus.BattleDisappearFirstHalf, new ActionDisappear(this, ActorState.MODE.TIME_LENGTH, 1.0f));
            AddAction((int)FieldActiveCharacterViewStatus.BattleDamageFirstHalf, new ActorState(this, ActorState.MODE.SYNC_MOTION, (int)FieldActiveCharacterViewStatus.BattleDamageFirstHalf));
            AddAction((int)FieldActiveCharacterViewStatus.BattleDamageSecondHalf, new ActorState(this, ActorState.MODE.SYNC_MOTION, (int)FieldActiveCharacterViewStatus.BattleDamageSecondHalf));
            //-- イベント魔物出現
            AddAction((int)FieldActiveCharacterViewStatus.BattleAppearSecondHalf, new ActionEventAppear(this, ActorState.MODE.CUSTOM, 0));
            //-- ボス消滅
            AddAction((int)FieldActiveCharacterViewStatus.BattleDisappearSecondHalf, new ActionBossDisappear(this, ActorState.MODE.TIME_LENGTH, 2.5f));
            // The escape, boss-disappear and anima-appear states are registered here, but only
            // anima-appear gets a next action below.
            AddAction((int)FieldActiveCharacterViewStatus.Escape, new ActionEscape(this, ActorState.MODE.CUSTOM, 0));
            AddAction((int)FieldActiveCharacterViewStatus.AnimaAppearFirstHalf, new ActionAnimaAppear(this, ActorState.MODE.CUSTOM, 0));
            //-- 魔物アクション設定
            //-- 魔物出現
            SetNextAction((int)FieldActiveCharacterViewStatus.BattleAppearFirstHalf, BattleStandAction);
            //-- 魔物消滅
            SetNextAction((int)FieldActiveCharacterViewStatus.BattleDisappearFirstHalf, BattleStandAction);
            SetNextAction((int)FieldActiveCharacterViewStatus.BattleDamageFirstHalf, BattleStandAction);
            SetNextAction((int)FieldActiveCharacterViewStatus.BattleDamageSecondHalf, BattleStandAction);
            //-- イベント魔物出現
            SetNextAction((int)FieldActiveCharacterViewStatus.BattleAppearSecondHalf, BattleStandAction);
            //-- 魔物擬態
            SetNextAction((int)FieldActiveCharacterViewStatus.AnimaAppearFirstHalf, 5);
            #endregion
            #region ActorState 初期設定

            // Expects a CharacterEffectLocation child that has effect_spine and shadow locations,
            // because their transforms are read directly. effect_scale is optional.
            var render = GetComponentInChildren<CharacterEffectLocation>();
            effectNode = render.GetLocation(LocationType.effect_spine).transform;
            shadowNode = render.GetLocation(LocationType.shadow).transform;

            if (render.GetLocation(LocationType.effect_scale) != null) {
                var effectScaleNode = render.GetLocation(LocationType.effect_scale);
                if (effectScaleNode != null) {
                    this.effectScaleNode = effectScaleNode.transform;
                }
            }

            // Entered last so that the effect scale node and the shadow node are in place before
            // the first state's Start spawns effects.
            ChangeAction((int)initialActionType);
            #endregion
        }
    }
}
