using UnityEngine;
using Sy.Util;

public class BackGround : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Closes by destroying the parent object, so this backdrop must sit directly under the popup
	/// it dismisses.
	/// </summary>
	public void OnClick(){
		SyAudio.PlaySE( "se_102_system_button_cancel" );
		Destroy( transform.parent.gameObject );
	}
}
