/*
 * Cached skill tree type master rows, with two lookups: every row sharing one type id, or the
 * single row for a node within that type.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    /// <summary>
    /// マスタデータ
    /// </summary>
    public class SkillTreeTypeCacher : ArrayMasterCacher<SkillTreeTypeCacher, SkillTreeType>
    {
        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="skillTreeTypeId">スキルツリータイプID</param>
        /// <returns>ヒットしたもの</returns>
        public List<SkillTreeType> FindList(int skillTreeTypeId)
        {
            // Several rows can share one id, one per node, so this gathers them all into a new
            // list, which is empty when the id is unknown.
            return this.Where(tree => tree.id == skillTreeTypeId).ToList();
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="nodeId">ノードID</param>
        /// <returns>ヒットしたもの</returns>
        public SkillTreeType Find(int nodeId, int skillTreeTypeId)
        {
            // Narrows the type to one node; returns the first match or null.
            return this.FirstOrDefault(tree => tree.node_id == nodeId && tree.id == skillTreeTypeId);
        }
    }
}
