/*
 * A single action in an actor's state machine. The owning ActorController calls Start on entry,
 * Run every frame until it returns false, and Exit, which may redirect to another action. The mode
 * decides how the action ends: SYNC_MOTION waits for the tagged animator state to finish once,
 * TIME_LENGTH waits a fixed number of seconds, and CUSTOM leaves the ending to subclasses. Motions
 * are requested through the animator's integer "MotionID": Start or Run writes motionID, and Run
 * clears it to 0 once a state tagged with that id is current or next.
 */
using UnityEngine;

namespace App.View.Actor {
    public class ActorState {
        public int motionID;        // 再生モーションのID
        public int layerID;
        public ActorState nextAction;   // 次に実行される行動(自身であればループ)

        /// <summary>
        /// Duration in seconds for TIME_LENGTH mode; nowTime counts up toward it from Start.
        /// </summary>
        public float timeLength;

        protected float nowTime;

        protected MODE mode;

        private ActorController owner;

        /// <summary>
        /// Stored and returned through SetActionID and GetActionID; nothing in this class reads it.
        /// </summary>
        private int actionID;

        // Animatorのキャッシュ
        private Animator _animator;

        /// <summary>mode説明
        /// MODE.SYNC_MOTION=0 argをモーションIDとして動く
        /// MODE.TIME_LENGTH=1 argを時間として動く
        /// MODE.CUSTOM=2 派生クラスの処理で動く
        /// </summary>
        public ActorState(ActorController _owner, MODE _mode, float arg)
        {
			// Any arg is accepted. SYNC_MOTION truncates it to a motion id (for example 12.7
			// becomes 12), TIME_LENGTH uses it as seconds, and CUSTOM ignores it. layerID stays 0
			// with this constructor.
			this.owner = _owner;
			// By default an action follows itself, which loops it.
			this.nextAction = this;
            this.mode = _mode;
            switch (this.mode) {
                // 自分側のモーションを直接指定する場合
                case MODE.SYNC_MOTION:
                    this.motionID = (int)arg;
                    break;
                // 単に時間だけ指定する場合
                case MODE.TIME_LENGTH:
                    this.timeLength = arg;
                    break;
            }
        }
        /// <summary>
        /// Same as the float constructor but also sets the animator layer. In TIME_LENGTH mode the
        /// int argument is used as whole seconds.
        /// </summary>
        public ActorState(ActorController _owner, MODE _mode, int _motion_id, int _layer_id)
        {
            owner= _owner;
            nextAction = this;
            mode = _mode;
            layerID = _layer_id;

            switch (mode)
            {
                // 自分側のモーションを直接指定する場合

                case MODE.SYNC_MOTION:
                    motionID = _motion_id;
                    break;

                // 単に時間だけ指定する場合

                case MODE.TIME_LENGTH:
                    timeLength = (float)_motion_id;
                    break;
            }
        }

        public ActorState.MODE GetMode() {
            return mode;
        }

        // animatorをキャッシュして返す
        private Animator animator {
            // Looked up from the owner's children on first use and again on each use while it is
            // still null.
            get {
                if (this._animator == null && this.owner != null) {
                    this._animator = owner.GetComponentInChildren<Animator>();
                }
                return this._animator;
            }
        }

