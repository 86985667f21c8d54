/*
 * Defines the shared base for battle AI. A factory picks a concrete AI from an AiType, and each
 * instance keeps the acting character and the full character list it chooses from. GetTargetList
 * filters that list into a new list by TargetType and by the user's enemy relation.
 * GetRandomTargetEnemy trims dead characters from that copy and draws one at random. Subclasses
 * supply the per-frame Run, the timer reset and the choice of skill and target.
 */
using System.Collections.Generic;
using BattleServer.Logic;

using BattleServer.Shared.Model;
using SkillAi = BattleServer.Shared.Model.SkillAi;
using BattleServer.Shared.Util;

namespace BattleServer.Logic
{
    /// <summary>
    /// Base class for choosing a skill and target
    /// </summary>
    public abstract class BattleAiBase
    {
        protected BattleCharacter self;        // User character
        /// <summary>
        /// Held by reference, since the constructor assigns the caller's list without copying it.
        /// Characters later added to or removed from that list are therefore seen by subsequent
        /// target searches.
        /// </summary>
        public List<BattleCharacter> allCharacters { get; protected set; }   // list of all characters

        protected BattleAiBase(BattleCharacter self, List<BattleCharacter> allCharacters)
        {
            this.self = self;
            this.allCharacters = allCharacters;
        }

        /// <summary>
        /// Create AI
        /// </summary>
        public static BattleAiBase Create(BattleCharacter self, List<BattleCharacter> allCharacters, AiType aiType)
        {
            // Starts as null. An AiType outside the two cases below leaves it null, and Create
            // returns that null to the caller.
            var ai = default(BattleAiBase);
            switch (aiType)
            {
                case AiType.Default:
                    ai = new BattleAiDefault(self, allCharacters);
                    break;
                case AiType.Tutrial:
                    ai = new BattleAiTutorial(self, allCharacters);
                    break;
            }

            return ai;
        }

        public BattleCharacter GetRandomTargetEnemy(BattleCharacter user, TargetType targetType)
        {
            var targetList = GetTargetList(user, targetType);
            // Pruning touches only the list GetTargetList just built, so dead characters stay in
            // allCharacters. GetTargetList itself does not filter by death.
            targetList.RemoveAll(bc => bc.Model.IsDead());
            if (targetList.Count > 0)
            {
                // Draws an index from 0 up to the live count. When no candidate matched or every
                // candidate is dead, the method returns null instead.
                return targetList[Random.Range(0, targetList.Count)];
            }
            return null;
        }

        public List<BattleCharacter> GetTargetList(BattleCharacter user, TargetType targetType)
        {
            var targetList = new List<BattleCharacter>();
            switch (targetType)
            {
                case TargetType.ALL_ENEMY:
                case TargetType.ONE_ENEMY:
                    foreach (var target in allCharacters)
                    {
                        if (user.Model.IsEnemy(target.Model))
                            targetList.Add(target);
                    }
                    break;

                // Despite the name, the user is left out: every other character, friend or enemy,
                // is included.
                case TargetType.ALL_ENEMY_AND_PLAYER_ADN_SELF:
                    foreach (var target in allCharacters)
                    {
                        if (user != target)
                            targetList.Add(target);
                    }
                    break;

                // Excludes the user, so this produces the same list as ALL_OTHER_PLAYER.
                case TargetType.ALL_PLAYER_ADN_SELF:
                    foreach (var target in allCharacters)
                    {
                        if (user != target && !user.Model.IsEnemy(target.Model))
                            targetList.Add(target);
                    }
                    break;

                case TargetType.ALL_PLAYER:
                    foreach (var target in allCharacters)
                    {
                        if (!user.Model.IsEnemy(target.Model))
                            targetList.Add(target);
                    }
                    break;

                case TargetType.ALL_OTHER_PLAYER:
                    {
                        foreach (var target in allCharacters)
                        {
                            if (user != target && !user.Model.IsEnemy(target.Model))
                                targetList.Add(target);
                        }
                    }
                    break;

                // Both cases return every character in allCharacters order, including the user and
                // dead ones.
                case TargetType.ONE_ENEMY_OR_PLAYER:
                case TargetType.ALL_CHARACTER:
                    {
                        targetList.AddRange(allCharacters);
                    }
                    break;

                // Same filter as ALL_PLAYER, so the user is included only when IsEnemy on its own
                // model returns false.
                case TargetType.ONE_PLAYER_OR_SELF:
                    {
                        foreach (var target in allCharacters)
                        {
                            if (!user.Model.IsEnemy(target.Model))
                                targetList.Add(target);
                        }
                    }
                    break;

                case TargetType.ONE_SELF:
                    {
                        targetList.Add(user);
                    }
                    break;
            }
            // A TargetType with no case above yields an empty list, which GetRandomTargetEnemy
            // turns into null.
            return targetList;
        }

        public abstract void Run(float deltaTime);

        /// <summary>
        /// Reset skill change timer
        /// </summary>
        public abstract void ResetTimeCounter();

        /// <summary>
        /// Select Skill
        /// </summary>
        public abstract BattleSkill SelectSkill();

        /// <summary>
        /// Select Target
        /// </summary>
        public abstract BattleCharacter SelectTarget(BattleSkill skill, TargetType targetType, SkillAi.AiType aiType = SkillAi.AiType.AutoTarget);
    }
}
