/*
 * Draws eight stacked IMGUI buttons that show or hide each of four indicator types through the
 * static Indicator API, so every animation can be started and stopped by hand while the scene
 * runs.
 */
using App.View.Common.Animation;

public class IndicatorTest : UnityEngine.MonoBehaviour
{
  void OnGUI()
  {
    if (UnityEngine.GUILayout.Button("Show Transition Animation"))
    {
      // The Transition indicator is shown with localized text and a callback whose only effect is
      // to log "OnClick" at error level.
      Indicator.Show(Indicator.Type.Transition, Localization.Get("Loading"), true, null, new System.Action((() => UnityEngine.Debug.LogError("OnClick"))));
    }
    if (UnityEngine.GUILayout.Button("Hide Transition Animation"))
    {
      Indicator.Hide(Indicator.Type.Transition);
    }
    if (UnityEngine.GUILayout.Button("Show Transmitting Animation"))
    {
      Indicator.Show(Indicator.Type.Transmitting, Localization.Get("Transmitting"), false, null, new System.Action((() => UnityEngine.Debug.LogError("OnClick"))));
    }
    if (UnityEngine.GUILayout.Button("Hide Transmitting Animation"))
    {
      // Unlike the other Hide calls, this one passes an explicit false as a second argument.
      Indicator.Hide(Indicator.Type.Transmitting, false);
    }
    if (UnityEngine.GUILayout.Button("Show TipsTop Animation"))
    {
      // Tips and InitialDataDownload are shown with empty text and no callback.
      Indicator.Show(Indicator.Type.Tips, string.Empty, true, null, null);
    }
    if (UnityEngine.GUILayout.Button("Hide TipsTop Animation"))
    {
      Indicator.Hide(Indicator.Type.Tips);
    }
    if (UnityEngine.GUILayout.Button("Show InitialDataDownload Animation"))
    {
      Indicator.Show(Indicator.Type.InitialDataDownload, string.Empty, true, null, null);
    }
    if (UnityEngine.GUILayout.Button("Hide InitialDataDownload Animation"))
    {
      Indicator.Hide(Indicator.Type.InitialDataDownload);
    }
  }
}
