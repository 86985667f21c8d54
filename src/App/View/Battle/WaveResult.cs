using App.View.Common;
using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// ウェーブ結果表示View
	/// </summary>
	public class WaveResult : MonoBehaviour
	{
		[SerializeField]
		private TextView coinText;
		[SerializeField]
		private TextView expText;

		[SerializeField]
		private float alpha = 0;
		// Use this for initialization
		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{

		}

		public void SetAmount(int coinValue,int expValue)
		{
			// Both values are shown as plain integers with no grouping. The alpha field is not
			// used by this code.
			this.coinText.text = coinValue.ToString ();
			this.expText.text = expValue.ToString ();
		}
	}
}
