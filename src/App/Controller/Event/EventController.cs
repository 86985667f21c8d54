/*
 * Event top panel. OnLoad reads featureId, hides the return button and the web view, and waits for
 * feature info. It fetches the own user only when epReward has entries, then sets the background
 * from the generated URL and fills the EventView. AnimationEnd later opens the web view on
 * "feature/index/<id>" and shows the return button; OnUnload hides the web view.
 */
using System.Collections;
using UnityEngine;
using App.Controller;
using App.Util;
using App.View.Common.Button;
using UnityEngine.SceneManagement;
using App.Service;
using App.View.Common;
using App.Model;
using App.View.Event;

namespace App.Controller.Event
{
	public class EventController : PanelController
	{
		[SerializeField]
		UITexture background;
	
		[SerializeField]
		ButtonBase returnButton;

		[SerializeField]
		EventView eventView;

		public WebviewWrapper webviewWrapper;

		int featureId;
        
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield return base.OnLoad(request);
			// A missing key gives 0, which then builds the image URL and the web view path.
			featureId = request.Get<int>("featureId");
			string path = Sy.SyApi.GenerateImageUrl(new string[] { "feature", featureId.ToString(), "bg.jpg" });
			returnButton.gameObject.SetActive(false);
            // Initialising with a null URL prepares the wrapper only; the page is set later in
            // AnimationEnd.
            webviewWrapper.Initialize(null, this);
		    webviewWrapper.WebView.gameObject.SetActive(false);


            yield return CoroutineWrapper.BeginCoroutine(Global.FeatureService.RequestFeatureInfo(featureId), this);

            // The user request runs only when the feature has EP rewards, and it allows a cached
            // result.
            if (Global.FeatureService.featureInfo.epReward != null && Global.FeatureService.featureInfo.epReward.Count > 0)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(useCache : true), this);
			}
            
            // The background is requested only after the service calls above have finished.
            background.SetWebTexture(path, background.width, background.height);
			eventView.SetEvent();
		}

		public void BackgroundActive(bool value)
		{
			background.gameObject.SetActive(value);
		}

		public void AnimationEnd()
		{
			// For example, featureId 7 opens "feature/index/7".
			CoroutineWrapper.BeginCoroutine(WindowsWebviewCoreActive("feature/index/"+featureId));
			returnButton.gameObject.SetActive(true);
		}

		private void OnClickBackToMyPage()
		{
			CoroutineWrapper.BeginCoroutine(BackHome());
		}

		public override IEnumerator OnUnload()
		{
		    webviewWrapper.Hide();
			yield break;
		}

        private IEnumerator WindowsWebviewCoreActive(string url)
        {
            webviewWrapper.Initialize(url, this);
            webviewWrapper.Show();
            yield break;
        }
	}
}
