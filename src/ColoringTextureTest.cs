/*
 * Draws four single-column grids, each picking one of the colour names in selStrings, and a Stain
 * button that calls Stain.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColoringTextureTest : MonoBehaviour {
	[SerializeField]
	private GameObject objPreviewTexture;
	private int selGridColorInt1 = 0;
	private int selGridColorInt2 = 0;
	private int selGridColorInt3 = 0;
	private int selGridColorInt4 = 0;
	private string[] selStrings = new string[] { "None", "Red", "Blue", "Yellow", "Green", "Cyan" };
	private Dictionary<string, Color> colors = new Dictionary<string, Color>() {
		{ "None", Color.white},
		{ "Red", Color.red },
		{ "Blue", Color.blue },
		{ "Yellow", Color.yellow },
		{ "Green", Color.green },
		{ "Cyan", Color.cyan }
	};

	/// <summary>
	/// Builds an opaque colour from the low 24 bits of val read as 0xRRGGBB, each byte scaled by
	/// 1/255; for 0x336699, r, g and b are 51/255, 102/255 and 153/255 (about 0.2, 0.4 and 0.6),
	/// and alpha is always 1.
	/// </summary>
	public static Color ToARGB(uint val)
	{
		var rate = 1f / 255f;
		var color = Color.black;
		color.a	= rate * 0xFF;
		color.r	= rate * (val >> 16 & 0xFF);
		color.g	= rate * (val >> 8 & 0xFF);
		color.b	= rate * (val & 0xFF);
		return color;
	}

	void OnGUI ()
	{
		GUILayout.BeginHorizontal ();
		selGridColorInt1 = GUILayout.SelectionGrid (selGridColorInt1, selStrings, 1);
		selGridColorInt2 = GUILayout.SelectionGrid (selGridColorInt2, selStrings, 1);
		selGridColorInt3 = GUILayout.SelectionGrid (selGridColorInt3, selStrings, 1);
		selGridColorInt4 = GUILayout.SelectionGrid (selGridColorInt4, selStrings, 1);
		GUILayout.EndHorizontal ();
		if(GUILayout.Button("Stain")) {
			Stain();
		}
	}

	void Stain()
	{
	}
}
