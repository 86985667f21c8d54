using System.Collections;
using UnityEngine;

namespace Sy.Navigation
{
	/// <summary>
	/// Holds the parameters given for the scene being loaded.
	/// </summary>
	public class SySceneRequest : SySingleton<SySceneRequest> {

		private Hashtable sceneParams;

		public void SetParams(Hashtable scene_params) {
			sceneParams = scene_params;
		}
	}

}
