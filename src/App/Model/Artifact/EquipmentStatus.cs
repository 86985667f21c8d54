/*
 * Holds one loadout as one Artifact field per slot, serialized with short JSON keys. The artifacts
 * property turns the non-empty slots into a dictionary keyed by position name and caches it. That
 * dictionary feeds the cost total and the id map. SetArtifact writes a slot, applies the
 * two-handed weapon rule and drops the cache so the next read rebuilds it. GetAllAnimaSkills
 * merges active skills from the anima slots without repeating ones already collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx;
using App.Model.Master;

namespace App.Model.Artifact
{
    using Skill = App.Model.Master.Skill;
    [Serializable]
    public class EquipmentStatus : ModelBase
    {
        [JsonName(Name = "m")]public Artifact mainweapon;
        [JsonName(Name = "s")]public Artifact subweapon;
        [JsonName(Name = "h")]public Artifact head;
        [JsonName(Name = "b")]public Artifact body;
        [JsonName(Name = "a")]public Artifact arm;
        [JsonName(Name = "w")]public Artifact waist;
        [JsonName(Name = "l")]public Artifact leggins;
        [JsonName(Name = "ft")]public Artifact foot;
        [JsonName(Name = "fe")]public Artifact face;
        [JsonName(Name = "r1")]public Artifact ring_1;
        [JsonName(Name = "r2")]public Artifact ring_2;
        [JsonName(Name = "bt1")]public Artifact bracelet_1;
        [JsonName(Name = "bt2")]public Artifact bracelet_2;
        [JsonName(Name = "sp")]public Artifact special;
        [JsonName(Name = "an")]public Artifact anima;
        [JsonName(Name = "an1")]public Artifact anima_1;
        [JsonName(Name = "an2")]public Artifact anima_2;
        [JsonName(Name = "jan")]public Artifact jobanima;

        /// <summary>
        /// Built on the first read of artifacts and reused until SetArtifact sets it to null or the
        /// setter replaces it; assigning slot fields directly does not refresh it.
        /// </summary>
        private Dictionary<string, Artifact> _artifacts;

        [JsonIgnore()]
        public Dictionary<string, Artifact> artifacts {
            get
            {
                if (_artifacts == null)
                {
                    _artifacts = new Dictionary<string, Artifact>();
                    // Keys are Position names from ToString, such as "mainweapon", and the leggins
                    // field is stored under the leggings position. Null slots and IsNone
                    // placeholders are left out, and each key is added only once, so Add cannot
                    // collide.
                    if (mainweapon != null && !mainweapon.IsNone) _artifacts.Add(Master.Artifact.Position.mainweapon.ToString(), mainweapon);
                    if (subweapon != null && !subweapon.IsNone) _artifacts.Add(Master.Artifact.Position.subweapon.ToString(), subweapon);
                    if (head != null && !head.IsNone) _artifacts.Add(Master.Artifact.Position.head.ToString(), head);
                    if (arm != null && !arm.IsNone) _artifacts.Add(Master.Artifact.Position.arm.ToString(), arm);
                    if (body != null && !body.IsNone) _artifacts.Add(Master.Artifact.Position.body.ToString(), body);
                    if (leggins != null && !leggins.IsNone) _artifacts.Add(Master.Artifact.Position.leggings.ToString(), leggins);
                    if (foot != null && !foot.IsNone) _artifacts.Add(Master.Artifact.Position.foot.ToString(), foot);
                    if (face != null && !face.IsNone) _artifacts.Add(Master.Artifact.Position.face.ToString(), face);
                    if (waist != null && !waist.IsNone) _artifacts.Add(Master.Artifact.Position.waist.ToString(), waist);
                    if (bracelet_1 != null && !bracelet_1.IsNone) _artifacts.Add(Master.Artifact.Position.bracelet_1.ToString(), bracelet_1);
                    if (bracelet_2 != null && !bracelet_2.IsNone) _artifacts.Add(Master.Artifact.Position.bracelet_2.ToString(), bracelet_2);
                    if (ring_1 != null && !ring_1.IsNone) _artifacts.Add(Master.Artifact.Position.ring_1.ToString(), ring_1);
                    if (ring_2 != null && !ring_2.IsNone) _artifacts.Add(Master.Artifact.Position.ring_2.ToString(), ring_2);
                    if (special != null && !special.IsNone) _artifacts.Add(Master.Artifact.Position.special.ToString(), special);
                    if (anima_1 != null && !anima_1.IsNone) _artifacts.Add(Master.Artifact.Position.anima_1.ToString(), anima_1);
                    if (anima_2 != null && !anima_2.IsNone) _artifacts.Add(Master.Artifact.Position.anima_2.ToString(), anima_2);
                    if (jobanima != null && !jobanima.IsNone) _artifacts.Add(Master.Artifact.Position.jobanima.ToString(), jobanima);
                }
                // Every read, whether the dictionary is cached or not, resets canEvolve and
                // evolveColor on all contained artifacts. Those flags are therefore lost whenever
                // artifacts is read, including through GetCost and GetArtifact.
                foreach (var item in _artifacts)
                {
                    item.Value.canEvolve = false; // DataBindでは文字列は空にできない
                    item.Value.evolveColor = null;
                }

                return _artifacts;
            }
            // Replaces the cache as given; the slot fields are not updated from it.
            set
            {
                _artifacts = value;
            }
        }

        [JsonIgnore]
        public Dictionary<int, bool> stealth = new Dictionary<int, bool>();

        /// <summary>
        /// Sums Master.cost over the non-empty slots: costs of 12 and 8 give 20, and an empty
        /// loadout gives 0.
        /// </summary>
        public int GetCost()
        {
            var artifacts = this.artifacts;
            int ret = 0;
            foreach (var artifact in artifacts.Values)
            {
                ret += artifact.Master.cost;
            }
            return ret;
        }

        /// <summary>
        /// anima_1 contributes all its skills, repeats included. anima_2 and jobanima add only
        /// skills not already in the list, compared through List.Contains. Null slots are skipped.
        /// </summary>
        public List<Skill> GetAllAnimaSkills()
        {
            var skills = new List<Skill>();
            if (anima_1 != null) skills.AddRange(anima_1.GetAnimaSkills());
            if (anima_2 != null) skills.AddRange(anima_2.GetAnimaSkills().FindAll((a) => (skills.Contains(a) == false)));
            if (jobanima != null) skills.AddRange(jobanima.GetAnimaSkills().FindAll((a) => (skills.Contains(a) == false)));
            return skills;
        }

        // 装備Idを返す
        public Dictionary<string, int> GetArtifact()
        {
            // Maps each non-empty position name to that item's artifactId.
            var ret = new Dictionary<string, int>();
            var artifacts = this.artifacts;
            foreach (var pos in artifacts.Keys)
            {
                ret.Add(pos, artifacts[pos].artifactId);
            }
            return ret;
        }

        // アーティファクトをセットする
        public void SetArtifact(Master.Artifact.Position position, Artifact artifact)
        {
            // Cleared first so the next read of artifacts reflects the change.
            _artifacts = null;
            switch (position)
            {
                case Master.Artifact.Position.mainweapon:
                    mainweapon = artifact;
                    // A two-handed main weapon removes any sub weapon, while a null main weapon
                    // just empties the slot.
                    if (artifact != null && artifact.Master.IsInBothHands && subweapon != null)
                        subweapon = null;
                    break;
                case Master.Artifact.Position.subweapon:
                    subweapon = artifact;
                    // Equipping a sub weapon removes a two-handed main weapon; a null sub weapon
                    // leaves the main weapon alone.
                    if (artifact != null && mainweapon != null && mainweapon.Master.IsInBothHands)
                        mainweapon = null;
                    break;
                case Master.Artifact.Position.head:
                    head = artifact;
                    break;
                case Master.Artifact.Position.body:
                    body = artifact;
                    break;
                case Master.Artifact.Position.arm:
                    arm = artifact;
                    break;
                case Master.Artifact.Position.waist:
                    waist = artifact;
                    break;
                case Master.Artifact.Position.leggings:
                    leggins = artifact;
                    break;
                case Master.Artifact.Position.foot:
                    foot = artifact;
                    break;
                case Master.Artifact.Position.face:
                    face = artifact;
                    break;
                case Master.Artifact.Position.ring_1:
                    ring_1 = artifact;
                    break;
                case Master.Artifact.Position.ring_2:
                    ring_2 = artifact;
                    break;
                case Master.Artifact.Position.bracelet_1:
                    bracelet_1 = artifact;
                    break;
                case Master.Artifact.Position.bracelet_2:
                    bracelet_2 = artifact;
                    break;
                case Master.Artifact.Position.special:
                    special = artifact;
                    break;
                case Master.Artifact.Position.anima_1:
                    anima_1 = artifact;
                    break;
                case Master.Artifact.Position.anima_2:
                    anima_2 = artifact;
                    break;
                case Master.Artifact.Position.jobanima:
                    jobanima = artifact;
                    break;
                // Positions without a case change no slot, though the cache has already been
                // cleared.
                default:
                    break;
            }
        }
    }
}
