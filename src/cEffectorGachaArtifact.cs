using UnityEngine;

/// <summary>
/// Spawned by the draw's camera events: takes the drawn model from the gacha root, places it
/// under itself and plays the model's animation state.
/// </summary>
public class cEffectorGachaArtifact : MonoBehaviour
{
	public void Init( cEffectorAnimationGacha gacha )
	{
		GameObject model = gacha.artifactModel != null ? gacha.artifactModel : gacha.npcModel;
		if( model == null ) { return; }
		model.transform.parent = this.transform;
		model.transform.localPosition = Vector3.zero;
		model.transform.localEulerAngles = Vector3.zero;
		model.SetActive( true );
		Animator animator = model.GetComponentInChildren<Animator>();
		if( animator != null && !string.IsNullOrEmpty( gacha.animatorName ) )
		{
			animator.Play( gacha.animatorName );
		}
	}
}
