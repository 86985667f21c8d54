/*
 * Keeps a renderer's sorting layer and order in step with two inspector fields. The property
 * setters push each value to every Renderer on the object, and Awake and OnValidate run them
 * again, so edits also take effect in edit mode.
 */
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class SortingLayer : MonoBehaviour
{

    [SortingLayerAttribute]
    [SerializeField]
    string layerName = "Default";

    [SerializeField]
    int orderInLayer;

    Renderer _renderer;

    public string LayerName
    {
        get { return layerName; }
        set
        {
            layerName = value;
            foreach (var r in GetComponents<Renderer>())
            {
                r.sortingLayerName = layerName;
            }
        }
    }

    public int OrderInLayer
    {
        get { return orderInLayer; }
        set
        {
            orderInLayer = value;
            foreach (var r in GetComponents<Renderer>())
            {
                r.sortingOrder = orderInLayer;
            }
        }
    }

    void Awake()
    {
        LayerName = layerName;
        OrderInLayer = orderInLayer;
    }

    void OnValidate()
    {
        LayerName = layerName;
        OrderInLayer = orderInLayer;
    }

}

/// <summary>
/// Marker attribute with no members of its own.
/// </summary>
class SortingLayerAttribute : PropertyAttribute
{
}
