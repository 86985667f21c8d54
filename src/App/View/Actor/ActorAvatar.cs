/*
 * Configures a humanoid actor view: it exposes the bone transforms used as attachment points and,
 * on Start, registers a fixed set of synchronized motion states with the follow-up each one falls
 * back to. BuildMotion swaps the animator controller and can load matching motion settings
 * asynchronously. ExecuteInEditMode makes Unity run Awake and Start in the editor as well as in
 * play mode.
 */
using UnityEngine;
using App.View.Skill;
using App.Util;
using App.View.Common;

namespace App.View.Actor {
    [ExecuteInEditMode]
    public class ActorAvatar : ActorCommon {
        /// <summary>
        /// Hierarchy paths below the model's root, one per node field below; the weapon paths end
        /// at the hand bones and the shield path at the left elbow.
        /// </summary>
        public const string EFFECT_NODE_PATH = "root/hip/spine1";
        public const string SHADOW_NODE_PATH = "root/shadow";
        public const string NECK_NODE_PATH = "root/hip/spine1/spine2/neck";
        public const string HEAD_NODE_PATH = "root/hip/spine1/spine2/neck/head";
        public const string RIGHTWEAPON_NODE_PATH = "root/hip/spine1/spine2/R_shoulder/R_arm/R_elbow/R_hand/R_weapon";
        public const string LEFTWEAPON_NODE_PATH = "root/hip/spine1/spine2/L_shoulder/L_arm/L_elbow/L_hand/L_weapon";
        public const string SHILED_NODE_PATH = "root/hip/spine1/spine2/L_shoulder/L_arm/L_elbow/shield";
        public const string RIGHTELBOW_NODE_PATH = "root/hip/spine1/spine2/R_shoulder/R_arm/R_elbow";
        public const string LEFTELBOW_NODE_PATH = "root/hip/spine1/spine2/L_shoulder/L_arm/L_elbow";


        /// <summary>
        /// Effect and shadow nodes are what GetEffectNode and GetShadowNode hand out; the rest are
        /// attachment points for neck, head, weapons and elbows.
        /// </summary>
        public Transform effectNode;
        public Transform shadowNode;
        public Transform neckNode;
        public Transform headNode;
        public Transform rightHandNode;
        public Transform leftHandNode;
        public Transform shieldNode;
        public Transform rightElbowNode;
        public Transform leftElbowNode;

        /// <summary>
        /// Action id 1 is the battle stand that actions 1000 to 1007 return to.
        /// </summary>
        public override int BattleStandAction { get { return 1; } }

        protected override void Awake() {
            base.Awake();
        }

        public override Transform GetEffectNode() {
            return effectNode;
        }

        public override Transform GetShadowNode() {
            return shadowNode;
        }

        /// <summary>
        /// Swaps the animator first; with updateSettings true it also starts loading motion
        /// settings named after the controller, which arrive later.
        /// </summary>
        public void BuildMotion(RuntimeAnimatorController animation, bool updateSettings) {
            ChangeAnimator(animation);
            if (updateSettings) {
                UpdateSettings(animation);
            }
        }
        public override void ChangeAnimator(RuntimeAnimatorController aAnimatorController) {
            base.ChangeAnimator(aAnimatorController);
        }
        private void UpdateSettings(RuntimeAnimatorController animation) {
            // Loads from the avatar/motion group under "common/" plus the controller name; the
            // callback replaces settings only when the coroutine finishes, so until then the
            // previous settings stay in effect.
            CoroutineWrapper.BeginCoroutine(ActorCommonObject.Load("avatar/motion", "common/" + animation.name,
                delegate(MotionSetting[] _settings) {
                    settings = _settings;
                }), null);
        }

        protected override void Start() {
            base.Start();
            // Each action id is registered as a SYNC_MOTION state carrying the same id.
            AddAction(1000, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1000));
            AddAction(1001, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1001));
            AddAction(1002, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1002));
            AddAction(1003, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1003));
            AddAction(1004, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1004));
            AddAction(1005, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1005));
            AddAction(1006, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1006));
            AddAction(1007, new ActorState(this, ActorState.MODE.SYNC_MOTION, 1007));

            AddAction(10000, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10000));
            AddAction(10001, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10001));
            AddAction(10002, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10002));
            AddAction(10016, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10016));
            AddAction(10005, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10005));
            AddAction(10006, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10006));
            AddAction(10007, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10007));
            AddAction(10008, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10008));
            AddAction(10009, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10009));
            AddAction(10010, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10010));
            AddAction(10013, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10013));
            AddAction(10015, new ActorState(this, ActorState.MODE.SYNC_MOTION, 10015));

            AddAction(6, new ActorState(this, ActorState.MODE.SYNC_MOTION, 6));
            // Chains each finished action to its follow-up: 1000 to 1007 go to BattleStandAction
            // (1), the 100xx group goes to 10000, and 6 goes to 5; 10000 and 10005 get no
            // follow-up here.
            SetNextAction(1000, BattleStandAction);
            SetNextAction(1001, BattleStandAction);
            SetNextAction(1002, BattleStandAction);
            SetNextAction(1003, BattleStandAction);
            SetNextAction(1004, BattleStandAction);
            SetNextAction(1005, BattleStandAction);
            SetNextAction(1006, BattleStandAction);
            SetNextAction(1007, BattleStandAction);

            SetNextAction(10001, 10000);
            SetNextAction(10008, 10000);
            SetNextAction(10010, 10000);
            SetNextAction(10002, 10000);
            SetNextAction(10009, 10000);
            SetNextAction(10007, 10000);
            SetNextAction(10006, 10000);
            SetNextAction(10013, 10000);
            SetNextAction(10015, 10000);
            SetNextAction(10016, 10000);

            SetNextAction(6, 5);
        }
    }
}
