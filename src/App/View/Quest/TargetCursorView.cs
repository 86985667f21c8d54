/*
 * Bobs a cursor forever, starting from Start: localPosition tweens 15 units down relative to where
 * it is and back, 0.3 s each way.
 */
using UnityEngine;
using Holoville.HOTween;

namespace App.View.Quest
{
  public class TargetCursorView : MonoBehaviour
  {
    Vector3 moveDown = new Vector3(0f, -15f);

    void Start()
    {
      PlayAnimation();
    }

    void PlayAnimation()
    {
      HOTween.To(transform, 0.3f, new TweenParms().
        Prop("localPosition", moveDown, true).
        Loops(-1, LoopType.Yoyo));
    }
  }
}
