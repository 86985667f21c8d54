/*
 * Model of one offerwall entry: an OfferwallType kind, refresh time, priority, display label,
 * link, shop fields and an open-to-close date window.
 */
using System;

namespace App.Model
{
	public class Offerwall : ModelBase
	{
		public enum OfferwallType
		{
			explore_metal
			, potion_lupi_set

            , evolution_5
            , gacha
            , spreset_lupi_set
            , salon_lupi_set
            , sns
        }

		public int id;
		public string resource_id;
		public OfferwallType type;
		public int refresh_time;
		public int priority;
		public string url;
		public string label;
		public bool is_shop;
		public DateTime open_date;
		public DateTime close_date;
        public string premium_shop_id;
		public string period;
	}
}
