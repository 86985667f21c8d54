/*
 * Keeps a static list of skill view assets and finds one by asset name. SetList must be called
 * before any lookup, since every lookup reads the cached list; it also drops null entries. Lookups
 * scan in order and return the first name match or null. When the skill is the character's attack
 * skill and Room reports the dual-weapon view for that user and skill, the fixed dual-weapon entry
 * is returned instead.
 */
using System;
using System.Linq;
using App.Model.Master;
using BattleClient.Logic;
using UnityEngine;

namespace App.View.Common
{
    using Skill = App.Model.Master.Skill;
    public class SkillObject : ScriptableObject
    {
        public const string ObjectPath = "skill";
        [SerializeField] private BattleServer.Shared.Model.SkillModuleView view;
        public BattleServer.Shared.Model.SkillModuleView View { get { return this.view; } }
    }

    public class SkillObjectList : ScriptableObject
    {
        public const string skillObjectListPath = "skill";
        public const string dualWeaponViewId = "0547";
        [SerializeField] private SkillObject[] list;

        static private SkillObjectList cacheList = null;
        static public void SetList(SkillObjectList list)
        {
            cacheList = list;
            cacheList.list = Array.FindAll(cacheList.list, (a) => a != null);
        }

        static public SkillObject Load(Skill skill)
        {
			return cacheList.list.FirstOrDefault((obj) => obj.name == skill.view_id);
        }

		static public SkillObject Load(string viewId)
		{
			return cacheList.list.FirstOrDefault((obj) => obj.name == viewId);
		}

		static public SkillObject LoadWithDualWeaponSkill(BattleSkill skill, BattleCharacter character)
		{
			// 二刀流スキル発動時のワザアニメーション変更処理.
			if (character != null &&
			    character.AttackSkill == skill &&
			    Room.Instance.IsDualWeaponModuleView(character.Model.Param.UserID, skill.Model.Data.id))
			{
				return LoadDualWeaponSkill();
			}

			return Load(skill.Model.Data);
		}
		static public SkillObject LoadDualWeaponSkill()
		{
			return cacheList.list.FirstOrDefault((obj) => obj.name == dualWeaponViewId);
		}
    }
}
