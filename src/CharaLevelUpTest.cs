/*
 * Test behaviour that initializes the app on Start and, on each Battle Start press, clones the
 * charaLevelUp object beside the original and activates the clone.
 */
using App.Controller;
using static App.Global;
using App.Model.Chat;
using App.Util;
using UnityEngine;
using System.Collections;

public class CharaLevelUpTest : MonoBehaviour
{
	[SerializeField]
	GameObject charaLevelUp;

	private IEnumerator Start()
	{
		yield return App.AppInitialize.Initialize();
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200f, 200f, 400f, 400f));

		if (GUILayout.Button("Battle Start"))
		{
			  // Each press adds another clone with the original's parent, rotation, position and
			  // scale; this class never destroys them.
			  GameObject obj = Instantiate(charaLevelUp) as GameObject;
	     	  obj.transform.parent = charaLevelUp.transform.parent;
		      obj.transform.rotation = charaLevelUp.transform.rotation;
		      obj.transform.position = charaLevelUp.transform.position;
		      obj.transform.localScale = charaLevelUp.transform.localScale;
			  obj.SetActive(true);
		}

		GUILayout.EndArea();
	}
}
