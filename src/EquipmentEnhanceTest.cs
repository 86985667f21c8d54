/*
 * The button starts LoadDialog, which waits for the artifact list request, copies the list into
 * UserArtifactCacher, then opens the enhance dialog with the first artifact's id as "artifactId".
 */
using System.Collections;
using UnityEngine;

using App.Controller;
using App.Controller.Status;
using App.Util;

using BattleServer.Shared.Logic;

public class EquipmentEnhanceTest : PanelController
{
	[SerializeField]
	private EquipmentEnhanceController equipmentEnhanceDialog = null;

	private void OnGUI()
	{
		if( GUI.Button( new Rect( 10, 10, 300, 30 ), "load equipmentEnhanceDialog" ))
		{
			CoroutineWrapper.BeginCoroutine( LoadDialog() );
		}
	}	
	
	public IEnumerator LoadDialog()
	{
		yield return StartCoroutine( App.Global.ArtifactService.RequestList( true ));
		UserArtifactCacher.Instance().UpdateFromDatabaseMasters( App.Global.ArtifactService.artifacts );

		// The list must hold at least one artifact; indexing [0] throws on an empty list.
		ControllerRequest request = ControllerRequest.Create( new object[]{
			"artifactId", App.Global.ArtifactService.artifacts[ 0 ].artifactId
		} );

		App.Global.SceneManager.LoadDialog( equipmentEnhanceDialog, request );
	}
}
