/*
 * Drives the tutorial for each trigger screen. It picks the first master entry of that type whose
 * progress id the server reports and has not completed. It plays the entry's script in a message
 * window that is loaded once from the bundle. When the script ends, it completes the progress and
 * fires OnFinish once. Battle settings are pushed to the local battle server when set, and battle
 * calls go to its room when one exists.
 */
using System;
using System.Collections;
using System.Linq;
using App.Model;
using App.Model.Master;
using App.Service;
using App.View.Tutorial;
using BattleServer.Shared.Logic;
using Sy.Util;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// チュートリアルの進行管理。
	/// サーバーが返す未完了の progress_id (HttpProgress) と、マスターの Tutorial (progress_id, scenario_id, type) を
	/// 突き合わせて、画面ごとに次のチュートリアルスクリプトを TutorialMessageWindow で再生する
	/// </summary>
	public class TutorialManager : SySingleton<TutorialManager>
	{
		public enum InputLimitType
		{
			BattleMenu,
			TargetSelect,
			CommandSlot,
		}

		const string Bundle = "tutorial";
		const string WindowPrefab = "TutorialMessageWindow";

		Tutorial current;
		TutorialMessageWindow window;
		bool battleTutorialEnabled;
		bool battleAutoAttackEnabled = true;

		/// <summary>
		/// 終了時に一度だけ呼ばれる
		/// </summary>
		public Action OnFinish;

		public bool IsTutorialRunning { get; private set; }

		public int CurrentProgressId
		{
			// Gives 0 when no tutorial is set, as after InitCurrentTutorial.
			get { return current != null ? current.progress_id : 0; }
		}

		/// <summary>
		/// キャラメイクのチュートリアルが残っていなければキャラ作成済み
		/// </summary>
		public bool IsCharaMaked
		{
			get { return FindNext(TutorialTriggerType.CharaMake) == null; }
		}

		public bool BattleTutorialEnabled
		{
			get { return battleTutorialEnabled; }
			set
			{
				// The value is kept even without a local server, but a server made later does not
				// get it from this setter.
				battleTutorialEnabled = value;
				var server = BattleServerConnectionHandler.LocalBattleServer;
				if (server != null) server.TutorialEnabled = value;
			}
		}

		public bool BattleAutoAttackEnabled
		{
			get { return battleAutoAttackEnabled; }
			set
			{
				battleAutoAttackEnabled = value;
				var server = BattleServerConnectionHandler.LocalBattleServer;
				if (server != null) server.AutoAttackEnabled = value;
			}
		}

		public bool BattleEndBlock
		{
			// Without a room this reads as false and writes are dropped.
			get { return Room != null && Room.BattleEndBlock; }
			set { if (Room != null) Room.BattleEndBlock = value; }
		}

		/// <summary>
		/// ローカルの戦闘部屋ができていればオートアタックを使える
		/// </summary>
		public bool CanAutoAttack
		{
			get { return Room != null; }
		}

		BattleClient.Logic.LocalBattleServerRoom Room
		{
			get
			{
				var server = BattleServerConnectionHandler.LocalBattleServer;
				return server != null ? server.ServerRoom : null;
			}
		}

		public void UseAutoAttackSkill()
		{
			if (Room != null) Room.UseAutoAttackSkill();
		}

		public void UseSkill(int skillUserId, int skillSlotIndex)
		{
			if (Room != null) Room.UseSkill(skillUserId, skillSlotIndex);
		}

		public void AddDamage(int userId, int value)
		{
			if (Room != null) Room.AddDamage(userId, value);
		}

		public void SetTargetingCharacter(int userId, int targetUserId)
		{
			if (Room != null) Room.SetTargetingCharacter(userId, targetUserId);
		}

		/// <summary>
		/// Every InputLimitType gets the same answer: input is limited while the battle tutorial is
		/// on and auto attack is off.
		/// </summary>
		public bool IsInputLimit(InputLimitType type)
		{
			// 戦闘チュートリアル中は自由操作が許されるまで入力を制限する
			return BattleTutorialEnabled && !BattleAutoAttackEnabled;
		}

		public void InitCurrentTutorial()
		{
			current = null;
			IsTutorialRunning = false;
			BattleTutorialEnabled = false;
			BattleAutoAttackEnabled = true;
		}

		public void CompleteCurrentTutorial()
		{
			if (current != null)
			{
				// Progress is completed, but current is kept, so CurrentProgressId still reports
				// it until InitCurrentTutorial.
				HttpProgress.CompleteProgress(current.progress_id);
			}
			BattleTutorialEnabled = false;
			BattleAutoAttackEnabled = true;
		}

		public bool StartQuestTopScene()
		{
			return StartNext(TutorialTriggerType.MyPage);
		}

		public IEnumerator StartCharaMakeScene()
		{
			// With no tutorial left, Finish still runs, so an OnFinish waiting on character
			// creation is called.
			if (!StartNext(TutorialTriggerType.CharaMake))
			{
				Finish();
				yield break;
			}
			while (IsTutorialRunning)
			{
				yield return null;
			}
		}

		/// <summary>
		/// スクリプト名を指定して開始する
		/// </summary>
		public void TutorialStart(string scriptName)
		{
			// current is null when no master entry has this scenario id; the script still plays,
			// but no progress is completed at its end.
			current = MasterCacher<TutorialCacher, Tutorial>.Instance().FindFromScenarioId(scriptName);
			IsTutorialRunning = true;
			CoroutineWrapper.BeginCoroutine(Play(scriptName));
		}

		Tutorial FindNext(TutorialTriggerType type)
		{
			return MasterCacher<TutorialCacher, Tutorial>.Instance().FindAllFromType(type)
				.FirstOrDefault(t => HttpProgress.HasProgress(t.progress_id) && !HttpProgress.IsCompletedProgress(t.progress_id));
		}

		bool StartNext(TutorialTriggerType type)
		{
			var next = FindNext(type);
			if (next == null)
			{
				return false;
			}
			TutorialStart(next.scenario_id);
			return true;
		}

		IEnumerator Play(string scriptName)
		{
			if (window == null)
			{
				// The window becomes a child of this manager and is reused by later scripts; if
				// the prefab is missing, the next check ends the run without calling Finish.
				yield return SyResources.Load(Bundle, false, handle =>
				{
					var prefab = handle.GetObject<GameObject>(WindowPrefab, true);
					if (prefab == null) return;
					var go = Instantiate(prefab) as GameObject;
					go.transform.parent = transform;
					window = go.GetComponent<TutorialMessageWindow>();
				});
			}
			if (window == null)
			{
				IsTutorialRunning = false;
				yield break;
			}
			window.LoadScript(scriptName, () =>
			{
				// While the battle tutorial is on, the script's end leaves progress to
				// CompleteCurrentTutorial.
				if (current != null && !BattleTutorialEnabled)
				{
					HttpProgress.CompleteProgress(current.progress_id);
				}
				Finish();
			});
		}

		void Finish()
		{
			IsTutorialRunning = false;
			// OnFinish is cleared before the call, so a callback that sets a new OnFinish keeps it
			// for the next finish.
			var callback = OnFinish;
			OnFinish = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
