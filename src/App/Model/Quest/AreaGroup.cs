/*
 * Groups the quest areas that share one stage grade.
 */
using App.Model.Master;

namespace App.Model.Quest
{
	public class AreaGroup : ModelBase
	{
		public StageGradeType grade;
		public Area[] areas;
	}
}
