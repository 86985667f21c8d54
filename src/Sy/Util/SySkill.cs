using System.Collections;
using System.Linq;

namespace Sy.Util
{
    /// <summary>
    /// Which learned skills the player has already looked at, per job and skill tree node, kept in
    /// the player prefs.
    /// </summary>
    public static class SySkill
    {
        const string CONFIG_KEY = "Skill.Config";

        static Hashtable config;

        private static void LoadConfig()
        {
            if (config == null) config = SyPlayerPrefs.GetHash(CONFIG_KEY, new Hashtable());
        }

        private static void SaveConfig()
        {
            SyPlayerPrefs.SetHash(CONFIG_KEY, config);
            SyPlayerPrefs.Save();
        }

        private static string Key(int job_id, int node_id)
        {
            return job_id + "_" + node_id;
        }

        public static bool GetIsRead(int job_id, int node_id)
        {
            LoadConfig();
            string key = Key(job_id, node_id);
            return config.Contains(key) && (bool)config[key];
        }

        public static void SetIsRead(int job_id, int node_id, bool isRead)
        {
            LoadConfig();
            config[Key(job_id, node_id)] = isRead;
            SaveConfig();
        }

        /// <summary>
        /// The number of nodes of this job marked read.
        /// </summary>
        public static int CountIsRead(int job_id)
        {
            LoadConfig();
            string prefix = job_id + "_";
            return config.Keys.Cast<object>().Count(k => k.ToString().StartsWith(prefix) && (bool)config[k]);
        }

        public static void ClearConfig()
        {
            LoadConfig();
            config.Clear();
            SaveConfig();
        }
    }
}
