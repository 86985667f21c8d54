/*
 * Holds process-wide settings and hooks that battle code reads through static members: the HTTP
 * client, the API base URLs, debug flags and logging callbacks. URL builders append fixed endpoint
 * paths to BaseUrl (game API) or BaseMasterUrl (master data), so those fields need to be assigned
 * before any builder is called. HTTP calls are forwarded to the wrapper from the singleton
 * accessor. Log calls are forwarded to whatever delegates the host has set, so the host decides
 * where output goes.
 */
using BattleServer.Shared.Model;

namespace BattleServer
{
    /// <summary>
    /// 依存解決用のクラス
    /// </summary>
    public static class DependencyResolver
    {
        /// <summary>
        /// Resolved on every read through
        /// SySingleton&lt;App.Util.BattleServerHttpClientWrapper&gt;.Instance rather than cached
        /// here, so HttpGet and HttpPost below use whatever instance that accessor returns at call
        /// time.
        /// </summary>
        public static IHttpClientWrapper HttpClientWrapper { get { return SySingleton<App.Util.BattleServerHttpClientWrapper>.Instance; } }
        /// <summary>
        /// Prefix for every game API URL built below. While it is still null, C# string
        /// concatenation treats the null as empty, so builders return bare paths such as
        /// "/quest/world".
        /// </summary>
        public static string BaseUrl = null; // base url for api
        /// <summary>
        /// Prefix for the master-data URLs (monster, skill, stage and similar). It is kept apart
        /// from BaseUrl so the two groups can point at different hosts, and it is also concatenated
        /// as empty while null.
        /// </summary>
        public static string BaseMasterUrl = null; // base url for master api

        public static bool IsEnableDebugCommand = false; // enable debug commands
        public static bool IsEnableSkillLog = false; // 1バトル分のログ出力を有効にするかどうか

        #region HTTP Client

        /// <summary>
        /// Forwards unchanged to the wrapper. The method returns nothing, and the response text
        /// reaches the caller only through successCallback or failCallback.
        /// </summary>
        public static void HttpGet(
            string url,
            string sessionId,
            string userAgent,
            System.Collections.Generic.Dictionary<string, string> headers,
            System.Action<string> successCallback,
            System.Action<string> failCallback)
        {
            HttpClientWrapper.HttpGet(url, sessionId, userAgent, headers, successCallback, failCallback);
        }

        /// <summary>
        /// Same forwarding as HttpGet, with postData passed through to the wrapper as given.
        /// </summary>
        public static void HttpPost(
            string url,
            string sessionId,
            string userAgent,
            System.Collections.Generic.Dictionary<string, string> postData,
            System.Collections.Generic.Dictionary<string, string> headers,
            System.Action<string> successCallback,
            System.Action<string> failCallback)
        {
            HttpClientWrapper.HttpPost(url, sessionId, userAgent, postData, headers, successCallback, failCallback);
        }

        #endregion HTTP Client

        #region API Url

        /// <summary> User related API </summary>
        public static string GetResetUserURL() { return BaseUrl + "/user/reset"; }

        public static string GetWorldURL() { return BaseUrl + "/quest/world"; }

        /// <summary>
        /// QuestMode.opened selects the quick-match endpoint, and every other mode falls through to
        /// the normal one. With BaseUrl "X", opened gives "X/quest/quickmatch" while any other
        /// value gives "X/quest/match".
        /// </summary>
        public static string GetMatchRoomURL(QuestMode mode)
        {
            if (mode == QuestMode.opened)
            {
                return BaseUrl + "/quest/quickmatch";
            }
            return BaseUrl + "/quest/match";
        }

        public static string GetCancelMatchURL()
        {
            return BaseUrl + "/quest/cancel";
        }

        public static string GetTutorialMasterURL() { return BaseUrl + "/master/tutorial"; }
        public static string GetEnterTutorialQuestURL() { return BaseUrl + "/tutorial/enter"; }
        public static string GetRewardTutorialQuestURL() { return BaseUrl + "/tutorial/reward"; }
        
