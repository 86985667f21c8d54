/*
 * Controls the status summary dialog for either the logged-in player or another player, chosen by
 * the cid in the request. OnLoad picks the status source and toggles the owner or visitor button
 * set. For another player it also refreshes the friend and footprint lists and publishes the
 * friend and report states. It then computes skill and slot badge counts, pushes job, skills,
 * equipment and experience data through the dispatcher, and colours dressed equipment after the
 * views are built. The dress toggle and artifact clicks later reuse the stored status, isOwner and
 * isDressMode fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model.Artifact;
using App.Model.Friend;
using App.Service;
using App.Util;
using App.View.Status;
using Sy.Util;
using Skill = App.Model.Master.Skill;
using App.Model;
using App.Model.Users;
using App.View;
using App.View.Common;
using UnityEngine;
using Object = UnityEngine.Object;
using App.View.ItemList;

namespace App.Controller.Status
{
    /// <summary>
    /// ステータス画面コントローラークラス
    /// </summary>
    public class StatusSummaryDialogController : DialogController
    {
        /// <summary>
        /// 自分のステータス画面のボタンリスト
        /// </summary>
        [UnityEngine.SerializeField]
        private GameObject ownButtons;

        /// <summary>
        /// 他人のステータス画面のボタンリスト
        /// </summary>
        [UnityEngine.SerializeField]
        private GameObject otherButtons;

        /// <summary>
        /// きせかえボタンのアイコン画像
        /// </summary>
        [UnityEngine.SerializeField]
        private UIButtonAnimation dressButtonIcon;        

        /// <summary>
        /// スクロールView
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.Common.ScrollView scrollView;

        /// <summary>
        /// プレイヤーのステータス
        /// </summary>
        private UserStatus status;

        /// <summary>
        /// ステータス変更イベント
        /// </summary>
        private Action statusChangeEvent;
        
        /// <summary>
        /// 自分のステータス画面か。
        /// </summary>
        private bool isOwner;

        /// <summary>
        /// きせかえモード
        /// </summary>
        bool isDressMode;

        /// <summary>
        /// きせかえボタンの画像切り替え
        /// </summary>
        public void OnDressButton()
        {
            // The button animation is switched off while the icon and every equipment row are
            // rewritten, then switched back on at the end.
            dressButtonIcon.enabled = false;

            //きせかえボタンアイコン変更
            isDressMode = !isDressMode;
            TextureExtension.SetSprite(dressButtonIcon.GetComponentInChildren<App.View.Common.SpriteView>(), isDressMode ? "icon_st_015" : "icon_st_014");

            foreach (var listItem in scrollView.GetViews())
            {
                // Every scroll view item is expected to be an EquipmentItemView; the position
                // string comes from the item's place in the view list.
                var equipmentItem = (listItem as EquipmentItemView);
                var position = equipmentItem.GetPositionString(scrollView.GetViews());

                App.Model.Artifact.Artifact artifact;
                //装備済みの神器を探しにいく
                status.CurrentJob.dress.artifacts.TryGetValue(position, out artifact);

                if(artifact != null)
                {
                    artifact.SetGender(status.avatar.gender);
                }

                // Dress mode shows the dress artifact for each position. Leaving it restores the
                // equipped artifact and re-applies the dress colour where a dress exists.
                if (isDressMode)
                {
                    equipmentItem.SetDress(artifact);
                }
                else
                {
                    equipmentItem.UpdateWidget(equipmentItem.artifact);

                    //装備の再設定
                    if (artifact != null)
                    {
                        equipmentItem.ChangeDressColor();
                    }
                }
            }

            dressButtonIcon.enabled = true;
        }

        public ControllerRequest request { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="request">リクエスト内容</param>
        /// <returns>null</returns>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            //きせかえモードリセット
            isDressMode = false;

            this.request = request;
            // The close, load-complete and status-change callbacks come from the caller.
            // StatusChanged invokes the last of these.
            this.onCloseStart = request.Get<OnCloseStart>("onCloseStart");
            this.onLoadComplete = request.Get<OnLoadComplete>("onLoadComplete");
            this.statusChangeEvent = request.Get<Action>("statusChangeEvent");
            var cid = request.Get<int>("cid");

            // A cid of 0 in the request means the logged-in user.
            if (cid == 0)
            {
                cid = Global.UserService.OwnUser.cid;
            }

            // 自分のステータス
            if (this.isOwner = (cid == Global.UserService.OwnUser.cid))
            {
                this.otherButtons.SetActive(false);
                this.ownButtons.SetActive(true);
                this.status = Global.UserService.OwnUser.status;
            }
            // 他人のステータス
            else
            {
                this.otherButtons.SetActive(true);
                this.ownButtons.SetActive(false);
                // Another player's status is taken from the request rather than fetched, so the
                // caller must provide it under "status".
                this.status = request.Get<App.Model.Users.UserStatus>("status"); //前の画面から受け取ってるの使うからAPIとってこない av-157
                #region av-157
                // Both lists are refreshed before SetFriendStatusType and SetReportStatusType run,
                // because those read the cached service data together with this.status.
                yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
                yield return CoroutineWrapper.BeginCoroutine(Global.FootPrintService.RequestFootPrintAllList(false));
                this.SetFriendStatusType();
                this.SetReportStatusType();
                #endregion av-157
            }
            //dispactherに乗せるステータスに左右されないような処理
            var dispatcher = this.dispatcher;

            //cidから情報取得
            var job_master = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, App.Model.Master.Job>.Instance().FindMasterFromID(status.job_id);
            
            // Skills whose master data is missing are already dropped here.
            var skills = GetSkills(status);

            //スキル関連処理
            #region skill
            int isReadCount = SySkill.CountIsRead(Global.UserService.OwnUser.CurrentJob.job_id);
            #endregion skill

            //スロット関連処理
            yield return CoroutineWrapper.BeginCoroutine(this.CalcSlotsNotify(), this);


            //きせかえボタンのアイコン初期化処理
            var spriteViewDressButtonIcon = this.dressButtonIcon.GetComponentInChildren<App.View.Common.SpriteView>();
            if (spriteViewDressButtonIcon != null)
            {
                //通常状態の画像をセットする
                spriteViewDressButtonIcon.SetSprite("icon_st_014");
            }

            // Learnable skills are the skill arrival count minus the ones already read. For
            // example, 5 arrivals with 2 read gives 3.
            int canLearnSkills = Global.UserService.OwnUser.arrival_counts.skills - isReadCount;
            
            // With 0 arrivals but a non-zero difference (such as 0 - 2 = -2), the read config is
            // cleared and the badge count is forced to 0.
            if (Global.UserService.OwnUser.arrival_counts.skills == 0 && canLearnSkills != 0)
            {
                //ボタンの通知が一瞬出てしまうのを抑える
                SySkill.ClearConfig();
                canLearnSkills = 0;
            }

            dispatcher.Set("canLearnSkills", canLearnSkills);
            //セット可能スロットをビューへ渡す
            dispatcher.Set("canSetSlots", Global.UserService.OwnUser.slotsNotify);
            dispatcher.Set("jobName", job_master.name);
            dispatcher.Set("status", status);
            dispatcher.Set("jobLevel", status.CurrentJob.job_level);
            dispatcher.Set("battleParams", BattleParams.Create(status, -1, true));
            dispatcher.Set("skills", skills);

            // 装備情報
            dispatcher.Set("equipment", this.GetEquipmentList(status));
            dispatcher.Set("expBar", status.CurrentJob.CalculateJobExpBar());
            // A job at maximum level shows "MAX"; otherwise the localized label is formatted with
            // the remaining experience.
            dispatcher.Set("needExp", status.CurrentJob.isMaxLevel ? "MAX" : string.Format(Localization.Get("NeedExpLabel"), status.CurrentJob.NeedExp()));

            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
            // Waiting for the end of the frame lets the scroll view build its equipment rows from
            // the notified data before SetDressColor walks them.
            yield return new WaitForEndOfFrame();
            //色をセットする
            this.SetDressColor();
        }


        /// <summary>
        /// ユーザーステータスを取得する
        /// </summary>
        public App.Model.Users.UserStatus GetUserStatus()
        {
            return this.status;
        }

        /// <summary>
        /// 通報ボタンの表示状態を設定する
        /// </summary>
        public void SetReportStatusType()
        {
            // CheckReportStatus returns true for every cid, so reportStatus is always true.
            this.dispatcher.Set("reportStatus", this.CheckReportStatus(this.status.cid));
        }

        /// <summary>
        /// 通報対象か。
        /// </summary>
        /// <param name="cid">対象の CID</param>
        public bool CheckReportStatus(int cid)
        {
            return true;
        }

        /// <summary>
        /// きせかえの装備に色を付ける
        /// </summary>
        public void SetDressColor()
        {
            foreach (var listItem in this.scrollView.GetViews())
            {
                var equipmentItem = (listItem as EquipmentItemView);
                var position = equipmentItem.GetPositionString(this.scrollView.GetViews());
                // Only positions that have an entry in the current job's dress get the dress
                // colour.
                if (this.status.CurrentJob.dress.artifacts.ContainsKey(position))
                {
                    equipmentItem.ChangeDressColor();
                }
            }
        }

        /// <summary>
        /// フレンドかどうかを設定する
        /// </summary>
        public void SetFriendStatusType()
        {
            var data = this.FindFriendStatusType(this.status.cid);
            this.dispatcher.Set("FriendStatus", (int)data);
        }

        /// <summary>
        /// フレンドかどうかを調べる
        /// </summary>
        /// <param name="cid">対象の CID</param>
        public FriendStatusType FindFriendStatusType(int cid)
        {
            var list = Global.FriendService.responseFriendAllList;
            var result =  FriendStatusType.none;

            // The lists are checked in order, and the first match wins. A cid in both friends and
            // blacklist reports friend; a cid in none of them reports none.
            if (Array.Exists(list.friends, a => a.cid == cid))
            {
                // フレンド
                result = FriendStatusType.friend;
            }
            else if (Array.Exists(list.pending, a => a.cid == cid))
            {
                // 申請中
                result = FriendStatusType.waiting;
            }
            else if (Array.Exists(list.requesting, a => a.cid == cid))
            {
                // 承認待ち
                result = FriendStatusType.waitfor;
            }
            else if (Array.Exists(list.blacklist, a => a.cid == cid))
            {
                //ブラックリスト
                result = FriendStatusType.blacklistmine;
            }
            return result;
        }

        /// <summary>
        /// ステータスが変更された時に通知する
        /// </summary>
        public void StatusChanged()
        {
            if (this.statusChangeEvent != null)
            {
                this.statusChangeEvent();
            }
        }

        /// <summary>
        /// アーティファクトがクリックされた時に呼ばれる
        /// </summary>
        /// <param name="viewItem">クリックされた GameObject</param>
        public void OnClickArtifact(GameObject viewItem)
        {
            // In dress mode the clicked row returns its dress artifact; otherwise it returns the
            // equipped one.
            var artifact = viewItem.GetComponent<EquipmentItemView>().GetArtifact(isDressMode);
            // Slots with no artifact or a non-positive artifactId open nothing.
            if (artifact == null || artifact.artifactId <= 0)
            {
                return;
            }

            //装備詳細に飛ぶ処理からviewの処理を追い出して、コントローラーに集約させる av-157
            var nextRequest = ControllerRequest.Create("artifact", artifact, "isOther", !this.isOwner);

            if (this.isOwner)
            {
                // Only the owner gets a close callback. When the detail closes, the summary view's
                // equipment is refreshed and the avatar is rebuilt, if that view is still a child.
                var onCloseStart = new DialogController.OnCloseStart(() =>
                {
                    var summaryView = this.GetComponentInChildren<StatusSummaryView>();
                    if (summaryView == null) return;
                    summaryView.OnChangeEquipment();
                    summaryView.ExecuteBuildAvatar();
                });

                nextRequest.Set("closeEvent", onCloseStart);
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.EquipDetail, nextRequest));
        }

        /// <summary>
        /// 装備の一覧情報を取得する
        /// </summary>
        /// <param name="status">UserStatus</param>
        /// <returns>装備情報</returns>
        public List<App.Model.Artifact.Artifact> GetEquipmentList(UserStatus status)
        {
            var equipment = status.CurrentJob.equipment;
            var list = new List<App.Model.Artifact.Artifact>();
            // Positions are walked in enum declaration order, and hidden positions are skipped.
            // The list therefore holds exactly one entry per visible position, in a fixed order.
            foreach (App.Model.Master.Artifact.Position position in Enum.GetValues(typeof(App.Model.Master.Artifact.Position)))
            {
                if (App.Model.Master.Artifact.IsHidePosition(position))
                {
                    // 装備可能な部位でなければスキップ
                    continue;
                }

                var artifact = equipment.artifacts.ContainsKey(position.ToString()) ? equipment.artifacts[position.ToString()] : null;
                if (artifact == null)
                {
                    // An empty slot gets a placeholder artifact that carries only its position and
                    // empty names, so the view can still draw the slot.
                    artifact = new App.Model.Artifact.Artifact();
                    artifact.Master = new App.Model.Master.Artifact();
                    //アーティファクトにポジション情報だけ入れとく。
                    artifact.Master.position = position;
                    artifact.Master.name = string.Empty;
                    artifact.Master.female_name = string.Empty;
                }
                // Gender is set on equipped and placeholder artifacts alike, so names and
                // appearance match the player's avatar.
                artifact.SetGender(status.avatar.gender);

                list.Add(artifact);
            }
            return list;
        }

        /// <summary>
        /// スキルリストを取得する
        /// </summary>
        /// <param name="status">ステータス</param>
        /// <returns>スキルのリスト</returns>
        private App.Model.Skill[] GetSkills(UserStatus status)
        {
            var list = new List<App.Model.Skill>(status.CurrentJob.skills);
            list.AddRange(status.CurrentJob.SpecialSkills);

            // マスター情報が取得できていないスキルは除去
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Master == null)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            return list.ToArray();
        }

        #region av-157
        /// <summary>
        /// スキル装備、アイテムスロット通知用のカウント
        /// </summary>
        /// <returns></returns>
        private IEnumerator CalcSlotsNotify()
        {

            var user = Global.UserService.OwnUser;
            //アイテム
            int canSetItemCount = 0;

            // An item counts when it is owned, usable in quests, and its skill id is not already
            // among the user's set skills.
            foreach (var item in user.status.items)
            {
                if (item.quantity > 0 && item.Master.CanUseQuest)
                {
                    //使用できるか？ここではスキルが同じものが装備されていないかしか見てない
                    if (!(from e in user.skills select e.id).Contains(item.Master.skill_id))
                    {
                        canSetItemCount++;                       
                    }
                }
            }
            //未装備のスキルの数
            //スキル
            var serviceSkill = new SkillService();
            //先にスキルリストのキャッシュを呼ぶ
            yield return CoroutineWrapper.BeginCoroutine(serviceSkill.RequestSkillList(true));

            var allSkills = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, Skill>.Instance();
            //アクティブスキルを習得してる全スキルが対象
            var activeSkills = from skill in allSkills
                               where Array.Find(serviceSkill.activeSkills, a => a.id == skill.id) != null
                               select skill;

            int canSetSkillCount = 0;

            // #  現在の状態では SkillService.activeSkills でラーニング済スキルのマスターを知ることができないため、このようなコードになっています 
            foreach (var skill in activeSkills)
            {
                // The job restriction is stored as a string, so the job id is converted before the
                // comparison.
                if (skill.restriction_job_id == user.job_id.ToString())
                {
                    //全体セット可能数ー現在のセット状態  = 装備可能数
                    if (!(from e in user.skills select e.id).Contains(skill.id))
                    {
                        canSetSkillCount++;
                    }
                }
            }
            int canSetCount = canSetItemCount + canSetSkillCount;
            // The badge is capped at the slot arrival count. For example, 3 items plus 2 skills is
            // 5, and with 4 slots it shows 4.
            user.slotsNotify = (canSetCount < user.arrival_counts.slots) ? canSetCount : user.arrival_counts.slots;
        }
        #endregion av-157
        /// <summary>
        /// ランキングメインメニューを呼び出す
        /// </summary>
        public void OnClickRankingButton()
        {
            // Opens the ranking page in a web view, passing the viewed player's cid and job_id as
            // query parameters.
            var request = ControllerRequest.Create("url", "ranking/power?cid=" + this.status.cid + "&job_id=" + this.status.job_id);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.WebViewDialog, request), this);
        }
    }
}
