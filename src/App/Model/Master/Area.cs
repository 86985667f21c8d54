/*
 * Area master record that looks up its World from world_id on first access and chooses the text
 * that shows the area's number.
 */
using System;
using JsonFx;

namespace App.Model.Master
{
	[Serializable]
	public class Area : ModelBase
	{
		public int id;
		public int world_id;
		public string name;
		public int number;
		public string resource_id;
		public int recommend_power;
		public string start_date;
		public string end_date;
		[JsonName(Name = "bg_img")]
		public string bgImg;
		public string area_text;

		/// <summary>
		/// This is filled on the first read of world; a null lookup result is retried on the next
		/// read.
		/// </summary>
		[NonSerialized]
		private World _world;

		public World world
		{
			get
			{
				if (_world== null)
				{
					_world = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.WorldCacher, World>
						.Instance()
						.FindFromID(world_id);
				}
				return _world;
			}
		}

        public string AreaNumberText
        {
            get
            {
                // area_text wins when it is set; otherwise the number, such as 3, is formatted
                // into the localized area template.
                return string.IsNullOrEmpty(area_text) ? 
                    string.Format(Localization.Get("SelectStageDialog_AreaNo"), number)
                    : area_text;
            }
        }
	}
}
