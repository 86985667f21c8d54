/*
 * Fills one bulletin board message row from a BulletinBoard model and handles its buttons.
 * UpdateWidget compares the sender's cid with the user's to pick either the delete button or the
 * like buttons. InitializeUserMessage then writes name, job, level, avatar and wrapped text. The
 * like, like-cancel and delete handlers wait for the Global.BulletinBoardService request before
 * changing anything; Delete then passes the message to the BulletinBoardDialogController. Clicking
 * the avatar opens the player info dialog for other users.
 */
using System;
using UnityEngine;
using System.Collections;
using App.View.Common;
using App.Model;
using BattleServer.Shared.Logic;
using Sy.Util;
using App.Util;
using App.Controller;
using App.Controller.BulletinBoard;
using App.Controller.Quest;
using App.Model.Chat;

namespace App.View.BulletinBoard
{
    /// <summary>
    /// つぶやきビュー
    /// </summary>
    public class BulletinBoardMessageBubbleItemView : ListViewBase
    {
        private const int defaultHeight = 100;

        /// <summary>
        /// 1行の最大文字数
        /// </summary>
        private const int MaxLineLength = 20;

        [SerializeField]
        private UISprite parentSprite;

        /// <summary>
        /// ユーザー名
        /// </summary>
        [SerializeField] private App.View.Common.TextView userName;

        /// <summary>
        /// ユーザー職
        /// </summary>
        [SerializeField] private App.View.Common.TextView userJobName;

        /// <summary>
        /// メッセージ
        /// </summary>
        [SerializeField]
        private App.View.Common.TextView textMessage;

        /// <summary>
        /// タイムスタンプ
        /// </summary>
        [SerializeField]
        private App.View.Common.TextView timeStamp;

        /// <summary>
        /// Likeカウンタ
        /// </summary>
        [SerializeField]
        private App.View.Common.TextView likeCount;

        [SerializeField]
        private Transform avatarParent;

        [SerializeField]
        private AvatarIconView avatarIconView;

        /// <summary>
        /// 文を送ってからどの時間が経っているかを表示する
        /// </summary>
        [SerializeField]
        private TextView timeStampTextView;

        [SerializeField]
        private GameObject[] UserObjects;

        [SerializeField]
        private GameObject likeButton, likeCancelButton;

        [SerializeField]
        private GameObject deleteButton;

        [SerializeField]
        private UISprite[] bubbleSprites;

        [SerializeField]
        private GameObject bubbleArrowObject;

        private UISprite inviteBackground;

        private static Color32 defaultNameColor = new Color32(0xFE, 0xFF, 0xDC, 0xFF);

        /// <summary>
        /// 更新処理
        /// </summary>
        public override void UpdateWidget(ModelBase model)
        {
            if (model == null)
            {
                return;
            }
            base.UpdateWidget(model);
            var bulletinBoard = model as Model.BulletinBoard;

            // 送信者と受信者
            var isOwnMessage = bulletinBoard.sender.cid == Global.UserService.OwnUser.cid;

            // user
            foreach ( var userObject in UserObjects )
            {
                userObject.SetActive( true );
            }
            foreach (var bubbleSprite in bubbleSprites)
            {
                bubbleSprite.gameObject.SetActive(true);
            }

            // Only messages from other users get one of the like buttons, picked by the model's
            // like flag; only the user's own messages get the delete button.
            likeButton.SetActive(!isOwnMessage && bulletinBoard.like);
            likeCancelButton.SetActive(!isOwnMessage && !bulletinBoard.like);
            deleteButton.SetActive(isOwnMessage);

            timeStamp.text = bulletinBoard.insDate;
            likeCount.text = bulletinBoard.likeCount;

            InitializeUserMessage(bulletinBoard);
        }

        /// <summary>
        /// Moves the avatar icon under avatarParent at zero offset, flips it and fills it from the
        /// sender's avatar data.
        /// </summary>
        private void AvatarIconInit(Sender sender)
        {
            avatarIconView.transform.SetParent(avatarParent);
            // オフセットを初期化
            avatarIconView.transform.localPosition = Vector3.zero;
            // ウィンドウチャットアバターと左右反転
            avatarIconView.Flip(true);
            avatarIconView.UpdateWidget(sender.avatarInfo);
        }

