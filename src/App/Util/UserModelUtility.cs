using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Model.Artifact;
using Artifact = App.Model.Artifact.Artifact;
using Position = App.Model.Master.Artifact.Position;

namespace App.Util
{
	/// <summary>
	/// Equipment choices made for a user from the artifacts they own.
	/// </summary>
	public static class UserModelUtility
	{
		/// <summary>
		/// Equipment slots in the order EquipmentStatus lists them.
		/// </summary>
		static readonly Position[] Slots = new Position[] {
			Position.mainweapon, Position.subweapon, Position.head, Position.arm, Position.body, Position.leggings,
			Position.foot, Position.face, Position.waist, Position.bracelet_1, Position.bracelet_2, Position.ring_1,
			Position.ring_2, Position.special, Position.anima_1, Position.anima_2, Position.jobanima,
		};

		/// <summary>
		/// Fills the slots in order with RecommendEquipment's best pick that fits the slot and the
		/// user's remaining cost, each artifact once, at most stealthEquipLimitNum of them with
		/// stealth on. A two-handed main weapon leaves the sub weapon empty; with dual weapons the
		/// sub weapon may take a one-handed dual main weapon. Returns the chosen artifact ids.
		/// </summary>
		public static int[] RecommendEquip(ArtifactEquipInfo[] equipInfos, User user, int stealthEquipLimitNum)
		{
			var candidates = equipInfos.Select(a => a.artifact).Where(a => !a.IsNone).ToList();
			var chosen = new List<Artifact>();
			int cost = user.cost;
			int stealthNum = 0;
			foreach (var slot in Slots)
			{
				if (slot == Position.subweapon && chosen.Exists(a => a.Master.position == Position.mainweapon && a.Master.IsInBothHands))
				{
					continue;
				}
				var fits = candidates.FindAll(a => (FitsSlot(a, slot) || (slot == Position.subweapon && user.CanEquipDualWeapon() && IsDualForSub(a)))
					&& (!a.stealth || stealthNum < stealthEquipLimitNum));
				var artifact = RecommendEquipment.GetArtifact(fits, slot, cost);
				if (artifact == null)
				{
					continue;
				}
				chosen.Add(artifact);
				candidates.Remove(artifact);
				cost -= artifact.Master.cost;
				if (artifact.stealth)
				{
					stealthNum++;
				}
			}
			return chosen.Select(a => a.artifactId).ToArray();
		}

		/// <summary>
		/// The artifacts keyed by the slot each takes, as EquipmentStatus.artifacts keys them: the
		/// first free slot named after the artifact's position (ring to ring_1, then ring_2), and a
		/// one-handed dual main weapon to the sub weapon once the main weapon is taken.
		/// </summary>
		public static Dictionary<string, Artifact> ToStatusEquipments(this IEnumerable<Artifact> artifacts)
		{
			var equips = new Dictionary<string, Artifact>();
			foreach (var artifact in artifacts)
			{
				foreach (var slot in Slots)
				{
					if (!equips.ContainsKey(slot.ToString()) && (FitsSlot(artifact, slot) || (slot == Position.subweapon && IsDualForSub(artifact))))
					{
						equips.Add(slot.ToString(), artifact);
						break;
					}
				}
			}
			return equips;
		}

		static bool FitsSlot(Artifact artifact, Position slot)
		{
			return slot.ToString().StartsWith(artifact.Master.position.ToString());
		}

		static bool IsDualForSub(Artifact artifact)
		{
			return artifact.Master.position == Position.mainweapon && !artifact.Master.IsInBothHands && artifact.Master.isDual;
		}
	}
}
