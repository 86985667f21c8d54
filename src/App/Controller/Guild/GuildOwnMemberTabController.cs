/*
 * One tab of the own-guild panel. status picks whether it lists members, pending profiles or
 * requesting profiles, all taken from GuildService.responseOwnGuildMemberList. ListUpdate copies
 * that response into guildMemberList through UpdateGuildMemberList, fills the scroll view and sets
 * noUserList. It also pushes the member count, plus the pending and requesting counts, to this tab
 * and to the parent controller. The button handlers send a guild request, refresh the list through
 * Global.UpdateGuildMemberList and then rerun ListUpdate, so the rows and counts follow the latest
 * response.
 */
using System.Collections;
using System.Linq;
using App.Controller.Common;
using App.NGUI;
using App.Service;
using App.Util;
using App.View.Common;
using App.View.Friend;
using App.View.Guild;
using UnityEngine;
using App.Model.Friend;

namespace App.Controller.Guild
{
    //ギルド関連ダイアログ
    public class GuildOwnMemberTabController : TabController
    {
        [SerializeField] private ScrollView listView;
        public TabStatus status = TabStatus.members;
        private GuildService.ResponseOwnGuildMemberList guildMemberList;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            listView.UpdateView(null);
            yield return CoroutineWrapper.BeginCoroutine(ListUpdate());
        }

        /// <summary>
        /// ギルドメンバー一覧の更新
        /// </summary>
        /// <returns>The list view.</returns>
        private IEnumerator ListUpdate(bool forceUpdate = true)
        {
            if (this.status == TabStatus.members)
            {
                // A full rebuild runs when nothing is cached yet or when forced. Every caller here
                // uses the default true, so every call takes this branch.
                if (this.guildMemberList == null || forceUpdate)
                {
                    UpdateGuildMemberList();

                    var list = new System.Collections.Generic.List<GuildMemberLisChildViewModel>();
                    foreach (var member in this.guildMemberList.members)
                    {
                        list.Add(new GuildMemberLisChildViewModel()
                        {
                            profile = member,
                            type = GuildMemberListChildViewButtonType.NoButton,
                            guild = Global.UserService.OwnGuild
                        });
                    }
                    // Because b is compared against a, rows are ordered by most recent
                    // lastAccessDate first.
                    list.Sort((a, b) => b.profile.lastAccessDate.CompareTo(a.profile.lastAccessDate));
                    listView.UpdateView(list);
                }
                else
                {
                    // This is the incremental path. With cached members A,B and a new response
                    // B,C, added is C and deleted is A, matched by cid through
                    // ProfileEqualityComparere.
                    var added = Global.GuildService.responseOwnGuildMemberList.members.Except(this.guildMemberList.members, new ProfileEqualityComparere());
                    var deleted = this.guildMemberList.members.Except(Global.GuildService.responseOwnGuildMemberList.members, new ProfileEqualityComparere());

                    foreach (var addedProfile in added.ToArray())
                    {
                        // Each new profile is inserted at the current model count, which is the
                        // end of the list, and then the view is rotated.
                        listView.Insert(addedProfile, listView.GetModels().Count, false, false, 0f);
                        listView.Rotate(true, null);
                    }
                    var models = listView.GetModels();
                    foreach (var deletedProfile in deleted.ToArray())
                    {
                        Profile target = null;
                        // The loop keeps the last model with a matching cid. A deleted profile
                        // with no matching row is skipped.
                        foreach (Profile model in models)
                        {
                            if (model.cid == deletedProfile.cid)
                            {
                                target = model;
                            }
                        }
                        if (target != null)
                        {
                            listView.Remove(target);
                            listView.Rotate(true, null);
                        }
                    }

                    // The cache is replaced only after the diff, because the diff compares the old
                    // cached members against the new response.
                    UpdateGuildMemberList();
                }
                this.Dispatcher.Set("noUserList", this.guildMemberList.members.Length == 0);
            }
            else
            {
                // The pending and requesting tabs always rebuild from the latest response,
                // whatever forceUpdate is.
                UpdateGuildMemberList();

                if (this.status == TabStatus.pending)
                {
                    var list = new System.Collections.Generic.List<GuildMemberLisChildViewModel>();
                    foreach (var pendingProfile in this.guildMemberList.pending)
                    {
                        list.Add(new GuildMemberLisChildViewModel()
                            {
                                profile = pendingProfile,
                                type = GuildMemberListChildViewButtonType.RequestedInvite,
                                guild = Global.UserService.OwnGuild
                            });
                    }
                    listView.UpdateView(list);
                    this.Dispatcher.Set("noUserList", this.guildMemberList.pending.Length == 0);
                }
                else if (this.status == TabStatus.requesting)
                {
                    // Requesting rows are passed as plain profiles, not wrapped in
                    // GuildMemberLisChildViewModel like the other tabs.
                    listView.UpdateView(this.guildMemberList.requesting);
                    this.Dispatcher.Set("noUserList", this.guildMemberList.requesting.Length == 0);
                }
            }
            // These counts are written after every branch. friendsCount shows members over the
            // guild's max_member_count, for example "12/30".
            this.Dispatcher.Set("friendsCount", string.Format("{0}/{1}", this.guildMemberList.members.Length, Global.UserService.OwnGuild.max_member_count));
            this.GetParentController().Dispatcher.Set("pendingCount", this.guildMemberList.pending.Length.ToString());
            this.GetParentController().Dispatcher.Set("requestingCount", this.guildMemberList.requesting.Length.ToString());
            // The parent is notified synchronously here, while this tab's own bindings wait for
            // NotifyAsync.
            this.GetParentController().Dispatcher.Notify();
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
        }

