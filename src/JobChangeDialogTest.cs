/*
 * Draws one IMGUI button that opens the serialized dialog through the scene manager, with no
 * request.
 */
using UnityEngine;
using App;
using App.Controller;

public class JobChangeDialogTest : SceneController
{
  [SerializeField]
  DialogController dialog;

  void OnGUI()
  {
    if (UnityEngine.GUILayout.Button("Load JobChangeDialog"))
    {
      Global.SceneManager.LoadDialog(dialog);
    }
  }
}
