/*
 * Builds avatars from the shared avatar cache under given transforms, puts a name popup over each
 * avatar's head, and keeps each popup at the on-screen spot of its avatar. ShowAvatars runs
 * ShowAvatar for each pair in turn. ShowAvatar creates the avatar, waits for it to finish
 * building, starts an idle action, then makes the popup. It adds the one-line comment only when no
 * usable cache existed at the start. Popup views and their tracked transforms sit in two
 * dictionaries keyed by uid. SetPosition, called on every Update and after each new popup,
 * projects each tracker through the camera given to SetCamera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using App.Util;
using App.View.Actor;
using App.View.Quest;
using App.View;
using App.View.Common;

namespace App.Controller.Quest
{
    using User = App.Model.User;
    public class MyRoomAvatarPopUpController : ControllerBase
    {
        [SerializeField]
        private GameObject prefabAvatarPopUp;
        private Camera camera;

        /// <summary>
        /// Shares its keys with dictViews, and SetPosition reads it for every view key, so an entry
        /// must be added to or removed from both together.
        /// </summary>
        private Dictionary<int, Transform> dictTrackers = new Dictionary<int, Transform>();
        private Dictionary<int, MyRoomAvatarPopUpView> dictViews = new Dictionary<int, MyRoomAvatarPopUpView>();

        public IEnumerator ShowAvatars(User[] users, Transform[] transforms)
        {
            // Pairs beyond the shorter array are skipped; with 5 users and 3 transforms, only 3
            // avatars are shown.
            int count = Math.Min(transforms.Length, users.Length);

            for (int i = 0; i < count; ++i)
            {
                User user = users[i];
                Transform node = transforms[i];
                // Each avatar is awaited before the next starts, so they are built one after
                // another.
                yield return CoroutineWrapper.BeginCoroutine(ShowAvatar(user, node), null);
            }
        }

        public IEnumerator ShowAvatar(User user, Transform parent)
        {
            // メッセージ表示をキャンセルするか判断するためキャッシュの有無を調べておく
            bool useCache = SySingleton<AvatarCache>.Instance.CanUseCache(user.status, DateTime.MinValue);

            // リストからアバター生成
            // ListItemを無効にしているので有効にする
            parent.GetComponent<UIButtonAnimation>().enabled = true;
            GameObject go = SySingleton<AvatarCache>.Instance.CreateAndPut(user.status, parent, DateTime.MinValue, false, null);

            yield return CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(user.uid), this);
            // Waits one more frame after the build completes before searching the avatar's
            // children.
            yield return 0;

            // アクションを設定
            ActorCommon[] actor = go.GetComponentsInChildren<ActorCommon>(true);
            // Only the first actor found, including inactive ones, gets the random stand action.
            if (actor != null && actor.Length > 0)
            {
                actor[0].ChangeAction(ActionType.stand_rndA);
            }
            // CharacterEffectLocation取得
            CharacterEffectLocation location = parent.GetComponentInChildren<CharacterEffectLocation>();
            // Without an effect location there is no head transform to track, so neither popup nor
            // message is created.
            if (null == location)
            {
                yield break;
            }
            Transform transformHeadTop = location.GetLocation(LocationType.effect_head_top).transform;

            // アバターポップを表示
            InstantiatePopUp(user.uid, user.nickname, transformHeadTop);

            // ひとことメッセージ表示
            if (!useCache)
            {
                ShowMessage(user.uid, user.status.comment);
            }

        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        /// <param name="key">表示するアバターのUid</param>
        /// <param name="message">表示するメッセージ</param>
        public void ShowMessage(int key, string message)
        {
            if (dictViews.ContainsKey(key))
            {
                MyRoomAvatarPopUpView view = dictViews[key];
                view.AddChatMessage(message, 3.0f);
            }
        }

        public void SetCamera(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// アバターポップアップ表示生成
        /// </summary>
        /// <param name="uid">プレイヤーUd</param>
        /// <param name="name">プレイヤー名</param>
        /// <param name="tracker">キャラクターのRootTransform</param>
        /// <returns>アバターポップアップ表示ゲームオブジェクト</returns>
        public MyRoomAvatarPopUpView InstantiatePopUp(int uid, string name, Transform tracker)
        {
            // Keeps one popup per uid by destroying any earlier one before making the new one.
            if (dictViews.ContainsKey(uid))
            {
                DestroyPopUp(uid);
            }

            // The popup is created as a child of this controller's object.
            GameObject go = NGUITools.AddChild(gameObject, prefabAvatarPopUp);
            MyRoomAvatarPopUpView view = go.GetComponent<MyRoomAvatarPopUpView>();
            view.Setup(name);

            dictViews[uid] = view;
            dictTrackers[uid] = tracker;

            // Positions every popup now rather than waiting for the next Update, so the new one
            // does not first appear at its default spot.
            SetPosition();

            return view;
        }

        /// <summary>
        /// アバターポップアップ破棄
        /// </summary>
        /// <param name="uid">プレイヤーUd</param>
        public void DestroyPopUp(int uid)
        {
            if (!dictViews.ContainsKey(uid))
            {
                return;
            }

            // Destroys the popup object, then drops both dictionary entries so the two stay in
            // step.
            Destroy(dictViews[uid].gameObject);
            dictViews.Remove(uid);
            dictTrackers.Remove(uid);
        }

        /// <summary>
        /// 全アバターポップアップ破棄
        /// </summary>
        public void DestroyPopUpAll()
        {
            foreach (MyRoomAvatarPopUpView popUp in dictViews.Values)
            {
                Destroy(popUp.gameObject);
            }
            dictViews.Clear();
            dictTrackers.Clear();
        }

        /// <summary>
        /// 全アバターポップアップのテキスト表示
        /// </summary>
        public void ShowText()
        {
            foreach (MyRoomAvatarPopUpView view in dictViews.Values)
            {
                view.ShowText();
            }
        }

        /// <summary>
        /// 全アバターポップアップのテキスト非表示
        /// </summary>
        public void HideText()
        {
            foreach (MyRoomAvatarPopUpView view in dictViews.Values)
            {
                view.HideText();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            SetPosition();
        }

        /// <summary>
        /// ポップアップの位置更新
        /// </summary>
        private void SetPosition()
        {
            foreach (int id in dictViews.Keys)
            {
                // A destroyed Unity Transform compares equal to null, so its popup is skipped and
                // keeps its last position.
                if (null == dictTrackers[id])
                    continue;

                // Converts the tracker's world position to screen space using the camera set
                // through SetCamera.
                Vector3 pos = Global.Vector3ToScreenPosition(camera, dictTrackers[id].position);
                dictViews[id].Reposition(pos);
            }
        }
    }
}
