/*
 * Test behaviour for a chat balloon view: the user types a message, duration and priority, picks a
 * BalloonSourceType, and Change Balloon sends either a chat message or an action message; a
 * label's printedSize is also printed each frame.
 */
using App.Controller;
using static App.Global;
using App.Model.Chat;
using App.Util;
using App.View.Battle;
using UnityEngine;

public class ChatBalloonTest : MonoBehaviour
{
	[SerializeField]
	ChatBalloonView chatBalloon;

	[SerializeField]
	UILabel labelText;

	private bool toggle;
	private BalloonSourceType sourceType;
	private string message = string.Empty;
	private float duration = 1;
	private int priority = 1;

	private void Start()
	{
		chatBalloon.AddChatMessage("hoge", 1);
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(100, 100, 300, 400));

		GUILayout.BeginVertical();
		GUILayout.Label("Message");
		// TextArea caps the message at 200 characters.
		message = GUILayout.TextArea(message, 200);

		GUILayout.Label("Chat");
		toggle = GUILayout.Toggle(toggle, string.Empty);

		GUILayout.Label("Duration");
		duration = DebugGUILayout.FloatField(duration);

		GUILayout.Label("Priority");
		priority = DebugGUILayout.IntField(priority, int.MinValue, int.MaxValue);

		GUILayout.Label("ActionType: " + sourceType.ToString());
		var values = System.Enum.GetValues(typeof(BalloonSourceType));
		// One toggle per enum value acts as a radio group: clicking an unchecked value selects it,
		// while clicking the checked one changes nothing.
		foreach(BalloonSourceType value in values)
		{
			if(GUILayout.Toggle(sourceType == value, value.ToString()))
			{
				sourceType = value;
			}
		}

		if (GUILayout.Button("Change Balloon"))
		{
			if(toggle)
			{
				// With the Chat toggle on, sourceType and priority are not used.
				chatBalloon.AddChatMessage(message, duration);
			}
			else
			{
				chatBalloon.AddActionMessage(message, duration, sourceType, priority, BalloonSubType.Normal);
			}
		}

		GUILayout.EndVertical();
		GUILayout.EndArea();

		// Drawn after EndArea, so it is laid out outside the area that starts at (100,100).
		GUILayout.Label("printedSize = " + labelText.printedSize);
	}
}
