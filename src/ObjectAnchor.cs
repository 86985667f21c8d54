/*
 * Places this object next to a target NGUI widget every frame, also in the editor. Update measures
 * the target's widget bounds. SetAnchor picks a point on the target's edge or centre and adds
 * relativePosition. SetPivot then shifts that point by the same bounds' extents, according to
 * pivot_position. The z coordinate is kept from this object's own local position, and with runOnce
 * the placement happens once and then stops.
 */
using UnityEngine;

/// <summary>
/// Update also runs in edit mode, so the placement shows while a scene is being laid out.
/// </summary>
[ExecuteInEditMode]
public class ObjectAnchor : MonoBehaviour {

	public Transform target;
	public Vector2 relativePosition;
	/// <summary>
	/// When set, the first frame that has a target places the object, and later frames do nothing.
	/// </summary>
	public bool runOnce;

	public enum ANCHOR_POSITION {top, topLeft, topRight, bottom, bottomLeft, bottomRight, center, left, right};
	public ANCHOR_POSITION anchor_position = ANCHOR_POSITION.center;
	public enum PIVOT {top, topLeft, topRight, bottom, bottomLeft, bottomRight, center, left, right};
	public PIVOT pivot_position = PIVOT.center;

	/// <summary>
	/// Set only after a placement while runOnce is on; nothing in this class clears it.
	/// </summary>
	bool isStop = false; 	

	private Transform mTrans;
	
	/// <summary>
	/// Falls back to this object's transform if it is read before Awake has cached it.
	/// </summary>
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	void Awake(){
		mTrans = transform;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Without a target nothing moves, and runOnce does not trigger.
		if (isStop || target == null) return;

		// The bounds are relative to the target itself, so the extents are half its widget size;
		// SetAnchor adds the target's local position separately.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds (target);
		
		Vector3 pos = new Vector3 (0f, 0f, 0f);

		pos = SetAnchor (pos, bounds);
		// SetPivot offsets the anchor point, so it must run second. Example: target at (100, 50),
		// extents (40, 20), relativePosition (0, 10) and anchor topRight give (140, 80); pivot
		// topRight then gives (180, 60).
		pos = SetPivot (pos, bounds);
		// Replaces the z that SetAnchor produced with this object's current z.
		pos.z = mTrans.localPosition.z;
		
		transform.localPosition = pos;

		if (runOnce) isStop = true;
	}
	
	/// <summary>
	/// Shifts by the target's extents, not by this object's size: top moves the point down, bottom
	/// up, left to the left and right to the right, and center leaves it as it is.
	/// </summary>
	public Vector3 SetPivot(Vector3 pos, Bounds bounds){
		switch (pivot_position) {
			case ObjectAnchor.PIVOT.top: 
				pos.y -= bounds.extents.y;
				break;
			case ObjectAnchor.PIVOT.topLeft: 
				pos.y -= bounds.extents.y;
				pos.x -= bounds.extents.x;
				break;
			case ObjectAnchor.PIVOT.topRight: 
				pos.y -= bounds.extents.y;
				pos.x += bounds.extents.x;
				break;
			case ObjectAnchor.PIVOT.bottom: 
				pos.y += bounds.extents.y;
				break;
			case ObjectAnchor.PIVOT.bottomLeft: 
				pos.y += bounds.extents.y;
				pos.x -= bounds.extents.x;
				break;
			case ObjectAnchor.PIVOT.bottomRight: 
				pos.y += bounds.extents.y;
				pos.x += bounds.extents.x;
				break;
			case ObjectAnchor.PIVOT.center: 
				break;
			case ObjectAnchor.PIVOT.left: 
				pos.x -= bounds.extents.x;
				break;
			case ObjectAnchor.PIVOT.right: 
				pos.x += bounds.extents.x;
				break;
		}
		
		return pos;
	}
	
	/// <summary>
	/// Each case adds relativePosition to the target's local position, then moves to the chosen
	/// edge by the extents: top adds extents.y, left subtracts extents.x, and so on. A value
	/// outside the listed cases returns pos unchanged.
	/// </summary>
	public Vector3 SetAnchor( Vector3 pos, Bounds bounds){
		switch (anchor_position) {
			case ANCHOR_POSITION.top:
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x, 
				                  relativePosition.y + target.transform.localPosition.y + bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.topLeft: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x - bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y + bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.topRight: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x + bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y + bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.bottom: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x, 
				                  relativePosition.y + target.transform.localPosition.y - bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.bottomLeft: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x - bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y - bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.bottomRight: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x + bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y - bounds.extents.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.center: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x, 
				                  relativePosition.y + target.transform.localPosition.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.left: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x - bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y, 
				                  pos.y);
				break;
			case ANCHOR_POSITION.right: 
				pos = new Vector3(relativePosition.x + target.transform.localPosition.x + bounds.extents.x, 
				                  relativePosition.y + target.transform.localPosition.y, 
				                  pos.y);
				break;
		}
		
		return pos;
	}
}
