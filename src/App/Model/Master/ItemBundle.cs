/*
 * Models a bundle of items in which each ItemBundleContent pairs an item_id string with a count.
 * The bundle's icon atlas is resolved from resource_id through Item.iconAtlasList, which must be
 * set first.
 */
using System;
using App.Model.Master;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// アイテム束
	/// </summary>
	[Serializable]
	public class ItemBundle : ModelBase
	{
		public int id;
		public string name;
		public ItemBundleContent[] contents;
		public string resource_id;	//※Evolve用文字列

		public string GetResourcePath()
		{
			return "Item";
		}

		public string GetResourceFileName()
		{
			return resource_id;
		}

		public UIAtlas GetAtlas()
		{
			return Item.iconAtlasList.GetAtlas(GetResourceFileName());
		}
	}

	/// <summary>
	/// アイテム束内アイテムモデルクラス
	/// </summary>
	[Serializable]
	public class ItemBundleContent : ModelBase
	{
		public string item_id;
		public int count;
	}
}
