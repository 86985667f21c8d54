using System.Collections;

namespace Sy.Navigation
{
	/// <summary>
	/// Moves to a scene by name and hands it its parameters.
	/// </summary>
	public interface INavigation {

		void loadScene(string scene_name, Hashtable scene_params);
	}

}
