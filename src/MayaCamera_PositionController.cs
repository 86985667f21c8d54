/*
 * Keeps a set of named camera position setups and selects one by name; the enemy properties read
 * from the selected setup and return null when none is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class MayaCamera_PositionController : MonoBehaviour
{
    [SerializeField]
    private MayaCamera_Position[] positions = null;

    public MayaCamera_Position currentPosition;

    public Transform EnemyPosition
    {
        get { return currentPosition != null ? currentPosition.EnemyPosition : null; }
    }

    public Transform EnemyAimPosition
    {
        get { return currentPosition != null ? currentPosition.EnemyAimPosition : null; }
    }

    public void AddPosition(MayaCamera_Position position)
    {
        position.transform.parent = transform;
        // The array is rebuilt with the new entry appended; positions must not be null here, since
        // the List constructor rejects null.
        var list = new List<MayaCamera_Position>(positions);
        list.Add(position);
        positions = list.ToArray();
    }

    public MayaCamera_Position FindPotision(string name)
    {
        return Array.Find(positions, a => a.gameObject.name == name);
    }

    public void ChangePosition(string name, GameObject[] objects, int max)
    {
        // Unlike FindPotision, matching here ignores case and takes the first match in array
        // order; a failed lookup leaves currentPosition null.
        currentPosition = Array.Find(positions, a => a.gameObject.name.ToLower() == name.ToLower());

        if (currentPosition == null)
        {
            BattleServer.Shared.UnityWrap.DebugWrap.LogError("Error. Position is not found");
            return;
        }

        currentPosition.UpdatePlayerPositions(objects, max);
    }
}
