/*
 * Script command "stagetonedown" calls FadeLandscapeIntensity with (0.5, 0.5) on Start and with
 * (0, 0.5) on End, so the two calls bracket the toned-down span.
 */
using System.Collections.Generic;
using App.Controller.Quest;

namespace App.Util
{
	/// <summary>
	/// ステージの明るさを落とす
	/// </summary>
	class CommandStageToneDown : CommandBase
	{
		public override string name
		{
			get { return "stagetonedown"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			QuestProcessWrap.FadeLandscapeIntensity(0.5f, 0.5f);
		}

		public override void End(TutorialScript script, List<string> args)
		{
			QuestProcessWrap.FadeLandscapeIntensity(0f, 0.5f);
		}
	}
}
