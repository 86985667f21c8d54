namespace BattleServer.Shared.Model
{
    /// <summary>
    /// バトルの設定値
    /// 根幹に関わる設定値ではなく、プレイヤーの好みで決まるような値が入ることを想定
    /// フレームワーク設計は特に想定しない。
    /// </summary>
    public static class BattleConfigModel
    {
        /// <summary>
        /// オートアタック
        /// </summary>
        public static bool isAutoAttack = true;
        /// <summary>
        /// プレイヤー被ダメージによるウィンドウ揺れ
        /// </summary>
        public static bool isPlayerDamageWindowShake = true;
        /// <summary>
        /// プレイヤー被ダメージによるアバター揺れ
        /// </summary>
        public static bool isPlayerDamageAvatarShake = true;
        /// <summary>
        /// 敵被ダメージによるアバター揺れ
        /// </summary>
        public static bool isMonsterDamageAvatarShake = true;
    }
}
