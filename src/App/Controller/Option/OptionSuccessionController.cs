using System.Collections;
using App.Service.SollevikBridge;
using App.Util;
using App.View.Common;
using UnityEngine;

namespace App.Controller.Option
{
	/// <summary>
	/// The account succession (SceneManager.Prefabs.OptionSuccessionDialog): issues an inherit code
	/// for the typed password, which the title's transfer dialog takes on another device.
	/// </summary>
	public class OptionSuccessionController : DialogController
	{
		[SerializeField]
		private UIInput passwordField = null;
		[SerializeField]
		private TextView codeText = null;

		public IEnumerator OnClickIssue()
		{
			yield return CoroutineWrapper.BeginCoroutine(new InheritCodeService().RequestCreateWithPassword(passwordField.value, code => codeText.text = code.Code), this);
		}
	}
}
