using BattleServer.Logic;


namespace BattleServer.Shared.Message.SkillModule
{
	/// <summary>
	/// HPダメージモジュール
	/// </summary>
	public class HpDamageModule : SkillModuleBase
	{
		/// <summary>
		/// Value is the damage actually applied and HP is the HP left after it.
		/// </summary>
		public int Value; // 実際に力が減算されたか
		public int HP;	// 現在のHP
		public bool IsCritical; // クリティカルだったか
		/// <summary>
		/// A dodge is a miss, so Value is expected to be zero.
		/// </summary>
		public bool IsDodge;

        /// <summary>
        /// このダメージと同時にMPが回復をした場合に使用される
        /// </summary>
        public int MpHealValue;
        /// <summary>
        /// 同上
        /// </summary>
        public int MP;

		/// <summary>食いしばり</summary>
		public bool IsGuts;

		/// <summary>弱点の倍率</summary>
		public float WeakMagfication;
	}

	/// <summary>
	/// HP反射モジュール
	/// </summary>
	public class ReflectionModule : SkillModuleBase
	{
		public int Value; // 実際に力が減算されたか
		public int HP;	// 現在のHP
	}

	/// <summary>
	/// IsRivive is set when the heal brings back a downed target.
	/// </summary>
	public class HpHealModule : SkillModuleBase
	{
		public int Value;
		public int HP;
		public bool IsCritical;
		public bool IsRivive;
	}
}
