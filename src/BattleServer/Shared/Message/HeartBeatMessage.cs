/*
 * A message whose command is always HeartBeat; the setter discards any assigned value.
 */
using BattleServer.Shared.Message;

namespace BattleServer.Shared.Message
{
    public class HeartBeatMessage : FixedCommandMassage
    {
        public override Command command
        {
            get { return Command.HeartBeat; }
            set { }
        }
    }
}
