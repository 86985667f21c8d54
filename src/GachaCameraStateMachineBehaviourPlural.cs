/*
 * Two Animator state machine behaviours move the gacha camera between drop and idle states. The
 * single-pull one jumps to GachaDrop while the "Play" bool is set and goes back to an idle state
 * when it clears. The plural one follows the "ProgressFlag" integer through the
 * GachaPluralProgress stages: it holds the default drop state during lot and returns to idle once
 * the result dialog stage is reached. Both pick the next idle from 1 to 4, never the current one.
 */
using System.Linq;
using UnityEngine;

public class GachaCameraStateMachineBehaviour : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        int index = animator.GetInteger("IdleIndex");
        // Candidates are 1 to 4 minus the current index, so the same idle never plays twice in a
        // row; a current value of 2 gives 1, 3 or 4. A current value outside 1 to 4 leaves all
        // four.
        var victims = Enumerable.Range(1, 4).Except(new int[] { index }).ToArray();
        animator.SetInteger("IdleIndex", victims[UnityEngine.Random.Range(0, victims.Length)]);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Checked every frame. Play set outside GachaDrop starts the drop, and Play cleared inside
        // GachaDrop returns to the idle chosen on state entry.
        if (!stateInfo.IsName("GachaDrop") && animator.GetBool("Play"))
        {
            animator.Play("GachaDrop", layerIndex); 
        }

        if (stateInfo.IsName("GachaDrop") && !animator.GetBool("Play"))
        {
            animator.Play(string.Format("GachaCameraIdle_{0}", animator.GetInteger("IdleIndex")), layerIndex);
        }
    }
}

public class GachaCameraStateMachineBehaviourPlural : StateMachineBehaviour
{
    public const string defaultStateName = "GachaDropPlural_0";

    /// <summary>
    /// Stored as integers in the "ProgressFlag" parameter, so the order fixes the values: lot 0,
    /// showItem 1, waitClick 2, resultDialog 3, none 4.
    /// </summary>
    public enum GachaPluralProgress
    {
        lot,
        showItem,
        waitClick,
        resultDialog,
        none,
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Entering the default drop state only re-rolls the idle index. Entering any other state
        // during lot moves progress on to showItem.
        if(stateInfo.IsName(defaultStateName))
        {
            SetIdleIndex (animator);
            return;
        }

        var progress = animator.GetInteger ("ProgressFlag");
        switch(progress)
        {
            case (int)GachaPluralProgress.lot:
            {
                animator.SetInteger ("ProgressFlag", (int)GachaPluralProgress.showItem);
                break;
            }
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The idle index is re-rolled only when leaving the current idle state during
        // resultDialog, so the next return to idle uses a different idle.
        if ((int)GachaPluralProgress.resultDialog != animator.GetInteger ("ProgressFlag"))
        {
            return;
        }

        var stateName = string.Format ("GachaCameraIdle_{0}", animator.GetInteger ("IdleIndex"));
        if (!stateInfo.IsName(stateName))
        {
            return;
        }

        SetIdleIndex (animator);
    }

    private void SetIdleIndex(Animator animator)
    {
        int index = animator.GetInteger("IdleIndex");
        var victims = Enumerable.Range(1, 4).Except(new int[] { index }).ToArray();
        animator.SetInteger("IdleIndex", victims[UnityEngine.Random.Range(0, victims.Length)]);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        int progress = animator.GetInteger ("ProgressFlag");
        int rarity = animator.GetInteger ("Rarity");


       // During lot, the camera is forced back to the default drop state every frame.
       if(progress == (int)GachaPluralProgress.lot)
       {
            animator.Play(defaultStateName, layerIndex); 
            return;
        }

        // showItem and waitClick leave state changes to whatever plays them, and none falls
        // through with no effect.
        if(progress == (int)GachaPluralProgress.showItem)
        {
            return;
        }

        if(progress == (int)GachaPluralProgress.waitClick)
        {
            return;
        }

        if(progress == (int)GachaPluralProgress.resultDialog)
        {
            // During resultDialog with Play cleared, the camera goes to the chosen idle state.
            if (!animator.GetBool("Play"))
            {
                animator.Play(string.Format("GachaCameraIdle_{0}", animator.GetInteger("IdleIndex")), layerIndex);
            }
        }
    }
}
