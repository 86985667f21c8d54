/*
 * After a battle, lists the players passed in under "users", one row each, and lets the player
 * send them friend requests before moving on. Moving on means sending Next to the parent
 * controller, which ClickBackButton does once the 0.4 s waitNext guard has run out. Update calls
 * it after the configured quest-result delay when auto-play allows and no confirm dialog is open.
 * FriendRequestOver calls it once every visible row has been requested. PlayAnimation fades the
 * Next button in and then keeps it pulsing.
 */
using System;
using System.Collections;
using Sy.Util;
using UnityEngine;
using App.Model.Users;
using App.Util;
using App.Service;
using App.View.Friend;
using Holoville.HOTween;

namespace App.Controller.Friend
{
    /// <summary>
    /// ベントリザルトフレンドリストコントローラー
    /// </summary>
	public class BattleFriendDialogController : DialogController
    {
        #region Inspectorで設定するフィールド
        [SerializeField]
        private GameObject message = null;
        #endregion

        /// <summary>
        /// Looked up by child name on every access, so the dialog needs a direct child named
        /// ButtonNext that has a UIRect.
        /// </summary>
        private UIRect buttonNext
        {
            get
            {
                return transform.FindChild("ButtonNext").gameObject.GetComponent<UIRect>();
            }
        }

        private BattleFriendListChildView[] views;
        /// <summary>
        /// Counts down from 0.4 s after load. ClickBackButton returns early until it drops to zero
        /// or below, so neither a tap nor auto-advance leaves the screen sooner.
        /// </summary>
        private float waitNext = 0f;
        /// <summary>
        /// Seconds since load or since the last auto-advance, compared against
        /// autoPlaySpeed.questResult.
        /// </summary>
        private float timeToNext = 0f;

        /// <summary>
        /// One row per player handed on, the rows left over hidden; Next is taken once its button fades in.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), this);
            UserStatus[] users = request.Get<UserStatus[]>("users");
            views = GetComponentsInChildren<BattleFriendListChildView>(true);
            for (int i = 0; i < views.Length; i++)
            {
                // Rows beyond the number of users are hidden; for example, 4 views and 2 users
                // show only rows 0 and 1. FriendRequestOver looks only at active rows.
                views[i].gameObject.SetActive(i < users.Length);
                if (i < users.Length) views[i].UpdateWidget(users[i]);
            }
            waitNext = 0.4f;
            timeToNext = 0f;
            StartCoroutine("PlayAnimation");
        }

        void Update()
        {
            if (Global.SceneManager.dialogLoading) return;

            // 他のダイアログ開いていたら自動で次に進まない
            if (SySingleton<ConfirmDialogManager>.Instance.controllerStack.Count > 0) return;

            waitNext -= Time.deltaTime;
            timeToNext += Time.deltaTime;

            if (this.timeToNext > BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.autoPlaySpeed.questResult)
            {
                if (App.Controller.Quest.QuestProcessWrap.CanAutoMoveNextResult())
                {
                    ClickBackButton();
                    this.timeToNext = 0.0f;
                }
            }
        }

        public void ClickBackButton()
        {
            if (waitNext > 0f) return;
            this.GetParentController().SendMessage("Next", this);
        }

        public IEnumerator OnClickFriendRequest(GameObject obj)
        {
            // Finds the row whose own GameObject was clicked. It is marked requested before the
            // call, so FriendRequestOver counts it even when the request reports an error.
            BattleFriendListChildView view = Array.Find(views, a => a.gameObject == obj);
            view.requested = true;
            yield return App.Util.CoroutineWrapper.BeginCoroutine( this.FriendRequest(view.cid));

            string errorMessage = App.Util.FriendManager.GetFriendRequestError();

			if (!string.IsNullOrEmpty(errorMessage))
            {
                // On error, the all-requested check waits until the player dismisses the error
                // dialog. The callback returns an empty enumerator.
                App.Util.CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(errorMessage, "OK", () =>
                {
                    FriendRequestOver();
                    return new ArrayList().GetEnumerator();
                }, true, false));
                yield break;
			}

            // On success, the device token and permission request completes before the
            // all-requested check runs.
            yield return App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<GrowthbeatManager>.GetInstance().RequestDeviceTokenAndPermission(false), this);
            
            FriendRequestOver();
        }
        
        /// <summary>
        /// フレンド申請が送れたかチェック、全員申請完了していたらダイアログ戻る
        /// </summary>
        void FriendRequestOver()
        {
            // Any visible row not yet requested keeps the dialog open.
            BattleFriendListChildView view = Array.Find(views, a => a.gameObject.activeSelf && !a.requested);
            if (view != null) return;
            ClickBackButton();
        }

		public IEnumerator FriendRequest( int cid )
        {
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendRequest( cid ));
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList( false ));
		}

        private IEnumerator PlayAnimation()
        {
            yield return new WaitForSeconds(0.4f);

            // The button starts at 30% opacity and yoyos to full over 1 s, looping endlessly
            // because the loop count is -1.
            buttonNext.alpha = 0.3f;

            HOTween.To(buttonNext, 1f, new TweenParms()
            .Prop("alpha", 1f, false)
            .Loops(-1, LoopType.Yoyo));
        }

	}
}
