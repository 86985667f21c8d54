/*
 * Builds action-log events for analytics. AddEvent copies the caller's parameters and adds device,
 * session and player fields. ProcessEvent then adds fixed platform fields, sends the event through
 * the action log service under the session guid, and writes a timestamped, tab-separated line to
 * the debug log. AddTap sends a source-to-destination tap through the same service. The constants
 * are event type names passed as the type argument.
 */
using System;
using System.Collections.Generic;

using App.Controller;
using App.Util;
using App.View;
using App.Model;

using Sollevik;
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Util {
    public static class ActLog {
		[Obsolete("緊急用タイプです。次回のチュートリアル改訂では TutorialManager を使用してください。")]
		public const string LOG_TUTORIAL_ACT_SPARE = "tutorial::act::spare";
		public const string LOG_PARTY_TARGET_ACCEPT = "party::target::accept";
		public const string LOG_QUEST_STAGE_CONTINUE = "quest::stage::continue";
		public const string LOG_QUEST_WAVE_DONE = "quest::wave::done";
		public const string LOG_CHAT_PRIVATE_OPEN = "chat::private::open";
		public const string LOG_TRANSFERCODE_ISSUE = "transfer_code::issue";
		public const string LOG_TRANSFERCODE_REGIST = "transfer_code::regist";
		public const string LOG_PARTY_REQUEST_CHAT = "party::Request::chat";
		public const string LOG_OFFERWALL_OPEN  = "offer_wall::open";
		public const string LOG_OFFERWALL_CLICK = "offer_wall::click";
		public const string LOG_OFFERWALL_CLOSE = "offer_wall::close";
		public const string LOG_USER_NOTIFICATION = "user::notification";

        private static readonly Dictionary<string, string> StaticParams = new Dictionary<string, string>() {
            {"pf", "sollevik"},
            {"device_type", "native"}
        };

		/// <summary>
		/// Level is the sum of all job levels: jobs at 10 and 5 give 15. Writes into the passed
		/// dictionary, overwriting any keys with the same names.
		/// </summary>
		public static void SetActorParams(User user, Dictionary<string, string> @params) {
			int level = 0;
			foreach (var j in user.status.jobs) {
				level += j.level;
			}
			@params["chara_id"] = user.cid.ToString();
			@params["install_ts"] = Util.ToUnixTimestamp(user.privacyData.ins_date).ToString();
			@params["level"] = level.ToString();
		}
		public static void AddTap(string src, string dst)
		{
			var service = Service.GetService<IActionLogService>();
			service.SetUserId(App.Global.bridgeSession.Guid);
			service.LogTap(src, dst);
		}
        public static void AddEvent(string type, Dictionary<string, string> @params = null) {
            // The copy leaves the caller's dictionary unchanged. The fields set below override any
            // caller keys with the same names.
            @params = @params == null ? new Dictionary<string, string>() : new Dictionary<string, string>(@params);
            @params["device_os"] = UserAgentGen.DeviceOs;
            @params["device_version"] = UserAgentGen.DeviceVersion;
            @params["device_model"] = UserAgentGen.BasicDeviceModel;
            @params["device"] = "native";
            @params["smartphone"] = "Android";
            @params["platform"] = UserAgentGen.DeviceOs;
            @params["country"] = App.Global.bridgeSession.Country;
            @params["store"] = App.Global.bridgeSession.Store;
            // Requires the own user to be loaded, since its status, jobs and privacy data are read
            // without null checks.
            SetActorParams(App.Global.UserService.OwnUser, @params);
            ProcessEvent(App.Global.bridgeSession.Guid, type, @params);
        }

        static void ProcessEvent(string guid, string type, Dictionary<string, string> @params) {
            // Applied last, so pf and device_type override any value already present.
            foreach (var kvp in StaticParams) {
                @params[kvp.Key] = kvp.Value;
            }
            // This JSON-encoded line is only for the debug log below; the service receives the
            // dictionary itself.
            var log = string.Format("{0}\t{1}\t{2}", type, guid, Util.JsonEncode(@params));
            var service = Service.GetService<IActionLogService>();
            service.SetUserId(guid);
            service.LogEvent(type, @params);
            DebugWrap.LogInfo(DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss") + '\t' + log, true);
        }
    }
}
