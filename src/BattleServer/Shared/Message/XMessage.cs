/*
 * Base message whose command is a plain settable property, while FixedCommandMassage subclasses
 * return a fixed command and ignore assignments.
 */
using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
    /// <summary>
    /// メッセージのベースになるもの
    /// </summary>
    [Serializable]
    public class XMessage : IMessage
    {
        public XMessage() { }
        /// <summary>
        /// Whatever value is assigned is kept, and the default is Command's zero value.
        /// </summary>
        public virtual Command command { get; set; }
        public string roomId { get; set; }
        public int senderUid { get; set; }
        public bool isSentByServer { get; set; }
        public QuestStatePhase phase { get; set; }
    }
}
