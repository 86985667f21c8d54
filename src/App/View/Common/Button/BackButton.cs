/*
 * Clicking steps back through Global.History, but only while this component is enabled.
 */
using App.Controller;
using App.Util;
using UnityEngine;

namespace App.View.Common.Button
{
    /// <summary>
    /// Back 専用のボタン
    /// </summary>
    public class BackButton : ButtonBase
    {
        private void OnClick()
        {
            if (base.enabled) {
                Global.History.Back();
            }
        }
    }
}
