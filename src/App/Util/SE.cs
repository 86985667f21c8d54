/*
 * Holds string constants for system sound effect names, each value matching its field name, so
 * callers can pass SE.sys_shorttap instead of a literal.
 */
namespace App.Util
{
    public class SE
    {
        public const string sys_shorttap = "sys_shorttap";
        public const string sys_up = "sys_up";
        public const string sys_down = "sys_down";
        public const string sys_shortfit = "sys_shortfit";
        public const string sys_runesuccess = "sys_runesuccess";
        public const string sys_runefailure = "sys_runefailure";
        public const string sys_unlock = "sys_unlock";
    }
}
