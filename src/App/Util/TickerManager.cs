using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller;
using App.Service;

namespace App.Util
{
	/// <summary>
	/// Shows the ticker dialog over a screen, placed at that screen's anchor in the ticker prefab.
	/// </summary>
	public class TickerManager : SySingleton<TickerManager>
	{
		public class Parameter
		{
			/// <summary>
			/// The child of the ticker prefab the messages go under.
			/// </summary>
			public string anchorName;
			/// <summary>
			/// Whether messages may show their buttons.
			/// </summary>
			public bool canShowButton;

			public Parameter(string anchorName, bool canShowButton)
			{
				this.anchorName = anchorName;
				this.canShowButton = canShowButton;
			}
		}

		/// <summary>
		/// The screens that show the ticker, named so that this manager builds without them; a screen
		/// left out of the build is left out here. In battle the buttons stay hidden.
		/// </summary>
		public static Dictionary<Type, Parameter> PanelTypeToParameter = new Dictionary<string, Parameter>()
		{
			{ "App.Controller.Quest.QuestTopPanelController", new Parameter("QuestTop", true) },
			{ "App.Controller.WorldMap.WorldMapDialogController", new Parameter("WorldMap", true) },
			{ "App.Controller.Quest.QuestLobbyPanelController", new Parameter("QuestLobby", true) },
			{ "App.Controller.Quest.LabyrinthTopPanelController", new Parameter("Labyrinth", true) },
			{ "App.Controller.Guild.GuildTopDialogController", new Parameter("GuildTop", true) },
			{ "App.Controller.Quest.QuestProcessController", new Parameter("QuestProcess", false) },
		}
		.Where(pair => typeof(TickerManager).Assembly.GetType(pair.Key) != null)
		.ToDictionary(pair => typeof(TickerManager).Assembly.GetType(pair.Key), pair => pair.Value);

		private TickerController ticker;

		/// <summary>
		/// A screen type that is not listed shows no ticker.
		/// </summary>
		public IEnumerator ShowTicker(Type panelType)
		{
			Parameter parameter;
			if (!PanelTypeToParameter.TryGetValue(panelType, out parameter))
			{
				yield break;
			}
			GameObject instance = null;
			IEnumerator show = Global.SceneManager.ShowDialog(SceneManager.Prefabs.Ticker, null, false);
			while (show.MoveNext())
			{
				instance = show.Current as GameObject;
				if (instance == null)
				{
					yield return show.Current;
				}
			}
			ticker = instance.GetComponent<TickerController>();
			ticker.viewAnchorName = parameter.anchorName;
			ticker.canShowButton = parameter.canShowButton;
		}

		public void HideTicker()
		{
			Global.SceneManager.CloseDialog(SceneManager.Prefabs.Ticker);
		}

		/// <summary>
		/// Hands the notices already known to the ticker, so they are not counted again.
		/// </summary>
		public void SetNoticeInfo(FeedService feedService)
		{
			if (ticker != null)
			{
				ticker.SetNoticeInfo(feedService);
			}
		}
	}
}
