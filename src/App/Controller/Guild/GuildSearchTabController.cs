/*
 * Lists guilds for one search tab, chosen by status. The recommend tab loads recommended guilds
 * when it opens. The name tab starts empty and fills only when GuildSearch runs a name search.
 * Both paths take App.Model.Guild entries from GuildService.responseGuildSearchList, set
 * noGuildList, and reset the scroll position after NotifyAsync.
 */
using System.Collections;
using System.Collections.Generic;
using App.Controller.Common;
using App.View.Common;
using UnityEngine;
using App.Model;
using App.Service;
using App.Util;
using App.NGUI;

namespace App.Controller.Guild
{
    //ギルド探すのギルド一覧
    public class GuildSearchTabController : TabController
    {
        [SerializeField] private TabStatus status = TabStatus.recommend;
        [SerializeField] private TextView txtSearchGuildName;
        [SerializeField] private ScrollView listView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            listView.UpdateView(null);
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

            // A terms tab matches neither branch, so its view stays cleared and noGuildList is not
            // set.
            if (this.status == TabStatus.recommend)
            {
                var service = Global.GuildService;
                yield return CoroutineWrapper.BeginCoroutine(service.RequestRecommend(), this);

                var guilds = new List<App.Model.Guild>();
                foreach (var responseGuildSearch in service.responseGuildSearchList)
                {
                    guilds.Add(responseGuildSearch.guild);
                }

                this.listView.UpdateView(guilds);
                this.Dispatcher.Set("noGuildList", guilds.Count == 0);
            }
            else if (this.status == TabStatus.name)
            {
                // 検索時点までは非表示
                listView.UpdateView(null);
                // noGuildList is set to false so the no-result state does not show before any
                // search has been made.
                this.Dispatcher.Set("noGuildList", false);
            }
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
            this.listView.ResetPosition();
        }

        public IEnumerator GuildSearch()
        {
            // The parameterless overload passes 0 as uid.
            yield return CoroutineWrapper.BeginCoroutine(GuildSearch(0));
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <returns>The list view.</returns>
        public IEnumerator GuildSearch(int uid)
        {
            var service = Global.GuildService;

            // A name of only whitespace, such as "  ", trims to empty. The search then ends with
            // no request and no change to the view.
            if (string.IsNullOrEmpty(txtSearchGuildName.text.Trim()))
            {
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(service.RequestNameSearch(txtSearchGuildName.text.Trim()));

            var guilds = new List<App.Model.Guild>();
            // Results are listed only when uid differs from the player's own cid. With the
            // parameterless call uid is 0, so all results show unless the own cid is also 0.
            if (uid != Global.UserService.OwnUser.cid)
            {
                foreach (var responseGuildSearch in service.responseGuildSearchList)
                {
                    guilds.Add(responseGuildSearch.guild);
                }
            }

            this.listView.UpdateView(guilds);
            this.Dispatcher.Set("noGuildList", guilds.Count == 0);
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
            this.listView.ResetPosition();
        }

        public void ClickMoreButton()
        {
            // Asks the scroll view for the next page through a pulldown event.
            this.listView.SendPulldownEvent(NGUIUIScrollView.PulldownType.Next);
        }

        public enum TabStatus
        {
            recommend,
            terms,
            name,
        }
    }
}
