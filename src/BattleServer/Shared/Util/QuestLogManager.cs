/*
 * Records a battle wave as timestamped log items. AddWaveStart resets the wave clock and logs each
 * character's HP and MP, plus hate toward opponents for enemy-group characters. Skill casts and
 * HP, MP, hate and status changes are then logged with times relative to that start. AddSkillCast
 * must come before the HP, MP and status calls, because those take their acting character from the
 * last recorded caster. GenerateCSV and GenerateJson render the logItems list as tab-separated
 * text or JSON, and Clear empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Logic;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Util
{
    public class QuestLogManager
    {
        #region Member

        private List<LogItem> logItems = new List<LogItem>();

        /// <summary>
        /// Set by AddSkillCast and used as the user of later HP, MP and status entries. It keeps
        /// the last caster until the next cast. It is null before any cast, which gives an empty
        /// user name.
        /// </summary>
        private BattleCharacter skillCaster;

        /// <summary>
        /// Base for every item's DiffTime. Until AddWaveStart sets it, offsets are measured from
        /// DateTime.MinValue.
        /// </summary>
        private DateTime waveStartTime;

        public string RoomId;

        public int QuestId;

        public int WaveIndex;

        #endregion

        #region Functions

        /// <summary>
        /// Produces the offset as hours:minutes:seconds, then room, quest, wave, the bracketed
        /// type, user, target, and the values each prefixed with a space. Room, quest and wave are
        /// the manager's current fields, not the values at the time the item was recorded.
        /// </summary>
        private string SerializeLogItem(LogItem item)
        {
            return string.Format("{0} {1} {2} {3} [{4}] {5} {6} {7}", new object[]
				{
					string.Format("{0}:{1}:{2}", item.DiffTime.Hours, item.DiffTime.Minutes, item.DiffTime.Seconds),
					RoomId,
					QuestId,
					WaveIndex,
					item.LogType,
					item.User,
					item.Target,
					item.Values != null ? item.Values.Aggregate(string.Empty, (string str, string val) => str + " " + val) : string.Empty
				});
        }

        private void AppendLog(LogItem item)
        {
        }

        private LogItem CreateLogItem(LogType logType)
        {
            return new LogItem(logType, waveStartTime);
        }

        public void AddWaveStart(List<BattleCharacter> characters)
        {
            waveStartTime = DateTime.Now;
            var logItem = CreateLogItem(LogType.WaveStart);
            AppendLog(logItem);

            // Each character gets a Parameter item. The full list is passed along so an enemy can
            // be compared against every character.
            characters.ForEach((bc) => AddWaveStartParameter(bc, characters));
        }

        private void AddWaveStartParameter(BattleCharacter user, List<BattleCharacter> characters)
        {
            var logItem = CreateLogItem(LogType.Parameter);
            logItem.User = GenerateNameString(user);
            var v = new List<string>();
            v.Add(user.Model.Param.Hp.ToString());
            v.Add(user.Model.Param.Mp.ToString());

            // Only enemy-group characters list hate, with one entry per character they count as an
            // enemy, scaled by 1000: hate 0.25 toward B shows as B(7) => 250.
            if (user.Model.GroupID == BattleCharacter.GROUP_ENEMY)
            {
                characters.ForEach((bc) =>
                {
                    if (user.Model.IsEnemy(bc.Model))
                    {
                        v.Add(string.Format("{0} => {1}", GenerateNameString(bc), user.GetHate(bc) * 1000.0f));
                    }
                });
            }
            logItem.Values = v.ToArray();
            AppendLog(logItem);
        }

        public void AddSkillCast(BattleCharacter user, BattleSkill skill)
        {
            var logItem = CreateLogItem(LogType.SkillCast);
            skillCaster = user;
            logItem.User = GenerateNameString(user);
            logItem.Values = new string[1];
            logItem.Values[0] = GenerateSkillString(skill);
            AppendLog(logItem);
        }

        public void AddHpChange(BattleCharacter target, int oldHp, int newHp, bool isCritical, float criticalProbability)
        {
            AddParameterChange(LogType.HpChange, skillCaster, target, oldHp, newHp, isCritical, criticalProbability);
        }

        public void AddMpChange(BattleCharacter target, int oldMp, int newMp)
        {
            AddParameterChange(LogType.MpChange, skillCaster, target, oldMp, newMp);
        }

        public void AddHateChange(BattleCharacter user, BattleCharacter target, float oldHate, float newHate)
        {
            // Hate floats are scaled by 1000 and truncated toward zero to fit the int overload:
            // 0.0125 becomes 12.
            AddParameterChange(LogType.HateChange, user, target, (int)(oldHate * 1000.0f), (int)(newHate * 1000.0f));
        }

        public void AddStatusChange(BattleCharacter target, int group, int value)
        {
            var logItem = CreateLogItem(LogType.StatusChange);
            // The user is the last skill caster, not an argument of this method.
            logItem.User = GenerateNameString(skillCaster);
            logItem.Target = GenerateNameString(target);
            logItem.Values = new string[2];
            logItem.Values[0] = group.ToString();
            logItem.Values[1] = value.ToString();
            AppendLog(logItem);
        }

        public void SaveToFile()
        {
        }

        /// <summary>
        /// One line per item. Time appears as minutes:seconds.milliseconds without padding, with
        /// hours dropped: 65.03 seconds shows as 1:5.30. Each value gets its own tab-separated
        /// column, so the single Values header can span several columns.
        /// </summary>
        public string GenerateCSV()
        {
            var str = "Time\tType\tUser\tTarget\tValues";
            foreach (var item in logItems)
            {
                str += "\n" + item.DiffTime.Minutes + ":" + item.DiffTime.Seconds + "." + item.DiffTime.Milliseconds;
                str += "\t" + item.LogType.ToString();
                str += "\t" + item.User;
                str += "\t" + item.Target;
                if (item.Values != null)
                {
                    foreach (var v in item.Values)
                    {
                        str += "\t" + v;
                    }
                }
            }
            return str;
        }

        public string GenerateJson()
        {
            return JsonFx.JsonWriter.Serialize(logItems);
        }

        public void Clear()
        {
            logItems.Clear();
        }

        private void AddParameterChange(LogType logType, BattleCharacter user, BattleCharacter target, int oldValue, int newValue, bool isCritical, float criticalProbability)
        {
            var logItem = CreateLogItem(logType);
            logItem.User = GenerateNameString(user);
            logItem.Target = GenerateNameString(target);
            logItem.Values = new string[2];
            logItem.Values[0] = string.Format("{0} => {1}", oldValue, newValue);
            // The second value shows the critical flag and its chance as a percent: True(25) with
            // a percent sign for 0.25.
            logItem.Values[1] = string.Format("{0}({1}%)", isCritical, criticalProbability * 100.0f);
            AppendLog(logItem);
        }

        private void AddParameterChange(LogType logType, BattleCharacter user, BattleCharacter target, int oldValue, int newValue)
        {
            var logItem = CreateLogItem(logType);
            logItem.User = GenerateNameString(user);
            logItem.Target = GenerateNameString(target);
            logItem.Values = new string[1];
            logItem.Values[0] = string.Format("{0} => {1}", oldValue, newValue);
            AppendLog(logItem);
        }

        private string GenerateNameString(BattleCharacter character)
        {
            // Null yields an empty string, which covers entries logged before any skill cast.
            if (character == null) return string.Empty;
            return string.Format("{0}({1})", character.Model.Param.Name, character.Model.Param.UserID);
        }

        private string GenerateSkillString(BattleSkill skill)
        {
            return string.Format("{0}({1})", skill.Model.Data.name, skill.Model.Data.id);
        }

        #endregion

        #region enum

        private enum LogType
        {
            WaveStart,
            Parameter,
            SkillCast,
            HpChange,
            MpChange,
            HateChange,
            StatusChange
        }

        #endregion

        #region class LogItem

        private class LogItem
        {
            public string User = string.Empty;

            public string Target = string.Empty;

            public string[] Values;

            public TimeSpan DiffTime;

            public LogType LogType;

            public LogItem(LogType type, DateTime startTime)
            {
                LogType = type;
                // The offset from the wave start, taken at the moment the item is created.
                DiffTime = DateTime.Now - startTime;
            }
        }

        #endregion
    }
}
