using App.Model.Chat;
using System.Collections.Generic;

namespace App.Controller.Chat
{
    /// <summary>
    /// The messages loaded so far, per channel of one channel type.
    /// </summary>
    public class ChatDictionary : Dictionary<Channel, List<ChannelMessage>>
    {
    }
}
