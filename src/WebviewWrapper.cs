/*
 * Hosts a UniWebView over the area of an NGUI widget and turns links that use a custom URL scheme
 * into game actions. Initialize stores the owning controller and builds the page URL. Show creates
 * the web view component, sets its insets to the widget's screen rectangle and loads that URL.
 * Hide destroys the component, so each Show builds a fresh one. Messages from the page reach
 * CustomSchemeAdapt, which hides the view, runs the requested action, and for scenarios and
 * dialogs shows the view again when the action ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller;
using App.Util;
using Sy.Util;
using UnityEngine;
using static App.Global;
using App.Controller.Event;
using Sy;
using BattleServer.Shared.UnityWrap;

public class WebviewWrapper : App.View.Animation.ControllerAnimation
{
	public UIRect WebView;
	public UnityEngine.Camera Camera;
	private UniWebView UniWebView;
	private ControllerBase controller;
	string topUrl;
	const string CANCEL_REQUEST_PREFIX = "NSURLErrorDomain";
	const string CANCEL_REQUEST_SUFFIX = "-999";

	public void Initialize(string url, ControllerBase controller)
	{
		if (WebView != null)
		{
			WebView.gameObject.SetActive(true);
		}

		this.controller = controller;
		// A leading slash is removed so the path joins "/webview/" cleanly: "/news" becomes
		// "/webview/news".
		if (url != null && url.IndexOf("/") == 0)
		{
			url = url.Substring(1);
		}
		topUrl = new SyApi(null, null).GetApiUrl("/webview/" + url);
	}

	public static void CustomSchemeAdapt(string path, Dictionary<string, string> args, WebviewWrapper wrapper = null)
	{
		switch (path)
		{
			case "scenario":
				if (wrapper != null)
				{
					wrapper.Hide(null);
				}

				// The BGM playing before the scenario is captured so the completion callback can
				// restore it if the scenario changed it.
				string bgm = SyAudio.CurrentBGM;
				ScenarioManager.ExecuteScript(
					args["id"],
					() => {
					if (wrapper != null)
					{
						wrapper.Show(null);
					}

					if (bgm != SyAudio.CurrentBGM)
					{
						SyAudio.PlayBGM(bgm, true);
					}
						
					// The callback must return an IEnumerator, and this empty one yields nothing.
					return new ArrayList().GetEnumerator();
				},
				true);
				break;
			case "dialog":
				if (wrapper != null)
				{
					wrapper.Hide(null);
				}

				ControllerRequest dialogRequest = CreateRequest(args);
				// The prefab argument must exactly match an enum member name, or Enum.Parse
				// throws. A missing key throws from the dictionary indexer.
				App.Util.SceneManager.Prefabs prefab = (App.Util.SceneManager.Prefabs) Enum.Parse(typeof(App.Util.SceneManager.Prefabs), args["prefab"]);
				CoroutineWrapper.BeginCoroutine(ShowDialog(prefab, dialogRequest, wrapper));
				break;
			case "loadpanel":
				if (wrapper != null)
				{
					wrapper.Hide(null);
				}

				ControllerRequest request = CreateRequest(args);
				App.Util.SceneManager.Panel panelType = (App.Util.SceneManager.Panel) Enum.Parse(typeof(App.Util.SceneManager.Panel), args["prefab"]);
				CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.LoadPanel(panelType, request));
				break;
			case "close":
				// The close, result and code paths dereference wrapper, so they need the wrapper
				// passed in.
				DialogController dialogController = wrapper.controller as DialogController;
				if (dialogController != null)
				{
					dialogController.Close();
				}
				break;
			case "result":
				QuestEventController questEventController = wrapper.controller as QuestEventController;
				if (questEventController != null)
				{
					questEventController.CloseWebView();
				}
				break;
			case "openbrowser":
				Application.OpenURL(Uri.UnescapeDataString(args["url"]));
				break;
			case "payback":
				// The token is joined as a "t" query parameter before the whole string is
				// unescaped.
				Application.OpenURL(Uri.UnescapeDataString(args["url"] + "?t=" + args["token"]));
				break;
			case "code":
				DialogController current = wrapper.controller as DialogController;
				ControllerRequest req = CreateRequest(args);

				if (current != null)
				{
					current.Close();
				}

				CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.TransferDialog, req, true));
				break;
			case "playse":
				DebugWrap.LogError(args["name"]);
				SyAudio.PlaySE(args["name"]);
				break;
			case "playsystemse":
				SyAudio.PlaySystemSE(args["name"]);
				break;
		}
	}

	public static IEnumerator ShowDialog(App.Util.SceneManager.Prefabs prefab, ControllerRequest dialogRequest, WebviewWrapper wrapper)
	{
		yield return CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.ShowDialog(prefab, dialogRequest, true));

		// Polls once per frame until the dialog is gone, then shows the web view again.
		while (App.Global.SceneManager.DialogIsActive(prefab))
		{
			yield return 0;
		}

		if (wrapper != null)
		{
			wrapper.Show(null);
		}

	}

	private static ControllerRequest CreateRequest(Dictionary<string, string> args)
	{
		ControllerRequest request = new ControllerRequest();
		// Each value is stored as a string first, then set again under the same key as an int or
		// bool when it parses: "5" becomes 5 and "true" becomes true.
		foreach (KeyValuePair<string, string> pair in args)
		{
			request.Set(pair.Key, pair.Value);

			int intValue;
			if (Int32.TryParse(pair.Value, out intValue))
			{
				request.Set(pair.Key, intValue);
			}

			bool boolValue;
			if (Boolean.TryParse(pair.Value, out boolValue))
			{
				request.Set(pair.Key, boolValue);
			}
		}
		return request;
	}

	public static Dictionary<string, string> ParseQueryString(string query)
	{
		// Leading question marks are removed, then each "&"-separated part is split at "=". A part
		// without "=" or a repeated key makes the method throw.
		query = query.TrimStart(new char[] { '?' });
		Dictionary<string, string> request = new Dictionary<string, string>();
		string[] args = query.Split(new char[] { '&' });
		foreach(string arg in args) {
			string[] pair = arg.Split(new char[]{'='});
			request.Add(pair[0], pair[1]);
		}
		return request;
	}

	public override void Show(Action complete = null)
	{
		if (WebView == null)
		{
			if (complete != null)
			{
				complete();
			}
			return;
		}

		// Scale はNGUIによる画面サイズのものを渡されている
		//   UnityEngine.Scale = (virtual_size / device.dpi) * (width in dpi / width in pixels)
		// よってNGUI座標系からUnityEngine座標系ための変換率を計算する必要がある
		Vector2 scale;
		// These are ratios of the web view helper's screen size to Unity's pixel size, used to
		// convert the inset pixel values below.
		scale.x = (float) UniWebViewHelper.screenWidth / (float) Screen.width;
		scale.y = (float) UniWebViewHelper.screenHeight / (float) Screen.height;

		UniWebView = WebView.gameObject.AddComponent<UniWebView>();

		if (Camera == null)
		{
			Camera = NGUITools.FindCameraForLayer(gameObject.layer);
		}

		// NGUI corners 1 and 3 are the top-left and bottom-right. The y value is flipped because
		// screen points count from the bottom while insets count from the top.
		Vector3 p0 = Camera.WorldToScreenPoint(WebView.worldCorners[1]);
		Vector3 p1 = Camera.WorldToScreenPoint(WebView.worldCorners[3]);
		Vector4 pos = new Vector4(p0.x, Screen.height-p0.y, p1.x, Screen.height-p1.y);

		UniWebView.CleanCache();
		UniWebView.AddUrlScheme("sollevik");
		// Handlers go on the new component each time, since Hide destroyed the previous one.
		UniWebView.OnReceivedMessage += OnReceivedMessage;
		UniWebView.OnLoadComplete += OnLoadCompleteEvent;
		UniWebView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
		UniWebView.SetBackgroundColor(Color.clear);
		UniWebView.backButtonEnable = false;
		UniWebView.SetShowSpinnerWhenLoading(false);
		UniWebView.toolBarShow = false;
		UniWebView.HideToolBar(false);
		UniWebView.zoomEnable = false;
		UniWebView.SetUserAgent(UserAgentGen.UserAgent);


		// Each inset is the distance from a screen edge to the widget. With the widget's right
		// edge at x 900 on a 1000-pixel screen and scale 1, the right inset is 100.
		UniWebView.insets.left = (int)(pos.x * scale.x);
		UniWebView.insets.top = (int)(pos.y * scale.y);
		UniWebView.insets.right = (int)((Screen.width-pos.z) * scale.x);
		UniWebView.insets.bottom = (int)((Screen.height-pos.w) * scale.y);

		RequestLoad(topUrl);

		if (complete != null)
		{
			complete();
		}
	}

	private void RequestLoad(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		UniWebView.url = url;
		UniWebView.Load();
	}

	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
	{
		if (message.scheme == "sollevik")
		{
			CustomSchemeAdapt(message.path, message.args, this);
		}
	}

	private void OnLoadCompleteEvent(UniWebView webView, bool success, string errorMessage)
	{
		// A load that ends on about:blank counts as a failure even if the view reported success.
		if (webView.currentUrl.Contains("about:blank")){
		 	DebugWrap.LogError("loaded about:blank is Error!!!! url: " + webView.currentUrl + " url:"+ webView.url);
			success = false;
		}

		if (success)
		{
			// The title is requested so OnEvalJavaScriptFinished can use it as the dialog title or
			// check it for a server error.
			webView.EvaluatingJavaScript("(function(){return document.title})()");
			webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
		}
		else if (errorMessage == null ||
			!errorMessage.StartsWith(CANCEL_REQUEST_PREFIX, StringComparison.Ordinal) ||
			!errorMessage.EndsWith(CANCEL_REQUEST_SUFFIX, StringComparison.Ordinal))
		{
			// iOSで何かページ遷移が走るたびにcancelされる謎の挙動。無視しないと親切に接続失敗ダイアログが出て煩い
			DebugWrap.LogError("Something wrong in webview loading: " + errorMessage);
			// A null error message, or any message outside the cancel pattern, hides the view and
			// shows the connection-failure dialog.
			Hide(null);
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("HttpStatusDialogBodyConnectionFailed", "ok", null));
		}
	}

	private void OnEvalJavaScriptFinished (UniWebView webView, string result)
	{
		// Inside a web view dialog the page title becomes the header text. Elsewhere, any title
		// other than "event" or "error" is treated as a server failure.
		if (controller is WebViewDialogController)
		{
			((WebViewDialogController) controller).title.text = result;
		}
		else if (result != "event" && result != "error")
		{
			DebugWrap.LogError("Unknown server error!! :" + result);
			Hide(null);
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("HttpStatusDialogBodyConnectionFailed", "ok", null));
		}
	}

	public override void Hide(Action complete = null)
	{
		// Destroys the component created in Show. A later Show adds a new one and reloads topUrl.
		Destroy(UniWebView);
		if (complete != null)
		{
			complete();
		}
	}

	private static Dictionary<string, int> dex;
}
