/*
 * Letter and explore mission models, grouped as arrays by MissionList. Both read a term of
 * DateTime.MinValue as having no deadline.
 */
using System;
using JsonFx;
using UnityEngine;

namespace App.Model
{
	/**
	 * LetterMission
	 */
	public class LetterMission : ModelBase
	{

		public int id;
		public int current_quantity;
		public int arrival_quantity;
		public DateTime term;
		public string title;
		public string condition;
		public string description;
		public string resource_id;
		public bool is_new;

		public string type;

		public BonusContent[] rewards;

		[JsonFx.JsonName ("play_games_id")]
		public string PlayGamesId;

		[JsonFx.JsonName ("game_center_id")]
		public string GameCenterId;

		public bool IsTerm ()
		{
			// Only an uncleared letter mission with a set term counts as time-limited.
			return !IsCleared && term != DateTime.MinValue;
		}
		public bool IsCleared {
			get {
				// Cleared once progress reaches the target, e.g. 5 of 5 or 6 of 5. A target of 0
				// counts as cleared at once.
				return current_quantity >= arrival_quantity;
			}
		}

		/// <summary>
		/// Virtual; this base type returns false.
		/// </summary>
		public virtual bool IsGuildMission{ get{ return false; } }
	}

	/**
	 * ExploreMission
	 */
	public class ExploreMission : ModelBase
	{
		
		public int id;
		public int master_id;
		public DateTime term;
		public bool is_new;

		public string type;
		
		public BonusContent[] rewards;

		public bool IsTerm ()
		{
			return term != DateTime.MinValue;
		}
	}

	/**
	 * All
	 */
	public class MissionList : ModelBase
	{

		public LetterMission[] letter;
		public ExploreMission[] explore;

	}
}
