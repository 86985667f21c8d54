/*
 * Builds lists of displayable skills for an artifact from the skill master cache, skipping ids
 * that find no skill or whose skill has no description. The order is active skills, then the
 * auto-attack skill, then passive skills, then transcendence skills. Synthesized skills are
 * appended after these for an owned artifact.
 */
using System.Collections.Generic;

using BattleServer.Shared.Logic;

using Model = App.Model;
using Artifact = App.Model.Artifact;
using Master = App.Model.Master;

namespace App.Util
{
	public class ArtifactManager
	{
		public static List<Model.ModelBase> GetArtifactSkillList (Master.Artifact artifact, int transcendenceLevel = 0)
		{
			var list = new List<Model.ModelBase> ();
			foreach (var id in artifact.activeSkillIds) {
				var skill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID (id);
				if (skill != null && !string.IsNullOrEmpty (skill.description)) {
					var p = new Artifact.ArtifactSkill (skill);
					list.Add (p);
				}
			}

			var autoSkill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID (artifact.autoattack_skill_id);
			if (autoSkill != null && !string.IsNullOrEmpty (autoSkill.description)) {
				// Auto-attack and passive skills carry their type; active and transcendence skills
				// use the type-less constructor.
				var p = new Artifact.ArtifactSkill (Artifact.ArtifactSkillType.autoattack, autoSkill);
				list.Add (p);
			}

			foreach (var id in artifact.passiveSkillIds) {
				var skill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID (id);
				if (skill != null && !string.IsNullOrEmpty (skill.description)) {
					var p = new Artifact.ArtifactSkill (Artifact.ArtifactSkillType.passive, skill);
					list.Add (p);
				}
			}

			// Unlocks transcendence skills in order: level 2 adds transcendenceIds[0] and [1], so
			// the level must not exceed the array length.
			for (int i = 0; i < transcendenceLevel; i++) {
				var skill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID (artifact.transcendenceIds [i]);//skill_id
				if (skill != null && !string.IsNullOrEmpty (skill.description)) {
					var p = new Artifact.ArtifactSkill (skill);
					list.Add (p);
				}
			}
			return list;
		}

		public static List<Model.ModelBase> GetArtifactSkillList (Artifact.Artifact artifact)
		{
			var list = GetArtifactSkillList(artifact.Master, artifact.transcendLevel);
			if(artifact.synthesis == null)	return list;

			foreach(var id in artifact.synthesis) 
			{
				var skill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID (id);
				// Synthesized skills are further limited to those whose isTypeActive is set.
				if (skill != null && skill.isTypeActive && !string.IsNullOrEmpty (skill.description)) {
					var p = new Artifact.ArtifactSkill (skill);
					list.Add (p);
				}
			}
			return list;
		}

		/// <summary>
		/// Adds every lookup result in input order without the null or description checks, so the
		/// list matches synthesizeSkillIds one to one.
		/// </summary>
		public static List<Master.Skill> GetSynthesizeSkills(int[] synthesizeSkillIds)
		{
			var list = new List<Master.Skill>();
			foreach(var synthesizeSkillId in synthesizeSkillIds)
			{
				var skill = MasterCacher<SkillCacher, Master.Skill>.Instance ().FindMasterFromID(synthesizeSkillId);
				list.Add(skill);
			}
			return list;
		}
	}
}
