namespace App.Model.Artifact
{
    /// <summary>
    /// One owned artifact as the equipment recommendation weighs it.
    /// </summary>
    public class ArtifactEquipInfo
    {
        public Artifact artifact;

        public ArtifactEquipInfo(Artifact artifact)
        {
            this.artifact = artifact;
        }
    }
}
