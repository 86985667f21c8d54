namespace App {
	using BattleServer.Shared.Logic;
	using App.Model.Master;

	/// <summary>
	/// Converts action points, money or elapsed hours into shard counts; money and action points
	/// are first turned into hours, then run through one shared curve.
	/// </summary>
	public class Orb {
		/// <summary>
		/// アクションポイントから欠片数を取得する
		/// </summary>
		/// <returns>The orb by ap.</returns>
		public static int GetOrbByAp(int ap) {
			// Action points and money both go through hours, so changing the hour curve changes
			// every conversion.
			float time = GetTimeByAp(ap);
			return GetOrbByTime(time);
		}

		/// <summary>
		/// ルピの最大値の場合の欠片数に変換
		/// </summary>
		/// <returns>変換後の欠片数</returns>
		/// <param name="lupi">変換前ルピ</param>
		/// <param name="level">プレイヤーのレベル</param>
		public static int GetOrbByLupi(int lupi, int level) {
			float time = GetTimeByLupi(lupi, level);
			return GetOrbByTime(time);
		} 

		/// <summary>
		/// 経過時間から欠片数を取得する
		/// </summary>
		/// <returns>The orb by time.</returns>
		/// <param name="time">Time.経過時間(h)</param>
		public static int GetOrbByTime(float time) {
			var clientConfig = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			var formula = clientConfig.constant.convertToOrb.timeToOrb;
			//傾き（gradient）; 指数（degree）; 切片（intercept）
			return (int)UnityEngine.Mathf.Ceil((formula.gradient * (UnityEngine.Mathf.Pow(time, formula.degree)) + formula.intercept));
		}

		/// <summary>
		/// ルピから経過時間を算出
		/// </summary>
		/// <returns>経過時間</returns>
		/// <param name="lupi">LUPI.</param>
		/// <param name="level">Level.</param>
		static float GetTimeByLupi(int lupi, int level) {
			ClientConfig clientConfig = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			CalcFormula formula = clientConfig.constant.convertToOrb.lupiToTime;

			// Money per hour grows with level: at gradient 10, intercept 100 and level 5, 300
			// money is 300 / 150 = 2 hours. A divisor of zero gives an infinite time.
			return lupi / (formula.gradient * level + formula.intercept);
		}

		/// <summary>
		/// ap から経過時間を算出
		/// </summary>
		/// <returns>The time by ap.</returns>
		/// <param name="ap">Ap.</param>
		static float GetTimeByAp(int ap) {
			ClientConfig clientConfig = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;

			// The division by 60 runs first on recoverApTime, so ap times that per-point value
			// gives the hours; if recoverApTime is an integer, the division truncates.
			return clientConfig.constant.recoverApTime / 60 * ap;
		}
	}
}
