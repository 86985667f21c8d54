/*
 * Drives a battle actor's on-screen motions on top of the ActorController state machine. Start
 * registers one ActorState per ActionType id and wires most of them to return to BattleStandAction
 * when they end. It then begins in MenuIdle, and callers move the actor with ChangeAction, Kill,
 * Revive, StepIn, LookAt and SetWeakness. The settings array maps master-data motion ids to delay
 * lists and camera clip names, and GetInsteadMotionType gives a fallback motion id for a given
 * one. The nested states share the owner's isDead flag and step-in fields, and the wave and start
 * moves translate the actor every frame and snap it back on Exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Util;

namespace App.View.Actor
{
	public class ActorCommon : ActorController
	{
		/// <summary>
		/// Units per second that BattleWaveMove and BattleStartMove translate the actor along its
		/// forward axis; at 60 frames per second that is 0.5 units a frame.
		/// </summary>
		public const float WAVE_MOVE_RUN_SPEED_PER_SECOND = 30.0f;

		/// <summary>
		/// LookAt and ActionIn.Start rotate this transform. Awake sets it to the actor's own
		/// transform, so a subclass that wants a child node to turn has to assign it after the base
		/// Awake.
		/// </summary>
		public Transform CenterNode;

		/// <summary>
        /// モーション．
        /// データ上のIDとは別の表示上のIDが入る．
        /// </summary>
        public enum ActionType
        {
            //スタンドで元々振り分けられているもの
            Init = 0,
            Idle = 1,
            Illness = 2,		// 虚弱
            Freeze = 3, 		// 凍結
            MagicIdle = 4,  	// 魔法使用待ち
            MenuIdle = 5,		// メニュー画面でイジらなかったPCモーション

            //アクションの仕分けID
            Appear = 100,
            Disappear = 101,
            Attack = 200,
            Cleave = 201,
            Magic1 = 202,
            Special = 203,
            Magic2 = 204,
            Special2 = 205,
            AttackJumpV = 210,
            AttackJumpH = 211,
            AttackJumpS = 212,
            AttackDashV = 213,
            AttackDashH = 214,
            AttackDashS = 215,
            AttackStayV = 216,
            AttackStayH = 217,
            AttackStayS = 218,
            Attack2Hit = 219,
            AttackMulti = 220,
            Item = 230,
            Goad = 231,
            Brave = 232,
            Song = 233,
            Tackle = 234,
            Tripped = 235,

            Damage = 300,

            Impossible = 400,
            /// <summary>
            /// ActionType values are used as keys of actionList in Start, so any two actions
            /// registered there must not share a value.
            /// </summary>
            MenuTapAction = 6,

            ActionIn = 600,

            Pose = 700,

            //個別対応モーションのために残しておく部分
            Skill0 = 1000,
            Skill1 = 1001,
            Skill2 = 1002,
            Skill3 = 1003,
            Skill4 = 1004,
            Skill5 = 1005,
            Skill6 = 1006,
            Skill7 = 1007,
            //NPC用モーション
            StoryIdle = 10000,
            Agree = 10001,				// 頷く
            Disagree = 10002,			// 頭をふる
            Run = 10005,				// 走る
            Joy = 10006,				// 喜ぶ
            Jolt = 10007,				// びっくり
            Anger = 10008,				// 怒る
            Disappointed = 10009,		// がっかり
            Bore = 10010,				// 飽きる
            Look = 10013,				// 見る
            Totter = 10015,				// ふらつき
            Talk = 10016,				// しゃべる

            //システムモーション
            BattleNextWave = 20000,     // ウェーブ間移動モーション(疑似的な足踏みだけ)
            BattleStartMove = 20001,     // バトル開始時の登場アニメーションなどに使われる移動モーション
            EventAppear = 20002,
            BossDisAppear = 20003,		// ボス退場用モーション
            Escape = 20004,				// 逃げる
            AnimaAppear = 20005,		//アニマ登場

            // On defeat: fall and vanish (the big fall for strong bosses), or stay standing (the
            // stand motion, kept even when dead)
            Down = (int)FieldActiveCharacterViewStatus.BattleDisappearFirstHalf,
            DownBig = (int)FieldActiveCharacterViewStatus.BattleDisappearSecondHalf,
            IdleNoDisappear = 20006,
        }
        /// <summary>
        /// Id of the state that every action wired in Start returns to, and whose motion
        /// SetWeakness swaps. The id must already be in actionList when Start reaches its
        /// SetNextAction calls, or the dictionary lookup throws.
        /// </summary>
        public virtual int BattleStandAction { get { return (int) ActionType.Idle; } }

        /// <summary>
        /// Actions that a skill's motion asks for by role: GoBack returns to the stand after a step-in.
        /// </summary>
        public static class ActorActionType
        {
            /// <summary>
            /// GoBack has the value 1, the id of the plain Idle state and not BattleStandAction, so
            /// an override of the stand action does not change it.
            /// </summary>
            public const int GoBack = (int)ActionType.Idle;
        }

        /// <summary>
        /// Casts to the int key. Returns false, and leaves the current state running, when no
        /// action is registered under that id.
        /// </summary>
        public bool ChangeAction(ActionType action)
        {
            return this.ChangeAction((int)action);
        }

        /// <summary>
        /// モーション．
        /// データ上のIDとはモーションを対応させる．
        /// MasterData Skill.dat motion_id，Npc.dat motionID と連動．
        /// </summary>
        public enum MotionType
        {
            //モーション振り分けID
            Idle = 1,
            Illness = 2,		// 虚弱
            Freeze = 3, 		// 凍結
            MagicIdle = 4,  	// 魔法使用待ち
            MenuIdle = 5,
            MenuTapAction = 6,

            Appear = 100,
            Disappear = 101,
            Attack = 200,
            Cleave = 201,
            Magic1 = 202,
            Special = 203,
            Magic2 = 204,
            Special2 = 205,
            AttackJumpV = 210,
            AttackJumpH = 211,
            AttackJumpS = 212,
            AttackDashV = 213,
            AttackDashH = 214,
            AttackDashS = 215,
            AttackStayV = 216,
            AttackStayH = 217,
            AttackStayS = 218,
            Attack2Hit = 219,
            AttackMulti = 220,	// 複数パターン対応モーション
            Item = 230,
            Goad = 231,
            Brave = 232,
            Song = 233,
            Tackle = 234,
            Tripped = 235,

            Damage = 300,

            Impossible = 400,

            Pose = 700,

            // 個別対応モーション 特技ONの場合の動作に対応するモーション
            Skill0 = 1000,
            Skill1 = 1001,
            Skill2 = 1002,
            Skill3 = 1003,
            Skill4 = 1004,
            Skill5 = 1005,
            Skill6 = 1006,
            Skill7 = 1007,
            //NPC用モーション
            StoryIdle = 10000,
            Agree = 10001,				// 頷く
            Disagree = 10002,			// 頭をふる
            Run = 10005,				// 走る
            Joy = 10006,				// 喜ぶ
            Jolt = 10007,				// びっくり
            Anger = 10008,				// 怒る
            Disappointed = 10009,		// がっかり
            Bore = 10010,				// 飽きる
            Look = 10013,				// 見る
            Totter = 10015,				// ふらつき
            Talk = 10016,				// しゃべる
        }

        /// <summary>
        /// Fallback table for motion ids. Jump, dash, stay, two-hit, tackle and tripped attacks
        /// fall back to Attack. Cleave, Magic2, Goad, Brave and Song fall back to Magic1.
        /// </summary>
        private static Dictionary<MotionType, MotionType> DictInsteadMotionId = new Dictionary<MotionType, MotionType>()
        {
            {MotionType.AttackJumpV, MotionType.Attack},
            {MotionType.AttackJumpH, MotionType.Attack},
            {MotionType.AttackJumpS, MotionType.Attack},
            {MotionType.AttackDashV, MotionType.Attack},
            {MotionType.AttackDashH, MotionType.Attack},
            {MotionType.AttackDashS, MotionType.Attack},
            {MotionType.AttackStayV, MotionType.Attack},
            {MotionType.AttackStayH, MotionType.Attack},
            {MotionType.AttackStayS, MotionType.Attack},
            {MotionType.Attack2Hit, MotionType.Attack},
            {MotionType.Tackle, MotionType.Attack},
            {MotionType.Tripped, MotionType.Attack},

            {MotionType.Cleave, MotionType.Magic1},
            {MotionType.Magic2, MotionType.Magic1},
            {MotionType.Goad, MotionType.Magic1},
            {MotionType.Brave, MotionType.Magic1},
            {MotionType.Song, MotionType.Magic1},
        };
        /// <summary>
        /// True only for a Skill0–Skill7 motion that also has a non-empty name. Enum.ToObject
        /// accepts any int, so an undefined id such as 1008 formats as "1008", fails the "Skill"
        /// test and yields false. An id of 1003 formats as Skill3 and passes when motionName is
        /// set.
        /// </summary>
        public static bool IsExtraMotion(int motionType, string motionName)
        {
            MotionType motion = (MotionType)System.Enum.ToObject(typeof(MotionType), motionType);
            return  IsExtraMotionType(motion) && !string.IsNullOrEmpty(motionName);
        }
        public static bool IsExtraMotionType(MotionType type)
        {
            // Depends on the enum member names: renaming Skill0–Skill7, or adding another member
            // whose name contains "Skill", changes the result.
            return type.ToString().Contains("Skill");// 「skillx」は特殊技能時のモーション
        }

		/// <summary>
		/// The base actor is not an anima and has no anima data, so these getters return false or
		/// null unless a subclass overrides them.
		/// </summary>
		public virtual bool IsAnima { get { return false; } }

		/// <summary>
		/// The base returns null for both nodes, so callers must handle a missing node.
		/// </summary>
		public virtual UnityEngine.Transform GetEffectNode() { return null; }
		public virtual UnityEngine.Transform GetShadowNode() { return null; }

		public virtual Model.Master.Npc Anima { get { return null; } }

		/// <summary>
		/// Overridable step-in values; the base returns 0.9 and 1.0 here and zero for both heights.
		/// </summary>
		protected virtual float stepInSplineP2 { get { return 0.9f; } }
		protected virtual float stepInSplineP3 { get { return 1.0f; } }
		protected virtual float stepInJumpHeightP2 { get { return 0.0f; } }
		protected virtual float stepInJumpHeightP3 { get { return 0.0f; } }
		
		/// <summary>
		/// Last value applied by SetWeakness. It stays unchanged while the stand action is
		/// unregistered, because SetWeakness returns before storing it in that case.
		/// </summary>
		private bool isWeakness;
		private ActorState idleAction;
		
		/// <summary>
		/// StepIn sets both before ActionIn starts. The base is where ActionIn.Exit puts the actor
		/// back, and the step-in point is what ActionIn.Start turns the centre node toward.
		/// </summary>
		private Vector3 stepInPosition, stepBasePosition;
		/// <summary>
		/// Motion id that ActionIn.Start plays in place of the Attack motion it was registered
		/// with.
		/// </summary>
		private int stepInActionId;

		/// <summary>
		/// Kill sets it and Revive clears it. Idle, BattleWaveMove and BattleStartMove check it in
		/// Start and divert to Impossible while it is true.
		/// </summary>
		protected bool isDead;

		public virtual void SetInitialActionType(ActionType initialAtionType )
		{
		}

		/// <summary>
        /// モーションセッティングリスト
        /// </summary>
        protected Common.MotionSetting[] settings;

		/// <summary>
		/// When true, the LookAt coroutine and ActionIn.Start leave the centre node's rotation
		/// alone.
		/// </summary>
		protected bool isBigModel;

		public bool IsBigModel { get { return this.isBigModel; } set { this.isBigModel = value; } } //CVS2-6916

		public virtual bool IsAnima1Skill(int skillId) { return false; }

		public virtual bool IsAnima2Skill(int skillId) { return false; }

		protected virtual void Awake()
		{
			// Gives CenterNode a default before any LookAt or step-in can read it.
			this.CenterNode = this.transform;
		}

		/// <summary>
        /// モーションが存在するかチェックします
        /// Skill.datの「motion_id」で存在しないモーションを指定してしまった場合に備えて
        /// </summary>
        public bool ExistsMotion(int motionID)
        {
            //IDがおかしい場合は無視
            if (this.settings == null) return false;

            // Any int converts, even one without a named member, so an unknown id finds no setting
            // and the result is false.
            MotionType motionType = (MotionType)System.Enum.ToObject(typeof(MotionType), motionID);

            return System.Array.Exists(settings, (Common.MotionSetting a) => { return (a.motionType == motionType); } );
        }

		/// <summary>
		/// Int wrapper over GetInsteadMotionType. For example 204 (Magic2) gives 202 (Magic1), and
		/// 1 (Idle) gives 200 (Attack) because Idle has no entry.
		/// </summary>
		public static int GetInsteadMotionId(int motionID)
		{
			MotionType motionType = (MotionType)System.Enum.ToObject(typeof(MotionType), motionID);

			return (int)ActorCommon.GetInsteadMotionType(motionType);
		}

		public static MotionType GetInsteadMotionType(MotionType type)
		{
			// Unlisted types fall back to Attack, including Attack, Magic1 and Idle themselves.
			if (!DictInsteadMotionId.ContainsKey(type))
			{
				return MotionType.Attack;
			}

			return DictInsteadMotionId[type];
		}

		/// <summary>
        /// モーションディレイ情報の取得.
        /// </summary>
        /// <param name="motionID">
        /// Master.Skill.motionIdに対応したID
        /// </param>
        public float[] FindMotionDelayList(int motionID)
        {
            //IDがおかしい場合は無視
            if (this.settings == null)
            {
                // A missing settings array is logged but not treated as an error. Callers get a
                // one-element list holding 0, the same result as for an unknown motion.
                BattleServer.Shared.UnityWrap.DebugWrap.LogWarning("ActorCommon::FindMotionDelayList(" + motionID + "); warning. settings is null.");
                return new float[] { 0 };
            }

            MotionType motionType = (MotionType)System.Enum.ToObject(typeof(MotionType), motionID);

            // Array.Find returns the first setting with a matching motionType, so if a motion is
            // listed twice only the first entry's delays count.
            var found = System.Array.Find(settings, (Common.MotionSetting a) => { return (a.motionType == motionType); } );
			if (found == null)
			{
				return new float[]{0};
			}

			// Returns the setting's own array rather than a copy, so a caller that writes into it
			// changes the stored delays.
			return found.delaylist;
        }

        /// <summary>
        /// モーション別カメラクリップ名.
        /// </summary>
        /// <param name="motionID">
        /// Master.Skill.motionIdに対応したID
        /// </param>
        public string FindCameraClipName(int motionID)
        {
            //IDがおかしい場合は無視
            if (this.settings == null) return null;

            MotionType motionType = (MotionType)System.Enum.ToObject(typeof(MotionType), motionID);

            // The first match wins, as in FindMotionDelayList. A null settings array or no match
            // gives null rather than an empty name.
            var found = System.Array.Find(settings, (Common.MotionSetting a) => { return (a.motionType == motionType); } );
            if (found == null)
            {
                return null;
            }

            return found.cameraClipName;
        }

		/// <summary>
		/// Swaps the motion of the stand state instead of switching actions, so the actor's current
		/// action is kept and only the stand pose changes. isFreeze matters only when enabling.
		/// Passing the value already set does nothing.
		/// </summary>
		public void SetWeakness(bool enabled, bool isFreeze = false)
		{
			if (this.isWeakness == enabled)
			{
				return;
			}

			// Before Start registers the stand action there is nothing to swap. Returning here
			// also leaves isWeakness unchanged, so a later call is not skipped as a repeat.
			if (!this.actionList.ContainsKey(this.BattleStandAction))
			{
				return;
			}
			
			this.isWeakness = enabled;

			if (this.isWeakness)
			{
				if (isFreeze)
				{
					// The second argument tells ChangeMotion whether the stand action is the one
					// currently running.
					this.actionList[this.BattleStandAction].ChangeMotion((int)ActorCommon.ActionType.Freeze, this.currentAction.GetActionID() == this.BattleStandAction);
				}
				else
				{
					this.actionList[this.BattleStandAction].ChangeMotion((int)ActorCommon.ActionType.Illness, this.currentAction.GetActionID() == this.BattleStandAction);
				}
			}
			else
			{
				// Disabling restores the Idle motion, whichever of Freeze or Illness was set.
				this.actionList[this.BattleStandAction].ChangeMotion((int)ActorCommon.ActionType.Idle, this.currentAction.GetActionID() == this.BattleStandAction);
			}
		}

		public void Kill()
		{
			// The flag is set before the switch, so any later entry into Idle, the wave move or
			// the start move goes straight to Impossible.
			this.isDead = true;
			this.ChangeAction((int)ActorCommon.ActionType.Impossible);
		}

		public void Revive()
		{
			// The flag is cleared first; otherwise Idle.Start would send the actor straight back
			// to Impossible.
			this.isDead = false;
			this.ChangeAction((int)ActorCommon.ActionType.Idle);
		}

		public void StepIn(Vector3 targetPos, float distance, int actionId)
		{
			// Uses the current position as the base, so after ActionIn.Exit the actor is back
			// where it was when the step-in began.
			this.StepIn(this.transform.position, targetPos, distance, actionId);
		}

		public void StepIn(Vector3 basePos, Vector3 targetPos, float distance, int actionId)
		{
			this.stepInActionId = actionId;
			// The direction comes from the current position even when basePos differs. Example: an
			// actor at (0,0,0) with target (10,0,0) and distance 2 gets a step-in point of
			// (8,0,0). If the target equals the current position, normalized gives a zero vector
			// and the point is the target itself.
			Vector3 gap = targetPos - this.transform.position;
			this.stepInPosition = targetPos - gap.normalized * distance;
			this.stepBasePosition = basePos;
			// The fields are set first because ChangeAction calls ActionIn.Start at once, and that
			// method reads them.
			this.ChangeAction((int)ActionType.ActionIn);
		}

		public void LookAt(UnityEngine.Vector3 position)
		{
			// Cancels a turn in progress, which was started by name, so only one rotation
			// coroutine runs at a time.
			this.StopCoroutine("_LookAt");

			// Looking at the node's own position would pass a zero vector to LookRotation, so that
			// case is ignored.
			if (position == this.CenterNode.position)
			{
				return;
			}

			// Coroutines cannot run on an inactive GameObject, so an inactive actor is turned at
			// once instead.
			if (this.gameObject.GetActive())
			{
				this.StartCoroutine("_LookAt", UnityEngine.Quaternion.LookRotation(position - this.CenterNode.position));
			}
			else
			{
				this.CenterNode.LookAt(position);
			}
		}
		public void LookAt()
		{
			this.StopCoroutine("_LookAt");

			// Nothing is started when the node already has the identity rotation.
			if (CenterNode.rotation == UnityEngine.Quaternion.identity)
			{
				return;
			}
				
			this.StartCoroutine("_LookAt", UnityEngine.Quaternion.identity);
		}

		IEnumerator _LookAt(UnityEngine.Quaternion targetRotation)
		{
			if (this.IsBigModel)
			{
				// Big models keep their rotation.
				yield break; //CVS2-6916
			}

			UnityEngine.Quaternion from = this.CenterNode.rotation;
			UnityEngine.Quaternion to = targetRotation;
			float rate = 0;
			
			do
			{
				// Progress advances only while the current action is Idle. In any other action the
				// loop just waits a frame, so the turn pauses and later resumes where it stopped.
				if(this.currentAction != null && this.currentAction.GetActionID() == (int)ActorCommon.ActionType.Idle)
				{
					// A full turn takes 0.2 s of Idle time. At 60 frames per second, rate grows by
					// about 0.083 a frame and reaches 1 after about 12 frames; Quaternion.Lerp
					// clamps any overshoot on the last frame.
					rate += UnityEngine.Time.deltaTime / 0.2f;
					this.CenterNode.rotation = UnityEngine.Quaternion.Lerp(from, to, rate);
				}
				yield return 0;
			}while(rate < 1.0f);
		}

		/// <summary>
		/// Builds the action table. Each ActorState is keyed by an ActionType id and given the
		/// motion to play, then follow-ups are wired and the actor starts in MenuIdle. A subclass
		/// that registers more actions must not reuse these ids, because AddAction throws on a
		/// duplicate key.
		/// </summary>
		protected virtual void Start()
		{
			// スタンド状態
			this.idleAction = new Idle(this, 
			                            ActorState.MODE.SYNC_MOTION, 
			                            (int)ActionType.Idle);

			this.AddAction((int)ActionType.Init, new ActorState( 
			                                                    this,
			                                                    ActorState.MODE.CUSTOM,
			                                                    (int)ActionType.Init ));
			this.AddAction((int)ActionType.Idle, this.idleAction);
			// Plays the same motion as Idle but is a plain ActorState, so it has no dead check and
			// no special case for Appear.
			this.AddAction((int)ActionType.IdleNoDisappear, new ActorState(
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Idle ));
			this.AddAction((int)ActionType.Illness, new ActorState(
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Illness ));
			this.AddAction((int)ActionType.Freeze, new ActorState(
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Freeze ));
			// Registered with Attack as its motion, but ActionIn.Start replaces that with the id
			// passed to StepIn.
			this.AddAction((int)ActionType.ActionIn, new ActionIn( 
			                                                      this, 
			                                                      ActorState.MODE.SYNC_MOTION,
			                                                      (int)ActionType.Attack ));
			this.AddAction((int)ActionType.MagicIdle, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.MagicIdle ));
			this.AddAction((int)ActionType.MenuIdle, new ActorState(
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.MenuIdle ));
 
			this.AddAction((int)ActionType.Attack, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Attack ));
			this.AddAction((int)ActionType.Cleave, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Cleave ));
			this.AddAction((int)ActionType.Magic1, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Magic1 ));
			this.AddAction((int)ActionType.Magic2, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Magic2 ));
			this.AddAction((int)ActionType.AttackJumpV, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackJumpV ));
			this.AddAction((int)ActionType.AttackJumpH, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackJumpH ));
			this.AddAction((int)ActionType.AttackJumpS, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackJumpS ));
			this.AddAction((int)ActionType.AttackDashV, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackDashV ));
			this.AddAction((int)ActionType.AttackDashH, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackDashH ));
			this.AddAction((int)ActionType.AttackDashS, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackDashS ));
			this.AddAction((int)ActionType.AttackStayV, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackStayV ));
			this.AddAction((int)ActionType.AttackStayH, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackStayH ));
			this.AddAction((int)ActionType.AttackStayS, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackStayS ));
			this.AddAction((int)ActionType.Attack2Hit, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.Attack2Hit ));
			this.AddAction((int)ActionType.AttackMulti, new ActorState( 
			                                                             this,
			                                                             ActorState.MODE.SYNC_MOTION,
			                                                             (int)ActionType.AttackMulti ));
			this.AddAction((int)ActionType.Damage, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Damage ));			                                                        
			this.AddAction((int)ActionType.Impossible, new ActorState( 
			                                                        this,
			                                                        ActorState.MODE.SYNC_MOTION,
			                                                        (int)ActionType.Impossible ));
			this.AddAction((int)ActionType.Pose, new ActorState( 
														            this,
														            ActorState.MODE.SYNC_MOTION,
														            (int)ActionType.Pose ));


			// 戦闘ウェーブ移動モーション(踏みしめるだけのモーション)
			this.AddAction((int)ActionType.BattleNextWave, new BattleWaveMove( 
																							this,
																							ActorState.MODE.SYNC_MOTION,
																							(int)ActionType.Run ));
			this.AddAction((int)ActionType.BattleStartMove, new BattleStartMove( 
																							this,
																							ActorState.MODE.TIME_LENGTH,
																							0.5f ));

			// Each state listed here returns to the stand action when it ends. Init, Idle,
			// IdleNoDisappear, Freeze, Impossible and BattleNextWave get no follow-up from this
			// list. BattleStandAction is read here once, so the override in effect at Start
			// decides the target.
			this.SetNextAction((int)ActionType.Illness, this.BattleStandAction);
			this.SetNextAction((int)ActionType.ActionIn, this.BattleStandAction);
			this.SetNextAction((int)ActionType.MagicIdle, this.BattleStandAction);
			this.SetNextAction((int)ActionType.MenuIdle, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Attack, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Cleave, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Magic1, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Magic2, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackJumpV, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackJumpH, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackJumpS, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackDashV, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackDashH, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackDashS, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackStayV, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackStayH, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackStayS, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Attack2Hit, this.BattleStandAction);
			this.SetNextAction((int)ActionType.AttackMulti, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Damage, this.BattleStandAction);
			this.SetNextAction((int)ActionType.Pose, this.BattleStandAction);
			this.SetNextAction((int)ActionType.BattleStartMove, this.BattleStandAction);

			// On a fresh controller there is no current action yet, so no Exit runs and MenuIdle
			// starts with a null previous action.
			this.ChangeAction((int)ActionType.MenuIdle);

			// AlwaysAnimate keeps the Animator updating while the model is off screen, so motion
			// timing does not stall when the model is culled.
			this.animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}

		/// <summary>
		/// Stand state that sends a dead actor to Impossible. When entered straight from Appear, it
		/// skips the base Start entirely.
		/// </summary>
		private class Idle : ActorState
		{
			private ActorCommon owner;

			public Idle(ActorCommon aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg)
			{
				this.owner = aOwner;
			}

			public override void Start (ActorState prev_action)
			{
				if (this.owner.isDead)
				{
					this.ChangeAction((int)ActorCommon.ActionType.Impossible);
				}
				else if (prev_action.GetActionID() != (int)ActorCommon.ActionType.Appear)
				{
					base.Start(prev_action);
				}
			}
		}

		/// <summary>
		/// Step-in state. Start faces the centre node from the base toward the step-in point and
		/// switches to the requested motion. Exit puts the actor back at the base and jumps the
		/// animator to the start of Idle.
		/// </summary>
		private class ActionIn : ActorState
		{
			private ActorCommon owner;

			public ActionIn(ActorCommon aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg)
			{
				this.owner = aOwner;
			}

			public override ActorState Exit (ActorState next_action)
			{
				this.owner.gameObject.transform.position = this.owner.stepBasePosition;
				// Plays the Idle animator state on layer 0 from normalized time 0 before handing
				// over to the next action.
				this.owner.animator.Play(ActionType.Idle.ToString(),0,0f);
				return base.Exit (next_action);
			}

			public override void Start(ActorState prev_action)
			{
				// Skipped when the two points coincide, because LookRotation of a zero vector has
				// no direction, and for big models, which keep their rotation.
				if (this.owner.stepInPosition != this.owner.stepBasePosition && !this.owner.IsBigModel) //CVS2-6916
				{
					this.owner.CenterNode.rotation = UnityEngine.Quaternion.LookRotation(this.owner.stepInPosition - this.owner.stepBasePosition);
				}
				this.ChangeMotion(this.owner.stepInActionId, true);
				base.Start (prev_action);
			}
		}
		/// <summary>
		/// Run between waves. The actor faces the identity rotation and moves forward every frame,
		/// then Exit returns it to the position recorded in Start, so the shift lasts only while
		/// the state runs.
		/// </summary>
		private class BattleWaveMove : ActorState
		{
			private ActorCommon owner;
			private Vector3 startPosition = Vector3.zero;

			public BattleWaveMove(ActorCommon aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg)
			{
				this.owner = aOwner;
			}

			public override void Start (ActorState prev_action)
			{
				this.startPosition = this.owner.gameObject.transform.position;
				if (this.owner.isDead)
				{
					this.ChangeAction((int)ActorCommon.ActionType.Impossible);
				}
				else
				{
					this.owner.gameObject.transform.rotation = Quaternion.identity;
					base.Start(prev_action);
				}
			}

			/// <summary>
			/// Translate works in the transform's own space by default. Start set the rotation to
			/// identity, so the world forward vector matches that space and each frame moves the
			/// actor 30 × deltaTime units along +z.
			/// </summary>
			public override bool Run ()
			{
				// 進行方向へ移動
				this.owner.gameObject.transform.Translate(this.owner.gameObject.transform.forward * UnityEngine.Time.deltaTime * WAVE_MOVE_RUN_SPEED_PER_SECOND);
				return base.Run ();
			}
			public override ActorState Exit (ActorState next_action)
			{
				// Undoes the run, so the next action starts at the recorded spot facing the
				// identity rotation.
				this.owner.gameObject.transform.position    = this.startPosition;
				this.owner.gameObject.transform.rotation    = Quaternion.identity;
				return base.Exit (next_action);
			}
		}
		/// <summary>
		/// Entrance run. Start places the actor behind its local origin and plays Run, Run moves it
		/// forward each frame, and Exit snaps it to the origin with the identity rotation.
		/// </summary>
		private class BattleStartMove : ActorState
		{
			private ActorCommon owner;

			public BattleStartMove(ActorCommon aOwner, MODE aMode, float aArg) : base(aOwner, aMode, aArg)
			{
				this.owner = aOwner;
			}

			public override void Start (ActorState prev_action)
			{
				if (this.owner.isDead)
				{
					this.ChangeAction((int)ActorCommon.ActionType.Impossible);
				}
				else
				{
					// 向き0に正し
					this.owner.gameObject.transform.rotation = Quaternion.identity;
					// 位置0に正し完了まで戻す
					this.owner.gameObject.transform.localPosition = UnityEngine.Vector3.zero;
					// With timeLength t, the actor starts 30·t units behind the origin and, if the
					// state lasts t seconds, runs back to it; for example, t = 0.5 gives 15 units.
					this.owner.gameObject.transform.Translate(-(this.owner.gameObject.transform.forward) * this.timeLength * WAVE_MOVE_RUN_SPEED_PER_SECOND);
					// 移動モーション
					this.owner.animator.Play (ActorCommon.MotionType.Run.ToString(), 0 ,0f);
					base.Start(prev_action);
				}
			}

			public override bool Run ()
			{
				// Same forward step as BattleWaveMove: 30 units per second along +z while the
				// rotation stays identity.
				this.owner.gameObject.transform.Translate(this.owner.gameObject.transform.forward * UnityEngine.Time.deltaTime * WAVE_MOVE_RUN_SPEED_PER_SECOND);
				return base.Run ();
			}

			public override ActorState Exit (ActorState next_action)
			{
				// Snaps to the exact origin, so frame-time differences during the run leave the
				// actor neither short of it nor past it.
				this.owner.gameObject.transform.localPosition = UnityEngine.Vector3.zero;
				this.owner.gameObject.transform.rotation	  = UnityEngine.Quaternion.identity;
				return base.Exit (next_action);
			}
		}
	}
}
