/*
 * Serializable NPC record with a name, an avatar, equipment read from the JSON key eq, and
 * resource and motion names; GetResourcePath prefixes the resource name with the npc folder.
 */
using App.Model.Artifact;
using System;
namespace App.Model.Master
{
	[Serializable]
	public class AvatarNpc : ModelBase
	{
		private const string NpcFolder = "npc";

		public const int MyPageEntryCharacter = 30001001;

		public int id;
		public string name;
		public string resource;
		public string motion;
		public Avatar avatar;
		[JsonFx.JsonName(Name = "eq")]
		public App.Model.Artifact.EquipmentStatus equipment;

		public string		GetResourcePath()
		{
			return BattleServer.Shared.Util.Util.PathCombine( NpcFolder, this.resource );
		}

		public string		GetResourceFileName()
		{
			return this.resource;
		}

		public string		GetMotionFileName()
		{
			return this.motion;
		}
	}
}
