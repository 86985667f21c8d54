using System;
using UnityEngine;

namespace App.Controller.Quest
{
	/// <summary>
	/// The continue prompt after the party falls: the countdown, the orb revive button with its
	/// cost, and the give-up button.
	/// </summary>
	public class BattleContinueView : MonoBehaviour
	{
		[SerializeField]
		GameObject root;
		[SerializeField]
		UILabel secLabel;
		[SerializeField]
		UILabel orbLabel;
		[SerializeField]
		App.View.Common.Button.ButtonBase continueButton;
		[SerializeField]
		GameObject giveUpRoot;

		public Action OnGiveUp;
		public Action OnContinue;

		public bool Visible
		{
			get { return root.activeSelf; }
		}

		public void Show(bool enabledRevive, int orb)
		{
			root.SetActive(true);
			giveUpRoot.SetActive(false);
			orbLabel.text = orb.ToString();
			continueButton.buttonEnabled = enabledRevive;
		}

		/// <summary>
		/// Only the give-up choice is left, once the countdown ran out.
		/// </summary>
		public void ShowGiveUp()
		{
			root.SetActive(true);
			giveUpRoot.SetActive(true);
			continueButton.buttonEnabled = false;
		}

		public void Hide()
		{
			root.SetActive(false);
		}

		public void SetSec(int sec)
		{
			secLabel.text = sec.ToString();
		}

		public void OnClickContinueButton()
		{
			if (OnContinue != null) OnContinue();
		}

		public void OnClickGiveUpButton()
		{
			if (OnGiveUp != null) OnGiveUp();
		}
	}
}
