/*
 * Cached skill tree master rows, looked up by node and job.
 */
using System.Linq;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    /// <summary>
    /// マスタデータ
    /// </summary>
    public class SkillTreeCacher : ArrayMasterCacher<SkillTreeCacher, SkillTree>
    {
        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="nodeId">ノードID</param>
        /// <returns>ヒットしたもの</returns>
        public SkillTree Find(int nodeId, int jobId)
        {
            // Returns the first row whose node_id and job_id both match, or null when none does;
            // both keys must match, so one node can hold different rows per job.
            return this.FirstOrDefault(tree => tree.node_id == nodeId && tree.job_id == jobId);
        }
    }
}