        private void InitializeUserMessage(Model.BulletinBoard bulletinBoard)
        {
            bubbleArrowObject.SetActive(true);
            userName.text = bulletinBoard.sender.name;
            userName.color = defaultNameColor;
            // The avatar icon is set up only when the sender's avatar data is valid.
            if (!bulletinBoard.sender.avatarInfo.HasInvalidAvatarData())
            {
                AvatarIconInit(bulletinBoard.sender);
            }
            // Job short name from the job master followed by the level, so a level 12 sender ends
            // in Lv.12.
            userJobName.text = (MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(bulletinBoard.sender.job_id)).shortName + " Lv." + bulletinBoard.sender.level;
            // Existing line breaks are removed, then one break is inserted after the 20th
            // character: a 45-character message becomes lines of 20 and 25, so only the first line
            // is held to MaxLineLength.
            var text = bulletinBoard.text.Replace("\n", string.Empty).Replace("\r", string.Empty);
            if (text.Length > MaxLineLength)
            {
                text = text.Insert(MaxLineLength, "\n");
            }
            textMessage.text = text;
        }

        public void OnClickAvatarIcon()
        {
            // Avatar clicks do nothing while the quest process panel is current.
            if (Global.SceneManager.CurrentPanelIs<QuestProcessController>())
            {
                return;
            }

            var data = model as Model.BulletinBoard;
            // A missing sender counts as cid 0; the player info dialog opens only when the cid is
            // not the user's own.
            var cid = data.sender == null ? 0 : data.sender.cid;

            if (cid != Global.UserService.OwnUser.cid)
            {
                CoroutineWrapper.BeginCoroutine(
                    Global.SceneManager.ShowDialog(
                        App.Util.SceneManager.Prefabs.PlayerInfoDialog,
                        ControllerRequest.Create(
                            "cid", cid
                            ),
                        true
                        ),
                    null
                    );
            }
        }

        /// <summary>
        /// 削除確認ダイアログ
        /// </summary>
        public void OnClickDelete()
        {
            // Delete is handed to the confirm dialog rather than run here, and the dialog
            // coroutine is started with this view as owner.
            var d = ConfirmDialogManager.Instance.ShowDialog(
                "Message_Delete_Confirm_Title",
                "Message_Delete_Confirm",
                "ok",
                "Cancel",
                Delete,
                true);
            CoroutineWrapper.BeginCoroutine(d, this);
        }

        public void OnClickLike()
        {
            CoroutineWrapper.BeginCoroutine(Like(),this);
        }

        public void OnClickLikeCancel()
        {
            CoroutineWrapper.BeginCoroutine(LikeCancel(), this);
        }

        private IEnumerator Like()
        {
            var message = model as Model.BulletinBoard;
            // Buttons and count change only after the request coroutine finishes; like_count is
            // then raised locally and the text is reread from the model, not from the response.
            yield return CoroutineWrapper.BeginCoroutine(Global.BulletinBoardService.RequestLike(message.id, message.type.ToString(), message.targetId),this);

            likeButton.SetActive(false);
            likeCancelButton.SetActive(true);
            message.like_count ++;
            likeCount.text = message.likeCount;
        }

        private IEnumerator LikeCancel()
        {
            var message = model as Model.BulletinBoard;
            // Mirrors Like: after the request, swaps the buttons back and lowers the local
            // like_count by one.
            yield return CoroutineWrapper.BeginCoroutine(Global.BulletinBoardService.RequestLikeCancel(message.id, message.type.ToString(), message.targetId), this);

            likeButton.SetActive(true);
            likeCancelButton.SetActive(false);
            message.like_count--;
            likeCount.text = message.likeCount;
        }

        private IEnumerator Delete()
        {
            var message = model as Model.BulletinBoard;
            // The request sends the message id, its type name and target id; once it finishes, the
            // message is passed to BulletinBoardDialogController.Delete.
            yield return CoroutineWrapper.BeginCoroutine(Global.BulletinBoardService.RequestDelete(message.id, message.type.ToString(), message.targetId), this);
            
            // 呼び出し
            var controller = GetController() as BulletinBoardDialogController;
            controller.Delete(message);
        }
    }
} // namespace
