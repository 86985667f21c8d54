/*
 * Gacha describes one gacha feature as received from the server: a list of payment options
 * selected by currentIndex, banners, and content lists for armor, weapons and anima. The kind
 * checks compare the inherited sub_type string with fixed values. Each content entry pairs a
 * before form with an after form. The GachaContents subclasses take an isEvolved flag to produce
 * title and skill text, and they look up artifact and skill master data through MasterCacher on
 * every read instead of caching it.
 */
using System;
using System.Linq;
using App.Model.Master;
using App.Model.Shop;
using BattleServer.Shared.Logic;

#pragma warning disable 0414
namespace App.Model.Feature
{
    using Artifact = App.Model.Master.Artifact;
    public class Gacha : Master.Feature 
    {
        public enum PayType
        {
            orb = 0,
            ticket = 1,
            pay_orb = 2,
            direct = 3,
        };

        [JsonFx.JsonName(Name = "next_payinfo")]
        public PayInfo nextPayinfo;
        [JsonFx.JsonName(Name = "pay_infos")]
        public PayInfo[] payInfos;
        public int currentIndex;
        public string[] banners;
        public bool is_new;       // 新規でガチャが解放された
        public bool hide_time;
        public ArmorGachaContents[] guard;
        public WeaponGachaContents[] weapon;
        public AnimaGachaContents[] anima;
        public int decision_rarity;

        public Gacha.PayType payType
        {
            get
            {
                return payInfo.type;
            }
        }
        /// <summary>
        /// Returns the option at currentIndex. payInfos must be non-null and currentIndex must lie
        /// within its bounds, or both this getter and payType throw.
        /// </summary>
        public PayInfo payInfo
        {
            get
            {
                return payInfos[currentIndex];
            }
        }
        public bool IsDirectGacha
        {
            // Decided by the first payment option only; null or empty payInfos gives false instead
            // of throwing.
            get { return payInfos != null && payInfos.Length > 0 && payInfos[0].type == PayType.direct; }
        }
        /// <summary>
        /// Each of these kind checks tests one exact, case-sensitive sub_type value, so an unknown
        /// sub_type makes all of them false.
        /// </summary>
        public bool IsWeaponGacha
        {
            get { return sub_type == "weapon"; }
        }
        public bool IsArmorGacha
        {
            get { return sub_type == "guard"; }
        }
        public bool IsAnimaGacha
        {
            get { return sub_type == "anima"; }
        }
        public bool IsJobGacha
        {
            get { return sub_type == "job"; }
        }
        public bool IsStepupGacha
        {
            get { return sub_type == "stepup"; }
        }
        public bool IsTutorialGacha
        {
            get { return sub_type == "first"; }
        }
        public bool IsStartDashGacha
        {
            get { return sub_type == "ticket"; }
        }
    }
    
    //Gachaの中身
    public class GuardContentStatus : ModelBase
    {
        /// <summary>
        /// l is a parameter name and v is its summed value; both are filled by
        /// ArmorGachaContent.status.
        /// </summary>
        public string l;
        public int v;
    }
    public class ArmorGachaContent : ModelBase 
    {
        public string name;
        public string text;
        public int[] artifact_ids;
        public string passive;
        public string passive_detail;

        /// <summary>
        /// Sums the max growth value of each basic status parameter over all artifact_ids, then
        /// keeps the six largest sums, highest first, truncated to int. Example: two artifacts with
        /// a parameter max of 10.5 and 20 give 30.5, reported as 30. Every read repeats the master
        /// lookups and builds a new array.
        /// </summary>
        public GuardContentStatus[] status
        {
            get
            {
                var dic = new System.Collections.Generic.Dictionary<string, float>();
                foreach (var id in artifact_ids)
                {
                    var artifact = MasterCacher<ArtifactCacher, Master.Artifact>.Instance().FindFromID(id);
                    foreach (var kvp in artifact.growthParams.basicStatus.GetGrowthParamDictionary())//KeyValuePair<パラメーターの名前, GrowthParam>
                    {
                        if (!dic.ContainsKey(kvp.Key))
                        {
                            // The first artifact that has this parameter starts its sum, and later
                            // artifacts add to it.
                            dic.Add(kvp.Key, kvp.Value.max);
                        }
                        else
                        {
                            dic[kvp.Key] = dic[kvp.Key] + kvp.Value.max;
                        }
                    }
                }
                // Returns at most six entries; with fewer parameters, all of them are returned.
                var list = System.Linq.Enumerable.Take(dic.OrderByDescending(a => a.Value), Math.Min(6, dic.Keys.Count));
                var arr = new System.Collections.Generic.List<GuardContentStatus>();
                foreach (var x in list)
                {
                    arr.Add(new GuardContentStatus()
                    {
                        l = x.Key,
                        v = (int)(x.Value)
                    });
                }
                return arr.ToArray();
            }
        }

