/*
 * Loads artifact assets. A weapon-effect texture is loaded from Resources and cached. For each
 * gender and position, a scriptable object is loaded, and the coroutines instantiate either a
 * model or a texture list from it. Each coroutine waits for the load callback and yields the
 * instance last, or null when the object holds none.
 */
using UnityEngine;
using System.Collections;
using Sy.Util;

namespace App.Util
{
	public class ArtifactResources : SyResources
	{
		//------------------------------
		#region Resources
		//------------------------------
		static Texture2D TextureEffect;
		private	static string PathTextureWeaponEffect = "InBuild/ArtifactEffect/weapon_effect";

		public static Texture2D GetTextureWeaponEffect()
		{
			// A missing asset leaves the cache null, so the load is retried on each call.
			if(TextureEffect == null)
				TextureEffect = Resources.Load<Texture2D>(PathTextureWeaponEffect);
			
			return TextureEffect;
		}
		#endregion

		public static Handle LoadArtifactScriptableObject(Model.Master.Artifact artifact, int gender, Model.Master.Artifact.Position position, System.Action<App.View.Common.AvatarAbstract.ResourcesFileHandle> callback)
		{
			var path = artifact.GetScriptableObjectPath(gender, position.ToString());
			var fileName = artifact.GetScriptableObjectName(gender, position.ToString());
			// Wraps the handle together with the file name taken from master data before passing
			// it on.
			return LoadRequest(path, false, (handle) => {
				callback(new App.View.Common.AvatarAbstract.ResourcesFileHandle(fileName, handle));
			});
		}

		public static IEnumerator LoadArtifactModel(Model.Master.Artifact artifact, int gender, Model.Master.Artifact.Position position)
		{
			GameObject model = null;
			var isLoading = true;
			LoadArtifactScriptableObject(artifact, gender, position, (handle) => {
				var so = handle.Get() as App.View.Common.ArtifactIntegrateObject;
				var mo = so.GetModel(artifact.GetModelFileName(gender, position.ToString()));
				if(mo != null)
				{
					model = GameObject.Instantiate(mo);
				}
				isLoading = false;
			});

			// Waits one frame at a time until the callback has run.
			while(isLoading)
				yield return null;
			
			// Callers read the loaded instance from the enumerator's final Current value.
			yield return model;
		}

		public static IEnumerator LoadArtifactTextureList(Model.Master.Artifact artifact, int gender, Model.Master.Artifact.Position position)
		{
			App.View.Common.ArtifactTextureListObject instance = null;
			var isLoading = true;
			LoadArtifactScriptableObject(artifact, gender, position, (handle) => {
				var so = handle.Get() as App.View.Common.ArtifactIntegrateObject;
				var to = so.GetTextureList();
				if(to != null)
				{
					instance = GameObject.Instantiate(to);
				}
				isLoading = false;
			});
			
			while(isLoading)
				yield return null;
			
			yield return instance;
		}
	}
}
