/*
 * Serializable record of an id, a position string, a rarity and a num.
 */
using App.Util;
using System;

namespace App.Model.Master
{
	[Serializable]
	public class ArtifactColorants : ModelBase
	{
		public int id;
		public string position;
		public int rarity;
		public int num;
	}
}
