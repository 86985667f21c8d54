/*
 * Shows a command's name and description in a panel that appears only after a 0.5 s delay, and
 * keeps IsShow true for 0.1 s after it closes. Open updates the text on every call but does not
 * restart a delay already running; Close cancels a pending open.
 */
using UnityEngine;

using App.View.Common;

namespace App.View.Quest
{
	public class QuestProcessCommandDetailView : MonoBehaviour
	{
		private const float OPEN_WAIT = 0.5f;
		private const float CLOSE_WAIT = 0.1f;

		[SerializeField]
		private GameObject bg;

		[SerializeField]
		private App.View.Common.TextView title;

		[SerializeField]
		private App.View.Common.TextView description;

		private float	openWait = 0.0f;

		// 下記時間内の再表示を禁止する.
		private float closeWait = 0.0f;
		public bool IsShow { get { return bg.activeSelf || closeWait > 0.0f; } }

		public void Open(QuestProcessCommandIconView command)
		{
			title.text = command.CommandName;
			description.text = command.Description;

			// A repeated Open during the delay changes only the text.
			if ( openWait > 0 )
			{
				return;
			}

			openWait = OPEN_WAIT;
		}

		public void Close()
		{
			openWait = 0;
			if ( bg.activeSelf )
			{
				closeWait = CLOSE_WAIT;
				bg.SetActive(false);
			}
		}

		void Update()
		{
			if ( openWait > 0 )
			{
				openWait -= Time.deltaTime;
				if ( openWait <= 0 )
				{
					bg.SetActive(true);
				}
			}

			if ( closeWait > 0 )
			{
				closeWait -= Time.deltaTime;
			}
		}
	}
}
