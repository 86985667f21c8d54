/*
 * Floats over an avatar in the room and shows the player's name label and a chat balloon.
 * Reposition moves the view at once and also pushes the position into a VectorQueue of size 10,
 * whose Average backs the private position property. Action and chat messages are passed straight
 * to the ChatBalloonView. Action messages always use the Normal balloon subtype.
 */
using UnityEngine;
using App.Util;
using App.View.Battle;

namespace App.View.Quest
{
	public class MyRoomAvatarPopUpView : ViewBase
	{
		[SerializeField]
		private UILabel labelPlayerName;
		[SerializeField]
		private ChatBalloonView balloonView;

		private Animator animetorPlayerNameText;

		private VectorQueue queuePosition = new VectorQueue (
			                                    10
		                                    );

		private Vector3 position {
			get {
				return queuePosition.Average ();
			}
		}

		public void ShowText ()
		{
			labelPlayerName.gameObject.SetActive (true);
			balloonView.gameObject.SetActive (true);
		}

		public void HideText ()
		{
			labelPlayerName.gameObject.SetActive (false);
			balloonView.gameObject.SetActive (false);
		}

		public override void Awake ()
		{
			// The name label's Animator is read here, so ShowPlayerName and HidePlayerName depend
			// on Awake having run.
			animetorPlayerNameText = labelPlayerName.GetComponent<Animator> ();
		}

		public void Setup (string playerName)
		{
			labelPlayerName.text = playerName;
		}

		public void Reposition (Vector3 position)
		{
			queuePosition.Enqueue (position);
			// The raw position is applied immediately; only the position property uses the queued
			// average.
			this.transform.localPosition = position;
		}

		private void ShowPlayerName ()
		{
			animetorPlayerNameText.Play ("Open");
		}

		private void HidePlayerName ()
		{
			animetorPlayerNameText.Play ("Close");
		}

		public void AddActionMessage (string text, float duration, BalloonSourceType type, int priority)
		{

			balloonView.AddActionMessage (
				text,
				duration,
				type,
				priority,
				BalloonSubType.Normal
			);
		}
		public void AddChatMessage (string text, float duration = 3.0f)
		{
			balloonView.AddChatMessage (text, duration, false);
		}
	}
}
