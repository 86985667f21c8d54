// Stand-in for the UniWebView plug-in (a native web view over the game): there is no browser here, so
// a page never loads and none of the events fire. It names the enums in src/UniWebViewEnums.cs, so it
// compiles with the game (src/Game.csproj).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public string url;
	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets();
	public bool backButtonEnable;
	public bool toolBarShow;
	public bool zoomEnable;

	public event Action<UniWebView, UniWebViewMessage> OnReceivedMessage;
	public event Action<UniWebView, bool, string> OnLoadComplete;
	public event Action<UniWebView, string> OnEvalJavaScriptFinished;

	/// <summary>The page shown; none is ever loaded here.</summary>
	public string currentUrl
	{
		get { return string.Empty; }
	}

	public void CleanCache()
	{
	}

	public void AddUrlScheme(string scheme)
	{
	}

	public void SetBackgroundColor(Color color)
	{
	}

	public void SetShowSpinnerWhenLoading(bool show)
	{
	}

	public void HideToolBar(bool animate)
	{
	}

	public void SetUserAgent(string userAgent)
	{
	}

	public void Load()
	{
	}

	public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
	{
	}

	public void EvaluatingJavaScript(string javaScript)
	{
	}
}

public class UniWebViewEdgeInsets
{
	public int top;
	public int left;
	public int bottom;
	public int right;
}

/// <summary>A message the page sends through a registered url scheme.</summary>
public class UniWebViewMessage
{
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }
}

public static class UniWebViewHelper
{
	public static int screenWidth
	{
		get { return Screen.width; }
	}

	public static int screenHeight
	{
		get { return Screen.height; }
	}
}
