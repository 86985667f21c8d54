/*
 * Debug panel with two areas side by side. One sets a job icon's level and id from integer fields,
 * and the other adds or removes a buff on the buff icon by id. Both views receive the ids as
 * strings.
 */
using UnityEngine;

public class IconTest : MonoBehaviour 
{
	[SerializeField]
	JobIconView jobIcon;

	[SerializeField]
	BuffIconView buffIcon;

	[SerializeField]
	PlayerTypeIconView playTypeIcon;

	private int jobID;
	private int jobLevel;
	private int buffID;

	private void OnGUI()
	{
		OnJobIcon();
		OnBuffIcon();
	}

	private void OnJobIcon()
	{
		GUILayout.BeginArea(new Rect(200, 200, 200, 200));
		GUILayout.BeginHorizontal();
		GUILayout.Label("Job ID");
		// Job ids are entered with the bounds 1 to 20, and the level below with 0 to 99.
		jobID = DebugGUILayout.IntField(jobID, 1, 20);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Job Level");
		jobLevel = DebugGUILayout.IntField(jobLevel, 0, 99);
		GUILayout.EndHorizontal();

		if(GUILayout.Button("Change"))
		{
			// The level and id are applied only when Change is pressed, not while the fields are
			// being edited.
			jobIcon.Level = jobLevel;
			jobIcon.JobID = jobID.ToString();
		}
		GUILayout.EndArea();
	}

	private void OnBuffIcon()
	{
		GUILayout.BeginArea(new Rect(420, 200, 200, 200));
		GUILayout.BeginHorizontal();
		GUILayout.Label("Buff ID");
		buffID = DebugGUILayout.IntField(buffID, 1, 20);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("AddBuff"))
		{
			// AddBuff and RemoveBuff get the same id text, so a buff can be removed by entering
			// the id it was added with.
			buffIcon.AddBuff(buffID.ToString());
		}
		GUILayout.EndHorizontal();

		if(GUILayout.Button("RemoveBuff"))
		{
			buffIcon.RemoveBuff(buffID.ToString());
		}
		GUILayout.EndArea();
	}

}
