/*
 * Follows the same flow as the enhance test: it waits for the artifact list request, refreshes
 * UserArtifactCacher, then opens the sell dialog with the first artifact's id, so the list must
 * not be empty.
 */
using System.Collections;
using UnityEngine;

using App.Controller;
using App.Controller.Status;
using App.Util;

using BattleServer.Shared.Logic;

public class EquipmentSellTest : PanelController
{
	[SerializeField]
	private EquipmentSellController equipmentSellDialog = null;

	private void OnGUI()
	{
		if( GUI.Button( new Rect( 10, 10, 300, 30 ), "load equipmentSellDialog" ))
		{
			CoroutineWrapper.BeginCoroutine( LoadDialog() );
		}
	}	
	
	public IEnumerator LoadDialog()
	{
		yield return StartCoroutine( App.Global.ArtifactService.RequestList( true ));
		UserArtifactCacher.Instance().UpdateFromDatabaseMasters( App.Global.ArtifactService.artifacts );

		ControllerRequest request = ControllerRequest.Create( new object[]{
			"artifactId", App.Global.ArtifactService.artifacts[ 0 ].artifactId
		} );

		App.Global.SceneManager.LoadDialog( equipmentSellDialog, request );
	}
}
