/*
 * On Awake, pops a sprite. It snaps to the width and height fields, grows to 1.5 times its
 * original size over 35% of duration, and shrinks back over 30%. Across the full duration it fades
 * from 0.8 alpha to clear and rises to (0, 80, 0).
 */
using UnityEngine;
using Holoville.HOTween;
using BattleServer.Shared.UnityWrap;


public class UIDamageCurePopUp : MonoBehaviour
{
	public float duration;
	
	public UISprite sprite;
	public int width;
	public int height;
	
	private int defaultWidth;
	private int defaultHeight;
	
	void Awake()
	{
		if( sprite == null ) { sprite = GetComponent<UISprite>(); }
		
		if( sprite != null ) {
			DebugWrap.Log( "test" );
			// The size is read before DamageCurePopUp replaces it, because the shrink tweens end
			// on these values.
			defaultWidth = sprite.width;
			defaultHeight = sprite.height;
		}

		HOTween.Init( true, true, true );

		DamageCurePopUp();
	}
	
	void DamageCurePopUp()
	{
		if( sprite == null ) { return; }
		
		sprite.width = width;
		sprite.height = height;
		// The cast truncates the peak: a default width of 33 grows to 49, not 49.5. The matching
		// height tween runs in step with this one.
		HOTween.To( sprite, duration*0.35f, new TweenParms().Prop( "width", (int)(defaultWidth*1.5f) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( sprite, duration*0.3f, new TweenParms().Prop( "width", defaultWidth ).Ease( EaseType.EaseOutExpo ) );
		}) );
		HOTween.To( sprite, duration*0.35f, new TweenParms().Prop( "height", (int)(defaultHeight*1.5f) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( sprite, duration*0.3f, new TweenParms().Prop( "height", defaultHeight ).Ease( EaseType.EaseOutExpo ) );
		}) );

		sprite.alpha = 0.8f;
		HOTween.To( sprite, duration, new TweenParms().Prop( "alpha", 0.0f ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
		}) );

		HOTween.To( sprite.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( 0, 80, 0 ) ).Ease( EaseType.EaseOutQuad ).OnComplete( () => {
		}) );
	}
}
