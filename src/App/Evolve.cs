/*
 * Holds the artifact picked for evolution and works out the target artifact, the material items
 * and quantities it needs, the currency cost, and whether the user's items cover those materials.
 * Assigning BaseArtifact is what fills EvolveArtifact and MaterialItems. ItemEnough and CanEvolve
 * read MaterialItems, so they depend on that assignment having run. Cost looks the target up again
 * through the artifact cacher rather than reading EvolveArtifact.
 */
using System;
using System.Collections.Generic;
using BattleServer.Shared.Logic;

namespace App
{
    public class Evolve : SySingleton<Evolve>
    {
        private Model.Artifact.Artifact baseArtifact;
        public Model.Artifact.Artifact BaseArtifact
        {
            get { return baseArtifact; }
            set
            {
                // The value must be non-null, because its Master is read straight away.
                baseArtifact = value;
                // A non-evolvable artifact gets an empty material list, and EvolveArtifact keeps
                // whatever it held before.
                if (!baseArtifact.Master.IsEvolve)
                {
                    MaterialItems = new List<Model.Master.Item>();
                    return;
                }
                EvolveArtifact = Array.Find(Global.MasterService.artifacts, af => af.id == baseArtifact.Master.GetEvolveArtifactId());
                var list = new List<Model.Master.Item>();
                // evolve_info is keyed by the target id as a string, and each entry maps item id
                // strings to quantity strings; for example {"5": "3"} yields item 5 with quantity
                // 3.
                foreach (var item_id in baseArtifact.Master.evolve_info[baseArtifact.Master.GetEvolveArtifactId().ToString()].Keys)
                {
                    var item_master = Array.Find(Global.MasterService.items, i => i.id == int.Parse(item_id));
                    // Item ids that have no master entry are skipped and leave no requirement.
                    if (item_master != null)
                    {
                        // The quantity field of the found master item is overwritten with the
                        // amount this evolution needs.
                        item_master.quantity = int.Parse(baseArtifact.Master.evolve_info[baseArtifact.Master.GetEvolveArtifactId().ToString()][item_id.ToString()]);
                        list.Add(item_master);
                    }
                }
                MaterialItems = list;
            }
        }

        public Model.Master.Artifact EvolveArtifact { get; private set; }
        public List<Model.Master.Item> MaterialItems { get; private set; }

        public int Cost
        {
            get
            {
                if (BaseArtifact == null)
                {
                    return 0;
                }
                var evolveArtifact = Model.Artifact.Artifact.CopyArtifact(MasterCacher<ArtifactCacher, Model.Master.Artifact>.Instance().FindFromID(BaseArtifact.Master.GetEvolveArtifactId()));

                // Passes the rarity one above the base's, so a rarity-3 base sends 4 together with
                // the target's rarity.
                var lupi = Model.Master.Artifact.GetEvolveLupi(BaseArtifact.Master.rarity + 1, evolveArtifact.Master.rarity);

                return lupi;
            }
        }

        /// <summary>
        /// An item the user doesn't own counts as quantity 0, and an empty material list returns
        /// true.
        /// </summary>
        public bool ItemEnough()
        {
            foreach (var item_master in MaterialItems)
            {
                var item = Array.Find(Global.UserService.OwnUser.status.items, i => i.id == item_master.id);
                int quantity = 0;
                if (item != null)
                {
                    quantity = item.quantity;
                }
                if (quantity < item_master.quantity)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same material check as ItemEnough, but first requires a base artifact that
        /// can evolve.
        /// </summary>
        public bool CanEvolve
        {
            get
            {
                if (BaseArtifact == null)
                {
                    return false;
                }

                if (!BaseArtifact.Master.IsEvolve)
                {
                    return false;
                }

                foreach (var item_master in MaterialItems)
                {
                    var item = Array.Find(Global.UserService.OwnUser.status.items, i => i.id == item_master.id);
                    if (item == null)
                    {
                        return false;
                    }

                    if (item.quantity < item_master.quantity)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
