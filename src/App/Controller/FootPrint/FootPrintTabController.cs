/*
 * Each instance shows one footprint list, chosen by status, from the data cached in
 * FootPrintService, and lets the player request, accept or cancel friendships from its rows.
 * UpdateList picks the help, helped or multi array and hands it to the scroll view and dispatcher.
 * It then notifies the parent's dispatcher and its own, and resets the scroll position. The
 * GameObject overloads take a row button, find the FriendListChildView on its parent and call the
 * view overload. That overload calls FriendService, shows any FriendManager error, refreshes the
 * friend list and redraws the row. Closing the player-info dialog reruns UpdateList.
 */
using System.Collections;
using UnityEngine;
using App.View.Common;
using App.View.Friend;
using Sy.Util;
using App.Model.Friend;
using App.Util;
using App.Model;
using App.Service;

namespace App.Controller.FootPrint
{
    public class FootPrintTabController : TabController
    {
		#region Inspectorで設定するフィールド
		[SerializeField]
		/// <summary>
		/// リストビュー
		/// </summary>
		private ScrollView listView = null;
		#endregion

		/// <summary>
		/// Chooses the array that UpdateList shows. Help also publishes lupi and exp; the other two
		/// publish only the list.
		/// </summary>
		public TabStatus status;

		public enum TabStatus
		{
			help,
			helped,
			multi
		}
        
		public override IEnumerator OnLoad(ControllerRequest request)
        {
			// Snaps the tab to its parent's origin before anything is drawn.
			this.transform.localPosition = Vector3.zero;
		
			// リストビューのアップデート
			this.listView.UpdateView( null, false, 0 );
			
			yield return App.Util.CoroutineWrapper.BeginCoroutine( this.UpdateList() );
        }

        public override IEnumerator OnUnload()
        {
            // listViewが使ったキーが消えてなかったらエラーが出るので、先に削除してから親クラスのメソッドを呼ぶ。
            this.listView.UpdateView(null, false, 0);
            yield return App.Util.CoroutineWrapper.BeginCoroutine(base.OnUnload());
        }
        
		/// <summary>
		/// フレンド申請確認ダイアログの表示
		/// </summary>
		public IEnumerator ShowFriendConfirmDialog( GameObject obj )
		{
			FriendListChildView child = obj.GetComponent<FriendListChildView>();

			// 戻った時にフレンドリストの更新ステータスを変更できる変数を引数に持たせて次画面へ飛ばす
			DialogController.OnCloseStart closeEvent = () => {

				// リスト更新
				App.Util.CoroutineWrapper.BeginCoroutine(this.UpdateList());

				return;
			};

			yield return App.Util.CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog( App.Util.SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create(
					"cid",child.GetProfile().cid,
					"closeEvent",closeEvent
				) ));
		}

		/// <summary>
		/// フレンド申請
		/// </summary>
		public IEnumerator FriendRequest( GameObject button )
		{
			// Precondition: the button's direct parent carries the FriendListChildView whose
			// profile is used.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendRequest( button.transform.parent.GetComponent<FriendListChildView>() ));
		}
		public IEnumerator FriendRequest( FriendListChildView child )
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			
			// When FriendManager.CheckRequesting returns false, the method stops quietly: no
			// request is sent and the row is not redrawn.
			if( !App.Util.FriendManager.CheckRequesting() ){ yield break; }
			
			// 申請実行
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendRequest( profile.cid ));

            string errorMessage = App.Util.FriendManager.GetFriendRequestError();

			// The error dialog is started without waiting. Unlike accept and cancel, the flow
			// still goes on to refresh the friend list and redraw the row.
			if (!string.IsNullOrEmpty(errorMessage))
            {
                App.Util.CoroutineWrapper.BeginCoroutine(App.Util.ConfirmDialogManager.Instance.ShowDialog(errorMessage, "OK", null, true, false));
			}

			// フレンドリストの更新
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList( false ));
			
			// ウィジェットのアップデート
			child.UpdateWidget( profile );
		}
        
		/// <summary>
		/// フレンド受理
		/// </summary>
		public IEnumerator FriendAccept( GameObject button )
		{
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendAccept( button.transform.parent.gameObject.GetComponent<FriendListChildView>() ));
		}
		public IEnumerator FriendAccept( FriendListChildView child )
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			
			// 受理実行
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendAccept( profile.cid ) );
            
            string errorMessage = App.Util.FriendManager.GetFriendRequestError();

			if (!string.IsNullOrEmpty(errorMessage))
			{
                App.Util.CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(errorMessage, "OK", null, true, false));
				// On error the row keeps its old state: the friend list is not refreshed and the
				// widget is not redrawn.
				yield break;
			}

			// フレンドリストの更新
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList( false ));

			// ウィジェットのアップデート
			child.UpdateWidget( profile );
		}
        
		/// <summary>
		/// フレンド申請キャンセル
		/// </summary>
		public IEnumerator FriendCancel( GameObject button )
		{
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendCancel( button.transform.parent.gameObject.GetComponent<FriendListChildView>() ));
		}
		public IEnumerator FriendCancel( FriendListChildView child )
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			
			// キャンセル
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendCancel( profile.cid ));

            string errorMessage = App.Util.FriendManager.GetFriendRequestError();

			if (!string.IsNullOrEmpty(errorMessage))
			{
                App.Util.CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(errorMessage, "OK", null, true, false));
				// Same as accept: an error ends the flow before the friend list refresh and the
				// row redraw.
				yield break;
			}

			// フレンドリストの更新
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList( false ));
			
			// ウィジェットのアップデート
			child.UpdateWidget( profile );
		}

		/// <summary>
		/// リストアップデート
		/// </summary>
		IEnumerator UpdateList()
		{
			// Reads whatever response the service already holds; this method sends no request.
			FootPrintService.ResponseFootPrintAllList data = Global.FootPrintService.responseFootPrintAllList;
			
			// With no cached response, an empty result with zero lupi and exp is built, so each
			// branch below draws an empty list.
			if( data == null ){
				data = new FootPrintService.ResponseFootPrintAllList()
				{
					help = new Profile[0],
					helped = new Profile[0],
					multi = new Profile[0],
					lupi = 0,
					exp = 0
				};
			}

			if (this.status == TabStatus.help )
			{
				this.listView.UpdateView( data.help, false, 0 );
				// リストが NULL 
				this.Dispatcher.Set( "noUserList", data.help == null );
				Dispatcher.Set( "lupi", data.lupi );
				Dispatcher.Set( "exp", data.exp );
			}
			else if (this.status == TabStatus.helped )
			{
				this.listView.UpdateView( data.helped, false, 0 );
				// リストが NULL 
				this.Dispatcher.Set( "noUserList", data.helped == null );
			}
            else if (this.status == TabStatus.multi)
            {
                this.listView.UpdateView(data.multi, false, 0);
                // リストが NULL 
                this.Dispatcher.Set("noUserList", data.multi == null);
            } 

			// ディスパッチャーのアップデート
			this.GetParentController().Dispatcher.Notify();
			yield return App.Util.CoroutineWrapper.BeginCoroutine( Dispatcher.NotifyAsync() );
			
			this.listView.ResetPosition();
		}     
    }
}
