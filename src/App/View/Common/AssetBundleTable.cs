namespace App.View.Common
{
    /// <summary>
    /// Resource folders loaded by name.
    /// </summary>
    public static class AssetBundleTable
    {
        public static class BundleName
        {
            public const string Effect = "Effect";
            public const string Font = "Font";
        }
    }
}
