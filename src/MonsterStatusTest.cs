/*
 * Draws a 400 by 100 IMGUI area with a label and, only when monsterStatus is assigned, two
 * buttons. The buttons pass fixed arrays of status types to the view as its weaknesses or its
 * resistances.
 */
using UnityEngine;

public class MonsterStatusTest : MonoBehaviour {

  [SerializeField]
  App.View.Quest.MonsterStatusView monsterStatus;

  
  /// <summary>
  /// ResFire and ResStone are in this array and also in resistanceTypes, so both buttons send them.
  /// </summary>
  private static BattleServer.Shared.Model.StatusType[] weakTypes = new BattleServer.Shared.Model.StatusType[] {
    BattleServer.Shared.Model.StatusType.ResFire, BattleServer.Shared.Model.StatusType.ResStone
  };

  private static BattleServer.Shared.Model.StatusType[] resistanceTypes = new BattleServer.Shared.Model.StatusType[] {
    BattleServer.Shared.Model.StatusType.ResSleep, BattleServer.Shared.Model.StatusType.ResStone, BattleServer.Shared.Model.StatusType.ResFire,
    BattleServer.Shared.Model.StatusType.ResWater, BattleServer.Shared.Model.StatusType.ResEarth,
  };

  private void OnGUI() {
    GUILayout.BeginArea(new Rect(0, 0, 400, 100));
    GUILayout.BeginHorizontal();
    GUILayout.Label("monsterStatus Test");

    if (monsterStatus != null) {
      if (GUILayout.Button("Setup Weak")) {
        monsterStatus.SetWeakness(weakTypes);
      }
      if (GUILayout.Button("Setup Registances")) {
        monsterStatus.SetResistances(resistanceTypes);
      }
    }


    GUILayout.EndHorizontal();
    GUILayout.EndArea();
  }
}
