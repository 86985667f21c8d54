/*
 * A phrase whose contentLabel cuts content longer than seven characters to seven plus an ellipsis.
 */
using BattleServer.Shared.UnityWrap;

namespace App.Model
{
	public class Phrase : ModelBase
	{
		public string phrase_id;
		public string content;

		public string contentLabel {
			get {
				if (content.Length > 7) {
					return content.Substring (0, 7) + "…";
				}
				return this.content;
			}
		}

	}
}
