using UnityEngine;
using App;
using App.Controller;
using System;
using static App.Global;
using BattleServer.Shared.Model;
using System.Linq;
using App.Model.Master;
using BattleServer.Shared.Logic;
using App.Service;
using BattleClient.Logic;

/// <summary>
/// Shows one button per artifact position. Pressing one publishes, through the dispatcher, the
/// first cached artifact master at that position together with gender 1.
/// </summary>
public class RotateArtifactTest : ControllerBase
{
    void OnGUI()
    {
        foreach(var position in Enum.GetValues(typeof(App.Model.Master.Artifact.Position)))
        {
            var p = (App.Model.Master.Artifact.Position)position;
            if(GUILayout.Button(p.ToString()))
            {
                // FirstOrDefault gives null when no artifact has this position, and that null is
                // published as it is.
                var artifact = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FirstOrDefault(a => a.position == p);
                this.dispatcher.Set("artifact", artifact);
                this.dispatcher.Set("gender", 1);
                this.dispatcher.Notify();
            }
        }
    }
}
