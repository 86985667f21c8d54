/*
 * Shows a small popup above a tapped item icon with the item's name and description, then fades it
 * out and closes it. Init places the popup, kills any tween running on the panel, and starts a 0.2
 * second fade to zero alpha after a 2 second delay, so calling it again restarts the timer.
 * OnClose kills the tween when the dialog is closed another way.
 */
namespace App.Controller.Status
{
	using Item = App.Model.Master.Item;
	using UnityEngine;
	using System.Collections;
	using App.Util;
	using App.View.Common;
	using App.Model;
	using App.Model.Master;
	using App.NGUI;
	using Holoville.HOTween;
	
	/// <summary>
	/// ピースアイテムクリック時のポップアップ表示。
	/// </summary>
	public class EvolveItemConfirmController : DialogController
	{
		[SerializeField] private UISprite		background = null;
		[SerializeField] private TextView		name = null;
		[SerializeField] private TextView		description = null;
		
		[SerializeField] private UIPanel 		panel = null;
		
		/// <summary>ダイアログロード前処理</summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			GameObject itemIcon = request.Get<GameObject>("itemIcon");	
			Item item_master = request.Get<Item>("itemMaster");
			
			// Without an icon nothing is placed or filled, and no fade starts.
			if(itemIcon != null) {
				Init(itemIcon, item_master);
			}
	
			onCloseStart = OnClose;
			
			yield break;
		}

		public void Init(GameObject itemIcon, Item item_master) {

			gameObject.transform.position = itemIcon.transform.position;
			// Lifts the popup by half of the background height plus 20, plus 10; a height of 100
			// puts it 70 units above the icon.
			gameObject.transform.localPosition += new Vector3(0, (background.height+20)*0.5f + 10);
				
			name.text = item_master.name;
			description.text = item_master.description;
			
			// Alpha is reset because an earlier fade may have left it partly faded.
			panel.alpha = 1f;
			if(HOTween.IsTweening(panel)) {
				HOTween.Kill(panel);
			}

			HOTween.To(panel, 0.2f, new TweenParms()
				.Delay(2)
				.Prop("alpha", 0)
				.OnComplete(() => {
				this.Close(true);
			}));
		}

		public void OnClose() {
			if(HOTween.IsTweening(panel)) {
				HOTween.Kill(panel);
			}
		}	
	}
}
