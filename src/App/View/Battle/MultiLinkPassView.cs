/*
 * Turns drag and click events into callbacks: OnPass fires at drag end when the stored drag delta
 * has a y above 3, and OnSelect fires on click.
 */
using UnityEngine;

namespace App.View.Battle
{
    public class MultiLinkPassView : MonoBehaviour
    {
        Vector2 dragVector = Vector2.zero;
        public System.Action OnPass = null;
        public System.Action OnSelect = null;

        void OnDrag(Vector2 delta)
        {
            // Keeps only the latest delta, not a sum, and it is never reset.
            dragVector = delta;
        }

        void OnDragEnd()
        {
            if (dragVector.y > 3.0f && OnPass != null)
            {
                OnPass();
            }
        }

        void OnClick()
        {
            if (OnSelect != null)
            {
                OnSelect();
            }
        }
    }
}
