/*
 * Activates on and deactivates off when the value at BindPath is true, or is any non-null value
 * that is not a bool; a false or null value does the reverse.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した bool で、他指定した on off オブジェクトを切り替えるビューです
    /// </summary>
    public class BindSwitchView : BindSingleView
    {
        public GameObject on;
        public GameObject off;

        public override void UpdateView ()
        {
            var value = this.GetByPath (this.BindPath);
            bool b = false;
            if (value is bool) {
                b = (bool)value;
            } else {
                b = (value != null); // should exist one
            }
            if(b) {
                this.on.SetActive(true);
                this.off.SetActive(false);
            } else {
                this.on.SetActive(false);
                this.off.SetActive(true);
            }
        }
    }
}
