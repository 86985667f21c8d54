/*
 * Describes a chat channel and validates user input for open channel ids and channel names,
 * reporting problems with a name as error keys.
 */
using System;
using System.Text.RegularExpressions;
using App.Model.Friend;
using JsonFx;

using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;

namespace App.Model.Chat
{
    /// <summary>
    /// チャネル情報
    /// </summary>
    public class Channel : ModelBase
    {
        /// <summary>
        /// Error keys returned through ValidateChannelName's out parameter.
        /// </summary>
        public const string CHANNELNAME_EMPTY_ERROR = "ChannelNameEmptyError";
        public const string CHANNELNAME_HASNEWLINE_ERROR = "StringHasNewLineError";
        public const string CHANNELNAME_LENGTH_ERROR = "ChannelNameLengthError";
        public const string CHANNELNAME_SURROGATE_ERROR = "StringSurrogateError";

        /// <summary>
        /// ID
        /// </summary>
        public String id;

        /// <summary>
        /// 名前
        /// </summary>
        public String name;
        
        /// <summary>
        /// チャネルタイプ
        /// </summary>
        public ChannelType type;

        /// <summary>
        /// オーナー
        /// </summary>
        public Int32 owner;

        /// <summary>
        /// CID要素の配列
        /// </summary>
        public Int32[] cids;

        /// <summary>
        /// 補完用プロフィール
        /// </summary>
        [JsonIgnore]
        public Profile profile;

        public Channel()
        {
        }

         /// <summary>
         /// Requires a string of digits whose value is 1 to 99: "7" and "007" pass, while "0" and
         /// "100" fail. The int.TryParse check also rejects digit strings too long for an int.
         /// </summary>
         public static bool ValidateOpenChannelId(string id)
        {
            if(!Regex.IsMatch(id, "^[0-9]+$")) {
                return false;
            }

            int channelId;
            if(!int.TryParse(id, out channelId) || channelId < 1 || channelId > 99) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure: blank after trimming, a
        /// newline, a length outside the configured min and max, then surrogate characters. On
        /// success error stays empty.
        /// </summary>
        public static bool ValidateChannelName(string text, out string error)
        {
            error = string.Empty;
            // A null text throws here rather than failing validation.
            if (string.IsNullOrEmpty(text.Trim()))
            {
                error = CHANNELNAME_EMPTY_ERROR;
                return false;
            }
            if (text.HasNewLine()) {
                error = CHANNELNAME_HASNEWLINE_ERROR;
                return false;
            }
            var min = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.constant.channelName.min;
            var max = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.constant.channelName.max;
            // Length is measured on the untrimmed text in UTF-16 units, so surrounding spaces
            // count.
            if (text.Length < min || text.Length > max) {
                error = CHANNELNAME_LENGTH_ERROR;
                return false;
            }
            if (text.IsSurrogate()) {
                error = CHANNELNAME_SURROGATE_ERROR;
                return false;
            }

            return true;
        }
    }
}
