// Stand-in for NGUI's UIDrawCall (NGUI is not available here): nothing is drawn, so widgets hold none.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public Material dynamicMaterial { get { return null; } }
}
