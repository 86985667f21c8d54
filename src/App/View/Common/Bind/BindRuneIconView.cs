/*
 * Passes the value at BindPath to the RuneIconView on the same object; a null value is skipped,
 * and a value that is not a Rune reaches UpdateWidget as null through the as cast.
 */
using UnityEngine;
using App.Model;
using App.Model.Artifact;
using App.View.Equip;

namespace App.View.Common.Bind
{
    using RuneIconView = App.View.Equip.RuneIconView;
    public class BindRuneIconView : BindSingleView
    {
        private RuneIconView iconView;

        public override void Awake ()
        {
            base.Awake ();

            this.iconView = base.GetComponent<RuneIconView> ();
        }

        public override void UpdateView ()
        {
            var valueObj = this.GetByPath (this.BindPath);
            if (valueObj != null) {
                this.iconView.UpdateWidget (valueObj as Rune);
            }
        }
    }
}
