/*
 * Initializes the app, then lets the user pick a landscape and shows it in the serialized view.
 * OnGUI switches between two states based on selectedLandscapeId: a grid of landscape id buttons
 * while it is null, and a single back button once it is set. Picking an id sends the view a new
 * Landscape whose terrain_id is that landscape's resource file name.
 */
using System.Collections;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model.Master;

public class LandscapeTest : UnityEngine.MonoBehaviour
{
  [UnityEngine.SerializeField]
  App.View.Battle.LandscapeView landscapeView;

  /// <summary>
  /// Holds the resource file name of the chosen landscape, not its id; null means the id grid is
  /// shown.
  /// </summary>
  string selectedLandscapeId;

  IEnumerator Start()
  {
    yield return App.Util.CoroutineWrapper.BeginCoroutine(App.AppInitialize.Setting());
    yield return App.AppInitialize.Initialize();
    yield return StartCoroutine(RefreshMaster());
  }

  IEnumerator RefreshMaster()
  {
    // Only waits one frame.
    yield return 0;
  }

  void OnGUI()
  {
    if (selectedLandscapeId != null)
    {
      OnListTerrainIndex(selectedLandscapeId);
      return;
    }
    OnListLandscapes();
  }

  void OnListLandscapes()
  {
    if (!MasterCacher<LandscapeCacher, Landscape>.Instance().Any<Landscape>())
    {
      return;
    }
    var monsters = MasterCacher<LandscapeCacher, Landscape>.Instance().Select(landscape => landscape.id);
    int cnt = 0;
    UnityEngine.GUILayout.BeginHorizontal();
    UnityEngine.GUILayout.BeginVertical();
    foreach (var m in monsters)
    {
      if (UnityEngine.GUILayout.Button(m.ToString()))
      {
        var landscape = MasterCacher<LandscapeCacher, Landscape>.Instance().FindFromID(m);
        // Setting this switches OnGUI to the back-button state on the next GUI pass.
        selectedLandscapeId = landscape.GetResourceFileName();
        ChangeLandscape(selectedLandscapeId);
      }
      ++cnt;
      // A new column starts after every 15 buttons. For example, 40 landscapes give columns of 15,
      // 15 and 10.
      if (cnt % 15 == 0)
      {
        UnityEngine.GUILayout.EndVertical();
        UnityEngine.GUILayout.BeginVertical();
      }
    }
    UnityEngine.GUILayout.EndVertical();
    UnityEngine.GUILayout.EndHorizontal();
  }

  void OnListTerrainIndex(string landscapeId)
  {
    if (UnityEngine.GUILayout.Button("back"))
    {
      // Clearing the selection brings back the id grid. The landscape already shown stays in the
      // view.
      selectedLandscapeId = null;
    }
  }

  void ChangeLandscape(string keyTerrain)
  {
    Landscape landscape = new Landscape();
    landscape.terrain_id = keyTerrain;
    landscapeView.UpdateWidget(landscape);
  }
}
