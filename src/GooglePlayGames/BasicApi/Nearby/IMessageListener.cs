namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Used with IConnectionRequest to receive callbacks when connection
    /// state or message status changes.
    /// </summary>
    public interface IMessageListener
    {

        /// <summary>
        /// Called when a remote endpoint has sent this endpoint a message.
        /// Received data should be deserialized into a message.
        /// </summary>
        /// <param name="remoteEndpointId">The identifier for the remote endpoint that this connection is for.</param>
        /// <param name="data">The message received from a remote endpoint.</param>
        /// <param name="isReliableMessage">Whether the message was sent reliably or not.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);


        /// <summary>
        /// Called when this endpoint becomes disconnected from a remote
        /// endpoint.
        /// </summary>
        /// <param name="remoteEndpointId">The identifier for the remote endpoint that was lost.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
