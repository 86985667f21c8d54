using System.Linq;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using App.Controller;
using App.Util;
using App.View;
using UnityEngine;

/// <summary>
/// Test scene that loads the feature list, fills the feature master cache keyed by id, then opens
/// the serialized dialog.
/// </summary>
public class AdventureMapDialogTest : SceneController {
    [SerializeField]
    DialogController dialog;

    void OnGUI() {
        if (GUILayout.Button("Load")) {
            CoroutineWrapper.BeginCoroutine(App.Global.FeatureService.RequestFeatureList(false), null);
            // The cache is filled right after starting the request, so it holds whatever
            // featureList contains at that moment.
            MasterCacher<FeatureCacher, App.Model.Master.Feature>.Instance().Reset(App.Global.FeatureService.featureList.ToDictionary(f => f.id));
            App.Global.SceneManager.LoadDialog(dialog, null, true);
        }
    }
}
