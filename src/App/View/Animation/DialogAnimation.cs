/*
 * Animates a dialog panel in and out by sliding it from a screen edge with a small overshoot, by
 * scaling it up from half size, or not at all, and fades an optional backdrop panel. Awake records
 * the resting position and derives the off-screen and overshoot points from it, and Show and Hide
 * then tween between these with HOTween. The current tween is kept in one field, so each new Show
 * or Hide first forces the previous one to finish and runs its completion callback.
 * startAnimationing is raised during Show and cleared when the dialog's or the backdrop's tween
 * ends, or at once when there is nothing to animate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using Holoville.HOTween;

namespace App.View.Animation
{
    //　ダイアログのアニメーション設定クラス	
    public class DialogAnimation : ControllerAnimation
    {
        /// <summary>
        /// Left, Right, Top and Bottom slide the dialog in from that screen edge; Popup scales it
        /// from half size; None shows and hides it without motion.
        /// </summary>
        public enum Type
        {
            Left,
            Right,
            Top,
            Bottom,
            Popup,
            None
        }

        /// <summary>
        /// Backdrop alpha that counts as hidden: Show fades the backdrop in only when its alpha is
        /// at or below this value, and InitBackgroundAlpha resets it to exactly this value.
        /// </summary>
        private const float BACKGROUND_ALPHA_MIN = 0.0015f;

        [SerializeField]
        public UIPanel animationTarget;
        /// <summary>
        /// Hidden from the Inspector, so it is set from code; when it is null or backgroundNone is
        /// set, no backdrop fade runs.
        /// </summary>
        [HideInInspector]
        public UIPanel backgroundTarget;

        [SerializeField]
        public bool backgroundNone;

        [SerializeField]
        public Type animationType = Type.None;

        /// <summary>
        /// Duration in seconds of every Hide tween, for both the dialog and the backdrop.
        /// </summary>
        public float HIDE_SPEED = 0.15f;

        /// <summary>
        /// Resting local position captured in Awake; hidePosition is the off-screen start and
        /// overPosition the overshoot point, and both are derived from it.
        /// </summary>
        private Vector3 showPosition;
        private Vector3 overPosition;
        private Vector3 hidePosition;
        /// <summary>
        /// The only tween skipTween can finish; during a slide Show it holds the overshoot tween
        /// first and then the settle tween.
        /// </summary>
        private Tweener tweener;
        [HideInInspector]
        public bool startAnimationing = false;

        /// <summary>
        /// The transform that is moved or scaled; it defaults to the target panel's transform, or
        /// to this object's when there is no panel.
        /// </summary>
        public Transform animationTransform;

        void Awake()
        {
            // Falls back to the first UIPanel found on this object or its children.
            if (animationTarget == null)
            {
                animationTarget = GetComponentInChildren<UIPanel>();
            }

            if (animationTransform == null)
            {
                animationTransform = animationTarget != null ? animationTarget.transform : transform;
            }

            // Order matters: both derived points read showPosition, so it must be stored before
            // they are computed.
            showPosition = animationTransform.localPosition;
            hidePosition = GetHidePosition();
            overPosition = GetOverPosition();

            HOTween.Init(true, true, true);
        }

        //表示
        public override void Show(System.Action complete = null)
        {
            // Finishes any Show or Hide still running, which runs that call's completion callback
            // before this one starts.
            skipTween();
            startAnimationing = true;
            // Without a transform or a panel there is nothing to animate, so the callback runs at
            // once and the flag is cleared.
            if (animationTransform == null)
            {
                if (complete != null)
                {
                    complete();
                }
                startAnimationing = false;
                return;
            }

            if (animationTarget == null)
            {
                if (complete != null)
                {
                    complete();
                }
                startAnimationing = false;
                return;
            }

            if (animationType == Type.Popup)
            {
                // Popup starts at half scale and grows to full size over 0.1 seconds with a cubic
                // ease-out.
                animationTransform.localScale = Vector3.one / 2f;

                tweener = HOTween.To(this.animationTransform, 0.1f,
                                    new TweenParms()
                                    .Prop("localScale", Vector3.one, false)
                                    .Ease(EaseType.EaseOutCubic)
                                    .OnComplete(() =>
                                                {
                                                    if (complete != null)
                                                    {
                                                        complete();
                                                    }
                                                    animationTarget.alpha = 1f;
                                                    startAnimationing = false;
                                                }));
            }
            else if (animationType == Type.None)
            {
                if (complete != null)
                {
                    complete();
                }
                startAnimationing = false;
            }
            else
            {
                // Slide: the dialog jumps to the off-screen point, moves to the overshoot point
                // over 0.25 seconds, then settles at the resting point over 0.15 seconds; for Left
                // with a screen width of 800 and a resting x of 0, that path is -800 to 20 to 0.
                animationTransform.localPosition = hidePosition;

                tweener = HOTween.To(this.animationTransform, 0.25f,
                                    new TweenParms()
                                    .Prop("localPosition", overPosition, false)
                                    .OnComplete(() =>
                                    {
                                        // Replacing tweener here keeps skipTween pointed at the
                                        // tween that is still running.
                                        tweener = HOTween.To(this.animationTransform, 0.15f,
                                            new TweenParms()
                                            .Prop("localPosition", showPosition, false)
                                            .OnComplete(() =>
                                            {
                                                if (complete != null)
                                                {
                                                    complete();
                                                }
                                                animationTarget.alpha = 1f;
                                                startAnimationing = false;
                                            }));
                                    }));

                // 0.4 seconds is both legs together (0.25 + 0.15); after that wait, skipTween
                // completes whatever remains, so complete still runs if the chain has not
                // finished.
                CoroutineWrapper.BeginCoroutine(ForceQuitTween(0.4f), this);
            }

            // Set right away, so the panel is visible for the whole tween and not only from its
            // end.
            animationTarget.alpha = 1f;
            // The backdrop fades in only when it is at the hidden threshold, so a backdrop that is
            // already visible is not faded again.
            if (hasBackground() && backgroundTarget.alpha <= BACKGROUND_ALPHA_MIN)
            {
                InitBackgroundAlpha();
                backgroundTarget.gameObject.SetActive(true);
                // When the backdrop fades in, the fade's end only clears startAnimationing;
                // complete runs once, from the dialog tween's own call.
                HOTween.To(this.backgroundTarget, 0.4f,
                           new TweenParms().Prop("alpha", 1)
                           .OnComplete(() =>
                           {
                               startAnimationing = false;
                           }));
            }
        }

        //非表示
        public override void Hide(System.Action complete = null)
        {
            // As in Show, any pending tween is finished first; Hide never changes
            // startAnimationing.
            skipTween();
            if (animationTransform == null)
            {
                if (complete != null)
                {
                    complete();
                }
                return;
            }

            if (animationTarget == null)
            {
                if (complete != null)
                {
                    complete();
                }
                return;
            }

            if (animationType == Type.Popup)
            {
                // Popup shrinks from full to half scale over HIDE_SPEED, and the panel turns
                // transparent when the tween ends.
                animationTransform.localScale = Vector3.one;
                tweener = HOTween.To(this.animationTransform, HIDE_SPEED,
                                    new TweenParms()
                                    .Prop("localScale", (Vector3.one / 2f), false)
                                    .OnComplete(() =>
                                                {
                                                    if (complete != null)
                                                    {
                                                        complete();
                                                    }
                                                    animationTarget.alpha = 0f;
                                                }));
            }
            else if (animationType != Type.None)
            {
                // Slides from the resting point straight to the off-screen point in one leg, with
                // no overshoot.
                this.animationTransform.localPosition = showPosition;
                tweener = HOTween.To(this.animationTransform, HIDE_SPEED,
                                    new TweenParms()
                                    .Prop("localPosition", hidePosition, false)
                                    .OnComplete(() =>
                                                {
                                                    if (complete != null)
                                                    {
                                                        complete();
                                                    }
                                                    animationTarget.alpha = 0f;
                                                }));
            }

            // The backdrop fades out only when the scene manager's dialog backdrop count is
            // exactly 1; with any other count it is left unchanged.
            if (hasBackground() && Global.SceneManager.DialogBackGroundCount == 1)
            {
                // The fade starts from full alpha and eases toward 0 with a quartic ease-in, so it
                // speeds up toward its end.
                backgroundTarget.alpha = 1f;
                HOTween.To(backgroundTarget, HIDE_SPEED,
                    new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInQuart));
            }

            // None has no tween to wait for, so its callback runs here, after the backdrop fade
            // has started.
            if (animationType == Type.None && complete != null)
            {
                complete();
            }
        }

        /// <summary>
        /// True only when a backdrop panel is set and backgroundNone is off.
        /// </summary>
        public bool hasBackground()
        {
            return !backgroundNone && backgroundTarget != null;
        }

        /// <summary>
        /// Started by a slide Show to finish its tween chain after wait seconds of scaled time.
        /// </summary>
        private IEnumerator ForceQuitTween(float wait)
        {
            yield return new WaitForSeconds(wait);
            skipTween();
        }

        /// <summary>
        /// Completing a tween runs its OnComplete, which in a slide Show replaces tweener with the
        /// settle tween; because the loop reads the field again, it completes that tween too before
        /// killing it and clearing the field.
        /// </summary>
        void skipTween()
        {
            if (tweener == null)
            {
                return;
            }

            while (!this.tweener.isComplete)
            {
                this.tweener.Complete();
            }
            this.tweener.Kill();
            this.tweener = null;
        }

        //どの角度で出現するかをtypeで設定	
        private Vector3 GetHidePosition()
        {
            // Off-screen start for each slide direction, keeping the other resting coordinates;
            // Bottom stops a fifth of the screen short, so with a height of 1000 it starts at y
            // -800. Popup and None get the origin, which their branches never use.
            switch (animationType)
            {
                case Type.Left:
                    return new Vector3(-SafeScreen.width, showPosition.y, showPosition.z);
                case Type.Right:
                    return new Vector3(SafeScreen.width, showPosition.y, showPosition.z);
                case Type.Top:
                    return new Vector3(showPosition.x, SafeScreen.height, showPosition.z);
                case Type.Bottom:
                    float bottomMargin = SafeScreen.height / 5;
                    return new Vector3(showPosition.x, -SafeScreen.height + bottomMargin, showPosition.z);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Overshoot point 20 units past the resting point in the direction of travel, for example
        /// x + 20 when sliding in from the left.
        /// </summary>
        private Vector3 GetOverPosition()
        {
            switch (animationType)
            {
                case Type.Left:
                    return new Vector3(showPosition.x + 20f, showPosition.y, showPosition.z);
                case Type.Right:
                    return new Vector3(showPosition.x - 20f, showPosition.y, showPosition.z);
                case Type.Top:
                    return new Vector3(showPosition.x, showPosition.y - 20f, showPosition.z);
                case Type.Bottom:
                    return new Vector3(showPosition.x, showPosition.y + 20f, showPosition.z);
                default:
                    return Vector3.zero;
            }
        }

        public void InitBackgroundAlpha()
        {
            if (backgroundTarget != null)
            {
                backgroundTarget.alpha = BACKGROUND_ALPHA_MIN;
            }
        }
    }
}
