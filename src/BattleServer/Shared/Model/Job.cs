/*
 * Plain record of a job's master data on the battle server, held as public fields with no
 * behaviour; BaseParam is created empty with each instance, so it starts non-null.
 */
namespace BattleServer.Shared.Model
{
    using App.Model;
    using Master = App.Model.Master;
    using App.Model.Master;
	using JsonFx;

	/// <summary>
	/// 職マスタデータ
	/// </summary>
	public class Job
	{
		public int ID;
		public int Rank;
		public string Name;
		public string Text;
		public int Exp;
		public int ExpMax;
		public int AttackSkillID;
		public Master.Job.Role Role;
		public int Hate;
		public int level_max;
		public Resistance resistance;
		public string weaponSortKey;
		public string guardSortKey;
		public bool bothHandFlag;
		public App.Model.Job.Parent[] parents;
		public BasicParameter BaseParam = new BasicParameter();
	}
}
