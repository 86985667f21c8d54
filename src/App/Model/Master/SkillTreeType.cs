/*
 * Layout row for a skill tree node: its grid row and column plus the node ids of its parents.
 */
namespace App.Model.Master
{
    [System.Serializable]
    public class SkillTreeType : ModelBase
    {
        public int id;
        public int node_id;
        public int[] parent_node_id;
        public int row;
        public int col;
        public string ins_date;
    }
}
