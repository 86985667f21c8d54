/*
 * Keeps the per-user lobby status keyed by uid and maintains a leader flag among the entries.
 * Adding, removing or changing the leader re-derives that flag, and leader changes clear every
 * member's ready flag. The map and leader cid are read from the leader's entry. The timestamp set
 * on add and on status updates is what RoomOpenedMulti's matching timer counts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Model.Users;
using App.Model.Quest;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;

namespace BattleServer.Logic
{
    /// <summary>
    /// クエストロビーステータスの配列
    /// </summary>
    public class RoomUserCollection : Dictionary<int, QuestLobbyUserStatus>
    {
        public RoomUserCollection()
            : base()
        {
        }

        public RoomUserCollection(QuestInfo info, int leaderUid=0, int mapId=0)
            : base()
        {
            foreach (var user in info.users)
            {
                // This call binds to the base Dictionary.Add because the value is a status object;
                // every entry starts without the leader flag until ChangeLeader below.
                this.Add
                (
                    user.uid,
                    new QuestLobbyUserStatus
                    {
                        is_leader = false,
                        timestamp = DateTime.Now,
                        status = user,
                    }
                );
            }
            ChangeLeader(leaderUid);
            // Set after ChangeLeader so the map lands on the leader's entry; without a leader the
            // setter does nothing.
            MapId = mapId;
        }

        /// <summary>
        /// リーダーがいなければ、このユーザーに設定
        /// </summary>
        new public void Add(int uid, int mapId=0)
        {
            // The first user added becomes leader; later ones do not while a leader exists.
            var isLeader = !ExistsLeader();

            base.Add(uid, new QuestLobbyUserStatus
                {
                    is_leader = isLeader,
                    timestamp = DateTime.Now,
                    mapId = mapId,
                }
            );
        }

        public int MapId
        {
            get
            {
                var leaderStatus = Values.FirstOrDefault(a => a.is_leader);
                return (leaderStatus == null) ? 0 : leaderStatus.mapId;
            }
            set
            {
                var leaderStatus = Values.FirstOrDefault(a => a.is_leader);
                if (leaderStatus != null)
                {
                    leaderStatus.mapId = value;
                }
            }
        }

        /// <summary>
        /// 隊長UID
        /// </summary>
        public int LeaderUid
        {
            get
            {
                if(!ExistsLeader())
                {
                    return 0;
                }
                return this.First(a => a.Value.is_leader).Key;
            }
        }

        /// <summary>
        /// 隊長CID
        /// </summary>
        public int LeaderCid
        {
            get
            {
                if(!ExistsLeader())
                {
                    return 0;
                }
                return this.First(a => a.Value.is_leader).Value.status.cid;
            }
        }

        /// <summary>
        /// リーダー変更に伴って未準備状態になる
        /// </summary>
        new public void Remove(int uid)
        {
            base.Remove(uid);

            // When the removed user was the leader and others remain, ChangeLeader(0) takes the
            // fallback branch, provided 0 is not itself a key.
            if(!ExistsLeader() && 0 < this.Count)
            {
                ChangeLeader(0);
            }
        }

        public void ChangeLeader(int uid)
        {
            // For a uid not in the collection, the first online member in enumeration order
            // becomes leader, falling back to the first entry when nobody is online.
            if(!ContainsKey(uid))
            {
                bool isChanged = false;
                foreach(var it in this)
                {
                    if(!isChanged && it.Value.isOnline)
                    {
                        it.Value.is_leader = true;
                        isChanged = true;
                    }
                    else
                    {
                        it.Value.is_leader = false;
                    }
                    it.Value.is_ready = false;
                }

                if(!isChanged)
                {
                    this.First().Value.is_leader = true;
                }
                return;
            }
            foreach(var it in this)
            {
                it.Value.is_leader = it.Key == uid;
                it.Value.is_ready= false;
            }
        }

        public bool ExistsLeader()
        {
            return this.Values.Any(a => a.is_leader);
        }

        public void ChangeUserStatus(int uid, UserStatus status)
        {
            // The indexer needs uid to be present; RespondUserList checks ContainsKey before
            // calling this.
            this[uid].status = status;
            this[uid].timestamp = DateTime.Now;
        }
    }
}
