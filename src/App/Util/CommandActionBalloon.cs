/*
 * Script command "actionballoon" finds the character view named by the first argument and shows
 * the second argument on it as a normal system action balloon; an unknown character is skipped.
 */
using System.Collections.Generic;
using App.View;
using App.View.Battle;
using App.View.Quest;

namespace App.Util
{
	/// <summary>
	/// アクションバルーンの表示
	/// </summary>
	class CommandActionBalloon : CommandBase
	{
		public override string name
		{
			get { return "actionballoon"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			QuestProcessViewBase character = FindUIFromCharacter(args[0]);
			if (character == null)
			{
				return;
			}

			// The optional third argument is the display time: ["0","Hi","2.5"] gives 2.5, and
			// ["0","Hi"] gives the 4.0 default.
			float removeTime = args.Count >= 3 ? float.Parse(args[2]) : 4.0f;
			character.AddActionMessage(args[1], removeTime, BalloonSourceType.System, 1, BalloonSubType.Normal);
		}
	}
}
