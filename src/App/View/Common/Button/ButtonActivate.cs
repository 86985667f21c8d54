/*
 * SetEnable sets the inherited buttonEnabled and mirrors it onto two optional objects:
 * EnableObject is shown when enabled and DisableObject when disabled.
 */
using App.Controller;
using App.Util;
using UnityEngine;

namespace App.View.Common.Button
{
    /// <summary>
    /// GameObjectの有効無効を切り替えるボタン
    /// </summary>
    public class ButtonActivate : ButtonBase
    {
        public GameObject EnableObject;
        public GameObject DisableObject;

        public void SetEnable(bool enable)
        {
            buttonEnabled = enable;
            if(EnableObject != null) EnableObject.SetActive(buttonEnabled);
            if(DisableObject != null) DisableObject.SetActive(!buttonEnabled);
        }

    }
}
