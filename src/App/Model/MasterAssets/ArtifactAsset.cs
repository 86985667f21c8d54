/*
 * Artifact master asset with six arrays covering artifacts, series, levels, rarities, colorants
 * and anima. ArtifactJson mirrors it field for field, and the Master attribute names that type
 * alongside the path.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    using Artifact = App.Model.Master.Artifact;
    /// <summary>
    /// The alias inside the namespace makes Artifact name the master class rather than the
    /// App.Model.Artifact namespace, which the enclosing App.Model scope would otherwise find
    /// first.
    /// </summary>
    [Master("/master/artifact", typeof(ArtifactJson))]
    class ArtifactAsset : MasterAssetBase
    {
        public Artifact[] artifacts = new Artifact[] { };
        public ArtifactSeries[] artifact_series = new ArtifactSeries[] { };
        public ArtifactLevel[] artifact_levels = new ArtifactLevel[] { };
        public ArtifactRarity[] artifact_rarities = new ArtifactRarity[] { };
        public ArtifactColorants[] artifact_colorants = new ArtifactColorants[] { };
        public ArtifactAnima[] artifact_anima = new ArtifactAnima[] { };
    }

    class ArtifactJson
    {
        public Artifact[] artifacts = new Artifact[] { };
        public ArtifactSeries[] artifact_series = new ArtifactSeries[] { };
        public ArtifactLevel[] artifact_levels = new ArtifactLevel[] { };
        public ArtifactRarity[] artifact_rarities = new ArtifactRarity[] { };
        public ArtifactColorants[] artifact_colorants = new ArtifactColorants[] { };
        public ArtifactAnima[] artifact_anima = new ArtifactAnima[] { };
    }

}
