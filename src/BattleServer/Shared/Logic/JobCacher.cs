/*
 * Wraps Job lookups by ID. JobLevel rows are kept sorted by exp, highest first, so the first match
 * a search meets has the largest exp threshold not above the given exp.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class JobCacher : MasterCacher<JobCacher, Job>
	{
		public Job FindMasterFromID(int id)
		{
			return FindFromID(id);
		}
	}

	public class JobLevelCacher : ArrayMasterCacher<JobLevelCacher, JobLevel>
	{
		public override void Reset(IEnumerable<JobLevel> models)
		{
			base.Reset(models.OrderByDescending(jl => jl.exp));
		}

		public JobLevel FindFromJobIdAndLevel(int job_id, int level)
		{
			return this.FirstOrDefault(jl => jl.jobId == job_id && jl.jobLevel == level);
		}
		
		public JobLevel FindFromJobIdAndExp(int job_id, int exp)
		{
			// With thresholds 0, 100 and 250 stored as 250, 100, 0, an exp of 120 skips 250 and
			// returns the 100 row; an exp below every threshold for the job gives default.
			return this.FirstOrDefault(jl => jl.jobId == job_id && !(jl.exp > exp));
		}
	}
}
