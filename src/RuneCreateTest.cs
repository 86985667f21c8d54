/*
 * Fetches the artifact list, copies it into the user artifact cache, and then opens the rune
 * creation dialog for a random artifact.
 */
using UnityEngine;
using System.Collections;
using App.Controller;
using static App.Global;
using System;
using BattleServer.Shared.Logic;

public class RuneCreateTest : App.Controller.PanelController {

	[SerializeField]
	private App.Controller.Status.RuneCreateController runeCreateDialog;

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 300, 30), "load runeCreateDialog"))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(LoadDialog(), null);
		}
	}
	
	public IEnumerator LoadDialog()
	{
        // The request finishes before the cache update, which reads the fetched array.
        yield return StartCoroutine(App.Global.ArtifactService.RequestList( true ));

        UserArtifactCacher.Instance().UpdateFromDatabaseMasters( App.Global.ArtifactService.artifacts );

        // Random.Range with ints leaves out the upper bound, so with 5 artifacts the index is 0 to
        // 4.
        var request = ControllerRequest.Create("artifactId", ArtifactService.artifacts[UnityEngine.Random.Range(0, ArtifactService.artifacts.Length)].artifactId );
		SceneManager.LoadDialog(runeCreateDialog, request);
	}
}
