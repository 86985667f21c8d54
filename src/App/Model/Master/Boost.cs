/*
 * Holds one boost master record whose snake_case JSON keys map onto fields.
 */
using JsonFx;

namespace App.Model.Master
{
	public class Boost : ModelBase
	{		
		[JsonName( Name = "feature_id" )]
		public int featureId;
		public string	type;
		[JsonName( Name = "artifact_id" )]
		public int artifactId;
		[JsonName( Name = "boost_rate" )]
		public int boostRate;
	}
}
