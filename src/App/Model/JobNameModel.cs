/*
 * Builds a job's short name and whether the given artifact lists that job among the jobs allowed
 * to equip it.
 */
using BattleServer.Shared.Logic;
using App.Model.Artifact;
using System;

namespace App.Model
{
    public class JobNameModel : ModelBase
    {
        public string name;
        public bool canEquip;

        public JobNameModel(JobModel jobModel, Artifact.Artifact artifact)
        {
            var job = MasterCacher<JobCacher, Master.Job>.Instance().FindMasterFromID(jobModel.job_id);
            this.name = job.shortName;
            // Array.Find returns the matched id, or 0 when there is no match, so a job found in
            // jobIds, such as 5, gives 5 > 0, which is true.
            this.canEquip = Array.Find(artifact.Master.jobIds, (int a) => { return a == job.id; }) > 0;
        }
    }
}
