/*
 * Asset holding three editable float distances, with defaults of 10, 14 and 22.
 */
using UnityEngine;

public class MonsterPersonalSpace : ScriptableObject
{
    public float DistanceS = 10.0f;
    public float DistanceM = 14.0f;
    public float DistanceL = 22.0f;
}
