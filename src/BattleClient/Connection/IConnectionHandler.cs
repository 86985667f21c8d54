/*
 * Reports connection state through events and takes outgoing IMessage values through Send; Domain
 * and Port are write-only, so the endpoint cannot be read back through this interface.
 */
using System;
using BattleServer.Shared.Message;

namespace BattleClient.Connection
{
    public interface IConnectionHandler
    {
        event Action Connected;

        event Action<IMessage> Receive;

        event Action<string> ConnectionFail;

        event Action<bool> Disconnected;

        bool InRoom { get; }

        bool IsConnected { get; }

        string Domain { set; }

        int Port { set; }

        void Send(IMessage msg);

        void JoinRoom(JoinRoomProperty property);

        void LeaveRoom();
    }
}
