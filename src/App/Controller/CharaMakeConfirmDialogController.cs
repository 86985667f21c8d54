/*
 * Shows the chosen avatar's icon, the localized gender and the nickname for a last check. It runs
 * the caller's "process" action when OK is clicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App.Controller
{
	public class CharaMakeConfirmDialogController : DialogController
	{
		[SerializeField] App.View.Common.AvatarIconView iconAvatar;

		[SerializeField] App.View.Common.TextView characterDetail;
		[SerializeField] App.View.Common.TextView title;
		[SerializeField] App.View.Common.TextView message;

		System.Action onOKFunc;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onOKFunc = request.Get<System.Action>("process");

			iconAvatar.UpdateWidget(request.Get<App.Model.Avatar>("avatar"));

			string gender = request.Get<string>("gender");
			// The first letter is capitalized to form the localization key, so "male" becomes
			// "Male". An empty string throws at gender[0].
			gender = char.ToUpper(gender[0]) + gender.Substring(1);
			gender = Localization.Get(gender);
			string nickname = request.Get<string>("nickname");

			title.text = Localization.Get("CharaMakeConfirmTitle");
			message.text = Localization.Get("CharaMakeConfirmMessage");
			characterDetail.text =
				string.Format(Localization.Get("SelectedGender"), gender) +
				System.Environment.NewLine +
				string.Format(Localization.Get("InputNickname"), nickname);

			yield return 0;
		}

		public void OnClickOK()
		{
			// The process action runs before the dialog closes; in character creation it starts
			// the save coroutine.
			onOKFunc();
			Close(true);
		}
	}
}
