/*
 * Two matching result records; the GPS variant carries member profiles in place of a stage id.
 */
using App.Model.Friend;

namespace BattleServer.Shared.Model
{
    public class MatchingInfo
    {
        public MatchingState completed;
        public string room_id;
        public int stage_id;
        public QuestMode mode;
        public int room_count;
    }
    public class GPSMatchingInfo
    {
        public MatchingState completed;
        public string room_id;
        public QuestMode mode;
        public int room_count;
        public Profile[] members;
    }
}
