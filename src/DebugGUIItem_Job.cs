/*
 * Debug toggle for the soul-test flag. The button flips UserStatusConfig.DebugSoulTest and saves
 * the same value to SyPlayerPrefs under "IsSoulTest"; Start reloads it with a default of false, so
 * the setting survives restarts.
 */
using UnityEngine;
using System.Collections;
using ModelMaster = App.Model.Master;
using App.Service;
using App.Model.Users;
using App.Model.Master;
using Sy;


public class DebugGUIItem_Job : DebugGUIItem
{
	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain()
	{
		GUILayout.BeginArea(area);
		
		if (!UserStatusConfig.DebugSoulTest) {
			if (GUILayout.Button("Enable Soul Test", GUILayout.Width(200), GUILayout.Height(70))) {
				SyPlayerPrefs.SetBool("IsSoulTest", true);
				SyPlayerPrefs.Save();
				UserStatusConfig.DebugSoulTest=true;
			}
		} else {
			if (GUILayout.Button("Disable Soul Test", GUILayout.Width(200), GUILayout.Height(70))) {
				SyPlayerPrefs.SetBool("IsSoulTest", false);
				SyPlayerPrefs.Save();
				UserStatusConfig.DebugSoulTest=false;
			}
		}
		
		GUILayout.EndArea();
	}

	IEnumerator Start()
	{
		// Copies the stored flag into the static config when the component starts.
		UserStatusConfig.DebugSoulTest = SyPlayerPrefs.GetBool("IsSoulTest", false);
		yield return 0;
	}
}
