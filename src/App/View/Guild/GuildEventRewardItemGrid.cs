/*
 * Rebuilds a grid of reward items whenever Contents is assigned. Old children are destroyed, then
 * one prefab instance is added per entry and filled with its reward content and bonus flag.
 */
namespace App.View.Guild
{
	using App.Model;
	using System;
	using UnityEngine;

	public class GuildEventRewardItemGrid : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabItem;

		public GuildRewardContent[] Contents
		{
			set
			{
				int childCount = base.transform.childCount;
				for (int i = 0; i < childCount; i++)
				{
					Transform child = base.transform.GetChild(i);
					UnityEngine.Object.Destroy(child.gameObject);
				}

				// Destroy is deferred to the end of the frame, so detaching takes the old items
				// out of the hierarchy at once and they do not mix with the new ones this frame.
				base.transform.DetachChildren();
				foreach (GuildRewardContent guildRewardContent in value)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefabItem);
					// With worldPositionStays false, the prefab keeps its local layout under the
					// grid.
					gameObject.transform.SetParent(base.transform, false);
					GuildEventRewardListItem component = gameObject.GetComponent<GuildEventRewardListItem>();
					component.UpdateWidget(guildRewardContent.content);
					// Set after UpdateWidget, because UpdateWidget clears the text that IsBonus
					// may append to.
					component.IsBonus = guildRewardContent.isBonus;
				}
			}
		}
	}
}
