/*
 * The button starts LoadDialog, which refreshes the artifact list and UserArtifactCacher, then
 * opens the evolve dialog for the id typed in the text field, or, when that id is 0, for the first
 * artifact able to evolve.
 */
using System.Collections;
using UnityEngine;

using App.Controller;
using App.Controller.Status;
using App.Util;

using BattleServer.Shared.Logic;

public class EquipmentEvolveTest : PanelController
{
	[SerializeField]
	private EquipmentEvolveController equipmentEvolveDialog = null;

	private int artifactId = 0;

	private void OnGUI()
	{
		if( GUI.Button( new Rect( 10, 20, 300, 30 ), "load equipmentEvolveDialog" ))
		{
			CoroutineWrapper.BeginCoroutine( LoadDialog() );
		}

        GUILayout.BeginHorizontal();
        // Text that is not a number makes TryParse store 0, which switches LoadDialog to the
        // search below.
        int.TryParse( GUILayout.TextField(artifactId.ToString()), out artifactId );
        GUILayout.EndHorizontal();
	}

	public IEnumerator LoadDialog()
	{
		yield return StartCoroutine( App.Global.ArtifactService.RequestList( true ));
		UserArtifactCacher.Instance().UpdateFromDatabaseMasters( App.Global.ArtifactService.artifacts );

		if( artifactId != 0 )
		{
			ControllerRequest request = ControllerRequest.Create( new object[]{
				"artifactId", artifactId
			} );

			App.Global.SceneManager.LoadDialog( equipmentEvolveDialog, request );
		}
		else
		{
			// Picks the first artifact whose master reports an evolve target id above 0; if none
			// does, no dialog opens.
			foreach( var artifact in App.Global.ArtifactService.artifacts )
			{
				if( artifact.Master.GetEvolveArtifactId() > 0 )
				{
					ControllerRequest request = ControllerRequest.Create( new object[]{
						"artifactId", artifact.artifactId
					} );

					App.Global.SceneManager.LoadDialog( equipmentEvolveDialog, request );
					break;
				}
			}
		}
	}
}
