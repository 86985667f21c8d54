/*
 * Shows one StatusParamChild row: the label and the old value always, plus an arrow and the new
 * value only when the two value strings differ.
 */
using UnityEngine;

namespace App.View.Status
{
    public class StatusParamChildView : ListViewBase
    {
        [SerializeField]
        private App.View.Common.TextView label;
        [SerializeField]
        private App.View.Common.TextView fromValue;
        [SerializeField]
        private GameObject toIcon;
        [SerializeField]
        private App.View.Common.TextView toValue;

        public override void UpdateWidget(App.Model.ModelBase model)
        {

            base.UpdateWidget(model);
            var status = model as StatusParamChild;
            this.label.text = status.label;
            this.fromValue.text = status.fromValue;
            // The values are compared as strings, so 10 and 10.0 count as different and show the
            // arrow.
            if (status.fromValue == status.toValue)
            {
                this.toIcon.SetActive(false);
                toValue.gameObject.SetActive(false);
            }
            else
            {
                this.toIcon.SetActive(true);
                toValue.gameObject.SetActive(true);
                this.toValue.text = status.toValue;
            }
        }
    }
}
