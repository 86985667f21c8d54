/*
 * Exposes an AudioClip array for assignment in the Unity inspector.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SyAudioSEList : MonoBehaviour
{
    public AudioClip[] clipList;
}
