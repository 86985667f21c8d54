/*
 * Keeps an on/off state that SetToggleButton shows through two optional objects, and that OnClick
 * inverts while the button is enabled.
 */
using UnityEngine;

namespace App.View.Common.Button
{
    /// <summary>
    /// ON/OFF を切り替えるスイッチ。タップで反転し、onObject/offObject の表示を切り替える。
    /// </summary>
    public class ToggleSwitchButton : ButtonBase
    {
        public GameObject onObject;
        public GameObject offObject;

        private bool isOn;

        public void SetToggleButton(bool on)
        {
            // The state is stored even when both objects are null.
            isOn = on;
            if (onObject != null) onObject.SetActive(isOn);
            if (offObject != null) offObject.SetActive(!isOn);
        }

        public bool IsSwitchEnabled()
        {
            return isOn;
        }

        public void OnClick()
        {
            // A disabled button ignores the click and keeps its state.
            if (!IsEnabled()) return;
            SetToggleButton(!isOn);
        }
    }
}
