/*
 * Debug page of account, network and push-tag actions for the signed-in user. GUIMain works as a
 * small state machine over flags: tutorial list, job list, experience input and language list each
 * replace the main page while their flag is set, checked in that order, and buttons on the main
 * page set those flags. Server-side actions run as coroutines that send a debug request, wait for
 * it, refetch the own user and then call NotifyQuestTopController to refresh the header when the
 * quest top panel is active. A third column of push-tag buttons is drawn only once the client
 * config master is loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.adjust.sdk;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using Sy;
using App;
using App.Model.Master;
using BattleServer.Shared.Logic;
using ExitGames.Client.Photon;
using App.Controller.Quest;
using App.Util;
using App.Service;

public class DebugGUIItem_User : DebugGUIItem
{
	/// <summary>
	/// Shared by the tutorial and language lists, so both keep the same scroll offset.
	/// </summary>
	private Vector2 _scrollPosition;
	/// <summary>
	/// Set by the tutorial button; while true only the tutorial list is drawn.
	/// </summary>
	private bool selectedTutorial;
	
	private bool selectedLanguage;

	/// <summary>
	/// Set by the Add Exp button to show the job list; cleared when a job is picked.
	/// </summary>
	private bool selectedExp;

	/// <summary>
	/// Set when a job is picked to show the amount input; its Return button swaps back to the job
	/// list.
	/// </summary>
	private bool selectedJob;

	/// <summary>
	/// Amount text typed by the user; reset to "0" on each job pick and parsed by AddExp.
	/// </summary>
	private string inputExp;

	/// <summary>
	/// Master id of the picked job, sent as the target of the exp bonus.
	/// </summary>
	private int selectedJobId;

	public override void GUIMain()
	{
		//メイン処理未実行の場合は、メインを実行
		if (selectedTutorial)
		{
			// Returning skips the main page entirely for this frame.
			ShowTutorialList();
			return;
		}

		//育成ジョブの選択用メイン処理未実行の場合は、メインを実行
		if (selectedExp)
		{
			ShowJobList();
			return;
		}

		// Reached only while selectedExp is false; ShowJobList clears that flag whenever it sets
		// this one, and Return reverses both.
		if (selectedJob)
		{
			ToAddExp();
			return;
		}
		
		//多言語選択の選択用メイン処理未実行の場合は、メインを実行
		if (selectedLanguage)
		{
			// ShowLanguageList returns true, so the main page stays hidden while the language list
			// is shown and the reset below is not reached.
			if(ShowLanguageList())
		   	{
			   	return;
		   	}
		   selectedLanguage = false;
		}

		// area is inherited; the second and third columns are offset 200 and 400 pixels to its
		// right.
		GUILayout.BeginArea(area);
		if(GUILayout.Button("Reset User", GUILayout.Width(200), GUILayout.Height(70)))
		{
				App.Util.CoroutineWrapper.BeginCoroutine(UserReset());
		}

		if(GUILayout.Button("Clear API cache", GUILayout.Width(200), GUILayout.Height(70))) 
		{
			ClearAPICache();
		}
		
		if(GUILayout.Button("Clear Assetbundle cache", GUILayout.Width(200), GUILayout.Height(70)))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(ClearAssetBundleCache());
		}

		if(GUILayout.Button("Throw Exception for Photon", GUILayout.Width(200), GUILayout.Height(70)))
		{
			// Feeds ExceptionOnReceive into the Photon peer's status handler to exercise how the
			// client reacts to that status without a real receive failure.
			PhotonNetwork.networkingPeer.OnStatusChanged(StatusCode.ExceptionOnReceive);
		}
		
		if(GUILayout.Button("Add Orb", GUILayout.Width(200), GUILayout.Height(70)))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(AddOrb());
		}
    	if(GUILayout.Button("Add AP", GUILayout.Width(200), GUILayout.Height(70)))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(AddAP());
		}

		if(GUILayout.Button("Add Exp ", GUILayout.Width(200), GUILayout.Height(70)))
		{
			selectedExp = true;
		}

		if(GUILayout.Button("Go to Top", GUILayout.Width(200), GUILayout.Height(70)))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.LoadTopPanel());
		}

		if(GUILayout.Button("Select Language " , GUILayout.Width(200), GUILayout.Height(70)))
		{
			selectedLanguage = true;
		}

		GUILayout.EndArea();

		GUILayout.BeginArea(new Rect(area.x + 200, area.y, area.width, area.height));

		if(GUILayout.Button("AdjustEvent Test " , GUILayout.Width(200), GUILayout.Height(70)))
		{
			var even = new AdjustEvent("ADJUST_EVENT_TOKEN");
			Adjust.trackEvent(even);
		}

		if(GUILayout.Button("AsatPlugin.DeleteDevice Test " , GUILayout.Width(200), GUILayout.Height(70)))
		{
			// Sandbox is set before each plugin call so these test calls run in sandbox mode.
			AsatPlugin.sandbox = true;
			AsatPlugin.DeleteDevice();
		}

		if(GUILayout.Button("AsatPlugin Test " , GUILayout.Width(200), GUILayout.Height(70)))
		{
			AsatPlugin.sandbox = true;
			AsatPlugin.Track();
		}
		
		if(GUILayout.Button("AsatPlugin Tutorial " , GUILayout.Width(200), GUILayout.Height(70)))
		{
		}

		if(GUILayout.Button("Clear Tutororial" ,GUILayout.Width(200), GUILayout.Height(70)))
		{
			selectedTutorial = true;
		}
		
		if(GUILayout.Button("Leave room" , GUILayout.Width(200), GUILayout.Height(70)))
		{
			// フレンドのクエストに途中参加した場合離脱APIにステージID０で送り、
			// 参加してたら離脱、参加していなかったら、エラーになるAPI(CHANGE_00420)がサーバーに飛び、その後通信が完了されるから、
			// その影響でカウントが全て完了したと誤解し、フレンドのクエストに復帰ボタンが表示させます。
			// トラブルシュートのためにデバックメニュー中のリーブルームボタンを作りました。
			App.Util.CoroutineWrapper.BeginCoroutine(LeaveRoom());
		}

		GUILayout.EndArea();
		// Until the client config is loaded only the first two columns appear.
		if (SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config != null)
		{
			GUILayout.BeginArea(new Rect(area.x + 400, area.y, area.width, area.height));
			if(GUILayout.Button("GrowthPush SetBasicTags" , GUILayout.Width(280), GUILayout.Height(70)))
			{
				SySingleton<App.Util.GrowthbeatManager>.GetInstance().SetBasicTags();
			}
			if(GUILayout.Button("GrowthPush SetFixedPushTags" , GUILayout.Width(280), GUILayout.Height(70)))
			{
				App.Global.UserService.SetFixedPushTags();
			}
			if(GUILayout.Button("GrowthPush UserService.SetPushTags" , GUILayout.Width(280), GUILayout.Height(70)))
			{
				App.Global.UserService.SetPushTags();
			}
			if(GUILayout.Button("GrowthPush SetTag ArtifactNum" , GUILayout.Width(280), GUILayout.Height(70)))
			{
				App.Global.ArtifactService.SetPushTags();
			}
			if(GUILayout.Button("GrowthPush SetTag JobLevel With Random" , GUILayout.Width(280), GUILayout.Height(70)))
			{
				var current = App.Global.UserService.OwnUser.CurrentJob.job_id;
				// Tags the current job id with a random level from 1 to 49, as Random.Range with
				// int arguments excludes the upper bound.
				SySingleton<GrowthbeatManager>.GetInstance().SetTagWithSubKey(PushTag.JobLevel, current.ToString(), UnityEngine.Random.Range(1, 50).ToString());
			}
			if (GUILayout.Button("GrowthPush TrackEvent PushEvent.Boot", GUILayout.Width(280), GUILayout.Height(70)))
			{
				SySingleton<GrowthbeatManager>.GetInstance().TrackEvent(PushEvent.Boot);
			}
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// questId is read first, then a single-mode room is matched for the last accessed stage and
	/// awaited; the leave request for questId is started but not awaited.
	/// </summary>
	private IEnumerator LeaveRoom()
	{
		QuestService service = new QuestService();
		int questId = App.Global.UserService.questId;
		int stageId = App.Global.UserService.OwnUser.privacyData.last_access_stage_id;
		yield return App.Util.CoroutineWrapper.BeginCoroutine(service.MatchRoom(stageId, QuestMode.single));
		MatchingInfo info = service.matchingInfo;
		App.Util.CoroutineWrapper.BeginCoroutine(service.RequestLeaveRoom(questId));
	}
	
	private IEnumerator UserReset()
	{
		// ResetUser内でAPIをDeleteしている
		yield return StartCoroutine(App.Global.UserService.ResetUser());
		
		// Local prefs are cleared only after the server reset has finished, then the top panel is
		// reloaded.
		ClearAPICache();
		
		yield return App.Util.CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.LoadTopPanel());
	}

	private IEnumerator ClearAssetBundleCache()
	{
		// Removes Unity's cached asset bundles; the yield only makes this a coroutine.
		Caching.CleanCache();
		yield return 0;
	}

	private void NotifyQuestTopController()
	{
		// A non-empty result means a quest top panel is active, which is the only case where the
		// header refresh runs; otherwise a warning is logged.
		var controller = NGUITools.FindActive<QuestTopPanelController>();
		if (controller != null && controller.Length >= 1)
		{
			App.Util.HeaderManager.DispatcherNotify();
		}
		else
		{
			DebugWrap.LogWarning("マイページ上でないとオーブ付与は利用出来ません");
		}
	}

	private IEnumerator AddOrb()
	{
		// Each step waits for the previous one: server grant, then RequestOwnUser(true) to
		// refetch, then the header refresh.
		yield return StartCoroutine(new App.Service.DebugService().RequestAddOrb());
		yield return StartCoroutine(App.Global.UserService.RequestOwnUser(true));
		this.NotifyQuestTopController();
	}
	private IEnumerator AddAP()
	{
		yield return StartCoroutine(new App.Service.DebugService().RequestAP());
		yield return StartCoroutine(App.Global.UserService.RequestOwnUser(true));
		this.NotifyQuestTopController();
	}


	private void ToAddExp()
	{
		GUILayout.BeginArea(area);
		// The text must be an integer when Add Exp is pressed, as AddExp parses it.
		inputExp = GUILayout.TextField(inputExp, GUILayout.Width(200), GUILayout.Height(70));
		if(GUILayout.Button("Add Exp", GUILayout.Width(200), GUILayout.Height(70)))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(AddExp());
		}
		if(GUILayout.Button("Return", GUILayout.Width(200), GUILayout.Height(70)))
		{
			selectedJob = false;
			selectedExp = true;
		}
		GUILayout.EndArea();
	}
	
	private IEnumerator AddExp()
	{
		// int.Parse throws on empty or non-numeric text such as "abc", which stops this coroutine
		// before any request is sent.
		yield return StartCoroutine(new App.Service.DebugService().RequestAddBonus("exp", selectedJobId, int.Parse(inputExp)));
		yield return StartCoroutine(App.Global.UserService.RequestOwnUser(true));
		this.NotifyQuestTopController();
	}

	private void ShowJobList()
	{
		GUILayout.BeginArea(area);
		// One button per owned job; a pick resets the amount to "0" and moves to the input step.
		foreach (var one in App.Global.UserService.OwnUser.status.jobs)
		{
			if(GUILayout.Button(one.Master.name,
			                    GUILayout.Width(200), GUILayout.Height(70)))
			{
				inputExp = "0";
				selectedJob = true;
				selectedJobId = one.Master.id;
				selectedExp = false;
			}
		}
		GUILayout.EndArea();
	}
	private void ShowTutorialList()
	{
		GUILayout.BeginArea(area);
		_scrollPosition = GUILayout.BeginScrollView(_scrollPosition, GUILayout.Width(400));
		var tutorials = App.Global.MasterService.tutorials;
		// tutorials is null until the tutorial master is loaded, in which case a notice is shown
		// instead.
		if (tutorials != null)
		{
			foreach(var tutorial in tutorials)
			{
				if(GUILayout.Button(tutorial.progress_id.ToString(),
				                    GUILayout.Width(200), GUILayout.Height(70)))
				{
					// Each click sends its own clear request, and the list stays open for further
					// picks.
					App.Util.CoroutineWrapper.BeginCoroutine(new App.Service.DebugService().RequestClearTutorial(tutorial.progress_id));
				}
			}	
		}
		else
		{
			GUILayout.Label("チュートリアルのマスターが読み込まれていないと利用できません");
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	private bool ShowLanguageList()
	{
		GUILayout.BeginArea(area);
		_scrollPosition = GUILayout.BeginScrollView(_scrollPosition, GUILayout.Width(400));
		foreach (string lang in Localization.LanguageList)
		{
			if(GUILayout.Button(lang , GUILayout.Width(200), GUILayout.Height(70)))
			{
				// Setting Localization.language applies the choice at once; the list stays open
				// afterwards.
				Localization.language = lang;
			}
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		return true;
	}

	/// <summary>
	/// APIのキャッシュをクリアする
	/// </summary>
	private static void ClearAPICache()
	{
		// Both preference stores are wiped, so values kept there, including the smoke-test flags
		// DebugGUIMenu toggles, are removed too.
		PreviewLabs.PlayerPrefs.DeleteAll();
		SyPlayerPrefs.DeleteAll();
	}
}
