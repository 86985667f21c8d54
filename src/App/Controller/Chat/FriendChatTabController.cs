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
    }
}
