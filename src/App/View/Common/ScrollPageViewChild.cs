/*
 * Relays drag start, drag and drag end events from this object to delegates, which
 * ScrollPageView.Awake sets; a null delegate turns the event into a no-op.
 */
using System;
using UnityEngine;

namespace App.View.Common
{
    public class ScrollPageViewChild : MonoBehaviour
    {
        public Action OnDragStartIcon;
        public Action<Vector2> OnDragIcon;
        public Action OnDragEndIcon;

        /// <summary>
        /// These private methods are reached by name through Unity messaging, such as NGUI's drag
        /// events.
        /// </summary>
        private void OnDragStart()
        {
            if (OnDragStartIcon != null)
            {
                OnDragStartIcon();
            }
        }

        private void OnDrag(Vector2 delta)
        {
            if (OnDragIcon != null)
            {
                OnDragIcon(delta);
            }
        }

        private void OnDragEnd()
        {
            if (OnDragEndIcon != null)
            {
                OnDragEndIcon();
            }
        }
    }
}
