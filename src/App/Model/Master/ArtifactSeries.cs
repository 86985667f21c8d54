/*
 * Describes a series as an id, a name, contents and the list of artifact master ids in it, and
 * checks equipment against that list. CanGetSeriesBonus needs every listed id among the supplied
 * equipment, while HasSeriesBonus needs just the one artifact to be listed. Artifacts instead
 * scans the whole artifact cache by series_id.
 */
using BattleServer.Shared.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Model.Master
{
	[Serializable]
	public class ArtifactSeries : ModelBase
	{
		public int id;
		public string name;
		public List<int> contents;
		public List<int> artifacts;

		/// <summary>シリーズ装備ボーナスが成立しているかを返す。</summary>
		/// <param name="arts">装備一覧</param>
		public bool CanGetSeriesBonus( Dictionary<string, App.Model.Artifact.Artifact> arts )
		{
			// A null or empty list never completes a series.
			if( artifacts == null || 0 >= artifacts.Count )
			{
				return false;
			}

			var	artifactModelList	= arts.Values.ToList();
			for( int i = 0; i < artifacts.Count; ++i )
			{
				var	artifactId		= artifacts[i];
				var	artifactModel	= artifactModelList.Find( a => a.artifactMasterId == artifactId );
				if( artifactModel == null )
				{
					return false;
				}
			}	
			return true;
		}

		/// <summary>シリーズ装備ボーナスが成立しているかを返す。</summary>
		/// <param name="artifact">調査する装備</param>
		public bool HasSeriesBonus( App.Model.Artifact.Artifact artifact )
		{
			for( int i = 0, len = this.artifacts.Count; i < len; ++i )
			{
				if( artifact.artifactMasterId == this.artifacts[i] )
				{
					return true;
				}
			}
			return false;
		}

		public Artifact[]		Artifacts
		{
			get
			{
				return 
					MasterCacher<ArtifactCacher, Artifact>.Instance()
						.Where( a => a.series_id == this.id )
						.ToArray();
			}
		}
	}
}
