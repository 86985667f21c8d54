/*
 * Spawns up to DisplayObject prefabs from InstantateObjectsTimer as children on a countdown. The
 * first appears after StartTimer + DelayTime seconds, and each later one StartTimer seconds after
 * the previous. Each child is yawed so that pairs mirror each other: index 0 at +startAngle, index
 * 1 at -startAngle, and so on outward.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;


public class cEffectorAnimationCompose : MonoBehaviour {

	public Object[] InstantateObjectsTimer;
	public int DisplayObject;
	public float DelayTime;
	public float StartTimer;

	private float InsTimer;
	// インスタンスカウント
	private int InstantateObjectsLength;
	
	// 角度合わせ
	public float startAngle = 30;
	public float maxAngle = 160;
	private float offsetAngle;


	// Use this for initialization
	void Start ()
	{
		InstantateObjectsLength = 0;
		InsTimer = StartTimer + DelayTime;

		if( DisplayObject > 2 )
		{
			// The step divides the angle range by the pair count, using integer division. With 4
			// objects, (4+1)/2 = 2 pairs, giving (160-30)/2 = 65 degrees per pair.
			offsetAngle = (maxAngle - startAngle) / ((DisplayObject+1) / 2);
		}

		DebugWrap.Log("InstantateObjectsLength : " + InstantateObjectsLength);
	}
	
	// Update is called once per frame
	void Update ()
	{

		InsTimer -= Time.deltaTime;
		
		// 指定秒数でObject生成
		if( DisplayObject > InstantateObjectsLength && InsTimer <= 0 )
		{
			InsTimer = StartTimer;
			
			evInstantateFromListTimer( InstantateObjectsLength++ );
		}
	}
	
	private void evInstantateFromListTimer( int aTimerObjectIndex )
	{
		if( aTimerObjectIndex >= InstantateObjectsTimer.Length ) { return; }

		GameObject lInstance = Instantiate(InstantateObjectsTimer[aTimerObjectIndex]) as GameObject;
		lInstance.transform.parent = this.transform;
		lInstance.transform.localPosition = Vector3.zero;
		lInstance.transform.localEulerAngles = Vector3.zero;
		lInstance.transform.localScale = Vector3.one;

		// Index 2 starts the second pair: 30 + 65 * 1 = 95 degrees. Index 3 gets the same angle,
		// negated to -95.
		float angle = startAngle + offsetAngle * (aTimerObjectIndex/2);
		if( aTimerObjectIndex % 2 != 0 ) { angle = -angle; }

		lInstance.transform.Rotate(0,angle, 0);
	}

}
