/*
 * Quest-lobby button whose label follows its QuestLobbyPlayerButtonType. The text comes from a
 * static table of localized strings, built once by the first instance to wake. Showing and hiding
 * enable or disable the widgets and colliders cached at Awake, so a hidden button neither draws
 * nor takes input.
 */
using UnityEngine;

namespace App.Controller.Quest
{
	public class QuestLobbyPlayerButtonView : UIButtonAnimation
	{
		/// <summary>
		/// Shared by every instance; the strings are fixed when the table is first built.
		/// </summary>
		static System.Collections.Generic.Dictionary<QuestLobbyPlayerButtonType, string> dictButtonTypeToLabelText;

		[SerializeField]
		UILabel label;
		[SerializeField]
		UISprite sprite;

		UIWidget[] widgets;
		Collider[] colliders;

		void Awake()
		{
			if (dictButtonTypeToLabelText == null) {
				dictButtonTypeToLabelText = new System.Collections.Generic.Dictionary<QuestLobbyPlayerButtonType, string>() {
					{QuestLobbyPlayerButtonType.CallMember, Localization.Get("ButtonLabelTextCallMember")},
					{QuestLobbyPlayerButtonType.AskToBeMyFriend, Localization.Get("ButtonLabelTextAskToBeMyFriend")},
					{QuestLobbyPlayerButtonType.CancelCalling, Localization.Get("ButtonLabelTextCancelCalling")},
					{QuestLobbyPlayerButtonType.Calling, Localization.Get("ButtonLabelTextCalling")},
					{QuestLobbyPlayerButtonType.ReadyToBattle, Localization.Get("ButtonLabelTextReadyToBattle")},
				};
			}

			// Cached once at Awake, so children added later are not affected by Visible.
			widgets = GetComponentsInChildren<UIWidget>();
			colliders = GetComponentsInChildren<Collider>();
		}

		QuestLobbyPlayerButtonType type;
		/// <summary>
		/// The setter needs Awake to have run so the table exists; a type missing from the table
		/// throws KeyNotFoundException.
		/// </summary>
		public QuestLobbyPlayerButtonType buttonType
		{
			set
			{
				type = value;
				label.text = dictButtonTypeToLabelText[type];
				var str = label.processedText;
			}
			get
			{
				return type;
			}
		}

		public void Show()
		{
			Visible(true);
		}

		public void Visible(bool visible)
		{
			foreach (var widget in widgets) {
				widget.enabled = visible;
			}
			foreach (var collider in colliders) {
				collider.enabled = visible;
			}
		}
	}
}
