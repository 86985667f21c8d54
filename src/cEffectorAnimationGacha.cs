using UnityEngine;

/// <summary>
/// Root of the prize-draw stage: sets the sky and stage textures for the time of day, and starts
/// the camera animation for the drawn rarity. The drawn model (artifactModel or npcModel) is
/// handed to the cEffectorGachaArtifact spawned by the camera events.
/// </summary>
public class cEffectorAnimationGacha : MonoBehaviour
{
	public enum TimeZone
	{
		Day,
		Afternoon,
		Night,
	}

	public enum GachaType
	{
		Normal,
		Charge,
	}

	public GameObject artifactModel;
	public GameObject npcModel;
	public string animatorName;
	public TimeZone timeZone;
	public GachaType gachaType;

	// 課金ガチャの演出
	public cEffectorAnimationEvents payGachaEvents;

	[SerializeField] cEffectorAnimationEvents pluralCameraEvents;
	[SerializeField] cEffectorTextureChangeGachaSky sky;
	[SerializeField] cEffectorTextureChangeGachaBG stage;

	public cEffectorAnimationEvents GetPluralCameraEvents()
	{
		return pluralCameraEvents;
	}

	// 演出開始
	public void Play( int rarity )
	{
		if( sky != null ) { sky.Init( timeZone ); }
		if( stage != null ) { stage.Init( gachaType, timeZone ); }
		if( pluralCameraEvents == null ) { return; }
		pluralCameraEvents.Init();
		pluralCameraEvents.LoopCounter = 0;
		pluralCameraEvents.isLoop = true;
		pluralCameraEvents.gameObject.SetActive( true );
		Animator animator = pluralCameraEvents.GetComponent<Animator>();
		if( animator != null ) { animator.SetInteger( "Rarity", rarity ); }
	}

	// 演出停止
	public void Stop()
	{
		if( pluralCameraEvents != null ) { pluralCameraEvents.LoopBreak(); }
		gameObject.SetActive( false );
	}

	// 生成したエフェクトを消す
	public void ClearEffects()
	{
		if( pluralCameraEvents != null ) { pluralCameraEvents.Init(); }
	}
}
