/*
 * Handles events raised during an effect animation. It spawns child effects from Resources or from
 * a prefab list, restarts its Animator at a given frame to loop, and at the end destroys either
 * itself or rootObject. Spawned children take this object's layer. Chest-wait items inside them
 * are wired back to this object, and gacha artifacts to gacha.
 */
using UnityEngine;
using App.Util;

public class cEffectorAnimationEvents : MonoBehaviour
{
	public GameObject rootObject;

	// 繰り返し回数
	public int LoopExitCount;		// > 1
	[HideInInspector]
	public int LoopCounter;			// = 0

	//	MEMO:
	//	繰り返されるときにPlayメソッドが再計算されてしまう
	//	（現行の方法だとPlayメソッドで演出を再生しなおしている）

	// 繰り返すかどうか
	public bool isLoop = true;

	// ガチャからの子アニメーションへの受け渡し（他で使う時はいらない）
	[SerializeField] cEffectorAnimationGacha gacha;


	public void LoopBreak(){
		isLoop = false;
	}
	
	// 各演出開始時に初期化する
	public void Init(){
		// 子を消滅
		foreach( Transform child in transform ){
			// Destroy is deferred to the end of the frame, so the loop still visits every child.
			Destroy( child.gameObject );
		}
	}

	// EffectorAnimationOff
	private void evDestroy()
	{
		if( rootObject == null )
		{
			Destroy( this.gameObject );
		}
		else
		{
			Destroy( rootObject );
		}
	}

	// 繰り返しFrame作成
	private void evLoop( int aFrame )
	{
		// 終了フラグ
		if( !isLoop ) { return; }

		// The counter grows before the check. With LoopExitCount 3, the animation restarts after
		// the first and second events, and the third ends the looping. A value of 0 or less keeps
		// looping until LoopBreak is called.
		++LoopCounter;
		// 繰り返し回数チェック
		if( LoopExitCount > 0 && LoopCounter >= LoopExitCount ) { return; }
		// エフェクトコントローラー取得
		var component = GetComponent<Animator> ();
		if ( component == null ) {
			return;
		}
		// 指定Frameまで再生
		component.Play ( component.GetCurrentAnimatorStateInfo (0).fullPathHash, 0, ( float ) aFrame / 60.0f / component.GetCurrentAnimatorStateInfo (0).length );
	}

	// Object生成
	private void evInstantate( string aObjectName )
	{
		Object resource = Resources.Load( aObjectName ) as GameObject;
		GameObject obj = GameObject.Instantiate(resource) as GameObject;
		obj.transform.parent = this.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localEulerAngles = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		UnityUtil.ChangeLayersRecursively(obj.transform, gameObject.layer);
	}

	public Object[] InstantateObjects;
	
	private void evInstantateFromList( int aObjectIndex )
	{
		// An index at or past the list length returns before anything is spawned.
		if( aObjectIndex >= InstantateObjects.Length ) { return; }
		GameObject obj = Instantiate(InstantateObjects[aObjectIndex]) as GameObject;
		obj.transform.parent = this.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localEulerAngles = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		UnityUtil.ChangeLayersRecursively(obj.transform, gameObject.layer);

		//	宝箱演出OPEN待ち
		cEffectorItemDestroyJudge[] itemList = obj.GetComponentsInChildren<cEffectorItemDestroyJudge>();
		foreach( cEffectorItemDestroyJudge item in itemList )
		{
			item.Init( this );
		}

		//	ガチャ演出アーティファクト
		if( gacha == null ) return;
		cEffectorGachaArtifact[] artifactList = obj.GetComponentsInChildren<cEffectorGachaArtifact>();
		foreach( cEffectorGachaArtifact artifact in artifactList )
		{
			artifact.Init( gacha );
		}
	}
}
