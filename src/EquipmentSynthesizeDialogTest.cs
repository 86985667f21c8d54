/*
 * Debug scene that fetches the player's artifacts, keeps the ring, waist, bracelet and special
 * types, and draws one IMGUI button per artifact that opens the dialog with it. Until a list is
 * loaded only the Load List button appears, and "update" fetches the list again.
 */
using System;
using UnityEngine;
using System.Collections;
using App.Controller;
using App.Model;
using App.Model.Artifact;
using App.Service;
using App.View.Common;
using App;
using BattleServer.Shared.Logic;
using System.Collections.Generic;
using App.Util;

public class EquipmentSynthesizeDialogTest : SceneController
{
    [SerializeField]
    DialogController dialog;

    Artifact[] artifacts;

    void OnGUI()
    {
        // No buttons are drawn while the dialog is open, so a second dialog cannot be opened over
        // it.
        if(dialog.gameObject.activeSelf)
        {
            return;
        }

        if(artifacts == null)
        {
            if(GUILayout.Button("Load List"))
            {
                CoroutineWrapper.BeginCoroutine(LoadList());
            }

            return;
        }

        foreach(Artifact a in artifacts)
        {
            if(GUILayout.Button("Load " + a.Master.GetNameForGender(a.GetGender()) + "(" + a.artifactId + ")"))
            {
                CoroutineWrapper.BeginCoroutine(LoadDialog(a));
            }
        }

        if(GUILayout.Button("update"))
        {
            CoroutineWrapper.BeginCoroutine(LoadList());
        }
    }

    public IEnumerator LoadList()
    {
        yield return StartCoroutine(Global.ArtifactService.RequestList());

        App.Model.Master.Artifact.Type[] types = new App.Model.Master.Artifact.Type[] { App.Model.Master.Artifact.Type.ring, App.Model.Master.Artifact.Type.waist, App.Model.Master.Artifact.Type.bracelet, App.Model.Master.Artifact.Type.special };

        // An artifact is kept only if its master type is found in types; any other type gives an
        // index of -1 and is dropped.
        artifacts = Array.FindAll(Global.ArtifactService.artifacts, a => Array.IndexOf(types, a.Master.type) >= 0);
    }

    public IEnumerator LoadDialog(Artifact artifact)
    {
        ControllerRequest request = ControllerRequest.Create("artifact", artifact);

        // The artifact is passed under the key "artifact". The coroutine ends right after this
        // call and waits for nothing.
        Global.SceneManager.LoadDialog(dialog, request, true);

        yield break;
    }
}
