/*
 * Holds a public array of shaders that can be filled in the Inspector.
 */
using UnityEngine;

public class ShadersList:MonoBehaviour {
    public UnityEngine.Shader[] list;
}
