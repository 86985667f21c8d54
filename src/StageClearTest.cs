/*
 * Activates the stage-clear object when the Battle Start button is pressed.
 */
using UnityEngine;

public class StageClearTest : MonoBehaviour {
	[SerializeField]
	private GameObject stageClear;

	void OnGUI()
	{
		GUILayout.BeginArea( new Rect( 200, 200, 400, 400) );
		if ( GUILayout.Button( "Battle Start" ) )
		{
			this.stageClear.SetActive( true );
		}

		GUILayout.EndArea();
	}
}