        //ギルド加入確認ダイアログ表示
        public IEnumerator ShowFriendConfirmDialog(GameObject obj)
        {
            var child = obj.GetComponent<FriendListChildView>();

            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create("cid", child.GetProfile().cid), true));
        }

        private void UpdateGuildMemberList()
        {
            guildMemberList = Global.GuildService.responseOwnGuildMemberList;
            // When the service holds no response, three empty arrays are used instead. Later
            // Length reads and loops then see zero entries rather than null.
            if (guildMemberList == null)
            {
                guildMemberList = new GuildService.ResponseOwnGuildMemberList()
                {
                    members = new Model.Friend.Profile[0],
                    pending = new Model.Friend.Profile[0],
                    requesting = new Model.Friend.Profile[0],
                };
            }
        }

        public IEnumerator FriendCancel(GameObject button)
        {
            // The row view is looked up on the button's parent object, so the button must sit
            // directly under the row that holds FriendListChildView.
            yield return CoroutineWrapper.BeginCoroutine(FriendCancel(button.transform.parent.GetComponent<FriendListChildView>()));
        }

        //リクエストしているギルド加入申請を取り消し
        public IEnumerator FriendCancel(FriendListChildView child)
        {
            var profile = child.GetProfile();
            var service = Global.GuildService;

            //相手から承認を取り消し
            yield return CoroutineWrapper.BeginCoroutine(service.RequestInviteCancel(profile.cid));

            // After the cancel request, the widget is redrawn from the same profile. The guild
            // list is then refreshed and the tab rebuilt.
            child.UpdateWidget(profile);
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateGuildMemberList(false));
            yield return CoroutineWrapper.BeginCoroutine(ListUpdate());
        }

        //ギルドへの勧誘を拒否
        public IEnumerator IgnoreInviteButton(GameObject button)
        {
            // As in FriendCancel, the row view comes from the button's parent. The private
            // overload rejects the join request using the row's cid.
            yield return CoroutineWrapper.BeginCoroutine(IgnoreInviteButton(button.transform.parent.GetComponent<GuildMemberListChildView>()));
        }

        private IEnumerator IgnoreInviteButton(GuildMemberListChildView child)
        {
            var profile = child.Profile;
            //自分からの勧誘を拒否
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoinRequestReject(profile.cid));
            //ギルドメンバーリストアップデート。
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateGuildMemberList(false));
            //リストアップデート
            yield return CoroutineWrapper.BeginCoroutine(ListUpdate());
        }

        //ギルドへの勧誘を承認
        public IEnumerator AcceptInviteButton(GameObject button)
        {
            yield return CoroutineWrapper.BeginCoroutine(AcceptInviteButton(button.transform.parent.GetComponent<GuildMemberListChildView>()));
        }

        private IEnumerator AcceptInviteButton(GuildMemberListChildView child)
        {
            var profile = child.Profile;

            //自分からの勧誘を承認
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoinRequestAccept(profile.cid));
            //ギルド情報更新
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGetGuild());
            // After accepting, the guild is fetched again. An open guild top dialog then shows the
            // new guild status before the member list is rebuilt.
            var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildTopDialog) as GuildTopDialogController;
            if (dialog != null)
            {
                dialog.InitializeGuildStatus(Global.UserService.OwnGuild, false);
            }
            //ギルドメンバーリストアップデート。
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateGuildMemberList(false));
            //リストアップデート
            yield return CoroutineWrapper.BeginCoroutine(ListUpdate());
        }

        public enum TabStatus
        {
            members,
            pending,
            requesting
        }
    }
}
