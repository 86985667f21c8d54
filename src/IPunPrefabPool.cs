using UnityEngine;

/// <summary>
/// Defines the PUN Instantiate and Destroy methods so they can be overridden by a custom implementation.
/// </summary>
public interface IPunPrefabPool
{
    /// <summary>
    /// Both members must be implemented together, so anything this returns can later be released
    /// through Destroy.
    /// </summary>
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    void Destroy(GameObject gameObject);
}
