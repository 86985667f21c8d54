/*
 * Holds the standing spots for two, three and four players plus the enemy and its aim point, found
 * by name among child transforms when not set in the inspector. UpdatePlayerPositions copies the
 * spots for a party size onto the given objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class MayaCamera_Position : MonoBehaviour
{
    [SerializeField]
    private Transform[] playerLocators2;
    [SerializeField]
    private Transform[] playerLocators3;
    [SerializeField]
    private Transform[] playerLocators4;
    [SerializeField]
    private Transform enemyPosition;
    [SerializeField]
    private Transform enemyAimPosition;

    public Transform EnemyPosition
    {
        get { return enemyPosition; }
    }

    public Transform EnemyAimPosition
    {
        get { return enemyAimPosition; }
    }

    private void Awake()
    {
        if (playerLocators2 == null)
        {
            playerLocators2 = GetPlayerPositions(2);
        }

        if (playerLocators3 == null)
        {
            playerLocators3 = GetPlayerPositions(3);
        }

        if (playerLocators4 == null)
        {
            playerLocators4 = GetPlayerPositions(4);
        }

        //enemyposition
        var empty = gameObject.transform.Find("enemy");
        // Every child of enemy whose name contains enemy_Aim becomes the aim point and any other
        // child the enemy position; with several of either kind, the last in child order wins.
        for (int i = 0; i < empty.childCount; i++)
        {
            var child = empty.GetChild(i);
            if (child.name.Contains("enemy_Aim"))
            {
                enemyAimPosition = child;
            }
            else
            {
                enemyPosition = child;
            }
        }
    }

    private Transform[] GetPlayerPositions(int playerCount)
    {
        // Locators for n players are the children of avatar/_n in child order; a missing group
        // gives null.
        var empty = gameObject.transform.Find("avatar/_" + playerCount);
        if (empty == null) return null;

        var list = new List<Transform>();
        for (int i = 0; i < empty.childCount; i++)
        {
            list.Add(empty.GetChild(i));
        }
        return list.ToArray();
    }

    public void UpdatePlayerPositions(GameObject[] objects, int max)
    {
        Transform[] arr;
        switch (max)
        {
            // A party of one uses the two-player locators; any size outside 1 to 4 moves nothing.
            case 1:
                arr = playerLocators2;
                break;
            case 2:
                arr = playerLocators2;
                break;
            case 3:
                arr = playerLocators3;
                break;
            case 4:
                arr = playerLocators4;
                break;
            default:
                return;
        }

        // Stops at the smallest of max, objects and locators, so spare objects or spots are left
        // untouched.
        for (var i = 0; i < max && (i < objects.Length && i < arr.Length); i++)
        {
            objects[i].transform.position = arr[i].position;
            objects[i].transform.rotation = arr[i].rotation;
        }
    }
}
