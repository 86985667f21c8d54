namespace Sy.Util
{
    public static class StringTable
    {
        /// <summary>
        /// The bundles a first start downloads behind the loading screen: those the common
        /// download then reads.
        /// </summary>
        public static string[] GetLoading()
        {
            return new[] { "master", "audio/se", "audio/bgm", "audio/jingle", "audio/systemse", "item", "scenario/data", "skill", "avatar/face", "avatar/motion", "avatar/shadow", "worldmap" };
        }
    }
}
