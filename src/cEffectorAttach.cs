using UnityEngine;

/// <summary>
/// Attaches an effect to another object: setting targetObject puts the effect under it, so the
/// effect moves with its target.
/// </summary>
public class cEffectorAttach : MonoBehaviour
{
    private GameObject target;

    public GameObject targetObject
    {
        get { return target; }
        set
        {
            target = value;
            if (target != null)
                transform.parent = target.transform;
        }
    }
}
