using UnityEngine;

[ExecuteInEditMode()]
public class ListPositionOnCenter : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(this.transform);

		// Shifts the object so the centre of its widget bounds sits on the parent's origin, and
		// repeats this every frame, including in the editor.
		if(Mathf.Abs(this.transform.localPosition.x) != bound.center.x){
			Vector3 tmp = this.transform.localPosition;
			tmp.x = bound.center.x * -1;
			this.transform.localPosition = tmp;
		}
    }
}
