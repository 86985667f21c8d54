/*
 * Script command "loadskillslot": Start shows the second argument as the tutorial icon on the
 * command slot whose index is the first argument. End hides the icon at that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Controller.Quest;

namespace App.Util
{
	/// <summary>
	/// スキルスロット表示
	/// </summary>
	class CommandLoadSkillSlot : CommandBase
	{
		public override string name
		{
			get { return "loadskillslot"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 2)
			{
				return;
			}

			int index = int.Parse(args[0]);
			QuestProcessWrap.CommandSlot.ShowTutorialIcon(index, args[1]);
		}

		public override void End(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			int index = int.Parse(args[0]);
			QuestProcessWrap.CommandSlot.HideTutorialIcon(index);
		}
	}
}
