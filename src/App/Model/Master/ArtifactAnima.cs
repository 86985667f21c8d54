/*
 * Serializable record pairing artifact_id with npc_id, plus integer scale and position arrays.
 */
using System;

namespace App.Model.Master
{
	[Serializable]
	public class ArtifactAnima : ModelBase
	{
		public int artifact_id;
		public int npc_id;
		public int[] scale;
		public int[] position;
	}
}
