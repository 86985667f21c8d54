using App.View.Common.Button;
using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// 倍速ボタン: IsEnable shows whether fast battle speed is on (onObject) or off (offObject);
	/// buttonEnabled, from ButtonBase, whether it can be pressed.
	/// </summary>
	public class BattleSpeedButtonView : ButtonBase
	{
		[SerializeField]
		private GameObject onObject;
		[SerializeField]
		private GameObject offObject;

		private bool isEnable;

		public bool IsEnable
		{
			get { return isEnable; }
			set
			{
				isEnable = value;
				if (onObject != null) onObject.SetActive(isEnable);
				if (offObject != null) offObject.SetActive(!isEnable);
			}
		}
	}
}
