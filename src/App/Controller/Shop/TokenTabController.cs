/*
 * Fills the token tab of the shop dialog from the dispatcher's token list, shows a message when
 * the list is empty, and shows the user's token coin balance on the tab button. OnLoad first marks
 * the tab on the open ShopDialogController, then passes the same list to UpdateList and
 * UpdatePoint.
 */
using System.Collections;
using System.Collections.Generic;
using App.NGUI;
using App.Model;
using App.Util;
using App.View.Common;
using App.Model.Shop;
using UnityEngine;
namespace App.Controller.Shop
{
	public class TokenTabController : TabController
	{

		[SerializeField]
		private ScrollView scrollView;
		[SerializeField]
		private GameObject noListMessage;
		[SerializeField]
		private TextView tokenPointText;
		private TabButton tabButton;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			(Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.ShopDialog) as ShopDialogController).InitializeTabFlag(ShopDialogFlag.token);
            List<ShopTokenItem> list = this.dispatcher.Get<List<ShopTokenItem>>("tokenList");
			this.UpdateList(list);
			this.UpdatePoint(list);
			yield break;
		}

		public void UpdatePoint(List<ShopTokenItem> list)
		{
			// The tab button is looked up once from the point label's parents and cached.
			if (tabButton == null)
			{
				tabButton = this.tokenPointText.GetComponentInParent<TabButton>();
			}
			// Hides the whole tab button when the list is null or empty.
			tabButton.gameObject.SetActive(list != null && list.Count > 0);

			UpdateTokenPoint();
		}
		public void UpdateTokenPoint()
		{
			this.tokenPointText.text = Global.UserService.OwnUser.privacyData.token_coin.ToString();
		}
		public void UpdateList(List<ShopTokenItem> list)
		{
			scrollView.UpdateView(list);
			// Writes the list back to the dispatcher so later reads see what is displayed.
			dispatcher.Set("tokenList", list);
			scrollView.GetComponentInParent<NGUIUIScrollView>().ResetPosition();
			this.noListMessage.SetActive(list.Count == 0);
        }
	}
}
