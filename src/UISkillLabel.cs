/*
 * On Awake, fades a label in over the first 15% of duration and slides it to (TextLeftMargin,
 * TextMoveY, 0) over the whole duration.
 */
using UnityEngine;
using Holoville.HOTween;


public class UISkillLabel : MonoBehaviour
{
	public float duration;

	public UILabel label;
	public int width;
	public int height;
	public int TextLeftMargin;
	public int TextMoveY;

	
	void Awake()
	{
		if( label == null ) { label = GetComponent<UILabel>(); }
		HOTween.Init( true, true, true );
		SkillLabel();
	}
	
	void SkillLabel()
	{
		if( label == null ) { return; }
		
		label.alpha = 0.0f;
		// No fade-out is chained after this, so the label stays opaque once shown.
		HOTween.To( label, duration*0.15f, new TweenParms().Prop( "alpha", 1 ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
		}) );
		
		HOTween.To( label.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( TextLeftMargin, TextMoveY, 0 ) ).Ease( EaseType.EaseOutCubic ).OnComplete( () => {
		}) );
	}
}
