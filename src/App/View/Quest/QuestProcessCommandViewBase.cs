using UnityEngine;
using BattleClient.Logic;

namespace App.View.Quest
{
	/// <summary>
	/// Base of the views that give the player's commands: the command slot and the target popup.
	/// Both act for the player's own battle character in the current room.
	/// </summary>
	public class QuestProcessCommandViewBase : MonoBehaviour
	{
		/// <summary>
		/// The player's battle character; null until the room has set it up.
		/// </summary>
		protected BattleCharacter character
		{
			get { return Room.Instance.PlayerBattleCharacter; }
		}
	}
}
