/*
 * Extends NGUI's input so that in click mode, which is the default, selecting the field does
 * nothing. A click that did not follow a drag starts editing and raises OnFocusIn instead; outside
 * click mode, selection does this. Deselecting always ends editing and raises OnFocusOut. isDrag
 * is cleared on press and set by any drag, so a scroll gesture across the field does not open it.
 */
using System;
using UnityEngine;

namespace App.NGUI
{
    /// <summary>
    /// Input field is a basic tool responsible for text input.
    /// </summary>
    public class NGUIUIInput : UIInput
    {
        public Action<NGUIUIInput> OnFocusIn;
        public Action<NGUIUIInput> OnFocusOut;

        public bool IsClickMode = true;

        /// <summary>
        /// Input field can be either selected or deselected. Update that state as needed.
        /// </summary>
        protected override void OnSelect(bool isSelected)
        {
            if (isSelected)
            {
                if (IsClickMode)
                {
                    return;
                }

                OnSelectEvent();
                if (OnFocusIn != null)
                {
                    OnFocusIn(this);
                }
            }
            else
            {
                OnDeselectEvent();
                if (OnFocusOut != null)
                {
                    OnFocusOut(this);
                }
            }
        }

        bool isDrag = false;

        protected override void OnPress(bool isDown)
        {
            base.OnPress(isDown);

            if (isDown)
            {
                isDrag = false;
            }
        }

        protected override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);

            isDrag = true;
        }

        protected override void OnClick()
        {
            if (!IsClickMode || isDrag)
            {
                return;
            }

            OnSelectEvent();
            if (OnFocusIn != null)
            {
                OnFocusIn(this);
            }
        }
    }
}
