/*
 * Draws a Combine button that calls Combine when pressed.
 */
using UnityEngine;

public class CombineTextureTest : MonoBehaviour {

	[SerializeField] GameObject objPreviewTexture;

	void OnGUI ()
	{
		if(GUILayout.Button("Combine")) {
			Combine();
		}
	}

	void Combine ()
	{
	}
}
