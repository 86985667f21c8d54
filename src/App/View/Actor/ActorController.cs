/*
 * Runs one actor's state machine of ActorState objects keyed by int id and wraps the Animator it
 * drives. AddAction fills the table, SetNextAction links follow-ups, and ChangeAction starts a
 * state. Each Update runs the current state; once Run returns false, control moves to the chained
 * action if one is set, else to the state's nextAction, and Exit may replace that choice before
 * Start receives the previous state. An AnimatorOverrideController, created on first use, lets
 * callers swap single clips.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace App.View.Actor
{
    public class ActorController : MonoBehaviour
	{
        // この2つのActionがかちあった場合は、currentActionを優先
        protected ActorState currentAction;
        protected ActorState chainAction;

        /// <summary>
        /// Ids must be unique: AddAction uses Dictionary.Add, which throws on a duplicate.
        /// </summary>
        protected Dictionary<int, ActorState> actionList = new Dictionary<int, ActorState>();
        private AnimatorOverrideController _overrideMotion = null;
        protected AnimatorOverrideController overrideMotion
        {
            get 
            { 
                if (_overrideMotion == null)
                {

                    _overrideMotion = new AnimatorOverrideController();
                }
                return _overrideMotion;
            }
        }
        
        private Animator _animator = null;
        protected Animator animator
        {
            get { 
				// Searched among child objects on first access, so the Animator can live on a
				// swapped-in child model. If none is found the field stays null and the search
				// runs again on the next access.
				if (_animator == null 
				    && (this.gameObject != null))
				{
					_animator = this.GetComponentInChildren<Animator>(); // モデルスワップでCharModelがアタッチされないオブジェクトが返ってくる場合があるので、gameObject.AddComponent<Animator>()からGetComponentInChildren<Animator>()に修正
				}
				return _animator; 
			}
        }

        public Dictionary<int, ActorState> AllActionList
        {
            get { return this.actionList; }
        }

        private void OnDestroy()
        {
            if (_overrideMotion != null)
            {
                // Detaches the base controller before dropping the override that this actor
                // created.
                _overrideMotion.runtimeAnimatorController = null;
                _overrideMotion = null;
            }
        }

		protected virtual void Update()
		{
			if (this.currentAction == null)
			{
				return;
			}

			// A false return from Run ends the state. A pending chain action wins over nextAction
			// and is used up; Exit may substitute another state, and the result must be non-null
			// because Start is called on it.
			if(!this.currentAction.Run())
			{
				ActorState next_action;
				if(this.chainAction != null)
				{
					next_action = this.chainAction;
					this.chainAction = null;
				}
				else
				{
					next_action = this.currentAction.nextAction;
				}
				next_action = this.currentAction.Exit(next_action);
				ActorState prev_action = this.currentAction;
				this.currentAction = next_action;
				this.currentAction.Start(prev_action);
			}
		}

		public virtual void OnInput()
		{
			if(this.currentAction == null)
			{
				return;
			}

			this.currentAction.OnInput();
		}
		public virtual void SetChainAction(ActorState action)
		{
			this.chainAction = action;
		}
		public virtual void SetChainAction(int id)
		{
			this.SetChainAction(this.actionList[id]);
		}
		public ActorState GetChainAction()
		{
			return this.chainAction;
		}
		public bool ChangeAction(ActorState action)
		{
			if(this.currentAction != null)
			{
				action = this.currentAction.Exit(action);
			}
			ActorState prev_action = this.currentAction;
			// A direct switch discards any pending chain action, so a chain set before this call
			// never runs.
			this.chainAction = null;
			this.currentAction = action;
			this.currentAction.Start(prev_action);
			return true;
		}
		/// <summary>
		/// Returns false and leaves the current state running when the id is not registered.
		/// </summary>
		public virtual bool ChangeAction(int id)
		{
			if(this.actionList.ContainsKey(id))
			{
				return this.ChangeAction(this.actionList[id]);
			}
			return false;
		}
		public ActorState GetAction(int id)
		{
			// Throws KeyNotFoundException for an unregistered id, unlike ChangeAction(int).
			return this.actionList[id];
		}
		public void AddAction(int id, ActorState action)
		{
			action.SetActionID(id);
			this.actionList.Add(id, action); 
		}
		public void SetNextAction(int action_id, int next_action_id)
		{
			// Both ids must already be registered. The link points to the instance, so a state
			// added again after ClearAction is not linked.
			this.actionList[action_id].nextAction = this.actionList[next_action_id];
		}
		public int GetCurrentActionID()
		{
			// Linear search by instance. Returns -1 when no state is running; if one instance is
			// registered under two ids, it returns whichever the dictionary yields first.
			foreach(KeyValuePair<int, ActorState> pair in this.actionList)
			{
				if(pair.Value == this.currentAction)
				{
					return pair.Key;
				}
			}
			return -1;
		}
		public void ClearAction()
		{
			this.currentAction = null;
			this.chainAction = null;
			this.actionList.Clear();
		}

		public virtual void ChangeAnimator(RuntimeAnimatorController aAnimatorController)
		{
            overrideMotion.runtimeAnimatorController = aAnimatorController;
			// The override wraps the given controller and is installed in its place; its name is
			// copied from the given controller, then Rebind applies the change.
			animator.runtimeAnimatorController = this.overrideMotion;
			animator.runtimeAnimatorController.name = aAnimatorController.name;
			animator.Rebind ();
		}

        public void OverrideMotion(string aName, AnimationClip aClip)
        {
            // Matching is by substring of the original clip name and the first match wins, so a
            // short name such as "Attack" can hit "Attack2Hit", depending on clip order.
            var pair = overrideMotion.clips.FirstOrDefault(a => a.originalClip.name.Contains(aName));
            if (pair == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogWarning(string.Format("OverrideMotion: cannnot override originalclip={0}, overrideclip={1}", aName, aClip.name));
                return;
            }
            overrideMotion[pair.originalClip] = aClip;
            animator.runtimeAnimatorController = this.overrideMotion;
            animator.Rebind();
        }
        public string GetOriginalMotionName(string name)
        {
            var pair = overrideMotion.clips.FirstOrDefault(a => a.originalClip.name.Contains(name));
            if (pair == null)
            {
                return string.Empty;
            }
            return pair.originalClip.name;
        }

		public bool IsTransition()
		{
			return this.currentAction.IsTransition();
		}
public float GetMotionTime()
{
    // Normalized time of the current layer-0 state: 0 at its start and 1 after one full play,
    // growing past 1 on looping clips.
    return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
}
public void SetMotionTime(float position)
{
    // Restarts the current layer-0 state at the given normalized time.
    animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, position);
}
public void SetMotionSpeed(float speed)
{
    animator.speed = speed;
}
	}
}
