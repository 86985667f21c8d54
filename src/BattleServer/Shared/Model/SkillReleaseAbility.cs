/*
 * An always-good ability built from a skill-release module. It records which skills triggered it
 * and reports when enough distinct triggers have arrived. Its group id is the targeted skill id.
 * AddTrigger fills a set of skill ids up to the module's limit, CanOpen compares the size of that
 * set with the limit, and GetTriggerSkillIds returns the recorded ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Logic;
using UnityEngine;

namespace BattleServer.Shared.Model
{
    [Serializable]
    public class SkillReleaseAbility : Ability
    {
        public SkillReleaseAbility(StatusType status, int value, BattleCharacterModel sourceCharacter, SkillModule.SkillReleaseModule module) :
            base(status, value, sourceCharacter)
        {
            timeLimit = module.timeLimit;
            iconName = module.iconName;
            startEffectName = module.startEffectName;
            startSeName = module.startSeName;

            targetSkillId = module.targetSkillId;
            limitTriggerCount = module.limitTriggerCount;
            // Set after timeLimit is copied, so the timer starts at the module's time limit rather
            // than at 0.
            Timer = TimeLimit;
        }

        /// <summary>
        /// Abilities aimed at the same skill share a group id.
        /// </summary>
        public override int GroupId
        {
            get { return targetSkillId; }
        }

        private float timeLimit;
        public override float TimeLimit
        {
            get { return timeLimit; }
        }

        private string iconName = string.Empty;
        public override string IconName
        {
            get { return iconName; }
        }

        private string startEffectName = string.Empty;
        public override string StartEffectName
        {
            get { return startEffectName; }
        }

        private string startSeName = string.Empty;

        public override string StartSeName
        {
            get { return startSeName; }
        }

        public override bool isGood
        {
            get { return true; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        private int targetSkillId;

        public int TargetSkillId
        {
            get { return targetSkillId; }
        }

        /// <summary>
        /// The constructor always overwrites this 1 with the module's value.
        /// </summary>
        private int limitTriggerCount = 1;

        public bool CanOpen
        {
            get
            {
                // True only when the limit is positive and at least that many distinct triggers
                // are recorded. With limit 2 and triggers {10}, it gives false; after adding 20,
                // it gives true.
                if (limitTriggerCount <= 0 || triggers.Count < limitTriggerCount)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Used as a set: only the keys matter, and every value is true.
        /// </summary>
        private Dictionary<int, bool> triggers = new Dictionary<int, bool>();

        public static SkillReleaseAbility Create(StatusType status, int value, BattleCharacterModel sourceCharacter, SkillModule.SkillReleaseModule module)
        {
            return new SkillReleaseAbility(status, value, sourceCharacter, module);
        }

        public void AddTrigger(int triggerSkillId)
        {
            // Stops accepting once the count reaches the limit. The Count > 0 guard still lets a
            // limit of 0 or less record one id, though CanOpen stays false for such limits.
            if (triggers.Count > 0 && triggers.Count >= limitTriggerCount)
            {
                return;
            }
            if (triggers.ContainsKey(triggerSkillId))
            {
                return;
            }
            triggers[triggerSkillId] = true;
        }

        public int[] GetTriggerSkillIds()
        {
            // Ids come back in dictionary enumeration order, which is not guaranteed to match the
            // order they were added.
            return triggers.Select(a => a.Key).ToArray();
        }
    }
}
