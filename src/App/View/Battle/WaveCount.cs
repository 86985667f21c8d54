/*
 * Shows the wave counter as current over total and, when a stage-name text is assigned, the stage
 * name, calling ProcessText on each assigned text every frame.
 */
using App.View.Common;
using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// ウェーブ数ビュー
	/// </summary>
	public class WaveCount : MonoBehaviour
	{
		#region フィールド

		[SerializeField]
		private TextView txtWaveCount;
		[SerializeField]
		private TextView txtStageName;

		#endregion

		#region 公開メソッド

		/// <summary>
		/// ウェーブ数を表示
		/// </summary>
		/// <param name="current">現在のウェーブ数</param>
		/// <param name="total">トータルのウェーブ数</param>
        public void SetWaveCount(int current, int total, string stageName = "")
		{
			// Wave 2 of 5 is shown as 2/5; the stage name defaults to an empty string.
			this.txtWaveCount.text = string.Format("{0}/{1}", current, total);

			if (this.txtStageName != null)
			{
				this.txtStageName.text = stageName;
			}
		}

		#endregion

		private void Update()
		{
			if (this.txtWaveCount != null)
			{
				this.txtWaveCount.ProcessText();
			}
			if (this.txtStageName != null)
			{
				this.txtStageName.ProcessText();
			}
		}
	}
}
