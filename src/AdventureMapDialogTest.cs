/*
 * Test scene controller that draws one Load button with immediate-mode GUI. Pressing it runs a
 * coroutine that requests the feature list, resets the feature master cache to those features
 * keyed by id, and then opens the serialized dialog.
 */
using System.Collections;
using System.Linq;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using App.Controller;
using App.Util;
using App.View;
using UnityEngine;

public class AdventureMapDialogTest : SceneController {
    [SerializeField]
    DialogController dialog;

    void OnGUI() {
        if (GUILayout.Button("Load")) {
            CoroutineWrapper.BeginCoroutine(LoadRoutine(), null);
        }
    }

    private IEnumerator LoadRoutine() {
        yield return App.Global.FeatureService.RequestFeatureList(false);
        // The cache is filled once the request has finished, so it holds the loaded featureList.
        MasterCacher<FeatureCacher, App.Model.Master.Feature>.Instance().Reset(App.Global.FeatureService.featureList.ToDictionary(f => f.id));
        // Runs only after the cache reset, so the dialog opens with the features already cached.
        App.Global.SceneManager.LoadDialog(dialog, null, true);
    }
}
