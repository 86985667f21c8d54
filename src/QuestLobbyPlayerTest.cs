/*
 * Shows or hides the lobby player's status, and shows its action button with a type chosen from a
 * two-column toggle grid.
 */
using UnityEngine;
using App.Controller.Quest;

public class QuestLobbyPlayerTest : MonoBehaviour {
	[SerializeField]
	private QuestLobbyPlayerController controller;
	private int selectedButtonType;
	/// <summary>
	/// Runs parallel to types: the caption at index i labels types[i], so both arrays must keep the
	/// same order and length.
	/// </summary>
	private string[] captions = new string[] { "Call member", "Ask to be my friend", "Cancel Calling", "Calling", "Ready to battle" };
	private QuestLobbyPlayerButtonType[] types = new QuestLobbyPlayerButtonType[] {
		QuestLobbyPlayerButtonType.CallMember,
		QuestLobbyPlayerButtonType.AskToBeMyFriend,
		QuestLobbyPlayerButtonType.CancelCalling,
		QuestLobbyPlayerButtonType.Calling,
		QuestLobbyPlayerButtonType.ReadyToBattle };
	void OnGUI()
	{
		if(GUILayout.Button("Show Status"))
		{
			this.controller.VisibleStatus(true);
		}
		if(GUILayout.Button("Hide Status"))
		{
			this.controller.VisibleStatus(false);
		}
		if(GUILayout.Button("Show Button"))
		{
			// Uses the last selected index. Index 4 shows ReadyToBattle, and the default 0 shows
			// CallMember.
			this.controller.VisibleButton(true, this.types[this.selectedButtonType]);
		}
		var newIndex = GUILayout.SelectionGrid(this.selectedButtonType, this.captions, 2, "Toggle");
		if(newIndex != this.selectedButtonType)
		{
			this.selectedButtonType = newIndex;
		}
	}
}
