/*
 * Script command "gototutorialbattle" sets the script's isSceneLoading flag and starts a
 * camera-mask fade; the fade's callback enables the battle tutorial and starts polling for the
 * quest top panel. Once the panel exists, it closes any open stage select dialog, subscribes to
 * the room's depart event and selects the stage whose ID is the first argument. After departure it
 * waits one second, then waits until scene, panel, tab and asset loading are all done before
 * clearing isSceneLoading.
 */
using App.Controller.Quest;
using App.Model.Master;
using App.View;
using App.View.Common;
using App.View.Quest;
using BattleClient.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.UnityWrap;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// チュートリアル用の戦闘へ移動
	/// </summary>
	class CommandGotoTutorialBattle : CommandBase
	{
		/// <summary>
		/// Stored at Start so that the later depart chain clears the flag on the same script.
		/// </summary>
		private TutorialScript script;

		public override string name
		{
			get { return "gototutorialbattle"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			this.script = script;

			if (args.Count < 1)
			{
				return;
			}

			script.isSceneLoading = true;

			CameraMask.Fade(1.0f, 0.5f, () =>
			{
				TutorialManager.Instance.BattleTutorialEnabled = true;
				TutorialManager.Instance.BattleAutoAttackEnabled = false;

				DebugWrap.Log("GotoTutorialBattle: " + args[0]);
				CoroutineWrapper.BeginCoroutine(LoadQuestProcessPanel(int.Parse(args[0])));
			});
		}

		private IEnumerator LoadQuestProcessPanel(int stageID)
		{
			// Polls once per frame with no timeout until the panel appears.
			while (true)
			{
				QuestTopPanelController questTop = GameObject.FindObjectOfType<QuestTopPanelController>();
				if (questTop != null)
				{
					// クエストセレクトを閉じる
					var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog);
					if (dialog != null && dialog.gameObject.activeInHierarchy)
					{
						dialog.Close();
					}

					// バトル部屋移動の通知を受ける
					Room.Instance.OnDepart += OnDepart;

					// チュートリアル用戦闘へ移動する
					Stage stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageID);
					questTop.OnSelectStage(stage);

					break;
				}
				yield return 0;
			}
		}

		private void OnDepart(DepartMessage msg)
		{
			// 通知は1回のみ
			Room.Instance.OnDepart -= OnDepart;

			CoroutineWrapper.BeginCoroutine(LoadPanel(msg));
		}

		private IEnumerator LoadPanel(DepartMessage msg)
		{
			// 部屋移動した時点では、ミッション遂行メンバーリスト表示が開始されていないため、少し待つ必要がある
			yield return new WaitForSeconds(1.0f);

			while (
				Global.SceneManager.loadingScene ||		// シーン読み込み完了待ち
				Global.SceneManager.loadingPanel ||		// パネル読み込み完了待ち
				Global.SceneManager.tabLoading ||		// タブ読み込み完了待ち
				Sy.Util.SyResources.IsLoading			// アセットローディング完了待ち
			)
			{
				yield return 0;
			}

			// シーン遷移が終了したので読み込みを終了する
			script.isSceneLoading = false;
		}
	}
}
