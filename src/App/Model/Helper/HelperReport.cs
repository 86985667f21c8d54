/*
 * Helper result: a count, the helping users' profiles, lupi and exp.
 */
using App.Model.Friend;

namespace App.Model.Helper 
{
    public class HelperReport : ModelBase
    {
        public int count;
        public Profile[] users;
        public int lupi;
        public int exp;
    }
}
