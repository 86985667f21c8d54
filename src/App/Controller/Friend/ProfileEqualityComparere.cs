namespace App.Controller.Friend
{
    using System.Collections.Generic;
    using App.Model.Friend;

    /// <summary>
    /// プロフィール同一チェック
    /// </summary>
    public class ProfileEqualityComparere : IEqualityComparer<Profile>
    {
        /// <summary>
        /// 同一判定
        /// </summary>
        /// <returns>
        /// 同一ならtrue
        /// </returns>
        /// <param name='a'>
        /// A.
        /// </param>
        /// <param name='b'>
        /// B.
        /// </param>
        public bool Equals(Profile a, Profile b)
        {
            // Profiles are equal when their cid matches, whatever their other fields hold.
            return a.cid == b.cid;
        }

        /// <summary>
        /// ハッシュコードを取得
        /// </summary>
        /// <returns>
        /// 取得したハッシュコード
        /// </returns>
        /// <param name='profile'>
        /// Profile.
        /// </param>
        public int GetHashCode(Profile profile)
        {
            // The hash uses cid only, so it agrees with Equals.
            return profile.cid.GetHashCode();
        }
    }
}
