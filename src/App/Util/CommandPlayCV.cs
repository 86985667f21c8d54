/*
 * Script command "playcv" plays the voice named by the second argument on the character found by
 * the first argument.
 */
using System.Collections.Generic;
using App.View.Quest;

namespace App.Util
{
	/// <summary>
	/// キャラクターボイスの再生
	/// </summary>
	class CommandPlayCV : CommandBase
	{
		public override string name
		{
			get { return "playcv"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 2)
			{
				return;
			}

			QuestProcessViewBase character = FindUIFromCharacter(args[0]);
			if (character == null)
			{
				return;
			}

			// Only exactly three arguments enable the delay: the third is parsed as seconds and
			// playback runs as a coroutine; any other count plays at once.
			if (args.Count == 3)
			{
				CoroutineWrapper.BeginCoroutine(character.PlayDelayCV(float.Parse(args[2]), new string[] { args[1] }));
			}
			else
			{
				character.PlayCV(new string[] { args[1] });
			}
		}
	}
}