        /// <summary>
        /// stageId is appended to the query string as given, so "12" gives
        /// "/quest/helperlist?stage_id=12" after BaseUrl.
        /// </summary>
        public static string GetHelperListURL(string stageId) { return BaseUrl + "/quest/helperlist?stage_id=" + stageId; }

        public static string GetQuestRewardURL()
        {
            return BaseUrl + "/quest/reward";
        }

        public static string GetQuestStatusURL(string questId)
        {
            return BaseUrl + "/quest/status?quest_id=" + questId;
        }

        public static string GetQuestContinueURL()
        {
            return BaseUrl + "/quest/continue";
        }

        public static string GetQuestChangeStageURL() { return BaseUrl + "/quest/changestage"; }

        /// <summary>
        /// Both ids are formatted as decimal text and joined into the query. For example, cid 5 and
        /// questId 12 give "/battle/quest/continuecount?cid=5&amp;quest_id=12" after BaseUrl.
        /// </summary>
        public static string GetQuestContinueCountURL(int cid, int questId)
        {
            return BaseUrl + "/battle/quest/continuecount?cid=" + cid + "&quest_id=" + questId;
        }

        public static string GetRejoinURL()
        {
            return BaseUrl + "/battle/quest/rejoin";
        }

        public static string GetLeaveRoomURL()
        {
            return BaseUrl + "/battle/quest/leaveroom";
        }

        /// <summary> Battle API </summary>
        public static string GetEnterQuestURL()
        {
            return BaseUrl + "/battle/quest/enter";
        }
        public static string GetExitQuestURL()
        {
            return BaseUrl + "/battle/quest/exit";
        }

        /// <summary> Master API </summary>
        public static string GetMonsterMasterURL()
        {
            // The master-data endpoints from here through GetRuneMasterURL build on BaseMasterUrl
            // rather than BaseUrl, and all of their paths share the "/battle/master/" prefix.
            return BaseMasterUrl + "/battle/master/monster";
        }
        public static string GetMonsterLevelMasterURL()
        {
            return BaseMasterUrl + "/battle/master/monsterlevel";
        }

        // NPC追加 NPC = HeroMasterを使用
        public static string GetNpcMasterURL()
        {
            return BaseMasterUrl + "/battle/master/npc";
        }

        // NPC追加 NPC = HeroMasterを使用
        public static string GetNpcLevelMasterURL()
        {
            return BaseMasterUrl + "/battle/master/npclevel";
        }

        public static string GetSkillMasterURL()
        {
            return BaseMasterUrl + "/battle/master/skill";
        } 
        
        public static string GetConfigURL()
        {
            return BaseMasterUrl + "/battle/master/config";
        } 

        public static string GetJobMasterURL()
        {
            return BaseMasterUrl + "/battle/master/job";
        }

        public static string GetStageMasterURL()
        {
            return BaseMasterUrl + "/battle/master/stage";
        }
        public static string GetMissionMasterURL()
        {
            return BaseMasterUrl + "/battle/master/mission";
        }
        public static string GetAreaMasterURL()
        {
            return BaseMasterUrl + "/battle/master/area";
        }
        public static string GetWeeklyAreaMasterURL()
        {
            return BaseMasterUrl + "/battle/master/weeklyarea";
        }
        public static string GetWorldMasterURL()
        {
            return BaseMasterUrl + "/battle/master/world";
        }

        public static string GetArtifactMasterURL()
        {
            return BaseMasterUrl + "/battle/master/artifact";
        }

        public static string GetItemMasterURL()
        {
            return BaseMasterUrl + "/battle/master/item";
        }

        public static string GetRuneMasterURL()
        {
            return BaseMasterUrl + "/battle/master/rune";
        }

        // ユーザー情報モック
        /// <summary> Battle API </summary>
        public static string GetUserListURL(int[] cids)
        {
            // Each id is turned into text with ToString and the pieces are joined by commas. The
            // array {3, 7} gives "?cids=3,7", an empty array gives "?cids=" with nothing after it,
            // and a null array makes Array.ConvertAll throw ArgumentNullException.
            return BaseUrl + "/battle/user/list?cids=" + string.Join(",", System.Array.ConvertAll(cids, delegate (int userId) { return userId.ToString(); }));
        }

