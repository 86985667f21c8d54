/*
 * Turns a recorded skill log into localized warning messages, filtered by player preference
 * settings. View finds the skill and its user, checks CanView, then sends each category list of
 * entries to ShowCategoryContents. That method checks the configured detail level, builds a header
 * line and formats each entry through GetContext. ReplaceValues first turns some raw entry values
 * into localized names (attack type, referenced parameter, element, race). Nothing is kept between
 * calls; the only shared state is the static ReferencedParameters table and the preference values
 * read on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Model.Master;

using BattleServer.Shared;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;

using Sy;

using ReferencedParameterType = BattleServer.Shared.Model.SkillModule.ReferencedParameterType;

namespace BattleClient.Logic
{
    public class SkillLogManager
    {
        /// <summary>
        /// Prefix for localization keys: the header key ("Pref" or "Pref_Detail"), each entry's key
        /// and the attack type names.
        /// </summary>
        private const string PREF_LOG = "SkillLog_";
		
        /// <summary>
        /// Maps each referenced parameter type to a localization key.
        /// GetReferencedParameterTypeName replaces Default with MagAtk or PhyAtk before the lookup,
        /// so the empty Default entry is not used there.
        /// </summary>
        private static Dictionary<ReferencedParameterType, string> ReferencedParameters = new Dictionary<ReferencedParameterType, string>()
		{
            { ReferencedParameterType.Default,  string.Empty },
            { ReferencedParameterType.PhyAtk,  "Statustypeatkphyup" },
            { ReferencedParameterType.MagAtk,  "Statustypeatkmagup" },
            { ReferencedParameterType.PhyDef,  "Statustypedefphyup" },
            { ReferencedParameterType.MagDef,  "Statustypedefmagup" },
            { ReferencedParameterType.Heal,  "Statustypehealup" },
            { ReferencedParameterType.Accu,  "Statustypeaccuup" },
            { ReferencedParameterType.Dodge,  "Statustypedodgeup" },
            { ReferencedParameterType.Crit,  "Statustypecritup" },
            { ReferencedParameterType.Speed,  "Statustypespdup"}
		};

        public static void View(SkillLog log, List<BattleCharacter> allMembers)
        {
            if (log == null)
                return;

            Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(log.SkillId);
            // First throws if no member has the log's user ID, and the same holds for each target
            // below.
            BattleCharacter user = allMembers.First(a => a.Model.Param.UserID == log.UserId);

            if (!CanView(log.SkillId, user, allMembers))
                return;

            // Change skills are shown once per log with no target, so their header carries an
            // empty target id and name.
            ShowCategoryContents(user, null, skill, log.ChangeSkills, "ChangeSkills");

            foreach (SkillTargetLog tc in log.TargetContents)
            {
                BattleCharacter target = allMembers.First(a => a.Model.Param.UserID == tc.UserId);

                ShowCategoryContents(user, target, skill, tc.Trigger, "Trigger");
                ShowCategoryContents(user, target, skill, tc.HpDamage, "HpDamage");
                // HpDamage and MpDamage are each passed twice, once for detail entries and once
                // for summary entries; CanShowCategoryContents decides which of the two calls
                // prints. Trigger, Status and ChangeSkills are only shown as detail.
                ShowCategoryContents(user, target, skill, tc.HpDamage, "HpDamage", true);
                ShowCategoryContents(user, target, skill, tc.MpDamage, "MpDamage");
                ShowCategoryContents(user, target, skill, tc.MpDamage, "MpDamage", true);
                ShowCategoryContents(user, target, skill, tc.Status, "Status");
            }
        }

        private static bool CanView(int skillId, BattleCharacter user, List<BattleCharacter> allMembers)
        {
            // Master switch, off when the preference is not set.
            if (!SyPlayerPrefs.GetBool("SkillCheck", false))
                return false;

            // A SkillCheckId of 0 or less shows every skill; a positive value limits output to
            // that one skill id.
            if(SyPlayerPrefs.GetInt("SkillCheckId", 0) > 0 && skillId != SyPlayerPrefs.GetInt("SkillCheckId", 0))
                return false;

            // The target filter is checked against the skill's user. A value that matches no case
            // falls through to true.
            SkillLogTarget skillLogTarget = (SkillLogTarget)SyPlayerPrefs.GetInt("SkillCheckTarget", 0);

            switch (skillLogTarget)
            {
                case SkillLogTarget.All:
                    break;
                case SkillLogTarget.Player:
                    if (user.Model.Param.UserID != App.Global.UserService.OwnUser.uid)
                        return false;
                    break;
                case SkillLogTarget.OwnParty:
                    if (user.Model.GroupID != Const.PlayerGroupID)
                        return false;
                    break;
                case SkillLogTarget.Monsters:
                    if (user.Model.GroupID != Const.MonsterGroupID)
                        return false;
                    break;
            }
            return true;
        }

        private static bool CanShowCategoryContents(bool isSummary)
        {
            SkillLogLevel level = (SkillLogLevel)SyPlayerPrefs.GetInt("SkillCheckLevel", 0);
            // Detail prints only non-summary entries and Summary prints only summary entries. All,
            // or any other value, prints both. For example, with Summary, the HpDamage call with
            // isSummary false returns false and prints nothing.
            switch (level)
            {
                case SkillLogLevel.Detail:
                    return !isSummary;
                case SkillLogLevel.Summary:
                    return isSummary;
                case SkillLogLevel.All:
                    return true;
            }
            return true;
        }

        private static void ShowCategoryContents(BattleCharacter user, BattleCharacter target, Skill skill, List<SkillLogContents> conts, string category, bool isSummary = false)
        {
            if (!CanShowCategoryContents(isSummary))
                return;

            string targetId = target != null ? target.Model.Param.UserID.ToString() : string.Empty;
            string targetName = target != null ? target.Model.Param.Name : string.Empty;

            if (conts == null)
                return;

            // Skips a category that has no entries of the requested kind, so no header is printed
            // without lines under it.
            if (!conts.Any(a => a.IsSummary == isSummary))
                return;

            string prefType = isSummary ? "Pref" : "Pref_Detail";

            string basePref = Localization.Get(PREF_LOG + prefType);
            // For skill id 101 and user id 5 with no target, this part of the header ends in
            // "target(:)".
            basePref += string.Format(" skill({0}:{1}), user({2}:{3}), target({4}:{5})",
                skill.id, skill.name, user.Model.Param.UserID, user.Model.Param.Name, targetId, targetName);

            string contStr = string.Empty;

            foreach (SkillLogContents cont in conts.Where(a => a.IsSummary == isSummary))
            {
                contStr += "LogKey:" + cont.Key + " " + GetContext(cont.Key, cont.Contents) + Environment.NewLine;
            }

            // Everything is written as one warning: the header, then the category name, then one
            // line per entry.
            DebugWrap.LogWarning(basePref + Environment.NewLine
                + category + Environment.NewLine
                + contStr);
        }

        private static string GetContext(string key, object[] values)
        {
            string prefKey = PREF_LOG + key;

            // The converted values become the format arguments for the placeholders in the
            // localized text for this key.
            return string.Format(Localization.Get(prefKey), ReplaceValues(key, values));
        }

        private static string[] ReplaceValues(string key, object[] values)
        {
            // Elements of the passed array are overwritten in place, so the entry's Contents hold
            // strings after this call.
            if (key == "Damage1" || key == "Damage2")
            {
                // Index 1 holds the magic flag. It is read here before the next line replaces it,
                // because the index 2 name depends on it.
                bool isMagic = (bool)values[1];
                values[1] = GetAttackTypeName(values[1]); 
                values[2] = GetReferencedParameterTypeName(isMagic, key, values[2]);
            }
            else if (key == "Damage8")
            {
                values[2] = GetAttackTypeName(values[2]);
            }
            else if (key == "Damage9")
            {
                values[2] = GetElementName(values[2]); 
            }
            else if (key == "Damage10")
            {
                values[4] = GetRaceNames(values[4]); 
            }
            else if (key == "Damage11")
            {
                values[2] = GetRaceNamesByStatusRace(values[2]); 
            }
            else if (key == "Damage12")
            {

            }
            else if (key == "DamageSummary")
            {
                // In a summary entry, index 3 is the magic flag, read before it is replaced. Index
                // 1 is the element, index 2 the race and index 4 the referenced parameter.
                bool isMagic = (bool)values[3];
                values[1] = GetElementName(values[1]);
                values[2] = GetRaceNames(values[2]);
                values[3] = GetAttackTypeName(values[3]);
                values[4] = GetReferencedParameterTypeName(isMagic, key, values[4]);
            }

            return values.Select(a => a.ToString()).ToArray();
        }

        private static string GetReferencedParameterTypeName(bool isMagic, string key, object value)
        {
            // The value is parsed from its string form, so an enum name or a numeric string both
            // work. Parse throws on anything else.
            ReferencedParameterType type = (ReferencedParameterType)System.Enum.Parse(typeof(ReferencedParameterType), value.ToString());

            if(type == ReferencedParameterType.Default)
            {
                // Default falls back to the attack stat that matches the attack type.
                type = isMagic ? ReferencedParameterType.MagAtk : ReferencedParameterType.PhyAtk;
            }

            return Localization.Get(ReferencedParameters[type]);
        }

        private static string GetElementName(object value)
        {
            return Localization.Get("Element_" + value.ToString());
        }

        private static string GetRaceNamesByStatusRace(object value)
        {
            return GetRaceNames(value, false);
        }

        private static string GetRaceNames(object value, bool isRaceType = true)
        {
            // The race comes either straight from the value or from a status type mapped through
            // GetStatusTypeByRaceType.
            RaceType raceType = (RaceType)(isRaceType ? (int)System.Enum.Parse(typeof(RaceType), value.ToString()) : (int) GetStatusTypeByRaceType(value));

            string result = string.Empty;

            // The race is read as bit flags: each defined member that shares a bit with it is
            // listed, joined by ", ". Count is skipped, and a member equal to 0 never matches.
            foreach (RaceType race in System.Enum.GetValues(typeof(RaceType)))
            {
                if ((race & raceType) == 0)
                    continue;
                if (race == RaceType.Count)
                    continue;

                string pref = race.ToString();

                result += !string.IsNullOrEmpty(result) ? ", " : "";
                result += Localization.Get("RaceType" + pref);
            }

            // When no race matches, the text for "None_Setbonus" is returned instead of an empty
            // string.
            if (string.IsNullOrEmpty(result))
                result = Localization.Get("None_Setbonus");

            return result;
        }

        private static RaceType GetStatusTypeByRaceType(object statusRace)
        {
            // Returns the key of the first Const.RaceStatusTypes entry whose value equals the
            // parsed status, or Count when no entry matches.
            StatusType statusRaceType = (StatusType)(int)System.Enum.Parse(typeof(StatusType), statusRace.ToString());

            foreach (var race in Const.RaceStatusTypes.Select(a => new { race = a.Key, status = a.Value }))
            {
                if (race.status != statusRaceType)
                    continue;
                return race.race;
            }

            return RaceType.Count;
        }

        private static string GetAttackTypeName(object isMagic)
        {
            // The cast throws if the value is not a boolean.
            string key = (bool)isMagic ? "MagAttack" : "PhyAttack";

            return Localization.Get(PREF_LOG + key);
        }
    }
}
