/*
 * Loads the skill image into a TextureView once the app is set up, with or without a frame. Clear
 * resets the view and empties the shared resource cache.
 */
using UnityEngine;
using System.Collections;
using App.View.Common;
using Sy.Util;
using App.Util;
using App;

/// <summary>
/// 画像読込テスト。
/// </summary>
public class ImageLoadingTest : MonoBehaviour {

	#region member

	/// <summary>
	/// 大きい画像を読込
	/// </summary>
	[SerializeField]
	TextureView texture;

	/// <summary>
	/// スキル画像
	/// </summary>
	const string PATH = "Skill/oics000001";
	
	/// <summary>
	/// スキル画像名
	/// </summary>
	const string NAME = "oics000001";

	#endregion

	#region function

	/// <summary>
	/// Setting runs to completion before Initialize starts.
	/// </summary>
	IEnumerator Start()
	{
		yield return CoroutineWrapper.BeginCoroutine(AppInitialize.Setting());
		yield return AppInitialize.Initialize();
	}

	void OnGUI()
	{
		if(GUILayout.Button("Loading Image"))
		{	
			texture.SetTexture(PATH, NAME);
		}

		if(GUILayout.Button("Loading Image With Frame"))
		{	
			// Loads the same image as the first button, with the extra true argument asking for
			// the framed version.
			texture.SetTexture(PATH, NAME, true);
		}
		
		if(GUILayout.Button("Clear"))
		{
			// The view is reset first, and then the shared resource cache is cleared.
			texture.SetTexture(string.Empty, string.Empty);
			SySingleton<Sy.Util.SyResources>.Instance. ClearCache ();
		}
	}

	#endregion
}
