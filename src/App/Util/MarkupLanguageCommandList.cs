/*
 * Builds the command list on first lookup, then finds a command by name, returning null for
 * unknown names.
 */
using System;
using System.Collections.Generic;

namespace App.Util
{
	public abstract class MarkupLanguageCommandList
	{
		public virtual List<MarkupLanguageCommandBase> CommandList { get; protected set; }

		public MarkupLanguageCommandBase GetCommand (string commandName)
		{
			if (CommandList == null)
				CommandList = GenerateCommandList ();
			// The tag name is lowercased and compared exactly, so a command name containing
			// uppercase letters never matches.
			var name = commandName.ToLower ();
			return CommandList.Find (a => a.name == name);						
		}

		public abstract List<MarkupLanguageCommandBase> GenerateCommandList ();
	}
}
