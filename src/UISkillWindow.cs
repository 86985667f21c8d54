/*
 * On Awake, bounces a sprite window in. Its height snaps to the height field, swells to 1.1 times
 * its original height, then eases back, while the window fades in and dips to y = -10 before
 * returning to its origin.
 */
using UnityEngine;
using Holoville.HOTween;



public class UISkillWindow : MonoBehaviour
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
			defaultHeight = sprite.height;
		}

		HOTween.Init( true, true, true );

		SkillWindowAnime();
	}
	
	void SkillWindowAnime()
	{
		if( sprite == null ) { return; }
		
		sprite.height = height;
		// The swell takes half of duration and the settle a full duration, so the pop lasts 1.5
		// times duration. For example, 0.4 gives 0.2 s up and 0.4 s back.
		HOTween.To( sprite, duration*0.5f, new TweenParms().Prop( "height", (int)(defaultHeight*1.1f) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( sprite, duration, new TweenParms().Prop( "height", defaultHeight ).Ease( EaseType.EaseOutExpo ) );
		}) );
		
		sprite.alpha = 0.0f;
		HOTween.To( sprite, duration, new TweenParms().Prop( "alpha", 1 ).Ease( EaseType.EaseOutCirc ).OnComplete( () => {
		}) );
		
		HOTween.To( sprite.transform, duration*0.5f, new TweenParms().Prop( "localPosition", new Vector3( 0, -10, 0 ) ).Ease( EaseType.EaseInExpo ).OnComplete( () => {
			HOTween.To( sprite.transform, duration, new TweenParms().Prop( "localPosition", new Vector3( 0, 0, 0 ) ).Ease( EaseType.EaseOutExpo ) );
		}) );
	}
}
