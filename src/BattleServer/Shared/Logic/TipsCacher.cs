/*
 * Chooses a random tip by weight from the cached tips that are open now for the player's world. A
 * tip with a resource can also be stored in PlayerPrefs. SetShuffleStorage calls GetShuffle with
 * the graphics filter on, and GetShuffle runs each candidate through IsTipsOpen. When the master
 * tips table is null, or the weighted pick returns nothing, GetShuffle builds a tip from the two
 * stored keys instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static App.Global;
using App.Model.Master;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Logic
{
	public class TipsCacher : MasterCacher<TipsCacher, Tips>
	{
		/// <summary>
		/// PlayerPrefs key for the stored tip's resource_id, written by SetShuffleStorage and read
		/// by GetShuffle's fallback.
		/// </summary>
		private const string resourceIDString = "/tips/resource_id";
		/// <summary>
		/// PlayerPrefs key for the stored tip's text, paired with resourceIDString.
		/// </summary>
		private const string textString = "/tips/text";

		/// <summary>
		/// シャッフルしてストレージに保存する
		/// </summary>
		public void SetShuffleStorage(int worldid)
		{
			// With no master tips table loaded, nothing is stored and any earlier values stay.
			if (App.Global.MasterService.tips != null)
			{
				// Passing true keeps only tips that have a resource_id. If no tip is picked, this
				// returns the values already stored, which are then written back unchanged.
				Tips save = GetShuffle(worldid, true);
				PreviewLabs.PlayerPrefs.SetString(TipsCacher.resourceIDString, save.resource_id);
				PreviewLabs.PlayerPrefs.SetString(TipsCacher.textString, save.text);
			}
		}

		/// <summary>
		/// Decides whether tip t can be shown: inside its open/close window by server time, and
		/// unlocked for worldid by its world_id condition.
		/// </summary>
		public bool IsTipsOpen(Tips t , int worldid)
		{
			// Stays false unless a condition branch below sets it.
			bool result = false;
			// A default DateTime marks an unset bound, and only a set bound is checked. Because &&
			// binds tighter than ||, this reads as "open is set and still ahead of now" or "close
			// is set and already past". Either one hides the tip.
			if (new DateTime().CompareTo(t.openDate) != 0 &&
				t.openDate > App.Service.HttpClient.ServerTimeNow ||
				new DateTime().CompareTo(t.closeDate) != 0 &&
				t.closeDate < App.Service.HttpClient.ServerTimeNow)
			{
				return result;
			}

			// A tip with no conditions, or none for world_id, is open to every world.
			if( t.conditions == null || !t.conditions.ContainsKey("world_id") )
			{
				result = true;
			}
			else
			{
				// Holds the parsed minimum world; the condition value is an object, so it goes
				// through ToString before parsing.
				int conditionWrodlId;
				if( int.TryParse(t.conditions["world_id"].ToString(), out conditionWrodlId) )
				{
					// Unlocked once the player's world reaches the threshold. For example,
					// condition 3 opens for worldid 3 and above and stays hidden for 2.
					if( worldid >= conditionWrodlId )
					{
						result = true;
					}
				}
				else
				{
					// An unparsable world_id is logged and the tip stays hidden.
					DebugWrap.LogError("TryParse Error :"+t.conditions["world_id"]);
				}
			}

			return result;
		}

		/// <summary>
		/// シャッフルして
		/// </summary>
		/// <returns>Tips</returns>
		public Tips GetShuffle(int worldid, bool forceGrapnics = false)
		{
			// Without the master table, the draw is skipped and the stored tip is returned.
			if (App.Global.MasterService.tips != null)
			{

				// Candidates in cache order; their order decides which weight band each covers in
				// the draw below.
				List<Tips> lst = new List<Tips>();
				int sum = 0;
				// The first filter runs only when forceGrapnics is true and drops tips with an
				// empty resource_id; every candidate must then pass IsTipsOpen for worldid.
				foreach (Tips t in this.Where(t => (!forceGrapnics || !string.IsNullOrEmpty(t.resource_id))).Where(t => IsTipsOpen(t, worldid)))
				{
					lst.Add(t);
					sum += t.weight;
				}

				// Rolls a value from 0 up to one below the weight total. With no candidates the
				// total is 0, the roll is 0, and the loop below finds nothing.
				sum = new Random().Next(sum);

				// Subtracts each weight in turn and returns the first tip that brings the value to
				// 0 or below. For example, weights 3 and 2 with roll 4 give 4-3=1, then 1-2=-1,
				// which selects the second tip.
				foreach (Tips t in lst)
				{
					sum -= t.weight;
					if (sum <= 0)
					{
						return t;
					}
				}
			}

			// ストレージに保存したものを返す
			Tips saveItem = new Tips();
			// Fallback built from the stored keys: whatever tip SetShuffleStorage last saved.
			saveItem.resource_id = PreviewLabs.PlayerPrefs.GetString(TipsCacher.resourceIDString);
			saveItem.text = PreviewLabs.PlayerPrefs.GetString(TipsCacher.textString);
			// A new Tips instance carrying only resource_id and text; no other field is filled.
			return saveItem;
		}
	}
}
