/*
 * Plays press, click and release tween effects on a UI element. It swaps the element's UITweener
 * components for copies of the template tweeners that UIPartsAnimation returns for an animation
 * type. OnPress and OnClick pick the type, then call ReplaceAnimation and Play. Update watches an
 * ongoing press and plays the release effect once the pointer leaves the object. OnPress, OnClick
 * and Update share the isPressing flag.
 */
using UnityEngine;
using System.Reflection;
using App.Util;

namespace App.View.Animation
{
    public class PlayTweenAnimation : MonoBehaviour
    {
        public App.Util.UIPartsAnimation.AnimationType ClickAnimation;
        public App.Util.UIPartsAnimation.AnimationType PressAnimation;
        public App.Util.UIPartsAnimation.AnimationType ReleaseAnimation;
        protected bool isPressing = false;


        /// <summary>
        /// 現在保持しているアニメーションの再生
        /// </summary>
        protected void Play()
        {
            UITweener[] tweeners = GetComponents<UITweener>();
            for ( int i = 0; i < tweeners.Length; i++ )
            {
                // Reset comes before Play so each tween restarts from its start values, even if an
                // earlier run was still going or had finished.
                tweeners[i].Reset();
                tweeners[i].Play( true );
            }
        }


        /// <summary>
        /// 指定アニメーションの再生
        /// </summary>
        /// <param name="animation">アニメーション</param>
        public void Play(App.Util.UIPartsAnimation.AnimationType animation)
        {
            ReplaceAnimation ( animation );
            Play ();
        }

        /// <summary>
        /// マウスが押下したときの挙動
        /// </summary>
        /// <param name="isPressed">押下状態</param>
        public virtual void OnPress(bool isPressed)
        {
            if ( !enabled ) return;

            // Recorded even when no press effect is set, so Update can still play the release
            // effect later.
            isPressing = isPressed;

            if ( isPressed
                 && !PressAnimation.Equals ( App.Util.UIPartsAnimation.AnimationType.None ) )
            {
                ReplaceAnimation ( PressAnimation );
                Play ();
            }
        }

        private void Update()
        {
            if ( !isPressing
                || ReleaseAnimation.Equals ( App.Util.UIPartsAnimation.AnimationType.None ) )
            {
                return;
            }

            // Release fires when nothing, or some other object, is under the pointer; the flag is
            // then cleared so it plays only once per press.
            if ( UICamera.hoveredObject == null
                 || !UICamera.hoveredObject.Equals ( gameObject ) )
            {
                ReplaceAnimation ( ReleaseAnimation );
                Play ();

                isPressing = false;
            }
        }

        /// <summary>
        /// マウスがクリックした時の挙動
        /// </summary>
        public virtual void OnClick()
        {
            if ( !enabled
                || ClickAnimation.Equals ( App.Util.UIPartsAnimation.AnimationType.None ) )
            {
                return;
            }

            ReplaceAnimation ( ClickAnimation );
            Play ();

            // Clearing the flag stops Update from also playing the release effect after a click.
            isPressing = false;
        }

        /// <summary>
        ///  指定のアニメーションに入れ替える
        /// </summary>
        /// <param name="animation">指定アニメーション</param>
        protected void ReplaceAnimation(App.Util.UIPartsAnimation.AnimationType animation)
        {
            DestroyComponents();

            var skinObject = SySingleton<UIPartsAnimation>.GetInstance ();
            var tweeners = skinObject.GetAnimation ( animation );
            // With no template tweeners the element is left with none, since the old ones were
            // destroyed just above.
            if ( tweeners == null || tweeners.Length <= 0 ) return;

            for ( int i = 0; i < tweeners.Length; i++ )
            {
                var tweener = gameObject.AddComponent ( tweeners[i].GetType () );
                // Every public field of the template is copied by reflection onto the new
                // component, so the copy takes the template's settings.
                var fields = tweeners[i].GetType ().GetFields ();
                foreach ( var field in fields )
                {
                    field.SetValue ( tweener, field.GetValue ( tweeners[i] ) );
                }
            }
        }

        /// <summary>
        /// 動的に追加したコンポーネントを削除する
        /// </summary>
        protected void DestroyComponents()
        {
            var tweeners = GetComponents<UITweener> ();
            for ( int i = 0; i < tweeners.Length; i++ )
            {
                Destroy ( tweeners[i] );
            }
            tweeners = null;
        }
    }
}
