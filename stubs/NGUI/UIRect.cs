// Stand-in for NGUI's UIRect (NGUI is not available here): the base of widgets and panels. Anchors are
// kept as state; nothing is laid out or drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }

	// Corners in world space: bottom-left, top-left, top-right, bottom-right.
	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3 p = transform.position;
			return new Vector3[] { p, p, p, p };
		}
	}

	public void SetAnchor (GameObject go)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
	}

	// Anchors are not followed here, so a frame has nothing to update.
	public void Update () { }

	public void ResetAnchors () { }

	public void UpdateAnchors () { }

	public void ResetAndUpdateAnchors () { }

	protected virtual void OnEnable () { }
}
