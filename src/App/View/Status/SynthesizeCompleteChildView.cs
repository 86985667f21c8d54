/*
 * Shows one synthesized skill slot as a list row: a localized label carrying the slot number and
 * the skill's name, with the color of both texts settable from outside.
 */
using Sy.Util;
using App.Controller.Quest;
using App.View.Common;
using UnityEngine;

namespace App.View.Status {
    public class SynthesizeCompleteChildView : ListViewBase {

        [SerializeField]
        private TextView label;

        [SerializeField]
        private TextView content;

        private Model.Artifact.SynthesizeSkill synthesizeSkill;

        /// <summary>
        /// ウィジェット更新
        /// </summary>
        public override void UpdateWidget(Model.ModelBase model) {
            base.UpdateWidget(model);
            synthesizeSkill = model as Model.Artifact.SynthesizeSkill;
            // The slot index is zero-based and shown one-based: index 0 is displayed as slot 1.
            label.text = string.Format(Localization.Get("SynthesizeSkillLabel"), synthesizeSkill.index + 1);
            content.text = synthesizeSkill.skill.name;
        }

        /// <summary>
        /// スロット番号を返します。
        /// </summary>
        public int index {
            // Returns the stored zero-based slot, so it can only be read after UpdateWidget has
            // run.
            get { return synthesizeSkill.index; }
        }

        /// <summary>
        /// テキストカラーをセットします。
        /// </summary>
        /// <param name="color"></param>
        public void SetTextColor(TextViewSetting.FontColor color) {
            label.SetTextColor(color);
            content.SetTextColor(color);
        }
    }
}
