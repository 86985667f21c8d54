/*
 * Job master asset with jobs and job levels, mirrored by JobJson; the alias makes Job refer to the
 * master job class.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    using Job = App.Model.Master.Job;
    [Master("/master/job", typeof(JobJson))]
    class JobAsset : MasterAssetBase
    {
        public Job[] jobs = new Job[] { };
        public JobLevel[] job_levels = new JobLevel[] { };
    }

    class JobJson
    {
        public Job[] jobs = new Job[] { };
        public JobLevel[] job_levels = new JobLevel[] { };
    }
}
