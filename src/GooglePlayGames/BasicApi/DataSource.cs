namespace GooglePlayGames.BasicApi
{
    /** What sources to include in loading. */
    public enum DataSource
    {
        /** Include cached data and externally loaded data */
        ReadCacheOrNetwork = 0,

        /** Include only externally loaded data */
        ReadNetworkOnly = 1
    };
}