        /// <summary>
        /// 行動開始時に呼ばれる
        /// </summary>
        public virtual void Start(ActorState prev_action) {

            // SYNC_MOTION asks the animator for motionID right away. The other modes clear the
            // request to 0 so that no earlier motion id is left pending.
            this.nowTime = 0;

            switch (mode) {
                // 自分側のモーションを直接指定する場合
                case MODE.SYNC_MOTION:
                    if (this.animator != null) {
                        this.animator.SetInteger("MotionID", motionID);
                    }
                    break;

                // 単に時間だけ指定する場合
                case MODE.TIME_LENGTH:
                    if (this.animator != null) {
                        this.animator.SetInteger("MotionID", 0);
                    }
                    break;
                case MODE.CUSTOM:
                    if (this.animator != null) {
                        this.animator.SetInteger("MotionID", 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// 行動終了時に呼ばれる
        /// </summary>
        /// <param name="next_action">次に開始されるアクションの情報</param>
        /// <returns>遷移先のアクションの情報、遷移先をきめられる</returns>
        public virtual ActorState Exit(ActorState next_action)
        {

            return next_action;

        }

        /// <summary>
        /// 毎フレーム起動される
        /// </summary>
        /// <returns>次のイベントに遷移するならfalse</returns>
        public virtual bool Run() {

            // nowTime keeps counting even without an animator. But with no animator Run always
            // returns true, so even a TIME_LENGTH action never ends.
            bool ret = true;
            this.nowTime+=Time.deltaTime;

            if (this.animator == null) {
                return true;
            }

            //現在動作しているアニメーションの情報取り出し
            AnimatorStateInfo stateInfo = this.animator.GetCurrentAnimatorStateInfo(layerID);

            // Once the requested tag shows up as the current or next state, the request is
            // cleared. For example, MotionID 12 is reset to 0 as soon as a state tagged "12" is
            // entered or being entered.
            if (this.animator.GetInteger("MotionID") != 0) {

                // 遷移中は初期化しない
                if ((this.animator.GetNextAnimatorStateInfo(layerID).IsTag(motionID.ToString())) || (stateInfo.IsTag(motionID.ToString()))) {
                    this.animator.SetInteger("MotionID", 0);
                }
            }
            else {
                // With no pending request, a SYNC_MOTION action whose tagged state is not current
                // asks for it again and skips the end checks this frame.
                if (this.mode == MODE.SYNC_MOTION) {
                    if (!stateInfo.IsTag(motionID.ToString())){
                        this.animator.SetInteger("MotionID", motionID);
                        return true;
                    }
                }
            }

            switch (mode) {
                // 自分側のモーションを直接指定する場合
                case MODE.SYNC_MOTION:
                    // Only a non-looping tagged state can end the action, after it has played once
                    // (normalizedTime ≥ 1). A looping one runs until something changes the action.
                    if (stateInfo.IsTag(motionID.ToString())) {
                        if (!this.animator.GetCurrentAnimatorStateInfo(layerID).loop) {
                            if (this.animator.GetCurrentAnimatorStateInfo(layerID).normalizedTime >= 1.0f) {
                                ret = false;
                            }
                        }
                    }
                    break;

                // 単に時間だけ指定する場合
                case MODE.TIME_LENGTH:
                    //指定時間分動いているか
                    if (this.nowTime >= this.timeLength){
                        // For example, with timeLength 1.0 the action ends on the first frame on
                        // which the summed frame times reach 1 s.
                        ret = false;
                    }
                    break;
                case MODE.CUSTOM:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 行動中に入力を受ける
        /// </summary>
        public virtual void OnInput() {
        }

        //-------------------------
        //public func
        //-------------------------

        //指定したidのアクションに変更する
        public bool ChangeAction(int id) {
            // Both helpers forward to the owning controller, which decides whether the change
            // happens.
            return owner.ChangeAction(id);
        }

        //連鎖転移するアクションをセットする
        public void SetChainAction(int id) {
            owner.SetChainAction(id);
        }

        //指定したモーションに変更
        public void ChangeMotion(int id,bool playImmediate = false)
        {
            // Without playImmediate, the new id reaches the animator only through Run's
            // re-request, which happens only in SYNC_MOTION mode.
            this.motionID = id;
            if(playImmediate
                && this.animator != null)
            {
                this.animator.SetInteger("MotionID", this.motionID);
            }
        }

        //動作の遷移中をチェック(true:遷移中)
        public bool IsTransition()
        {
            if (this.animator == null)
            {
                return false;
            }
            // Counts as a transition whenever the current state on this layer lacks the motionID
            // tag; the answer is false when there is no animator.
            AnimatorStateInfo stateInfo = this.animator.GetCurrentAnimatorStateInfo(layerID);
            //再生中でないモーションであるなら遷移中
            return !stateInfo.IsTag(motionID.ToString());
        }

        public int GetActionID() {
            return actionID;
        }

        public void SetActionID(int action_id) {
            actionID = action_id;
        }

        public enum MODE {
            SYNC_MOTION = 0,
            TIME_LENGTH,
            CUSTOM,
        };
    }
}
