using App.View.Battle;
using UnityEngine;

namespace App.Controller.Quest
{
	/// <summary>
	/// One player slot in the quest lobby: name, level and HP/MP of the member standing there,
	/// the leader mark, the action button, the chat balloon and the "typing" icon.
	/// </summary>
	public class QuestLobbyPlayerController : MonoBehaviour
	{
		[SerializeField]
		GameObject statusRoot;
		[SerializeField]
		UILabel nameLabel;
		[SerializeField]
		UILabel levelLabel;
		[SerializeField]
		UILabel hpLabel;
		[SerializeField]
		UILabel mpLabel;
		[SerializeField]
		GameObject leaderMark;
		[SerializeField]
		QuestLobbyPlayerButtonView button;
		[SerializeField]
		ChatBalloonView chatBalloon;
		[SerializeField]
		GameObject chatInputIcon;

		/// <summary>
		/// Where the slot's floor shadow is placed.
		/// </summary>
		public GameObject shadowPosition;

		// Seconds a chat message stays in the balloon.
		const float ChatMessageDuration = 3f;

		public int UserId { get; private set; }

		public App.Model.Avatar Avatar { get; private set; }

		public int JobId { get; private set; }

		/// <summary>
		/// True while the ready-to-battle button is shown.
		/// </summary>
		public bool ReadyToBattle { get; private set; }

		public bool IsLeader
		{
			get { return leaderMark.activeSelf; }
			set { leaderMark.SetActive(value); }
		}

		public void SetUp(int uid, string nickname, App.Model.Avatar avatar, int hp, int mp, int jobId, int level)
		{
			UserId = uid;
			Avatar = avatar;
			JobId = jobId;
			nameLabel.text = nickname;
			levelLabel.text = level.ToString();
			hpLabel.text = hp.ToString();
			mpLabel.text = mp.ToString();
		}

		public void VisibleStatus(bool isEnable)
		{
			statusRoot.SetActive(isEnable);
		}

		public void VisibleButton(bool isEnable, QuestLobbyPlayerButtonType type = QuestLobbyPlayerButtonType.ReadyToBattle)
		{
			ReadyToBattle = isEnable && type == QuestLobbyPlayerButtonType.ReadyToBattle;
			if (isEnable)
			{
				button.buttonType = type;
			}
			button.Visible(isEnable);
		}

		/// <summary>
		/// Empties the slot: no user, no status, no button, no balloon.
		/// </summary>
		public void Hide()
		{
			UserId = 0;
			Avatar = null;
			IsLeader = false;
			VisibleStatus(false);
			VisibleButton(false);
			ChatInputIconVisible(false);
		}

		public void PlayChatMessage(string message, float offsetY)
		{
			chatBalloon.offsetY = offsetY;
			chatBalloon.AddChatMessage(message, ChatMessageDuration);
		}

		public void ChatInputIconVisible(bool isVisible)
		{
			chatInputIcon.SetActive(isVisible);
		}
	}
}
