/*
 * On Awake, pops a label. Its size snaps to the width and height fields, grows to 1.5 times its
 * original size over 35% of duration, and shrinks back over 30%. Across the full duration it also
 * fades from opaque to clear and rises to (0, 80, 0).
 */
using UnityEngine;
using Holoville.HOTween;
using BattleServer.Shared.UnityWrap;


public class UIDamageCureLabel : MonoBehaviour
{
	public float duration;

	public UILabel label;
	public int width;
	public int height;

	private int defaultWidth;
	private int defaultHeight;

	
	void Awake()
	{
		if( label == null ) { label = GetComponent<UILabel>(); }
		
		if( label != null ) {
			DebugWrap.Log( "test" );
			// The original size is read before DamageCureLabel overwrites it, because the shrink
			// tweens return to these values.
			defaultWidth = label.width;
			defaultHeight = label.height;
		}

		HOTween.Init( true, true, true );
		
		DamageCureLabel();
	}
	
	void DamageCureLabel()
	{
		
		if( label == null ) { return; }
		
		label.width = width;
		label.height = height;
		// Width and height are separate tweens with the same timing, so they scale together. For
		// example, a default width of 100 peaks at 150, and the size pop ends at 65% of duration.
		HOTween.To( label, duration*0.35f, new TweenParms().Prop( "width", (int)(defaultWidth*1.5f) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( label, duration*0.3f, new TweenParms().Prop( "width", defaultWidth ).Ease( EaseType.EaseOutExpo ) );
		}) );
		HOTween.To( label, duration*0.35f, new TweenParms().Prop( "height", (int)(defaultHeight*1.5f) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( label, duration*0.3f, new TweenParms().Prop( "height", defaultHeight ).Ease( EaseType.EaseOutExpo ) );
		}) );

		label.alpha = 1.0f;
		HOTween.To( label, duration, new TweenParms().Prop( "alpha", 0 ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
		}) );
		
		HOTween.To( label.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( 0, 80, 0 ) ).Ease( EaseType.EaseOutQuad ).OnComplete( () => {
		}) );
	}
}
