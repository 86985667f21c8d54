/*
 * Makes a resistance view active and sets it up with the fire resistance type.
 */
using App.View.Quest;
using App.Model;
using BattleServer.Shared.Model;
using UnityEngine;

public class ResistanceViewTest : MonoBehaviour {
	[SerializeField]
	private ResistanceView view;
	private BattleServer.Shared.Model.StatusType type = BattleServer.Shared.Model.StatusType.ResFire;
    void OnGUI()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("type");
        // The button is drawn only once a view is assigned, so Setup never runs without a view.
        if (this.view != null && GUILayout.Button("Setup"))
        {
            this.view.gameObject.SetActive(true);
            this.view.Setup(type, true);
        }
        GUILayout.EndHorizontal();
    }
}
