/*
 * Plain model for one status line: a label with the value before and after a change, shown by
 * StatusParamChildView.
 */
using UnityEngine;

namespace App.View.Status
{
    public class StatusParamChild : App.Model.ModelBase
    {
        public string label;
        public string fromValue;
        public string toValue;

        public StatusParamChild(string label, string fromValue, string toValue)
        {
            this.label = label;
            this.fromValue = fromValue;
            this.toValue = toValue;
        }
    }
}
