using System.Collections;

namespace Sy.SNS
{
    public class Friend
    {
        /// <summary>
        /// A missing provider, friend_sns_uid or friend_nickname key throws on ToString. Only
        /// friend_sollevik_uid falls back to an empty string.
        /// </summary>
        public Friend(Hashtable param)
        {
            Provider = param["provider"].ToString();
            SNSUid = param["friend_sns_uid"].ToString();
            NickName = param["friend_nickname"].ToString();
            SollevikUid = param["friend_sollevik_uid"] == null ? string.Empty : param["friend_sollevik_uid"].ToString();
        }

        public string Provider { get; protected set; }

        public string SNSUid { get; set; }

        public string NickName { get; protected set; }

        public string SollevikUid { get; protected set; }

    }
}
