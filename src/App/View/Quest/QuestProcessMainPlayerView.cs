namespace App.View.Quest
{
	/// <summary>
	/// The view of the player's own character: the first of the quest panel's player views, whose
	/// actor and avatar the panel's cameras follow.
	/// </summary>
	public class QuestProcessMainPlayerView : QuestProcessCharacterViewBase
	{
	}
}
