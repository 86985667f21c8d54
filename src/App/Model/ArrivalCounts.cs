/*
 * Holds per-category counts of pending items read from a JSON payload, with badge labels derived
 * from them. Every label shows the number up to 99 and "99+" beyond.
 */
using System;
using JsonFx;

namespace App.Model
{
	public class ArrivalCounts : ModelBase
	{
		public int notices;
		public bool news;
		/// <summary>
		/// Inverse of isInspection. Because isInspection defaults to true, this stays false until
		/// the payload sets it otherwise.
		/// </summary>
		public bool sns
		{
			get
			{
				return !isInspection;
			}
		}

		public int newsAndNotices{
			get{
				// A pending news flag adds one, so 4 notices plus news gives 5.
				return notices + (news ? 1 : 0);
			}
		}

		public string noticesLabel
		{
			get{
				return GetLabel(notices);
			}
		}

		public int presents;

		public string presentsLabel
		{
			get{
				return GetLabel(presents);
			}
		}
		public DateTime[] maps;

		[JsonName(Name = "is_inspection")]
		public bool isInspection = true;

		/// <summary>
		/// Counts only map times still in the future by local clock. A null maps array throws.
		/// </summary>
		public int mapsCount
		{
			get{
				DateTime now = DateTime.Now;
				return Array.FindAll(maps,a => a > now).Length;
			}
		}

		public string mapsLabel
		{
			get{
				return GetLabel(mapsCount);
			}
		}

		public int letters;

		public string lettersLabel
		{
			get{
				return GetLabel(letters);
			}
		}

		public int worked;

		[JsonName(Name = "has_orb_reward")]
		public bool hasOrbReward;

		[JsonName(Name = "has_sns_reward")]
		public bool hasSnsReward;

		public int skills;
		public int slots;
		[JsonName(Name = "guild_active_num")]
		public int guildActiveNum;


		/// <summary>
		/// 99 gives "99", and 100 gives "99+".
		/// </summary>
		private string GetLabel(int value)
		{
			if(value < 100)
			{
				return value.ToString();
			}

			return "99+";
		}


	}
}
