using UnityEngine;
using System.Collections;
using App.Util;
using BattleServer.Shared.Message;

namespace App.Controller
{
	/// <summary>
	/// A whole screen inside a scene. Loading one makes it the current panel and records it in the
	/// history.
	/// </summary>
	public class PanelController : ControllerBase
	{
		public override YieldInstruction Load(ControllerRequest request = null, bool pushHistory = true)
		{
			if (pushHistory)
			{
				Global.History.PushPanelScene(this, request);
			}
			Global.SceneManager.RegistPanel(this);
			return base.Load(request, pushHistory);
		}

		/// <summary>
		/// Goes to the main screen.
		/// </summary>
		protected IEnumerator BackHome(ControllerRequest request = null)
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel, request));
		}

		/// <summary>
		/// Goes to the battle screen; it reads the quest from the request under "quest".
		/// </summary>
		protected IEnumerator LoadBattlePanel(DepartMessage message)
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestProcessPanel, ControllerRequest.Create("quest", message)));
		}

		/// <summary>
		/// A pooled copy of original under this panel.
		/// </summary>
		protected GameObject CreateObject(GameObject original, bool changeLayer)
		{
			return SySingleton<GameObjectCacher>.Instance.GetObject(this.gameObject, original, changeLayer);
		}
	}
}
