namespace App.Model.Artifact
{
	/// <summary>
	/// Compact helper artifact record. Field meanings are given in the trailing comments.
	/// </summary>
	public class HelperArtifact : ModelBase {
		public int a;                // artifact_master id
		public int l;                // current level
		public int tc;               // total training count
		
	}
}
