/*
 * Script command "battlechat" shows the second argument as a chat message on the character found
 * by the first. It is removed after the third argument's seconds, or 4.0 by default.
 */
using App.View;
using App.View.Quest;
using System.Collections.Generic;

namespace App.Util
{
	class CommandBattleChat : CommandBase
	{
		public override string name
		{
			get { return "battlechat"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			QuestProcessViewBase character = FindUIFromCharacter(args[0]);
			if (character == null)
			{
				return;
			}

			float removeTime = args.Count >= 3 ? float.Parse(args[2]) : 4.0f;
			character.AddChatMessage(args[1],removeTime);
		}
	}
}
