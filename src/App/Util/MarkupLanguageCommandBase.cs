/*
 * Defines a markup tag command: a name for lookup, Start for opening tags and an optional End for
 * closing tags.
 */
using System.Collections.Generic;

namespace App.Util
{
	public abstract class MarkupLanguageCommandBase
	{
		public abstract string name { get; }
		public abstract void Start(AdventureMarkupLanguageBase script, List<string> args);
		public virtual void End(AdventureMarkupLanguageBase script, List<string> args)
		{ }
	}
}
