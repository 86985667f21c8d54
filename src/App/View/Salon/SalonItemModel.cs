/*
 * Data for one salon choice: category, sprite name, id and colour.
 */
using App.Controller.Salon;
using App.Model;

namespace App.View.Salon
{
	public class SalonItemModel : ModelBase
	{
		public SalonType type;

		public string spriteName;

		public int id;

		public UnityEngine.Color color;
	}
}
