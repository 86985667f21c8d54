/*
 * Tab button that loads its tab through TabButton and shows a left or right edge line above its
 * background. OnClick also plays a tap sound and asks the parent TabManager to reposition the tabs
 * for its index. OnClick ignores input while the shown dialog's close button is disabled. The
 * OnClickWithoutSE variants skip those checks and the sound.
 */
using UnityEngine;
using App.Util;
using BattleServer.Shared.UnityWrap;
using App.Controller;

using Sy.Util;


namespace App.View.Common.Button {
	public class TabChangeButton : TabButton
	{
		public UISprite background ; // タブのチェンジはバックグラウンドで決まっているため、ボタンにバックグラウンドの情報が必要になる
	
		[SerializeField]
		private UISprite leftLine;
		
		[SerializeField]
		private UISprite rightLine;
		
		[SerializeField]
		private TextView label;
		
		public int tabIndex = 0;
		
		public bool updateLabelDepth = true;
		
		private TabManager tabManagerData;
		
		public void SetLine( bool isLeft ){
			if( isLeft ){
				// レフト
				leftLine.depth = background.depth + 1;
				leftLine.gameObject.SetActive( true );
				
				rightLine.gameObject.SetActive( false );
			}else {
				//　ライト
				rightLine.depth = background.depth + 1;
				rightLine.gameObject.SetActive( true );
				leftLine.gameObject.SetActive( false );
			}
			
			if( updateLabelDepth ){
				label.depth = background.depth + 1;
			}
		}
		
		public override void OnClick(){
            if (!buttonEnabled) {
                return;
            }

			// 現在表示しているダイアログが操作不可能なら何もしない
			DialogController dialogController = GetController<DialogController>();
			if( dialogController != null ){
				if( !dialogController.closeDialogButton.buttonEnabled ){
					return;
				}
			}

			base.OnClick();
			
			SyAudio.PlaySystemSE("sys_shorttap");
			tabManager.ResetTabsPosition(tabIndex, true);
		}
		
		public virtual void OnClickWithoutSE() {
            base.OnClick();
			tabManager.ResetTabsPosition(tabIndex, true);
		}
		
		public void OnClickWithoutSE(ControllerRequest request){
			OnClick( request );
			tabManager.ResetTabsPosition(tabIndex, true);
		}
		
		protected TabManager tabManager
		{
			get
			{
				if(tabManagerData == null)
				{
					// Looked up lazily from the parent and cached, so the button must sit directly
					// under a TabManager. A null result is looked up again on the next access.
					tabManagerData = transform.parent.GetComponent<TabManager>();
				}
				return tabManagerData;
			}
		}

	}
}
