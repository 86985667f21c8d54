/*
 * Debug behaviour whose load button opens the assigned dialog with a null request.
 */
using App.Controller;
using App.Controller.Friend;
using App;
using UnityEngine;

public class FriendDialogTest : MonoBehaviour {

	[SerializeField]
	DialogController controller;

	private void OnGUI ()
	{
		if (GUILayout.Button("load")) 
		{
			Load();
		}
	}

	void Load()
	{
		Global.SceneManager.LoadDialog (controller, null, true);
	}
}
