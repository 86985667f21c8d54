/*
 * Adapts the generic markup command to scenario commands: the sealed overrides cast the script to
 * ScenarioScript and pass it to typed Start and End, and character commands look up characters
 * through that script.
 */
using System.Collections.Generic;

namespace App.Util.Scenario
{
	/// <summary>
	/// シナリオ用コマンド
	/// </summary>
	abstract class CommandBase : MarkupLanguageCommandBase
	{
		abstract public void Start(ScenarioScript script, List<string> args);

		virtual public void End(ScenarioScript script, List<string> args) { }

		override sealed public void Start(AdventureMarkupLanguageBase script, List<string> args)
		{
			this.Start((ScenarioScript)script, args);
		}

		override sealed public void End(AdventureMarkupLanguageBase script, List<string> args)
		{
			this.End((ScenarioScript)script, args);
		}
	}

	/// <summary>
	/// キャラクターを扱うシナリオ用コマンド
	/// </summary>
	abstract class CommandCharacterBase : CommandBase
	{
		protected ScenarioScript.Character GetCharacter(ScenarioScript script, string key)
		{
			return script.GetCharacter(key);
		}
	}
}
