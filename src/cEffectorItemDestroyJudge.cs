using UnityEngine;

/// <summary>
/// An item spawned inside a treasure chest effect: it stays until the chest's loop is broken
/// (the chest opens), then removes itself.
/// </summary>
public class cEffectorItemDestroyJudge : MonoBehaviour
{
	private cEffectorAnimationEvents events;

	public void Init( cEffectorAnimationEvents events )
	{
		this.events = events;
	}

	void Update()
	{
		if( events != null && !events.isLoop )
		{
			Destroy( this.gameObject );
		}
	}
}
