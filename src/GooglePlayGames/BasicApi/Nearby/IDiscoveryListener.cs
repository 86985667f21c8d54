namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    ///  Used with IDiscoveryClient to receive callbacks when discovery peers are
    ///  discovered or lost.
    /// </summary>
    public interface IDiscoveryListener
    {

        /// <summary>
        /// Called when a remote endpoint is discovered.
        /// </summary>
        /// <param name="discoveredEndpoint">The  EndpointDetails describing the discovered endpoint.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// Called when a remote endpoint is lost.
        /// </summary>
        /// <param name="lostEndpointId">The Identifier for the endpoint that was lost.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
