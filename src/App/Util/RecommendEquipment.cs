/*
 * Picks a recommended artifact for an equipment slot. GetArtifact keeps the artifacts within a
 * cost limit that the current user's job and avatar gender can equip. It then sorts them by the
 * stat named by the current job's weapon or guard sort key and returns the first. Comparer is the
 * shared multi-key rule used by the artifact comparers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;
using App.Model;
using Sy.Util;
using static App.Model.Master.Artifact;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	public class RecommendEquipment
	{
		public RecommendEquipment ()
		{
		}

		static Dictionary<string, int> minRaritySeriestable;
		static Dictionary<string, int> jpRaritytable;

        /// <summary>
        /// Reads args as pairs (a, b), and the first pair that differs decides: it returns 1 when b
        /// is larger and -1 when a is larger, so a sort puts larger values first. For (5, 5, 2, 7)
        /// the equal first pair is skipped, then 7 - 2 &gt; 0 gives 1. An odd count logs an error
        /// and returns 0.
        /// </summary>
        public static int Comparer(params float[] args)
        {
            if (args.Length % 2 != 0)
            {
                DebugWrap.LogError("Error: RecommendEquipment Comparer of arguments!");
                return 0; // error
            }

            for (int i = 0; i < args.Length - 1; i += 2)
            {
                if (args[i] != args[i + 1])
                    return args[i + 1] - args[i] > 0f ? 1 : -1;
            }
            return 0;   // equal
        }

		public static Model.Artifact.Artifact GetArtifact(List<Model.Artifact.Artifact> artifacts, Position position, int cost) {
			artifacts = artifacts.FindAll((Model.Artifact.Artifact a) => {return a.Master.cost <= cost && a.Master.CanEquipByJobId(Global.UserService.OwnUser.job_id)
				&& a.Master.CanEquipByGender(Global.UserService.OwnUser.avatar.gender);});
			
			// Returns null when nothing passes the filter, so callers must handle the case of no
			// recommendation.
			if(artifacts.Count == 0)
				return null;

			switch (position) {
			case Position.mainweapon:
				return GetMainWeaponArtifact (artifacts);
			default:
				return GetOtherArtifact(position, artifacts);
			}
		}

		public static Model.Artifact.Artifact GetMainWeaponArtifact(List<Model.Artifact.Artifact> artifacts) {
			// With a key not listed here no sort happens, and the first artifact in filtered order
			// is returned.
			switch (Global.UserService.OwnUser.CurrentJob.Master.weaponSortKey) {
			case "phy":
				artifacts.Sort(new PhyOrderComparer ());
				break;
			case "mag":
				artifacts.Sort(new MagOrderComparer ());
				break;
			case "heal":
				artifacts.Sort(new HealOrderComparer ());
				break;
			}

			return artifacts[0];
		}

		public static Model.Artifact.Artifact GetOtherArtifact(Position position, List<Model.Artifact.Artifact> artifacts) {
			switch (Global.UserService.OwnUser.CurrentJob.Master.guardSortKey) {
			case "hp":
				artifacts.Sort(new HPOrderComparer());
				break;
			case "mp":
				artifacts.Sort(new MPOrderComparer());
				break;
			case "defphy":
				artifacts.Sort(new DefPhyOrderComparer());
				break;
			case "defmag":
				artifacts.Sort(new DefMagOrderComparer());
				break;
			}

			return artifacts[0];
		}
	}
}
