/*
 * Spawns up to DisplayObject prefabs from InstantateObjectsTimer as children, one at a time. The
 * first appears after StartTimer + DelayTime seconds, and each later one StartTimer seconds after
 * the previous. Children are fanned around the Y axis in mirrored pairs: even indices get a
 * positive angle, odd ones its negative.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;


public class cEffectorAnimationAutoCompose : MonoBehaviour
{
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
			// Integer division gives the pair count. DisplayObject 5 makes (5+1)/2 = 3 pairs, so
			// with the default angles the step is (160-30)/3 ≈ 43.3 degrees. With 2 or fewer
			// objects the step stays 0.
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

		// Index 3 is in pair 1 and is odd, so with a 43.3 step it turns to -(30 + 43.3) = -73.3
		// degrees.
		float angle = startAngle + offsetAngle * (aTimerObjectIndex/2);
		if( aTimerObjectIndex % 2 != 0 ) { angle = -angle; }

		lInstance.transform.Rotate(0,angle, 0);
	}

}
