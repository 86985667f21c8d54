/*
 * List row for a master skill in the synthesis detail list: UpdateWidget stores the model in the
 * base, then writes active skills as "name:description" and every other skill as its name alone.
 */
using App.Model;
using App.Model.Master;
using App.View.Common;
using UnityEngine;

namespace App.View.Status {
    using Skill = App.Model.Master.Skill;
    public class SynthesizeDetailItemView : ListViewBase {

        /// <summary>
        /// ラベル
        /// </summary>
        [SerializeField]
        private TextView label;

        /// <summary>
        /// ウィジェット更新
        /// </summary>
        public override void UpdateWidget(Model.ModelBase model) {
            base.UpdateWidget(model);
            var data = model as Skill;
            label.text = (data.isTypeActive) ? string.Format("{0}:{1}", data.name, data.description) : data.name;
        }
    }
}
