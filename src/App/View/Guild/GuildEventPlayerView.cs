/*
 * Shows who is on a guild event stage. With one player, it shows that player's name and avatar.
 * With several, it shows a localized count of the others and cycles the name and avatar through
 * the stage's profiles every five seconds. The view is hidden when the stage has no players.
 */
namespace App.View.Guild
{
	using App.Model.Feature;
	using App.Model.Friend;
	using App.Util;
	using App.View.Common;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildEventPlayerView : MonoBehaviour
	{
		[SerializeField]
		private Text playerName;

		[SerializeField]
		private Text playerNum;

		[SerializeField]
		private UGUIAvatarIconView avatarIcon;

		private GuildEventStage stage;

		public void SetData(GuildEventStage stage)
		{
			base.gameObject.SetActive(stage.playerCount > 0);
			this.playerNum.text = string.Empty;
			if (stage.playerCount > 1)
			{
				// A copy of the stage's profiles used as a ring: each pass dequeues the front
				// profile, shows it and enqueues it again at the back.
				Queue<Profile> queue = new Queue<Profile>();
				foreach (Profile current in stage.profile)
				{
					queue.Enqueue(current);
				}

				// The count leaves out the player on display, so 4 players gives 3.
				this.playerNum.text = string.Format(Localization.Get("GuildEventOtherNum"), stage.playerCount - 1);
				CoroutineWrapper.BeginCoroutine(this.Loop(queue), this);
				base.gameObject.SetActive(true);
			}
			else if (stage.playerCount > 0)
			{
				this.playerName.text = stage.profile[0].name;
				this.avatarIcon.UpdateWidget(stage.profile[0].avatar);
				base.gameObject.SetActive(true);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}

		private IEnumerator Loop(Queue<Profile> members)
		{
			Profile profile = members.Dequeue();
			this.playerName.text = profile.name;
			this.avatarIcon.UpdateWidget(profile.avatar);
			members.Enqueue(profile);
			yield return new WaitForSeconds(5f);
			// Each pass schedules the next one as a new coroutine on this component after the
			// five-second wait.
			CoroutineWrapper.BeginCoroutine(this.Loop(members), this);
			yield break;
		}
	}
}
