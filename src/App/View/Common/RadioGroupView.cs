/*
 * Keeps a selected index over a fixed set of buttons and moves a cursor object onto the selected
 * button.
 */
using UnityEngine;

namespace App.View.Common
{
    public class RadioGroupView : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] Buttons;

        [SerializeField]
        private GameObject Cursor;

        public int Index { get; protected set; }

        public int Count
        {
            get
            {
                return Buttons.Length;
            }
        }

        public void SetIndex(int index)
        {
            // Out-of-range values are clamped rather than rejected; with five buttons, 7 becomes 4
            // and -1 becomes 0.
            Index = Mathf.Clamp(index, 0, Buttons.Length - 1);
            Cursor.transform.position = Buttons[Index].transform.position;
        }
    }
}