        // ユーザー情報モック
        public static string GetUserURL()
        {
            return BaseUrl + "/user/get";
        } 
         
        // フレンド情報受け取り用
        public static string GetUserURL(int cid) {
            // Overload of the parameterless GetUserURL that adds the cid query; cid 42 yields
            // "/user/get?cid=42" after BaseUrl.
            return BaseUrl + string.Format("/user/get?cid={0}", cid); 
        } 

        public static string GetRestoreApURL() {
            // string.Format with no values to insert returns the format text itself, so this
            // equals plain concatenation. The same holds for the other Format calls below that
            // pass no values.
            return BaseUrl + string.Format("/shop/restore"); 
        } 

        public static string GetStageListURL(int areaId) {
            return BaseUrl + string.Format("/quest/stagelist?area_id={0}", areaId); 
        } 

        public static string GetStageUnlockURL() {
            return BaseUrl + string.Format("/debug/stagesclear"); 
        } 
         
        public static string GetLoginBonusURL() {
            return BaseUrl + string.Format("/loginbonus"); 
        }

         
        public static string GetChangeHealerURL() {
            return BaseUrl + "/debug/changehealer"; 
        }

        public static string GetAddBonusURL() {
            return BaseUrl + "/debug/addbonus"; 
        } 
        public static string GetAddAp() {
            return BaseUrl + "/debug/addap"; 
        } 

        public static string GetMissionListURL() {
            return BaseUrl + "/mission/explore";
        }
        // Channel
        public static string GetSubscribeChannelURL() {
            return BaseUrl + string.Format("/channel/subscribe"); 
        }

        public static string GetSendMessageChannelURL() {
            return BaseUrl + string.Format("/channel/message"); 
        }

        public static string GetCreateChannelURL() {
            return BaseUrl + string.Format("/channel/create"); 
        }
      
        #endregion API Url
        #region Log

        /// <summary>
        /// set Log function.
        /// it usage case if you want to print log on client such as game engine's one.
        /// DependencyResolver.LogAction = message => Debug.Log(message);
        /// </summary>
        [System.Obsolete("It's renamed QuestLogAction.")]
        public static System.Action<object> LogAction { set { QuestLogAction = value; } }

        /// <summary>
        /// Print log without using console platform's log one.
        /// so you can log from not Main Thread, so provide same api for console
        /// </summary>
        [System.Obsolete("It's renamed QuestLog.")]
        public static void Log(object message) { QuestLog(message);  }

        /// <summary>
        /// The setter is public and the getter private, so hosts can install a sink while other
        /// code reaches it only through QuestLog. The obsolete LogAction setter writes to this same
        /// property.
        /// </summary>
        public static System.Action<object> QuestLogAction { private get; set; }

        /// <summary>
        /// Drops the message silently while no action is set, so logging calls made before the host
        /// configures output do nothing.
        /// </summary>
        public static void QuestLog(object message) {
            if (QuestLogAction != null)
            {
                QuestLogAction(message);
            }
        } 

        #endregion Log
        #region ActLog

        /// <summary>
        /// set ActLog function.
        /// it usage case if you want to print (Action) log on client such as game engine's one.
        /// DependencyResolver.ActLogAction = message => Debug.Log(message);
        /// </summary>
        public static System.Action<object> ActLogAction { private get; set; }

        /// <summary>
        /// Print log without using console platform's log one.
        /// so you can log from not Main Thread, so provide same api for console
        /// </summary>
        public static void ActLog(object message)
        {
            // Same null-guarded forwarding as QuestLog, but through the separate ActLogAction
            // sink, so action logs can be routed apart from quest logs.
            if (ActLogAction != null)
            {
                ActLogAction(message);
            }
        }

        #endregion Log
    }
}
