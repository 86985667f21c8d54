/*
 * Holds one static flag, DebugSoulTest, which defaults to false.
 */
namespace App.Model.Users
{
    public class UserStatusConfig
    {
		public static bool DebugSoulTest = false;

    }
}
