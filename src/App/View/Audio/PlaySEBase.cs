/*
 * Plays a sound through SyAudio when the UI event chosen by trigger reaches this component.
 * Subclasses only supply the sound name through GetSEName.
 */
using Sy.Util;
using UnityEngine;

namespace App.View.Audio
{
    public abstract class PlaySEBase : MonoBehaviour
    {
        public enum Trigger
        {
            OnClick,
            OnMouseOver,
            OnMouseOut,
            OnPress,
            OnRelease,
        }

        public Trigger trigger = Trigger.OnClick;

        public virtual string GetSEName()
        {
            return string.Empty;
        }

        public void Play()
        {
            SyAudio.PlaySE(GetSEName());
        }

        void OnHover(bool isOver)
        {
            if (!enabled) return;

            // && binds tighter than ||, so this plays on hover-in for OnMouseOver and on hover-out
            // for OnMouseOut.
            if (isOver && trigger == Trigger.OnMouseOver ||
                !isOver && trigger == Trigger.OnMouseOut)
            {
                Play();
            }
        }

        void OnPress(bool isPressed)
        {
            if (!enabled) return;

            // Presses pair the same way: OnPress plays when the press goes down and OnRelease when
            // it is released.
            if (isPressed && trigger == Trigger.OnPress ||
                !isPressed && trigger == Trigger.OnRelease)
            {
                Play();
            }
        }

        void OnClick()
        {
            if (!enabled || trigger != Trigger.OnClick) return;
            Play();
        }
    }
}
