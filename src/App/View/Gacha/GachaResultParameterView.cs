/*
 * Shows one parameter name and value pair in the gacha result. Both properties are write-only and
 * push straight into their labels, so nothing is left for UpdateView to do.
 */
using App.Util;

namespace App.View.Gacha
{
    /// <summary>
    /// ガチャ結果に表示される新規に出現したスキルを表示するビュー.
    /// </summary>
    public class GachaResultParameterView : ViewBase
    {
        /// <summary>
        /// パラメータ名表示ラベル
        /// </summary>
        [UnityEngine.SerializeField]
        private UILabel labelParameterName = null;

        /// <summary>
        /// パラメータ値表示ラベル
        /// </summary>
        [UnityEngine.SerializeField]
        private UILabel labelValue = null;

        /// <summary>
        /// パラメータ名
        /// </summary>
        public string parameterName { set { this.labelParameterName.text = value; } }

        /// <summary>
        /// パラメータ値
        /// </summary>
        public string value { set { this.labelValue.text = value; } }

        public override void UpdateView()
        {
        }
    }
}
