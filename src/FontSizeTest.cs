/*
 * Debug tool for trying label settings. Text, font size, outline and shadow offsets and an RGB
 * colour are typed into IMGUI fields, and each changed value is applied to every UILabel under
 * this object. Each block compares the field result with its cached value and touches the labels
 * only when the two differ, so unchanged settings are not written every frame.
 */
using UnityEngine;

public class FontSizeTest : MonoBehaviour
{
	const string FONT_PATH = "fonts/Chiaro";

	UILabel[] labels;

	/// <summary>
	/// Starting values for the fields. A label is not changed until its field differs from these.
	/// </summary>
	string text = string.Empty;
	int fontSize = 0;
	Vector2 outLineDistance = Vector2.zero;
	Vector2 shadowDistance = Vector2.zero;
	Color fontColor = Color.white;

	void Awake()
	{
		labels = GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels)
		{
			// Labels grow to fit their text, so size and offset changes show without clipping.
			label.overflowMethod = UILabel.Overflow.ResizeFreely;
		}
	}

	void OnGUI()
	{
		GUILayout.Label("font path: " + FONT_PATH);

		GUILayout.Label("text");
		string text_  = GUILayout.TextField(text);
		if(text_ != text)
		{
			text = text_;
			foreach(UILabel label in labels)
			{
				label.text = text;
			}
		}

		GUILayout.Label("font size:");
		int s = DebugGUILayout.IntField(fontSize, 0, int.MaxValue);
		if(s != fontSize)
		{
			fontSize = s;
			foreach(UILabel label in labels)
			{
				label.fontSize = fontSize;
			}
		}

		GUILayout.Label("outline x:");
		int x = DebugGUILayout.IntField(int.Parse(outLineDistance.x.ToString()), 0, int.MaxValue);
		GUILayout.Label("outline y:");
		int y = DebugGUILayout.IntField(int.Parse(outLineDistance.y.ToString()), 0, int.MaxValue);
		// Both axes are compared as one vector, so changing either x or y updates the labels.
		if(new Vector2(x, y) != outLineDistance)
		{
			outLineDistance = new Vector2(x, y);
			foreach(UILabel label in labels)
			{
				label.outlineDistance = outLineDistance;
			}
		}

		GUILayout.Label("shadow x:");
		int x1 = DebugGUILayout.IntField(int.Parse(shadowDistance.x.ToString()), 0, int.MaxValue);
		GUILayout.Label("shadow y:");
		int y1 = DebugGUILayout.IntField(int.Parse(shadowDistance.y.ToString()), 0, int.MaxValue);
		if(new Vector2(x1, y1) != shadowDistance)
		{
			shadowDistance = new Vector2(x1, y1);
			foreach(UILabel label in labels)
			{
				label.shadowDistance = shadowDistance;
			}
		}

		GUILayout.Label("color r:");
		// Channels are edited as 0 to 255 integers and stored as 0 to 1 floats, so r = 51 is kept
		// as 0.2.
		int r = DebugGUILayout.IntField(int.Parse((fontColor.r * 255).ToString()),0, 255);
		GUILayout.Label("color g:");
		int g = DebugGUILayout.IntField(int.Parse((fontColor.g * 255).ToString()), 0, 255);
		GUILayout.Label("color b:");
		int b = DebugGUILayout.IntField(int.Parse((fontColor.b * 255).ToString()), 0, 255);
		// The constructor used here sets alpha to 1, so the labels always end up fully opaque.
		if(new Color(r / 255f, g / 255f, b / 255f) != fontColor)
		{
			fontColor = new Color(r / 255f, g / 255f, b / 255f);
			foreach(UILabel label in labels)
			{
				label.color = fontColor;
			}
		}
	}
}
