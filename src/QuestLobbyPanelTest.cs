using UnityEngine;
using App.Controller.Quest;
using App.Service;
using static App.Global;
using System.Collections;
using BattleServer.Shared.Model;
using BattleClient.Logic;

/// <summary>
/// Buttons join and leave an auto-matched room for stage 101010 through RoomService, and call
/// DepartPreparation(true) on the shared Room instance.
/// </summary>
public class QuestLobbyPanelTest : MonoBehaviour {
    [SerializeField]
    private QuestLobbyPanelController panelController;

    void OnGUI()
    {
        GUILayout.BeginArea( new Rect( 100, 100, 400, 400) );

        if ( GUILayout.Button( "JoinRoom" ) )
        {
            StartCoroutine( this.JoinRoom(101010) );
        }

        if ( GUILayout.Button( "ExitRoom" ) )
        {
            StartCoroutine( this.ExitRoom(101010) );
        }

        if ( GUILayout.Button( "DepartPreparation" ) )
        {
            BattleClient.Logic.Room.Instance.DepartPreparation(true);
        }

        GUILayout.EndArea();
    }


    /// <summary>
    /// Each request makes a new RoomService. The coroutine finishes when the entry request
    /// coroutine does.
    /// </summary>
    private IEnumerator JoinRoom(int stageId)
    {
        var roomService = new RoomService();
        yield return StartCoroutine(roomService.RequestEntryAutoRoom(stageId));
    }

    private IEnumerator ExitRoom(int stageId)
    {
        var roomService = new RoomService();
        // The quit request passes the stage id and 0 as its second argument.
        yield return StartCoroutine(roomService.RequestQuitRoom(stageId, 0));
    }
}
