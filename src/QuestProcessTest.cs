/*
 * Declares an OnGUI handler that draws nothing.
 */
using UnityEngine;

public class QuestProcessTest : MonoBehaviour {
	void OnGUI()
	{
	}
}
