/*
 * Main options menu. Each OnClick handler opens a sub dialog through Global.SceneManager, or opens
 * an external page or help. OnLoad hides the win help button. OnClickOrbInformation opens the orb
 * FAQ in the web view and, one second later, refreshes the orb balance and user through
 * OnUserUpdate so the header shows any change.
 */
using UnityEngine;
using App.Util;
using System.Collections;


using Sy.Util;

namespace App.Controller.Option
{
	public class OptionDialogController : DialogController
	{
		[SerializeField]
		private GameObject downloadButton;
		[SerializeField]
		private GameObject helpButton;
		[SerializeField]
		private GameObject winHelpButton;
		[SerializeField]
		private GameObject notificationButton;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			winHelpButton.SetActive(false);
			yield break;
		}

		/// <summary>
		/// Fetches the orb balance and then the own user, in that order, then updates push tags and
		/// notifies the header.
		/// </summary>
		public IEnumerator OnUserUpdate()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOrbBalance());
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());
			Global.UserService.SetOrbPushTags();
			HeaderManager.DispatcherNotify();
		}

		/// <summary>
		/// Runs on Unity's StartCoroutine. It waits one second, then starts the refresh without
		/// waiting for it to finish.
		/// </summary>
		IEnumerator waiter()
		{
			//Wait for 1 seconds
			yield return new WaitForSeconds(1);
			CoroutineWrapper.BeginCoroutine(OnUserUpdate());
			yield return null;
		}

		public void OnClickProfile()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionProfileDialog), this);
		}


		public void OnClickEnvironmentSetting()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionSoundDialog), this);
		}

		public void OnClickTalk()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionTalkDialog), this);
		}

		public void OnClickSuccession()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionSuccessionDialog), this);
		}

		public void OnClickNotification()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionNoticeDialog), this);
		}

		public void OnClickDownload()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionDownloadDialog), this);
		}

		public void OnClickHelp()
		{
			sdkpellarel.OpenPellarelHelp();
		}

		public void OnClickOrbInformation()
		{
			// Started before the web view is requested, so the one-second delay counts from the
			// tap.
			StartCoroutine(waiter());
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, ControllerRequest.Create("url", "faq/orb")));
		}

		public void OnClickExpansion()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionExpansionDialog), this);
		}

		public void OnClickPose()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OptionPoseDialog), this);
		}

		public void OnClickLobiIcon()
		{
			// Opens an external page in the device browser.
			Application.OpenURL("https://www.facebook.com/example.gamepage/");
		}
	}
}
