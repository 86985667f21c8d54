/*
 * Shows this cage only when an own user exists and slotNum is below that user's slot_num; with
 * slot_num 3, slots 0 to 2 are shown.
 */
using UnityEngine;

namespace App.View.Quest
{
	public class QuestProcessCommandIconCageView : ViewBase
	{
		[SerializeField]
		private int slotNum;

		public override void UpdateView()
		{
			base.UpdateView();
			SetActive();
		}

		protected void SetActive()
		{
			bool result = Global.UserService.OwnUser != null && (slotNum < Global.UserService.OwnUser.privacyData.slot_num);
            gameObject.SetActive(result);
		}
	}
}
