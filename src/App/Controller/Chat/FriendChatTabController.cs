using App.Model.Chat;
using App.Util;
using System.Linq;

namespace App.Controller.Chat
{
    /// <summary>
    /// The personal (friend) chat tab: one channel per friend, the first friend shown by default.
    /// </summary>
    public class FriendChatTabController : ChatTabController
    {
        /// <summary>
        /// Shows the chat with the first friend in the list; does nothing without friends.
        /// </summary>
        public void SelectTopFriend()
        {
            var chat = GetChatDictionary(type);
            if (chat == null || chat.Count == 0)
                return;
            currentChannel = chat.Keys.First();
            CoroutineWrapper.BeginCoroutine(Init());
        }

        /// <summary>
        /// The channel with the friend the request names ("cid", as the player's info sends it);
        /// else as the other tabs choose.
        /// </summary>
        protected override Channel GetDefaultChannel(ChannelType type, ControllerRequest request)
        {
            int cid = request == null ? 0 : request.Get<int>("cid");
            return GetChatDictionary(type).Keys.FirstOrDefault(a => cid != 0 && a.cids != null && a.cids.Contains(cid)) ?? base.GetDefaultChannel(type, request);
        }
    }
}
