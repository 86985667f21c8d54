/*
 * Holds a character's active status effects in the inherited AbilityList and decides how a new
 * effect combines with an existing one: it is replaced, added into the existing Value, or ignored.
 * The On methods pass a battle event to the abilities, walking the list from last to first. The
 * int-returning ones pass a value through each ability in turn, and the bool ones report whether
 * any ability acted. Update counts timers down and removes expired abilities. Stage abilities
 * survive Clear.
 */
using System;
using UnityEngine;

using System.Linq;
using System.Collections.Generic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using BattleServer.Shared.Message;
using BattleServer.Logic;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Logic
{
    public class AbilityCollection : Shared.Model.Abilities
    {
        public AbilityCollection(){}

        public AbilityCollection(Abilities list) : base(list.AbilityList)
        {
        }
        
        // ステージ効果以外を外す
        public void Clear()
        {
            AbilityList.RemoveAll(a => a.IsStage == false);
        }
        
        /// <summary>
        /// Returns the ability in effect for this status afterwards, or null when nothing is in
        /// effect.
        /// </summary>
        public Ability AddAbility(StatusType status,
                                  BattleCharacterModel sourceCharacter,
                                  int value = 1)
        {
            // 石化時に硬化が掛かってたら掛からないようにする
            if(status==StatusType.Petrification && GetAbility(StatusType.Stone)!=null) {
                return null;
            }
        
            // If an ability with this status exists, an overwrite type is rebuilt from scratch
            // with the new value. Any other type adds the value to its Value and gets a fresh
            // timer and source. Example: Value 3 plus a value of -3 gives 0, so the ability is
            // removed and null is returned, which lets a negative value cancel an effect.
            Ability ability = GetAbility (status);
            
            if (ability != null) {
                if(ability.IsOverwrite) {
                    RemoveAbility(status);
                    ability = Ability.Create(status, value, sourceCharacter);
                    if(ability!=null) {
                        AbilityList.Add (ability);
                    }
                }else{
                    ability.Value += value;
                    ability.Timer = ability.TimeLimit;
                    ability.SourceCharacter = sourceCharacter;
                    ability.ClearLife();
                    if(ability.Value==0) {
                        RemoveAbility(status);
                        ability = null;
                    }
                }
            } else if (value != 0) {
                ability = Ability.Create(status, value, sourceCharacter);
                if (ability != null) {
                    AbilityList.Add (ability);
                }
            }
            
            return ability;
        }
        
        // 値固定で状態異常を上書きする
        public Ability AddFixedValueAbility(StatusType status,
                                            BattleCharacterModel sourceCharacter,
                                            int value = 1)
        {
            // Removing first makes AddAbility create a new ability, so the result holds exactly
            // this value instead of a sum. The Petrification check still applies, and a value of 0
            // just leaves the status removed.
            RemoveAbility(status);
            
            return AddAbility(status, sourceCharacter, value);
        }
        
        public Ability RemoveAbility(StatusType status)
        {
            // Only the first ability with this status is removed. Returns null when there is none.
            Ability ability = AbilityList.Find (a => a.Status == status);
            if (ability == null) {
                return null;
            }
            AbilityList.Remove (ability);
            return ability;
        }
        
        public SkillReleaseAbility RemoveSkillReleaseAbility(int skillId)
        {
            // Looks up the skill id as a group id under the SkillRelease status. The as cast gives
            // null when nothing matches or when the match is not a SkillReleaseAbility.
            return RemoveGroup(skillId, StatusType.SkillRelease) as SkillReleaseAbility;
        }
        
        public Ability RemoveGroup(int groupId, StatusType status=StatusType.Custom)
        {
            Ability removedAbility = null;
            // Scans from the end and stops at the first match, so only the highest-index entry
            // matching both group id and status (Custom by default) is removed.
            for(int i=AbilityList.Count-1; i>=0; i--) {
                Ability ability = AbilityList[i];
                if(ability.GroupId==groupId && ability.Status==status) {
                    removedAbility = ability;
                    AbilityList.Remove(ability);
                    break;
                }
            }
            return removedAbility;
        }
        
        public void RemoveAllBad()
        {
            // Death is kept even when it is neither good nor neutral. Every other ability that is
            // neither good nor neutral is removed.
            AbilityList.RemoveAll(a => (a.Status!=StatusType.Death) && (a.isGood==false && a.IsNeutral==false));
        }

        /// <summary>
        /// Returns the ability in effect for this group afterwards, or null when adding brought its
        /// Value to zero.
        /// </summary>
        public Ability AddCustomAbility(CustomAbility ability, BattleCharacterModel sourceCharacter, int value=1)
        {
            // グループ同じだったら足して終わる
            if(ability.GroupId>0) {
                // Matches on group id alone, whatever the status. A lower GroupRank never replaces
                // a higher one: the old ability is returned unchanged. An equal or higher rank
                // either replaces the old ability (IsOverwrite, which falls through to the add
                // below) or adds value onto it as AddAbility does. Example: an old rank of 2 and a
                // new rank of 1 keeps the old ability.
                Ability oldCustomAbility = AbilityList.Find(a => a.GroupId==ability.GroupId);
                if(oldCustomAbility!=null) {
                    if(ability.GroupRank>=oldCustomAbility.GroupRank) {
                        if(ability.IsOverwrite) {
                            AbilityList.Remove(oldCustomAbility);
                        }else{
                            oldCustomAbility.Value += value;
                            oldCustomAbility.Timer = oldCustomAbility.TimeLimit;
                            oldCustomAbility.SourceCharacter = sourceCharacter;
                            oldCustomAbility.ClearLife();
                            if(oldCustomAbility.Value==0) {
                                AbilityList.Remove(oldCustomAbility);
                                return null;
                            }else{
                                return oldCustomAbility;
                            }
                        }
                    }else{
                        return oldCustomAbility;
                    }
                }
            }

            // Reached for group 0, when no existing group member is found, or after an overwrite.
            // The stored ability is a Duplicate of the template with the new source; value is not
            // applied on this path.
            Ability newAbility = ability.Duplicate(sourceCharacter);
            AbilityList.Add(newAbility);
            
            return newAbility;
        }

        public void AddStageAbility(StageAbilityModule[] abilities)
        {
            // Stage abilities are appended without any duplicate or group check.
            foreach(StageAbilityModule item in abilities) {
                AbilityList.Add(StageAbility.Create(item));
            }
        }

        public Ability AddSkillReleaseAbility(BattleCharacterModel sourceCharacter, BattleServer.Shared.Model.SkillModule.SkillReleaseModule module, int triggerSkillId)
        {
            StatusType status = StatusType.SkillRelease;
            // An existing release ability for the same target skill gains another trigger id and
            // is refreshed instead of duplicated. A new one starts with a value of 1.
            SkillReleaseAbility ability = GetSkillReleaseAbility(module.targetSkillId);
            if(ability != null) {
                ability.AddTrigger(triggerSkillId);
                ability.Timer = ability.TimeLimit;
                ability.SourceCharacter = sourceCharacter;
                ability.ClearLife();
            } else {
                ability = SkillReleaseAbility.Create(status, 1, sourceCharacter, module);
                ability.AddTrigger(triggerSkillId);
                if (ability != null) {
                    AbilityList.Add (ability);
                }
            }
            return ability;
        }

        public void Update(float deltaTime, Action<Ability> removeCallback)
        {
            // Iterates backwards so removing the current entry does not skip the next one. The
            // bounds guard covers the list shrinking by more than one entry during a callback.
            for (int i = AbilityList.Count - 1; i >= 0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList [i];
                // duration
                if (ability.Timer > 0.0f) {
                    // Only abilities with time left are counted down and checked for expiry; a
                    // Timer at or below zero is never decremented or removed here.
                    ability.Timer -= deltaTime;
                    if (ability.IsEndOfLife) {
                        // The entry is removed before removeCallback runs, so the callback sees
                        // the list without it.
                        AbilityList.Remove (ability);
                        removeCallback (ability);
                    }
                }
            }
        }

        public BattleServer.Shared.Message.SkillModule.SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
        {
            BattleServer.Shared.Message.SkillModule.SkillModuleErrorType skillError = BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success;
            // Every ability's hook runs even after a failure. The result is the first non-Success
            // error found going from back to front. Example: with Success at index 2, error X at
            // index 1 and error Y at index 0, X is returned.
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                BattleServer.Shared.Message.SkillModule.SkillModuleErrorType error = ability.OnSkillCast(character, skill);
                if(skillError==BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success) {
                    skillError = error;
                }
            }
            return skillError;
        }
        
        public void OnSkillEnd(BattleCharacter character, BattleSkill skill)
        {
            for(int i=AbilityList.Count-1; i>=0; i--) {
                Ability ability = AbilityList[i];
                ability.OnSkillEnd(character.Model, skill.Model);
            }
        }
        
        public int OnPaySkillMp(int useMp, BattleCharacterModel character, BattleSkillModel skill)
        {
            // Each ability receives the cost as left by the ability after it in the list, so
            // changes build on each other and order matters. Example: cost 10 through an ability
            // that adds 2 and then one that halves gives 6; in the reverse order it gives 7.
            for(int i=AbilityList.Count-1; i>=0; i--) {
                Ability ability = AbilityList[i];
                useMp = ability.OnPaySkillMp(useMp, character, skill);
            }
            return useMp;
        }
        
        public void OnAutoAttackInterval(BattleCharacter character)
        {
            for (int i = AbilityList.Count - 1; i >= 0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                ability.OnAutoAttackInterval(character);
            }
        }

        public bool OnJudgeCover(BattleCharacter character, BattleCharacter skillTargetCharacter, BattleCharacter skillUseCharacter, BattleSkill skill, int groupId)
        {
            // Every ability's hook runs, even after one returns true. The result is true if any of
            // them returned true.
            bool isCover = false;
            for (int i = AbilityList.Count - 1; i >= 0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList [i];
                if(ability.OnJudgeCover(character, skillTargetCharacter, skillUseCharacter, skill, groupId)) {
                    isCover = true;
                }
            }
            return isCover;
        }
        
        public virtual int OnDamage(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
        {
            // Damage passes through each ability in turn from last to first, and each sees the
            // previous result. OnDamageEnd and OnHeal below work the same way.
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                damage = ability.OnDamage(damage, character, damageSourceCharacter);
            }
            return damage;
        }
        
        public virtual int OnDamageEnd(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
        {
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                damage = ability.OnDamageEnd(damage, character, damageSourceCharacter);
            }
            return damage;
        }

        public virtual int OnHeal(int heal, BattleCharacter character)
        {
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                heal = ability.OnHeal(heal, character);
            }
            return heal;
        }
        
        public bool OnCalcAttackDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
        {
            bool isApply = false;
            // Each ability may change damageValue and refrectDamage through the ref parameters,
            // and later abilities see those changes. Returns true if any ability reports applying.
            // OnCalcDefenseDamage works the same way.
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                if(ability.OnCalcAttackDamage(attacker, defender, ref damageValue, ref refrectDamage, skill)) {
                    isApply = true;
                }
            }
            return isApply;
        }
        
        public bool OnCalcDefenseDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
        {
            bool isApply = false;
            for(int i=AbilityList.Count-1; i>=0; i--) {
                if(i>=AbilityList.Count) {
                    continue;
                }
                Ability ability = AbilityList[i];
                if(ability.OnCalcDefenseDamage(attacker, defender, ref damageValue, ref refrectDamage, skill)) {
                    isApply = true;
                }
            }
            return isApply;
        }
    }
}
