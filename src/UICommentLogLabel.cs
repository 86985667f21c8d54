/*
 * On Awake, fades a label in, holds it, fades it out, and meanwhile slides it to (TextLeftMargin,
 * TextMoveY, 0), all within duration seconds.
 */
using UnityEngine;
using Holoville.HOTween;



public class UICommentLogLabel : MonoBehaviour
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
		
		CommentLogLabel();
	}
	
	void CommentLogLabel()
	{
		if( label == null ) { return; }
		label.alpha = 0.0f;
		HOTween.To( label, duration*0.15f, new TweenParms().Prop( "alpha", 1 ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			// Tweening alpha from 1 to 1 only waits: with duration 2 the label fades in over 0.3
			// s, stays opaque for 1.2 s, then fades out over 0.5 s.
			HOTween.To( label, duration*0.6f, new TweenParms().Prop( "alpha", 1 ).OnComplete( () => {
				HOTween.To( label, duration*0.25f, new TweenParms().Prop( "alpha", 0 ).Ease( EaseType.EaseInQuad ) );
			}) );
		}) );
		
		HOTween.To( label.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( TextLeftMargin, TextMoveY, 0 ) ).Ease( EaseType.EaseOutCubic ).OnComplete( () => {
		}) );
	}
}
