/*
 * On Awake, plays a one-shot pop-in for a sprite window. Its height snaps to the height field,
 * overshoots to 1.3 times its original height, then settles back. Meanwhile it fades in, holds,
 * fades out, and slides to (0, 50, 0).
 */
using UnityEngine;
using Holoville.HOTween;



public class UICommentLogWindow : MonoBehaviour
{
	public float duration;

	public UISprite sprite;
	public int width;
	public int height;
	private int defaultHeight;

	
	void Awake()
	{
		if( sprite == null ) { sprite = GetComponent<UISprite>(); }
		
		if( sprite != null ) {
			// The original height is captured before CommentLogWindow overwrites sprite.height,
			// because the bounce ends on this value.
			defaultHeight = sprite.height;
		}

		HOTween.Init( true, true, true );

		CommentLogWindow();
	}
	
	void CommentLogWindow()
	{
		if( sprite == null ) { return; }
		
		sprite.height = height;
		// The cast truncates the peak: a default height of 45 gives 58, not 58.5.
		HOTween.To( sprite, duration*0.15f, new TweenParms().Prop( "height", (int)(defaultHeight*1.3f) ).Ease( EaseType.EaseOutExpo ).OnComplete( () => {
			HOTween.To( sprite, duration*0.2f, new TweenParms().Prop( "height", defaultHeight ).Ease( EaseType.EaseOutExpo ) );
		}) );

		sprite.alpha = 0.0f;
		HOTween.To( sprite, duration*0.15f, new TweenParms().Prop( "alpha", 1 ).Ease( EaseType.EaseOutCirc ).OnComplete( () => {
			HOTween.To( sprite, duration*0.6f, new TweenParms().Prop( "alpha", 1 ).OnComplete( () => {
				HOTween.To( sprite, duration*0.25f, new TweenParms().Prop( "alpha", 0 ).Ease( EaseType.EaseOutCirc ) );
			}) );
		}) );

		HOTween.To( sprite.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( 0, 50, 0 ) ).Ease( EaseType.EaseOutCubic ).OnComplete( () => {
		}) );
	}
}
