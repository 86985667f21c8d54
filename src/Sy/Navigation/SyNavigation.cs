/*
 * Loads a scene by name and, when a parameter table is given, hands that table to the shared
 * SySceneRequest instance.
 */
using System.Collections;
using UnityEngine.SceneManagement;

namespace Sy.Navigation
{
	public class SyNavigation : INavigation {
	
		private Hashtable lastSceneParams;
		
		public void loadScene(string scene_name, Hashtable scene_params) {
			SceneManager.LoadScene(scene_name);
			
			if (scene_params != null) {
				SySingleton<SySceneRequest>.GetInstance().SetParams (scene_params);
			}
		}
	}

}