        /// <summary>
        /// Reads the first artifact only, so artifact_ids must be non-empty; the same holds for
        /// job_ids.
        /// </summary>
        public int level_max
        {
            get
            {
                return MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(artifact_ids[0]).level_max;
            }
        }

        public int[] job_ids
        {
            get
            {
                return MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(artifact_ids[0]).jobIds;
            }
        }
    }
    public class WeaponGachaContent : ModelBase 
    {
        public int artifact_id;
        public string movie;
        /// <summary>
        /// Joins the auto-attack skill description, when the lookup returns one, with each passive
        /// skill description, each followed by a newline. An artifact with neither kind of skill
        /// gives an empty string.
        /// </summary>
        public string passive
        {
            get
            {
                var str = string.Empty;
                var artifact = MasterCacher<ArtifactCacher, Master.Artifact>.Instance().FindFromID(artifact_id);
                var auto = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(artifact.autoattack_skill_id);
                if (auto != null)
                {
                    str += auto.description + "\n";
                }
                foreach (var skill in artifact.passiveSkillIds)
                {
                    str += MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(skill).description + "\n";
                }
                return str;
            }
        }
    }
    public class AnimaGachaContent : WeaponGachaContent {}

    /// <summary>
    /// Subclasses choose between the before and after forms from isEvolved to produce the title and
    /// skill text.
    /// </summary>
    public abstract class GachaContents : ModelBase
    {
        public int index;   // NGUIの登場順序。数字が大きいほど後ろ

        public abstract string GetTitle(bool isEvolved);
        public abstract string GetSkill(bool isEvolved);
    }
    public class ArmorGachaContents : GachaContents
    {
        public ArmorGachaContent before;
        public ArmorGachaContent after;

        public override string GetTitle(bool isEvolved)
        {
            if (isEvolved)
            {
                return after.name;
            }
            else
            {
                return before.name;
            }
        }

        public override string GetSkill(bool isEvolved)
        {
            return isEvolved ? after.passive : before.passive;
        }

        /// <summary>
        /// Takes the first artifact of before and falls back to after only when before is null. The
        /// chosen form must have at least one artifact id.
        /// </summary>
        public int GetTempArtifactId()
        {
            return before != null ? before.artifact_ids[0] : after.artifact_ids[0];
        }

    }
    public class WeaponGachaContents : GachaContents
    {
        public WeaponGachaContent before;
        public WeaponGachaContent after;

        /// <summary>
        /// The name is the gender-specific variant from the artifact master for the own user's
        /// avatar, so Global.UserService.OwnUser must already be loaded.
        /// </summary>
        public override string GetTitle(bool isEvolved)
        {
            var artifactId = isEvolved ? after.artifact_id : before.artifact_id;
            return MasterCacher<ArtifactCacher, Master.Artifact>.Instance().FindFromID(artifactId).GetNameForGender(Global.UserService.OwnUser.avatar.gender);
        }

        public override string GetSkill(bool isEvolved)
        {
            return isEvolved ? after.passive : before.passive;
        }

        /// <summary>
        /// Uses before when it is present and after otherwise, the same fallback as the armor
        /// version.
        /// </summary>
        public int GetTempArtifactId()
        {
            return before != null ? before.artifact_id : after.artifact_id;
        }
    }
    public class AnimaGachaContents : GachaContents
    {
        public AnimaGachaContent before;
        public AnimaGachaContent after;

        /// <summary>
        /// Uses the artifact id of before and the own user's avatar gender for the name, so before
        /// must be set.
        /// </summary>
        public override string GetTitle(bool isEvolved)
        {
            var artifactId = before.artifact_id;
            return MasterCacher<ArtifactCacher, Master.Artifact>.Instance().FindFromID(artifactId).GetNameForGender(Global.UserService.OwnUser.avatar.gender);
        }

        public override string GetSkill(bool isEvolved)
        {
            return before.passive;
        }

        public int GetTempArtifactId()
        {
            return before != null ? before.artifact_id : after.artifact_id;
        }
    }
}
#pragma warning restore
