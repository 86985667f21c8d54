/*
 * Debug driver that plays the curve animation on a coin copy using the serialized start, end and
 * three control points. When a play finishes, the callback makes a fresh coin so Play can be
 * pressed again.
 */
using UnityEngine;
using App.View.Common;

public class GeneratedCurveAnimationTest : MonoBehaviour {

	[SerializeField]
	GameObject coin;

	[SerializeField]
	Vector3 start;

	[SerializeField]
	Vector3 end;

	[SerializeField]
	Vector3 p0;

	[SerializeField]
	Vector3 p1;

	[SerializeField]
	Vector3 p2;

	[SerializeField]
	GameObject parent;

	[SerializeField]
	GeneratedCurveAnimationManager manager;

	GameObject obj;

	void Start()
	{
		obj = RenewObject();
	}

	void OnGUI()
	{
		OnDisplayButton();
	}

	void OnDisplayButton()
	{
		GUILayout.BeginArea(new Rect(200, 200, 200, 200));
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Play"))
		{
			// The points are passed by ref, so the manager works on the serialized fields
			// themselves.
			manager.Play(obj, ref start, ref end, ref p0, ref p1, ref p2, true, ()=> {
				obj = RenewObject();
			});
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	GameObject RenewObject()
	{
		// Each copy is put under parent and then given a local scale of one.
		GameObject rs = Instantiate (coin) as GameObject;
		rs.transform.parent = parent.transform;
		rs.transform.localScale = Vector3.one;
		return rs;
	}
}
