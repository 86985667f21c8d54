/*
 * Extends UserStatus with three integer fields for battle use.
 */
using App.Model.Users;

namespace BattleServer.Shared.Model
{
    public class BattleUserStatus : UserStatus
    {
        public int job_max_level;
        public int job_sum_level;
        public int install_ts;
    }
}
