/*
 * Drives an Animator from the inspector to preview motions. Setting go pushes the chosen clip's
 * integer into the "MotionID" parameter for one frame, and can respawn an effect copy. After that,
 * the code watches the current clip on layer 0. When a clip other than idle starts, a coroutine
 * waits for the rest of that clip and then sends MotionID 1, unless go fired again during the
 * wait.
 */
using UnityEngine;
using System.Collections;

public class AnimationTest : MonoBehaviour {
	public enum aClip{
		Attack01,
		Attack02,
		Damage,
		Idle,
		Illness01,
		Illness02,
		In,
		Magic01,
		Special01,
		Special02,
		Magic02,
	}
	/// <summary>
	/// Clip to play the next time go is set; the switch in Update maps it to the integer sent as
	/// MotionID.
	/// </summary>
	public aClip anime;

	/// <summary>
	/// One-shot trigger: Update consumes it in the same frame and sets it back to false.
	/// </summary>
	public bool go;

	Animator animator;

	int id;

	AnimatorClipInfo[] clipInfo;
	AnimatorStateInfo statInfo;

	AnimationClip oldClip;
	AnimationClip nowClip;

	float tempTime;

	public bool fx;
	public GameObject fxObj;

	GameObject fxClone;

	/// <summary>
	/// Seconds since the last trigger, copied out each frame so it can be watched in the inspector.
	/// </summary>
	public float thisTime;

	float deltaTime;
	int stCount;
	void Awake(){
		animator = GetComponent<Animator> ();
		// The template stays hidden, so only the clones made in Update are ever shown.
		fxObj.SetActive (false);
	}

	// Update is called once per frame
	void Update () {
		// Grows every frame and is zeroed on each trigger, so it counts time since the last motion
		// request.
		deltaTime += Time.deltaTime;
		thisTime = deltaTime;
		if (go) {
			deltaTime = 0;
			switch(anime)
			{
			case aClip.Attack01:
				id = 200;
				break;
			case aClip.Attack02:
				id = 201;
				break;
			case aClip.Damage:
				id = 300;
				break;
			case aClip.Idle:
				id = 1;
				break;
			case aClip.Illness01:
				id = 2;
				break;
			case aClip.Illness02:
				id = 3;
				break;
			case aClip.In:
				id = 600;
				break;
			case aClip.Magic01:
				id = 202;
				break;
			case aClip.Special01:
				id = 203;
				break;
			case aClip.Special02:
				id = 205;
				break;
			case aClip.Magic02:
				id = 204;
				break;
			}
			// Cleared before the parameter is set, so one inspector click fires exactly one
			// request.
			go=false;
			animator.SetInteger("MotionID",id);
			// Counts triggers so each LoopIdol coroutine can tell whether a newer motion was
			// requested while it waited.
			stCount++;
			// Clearing oldClip makes the clip check below run again after every trigger, even if
			// the clip is unchanged.
			oldClip = null;

			if(fxClone!=null)
			{
				// Only one effect copy exists at a time; the previous one is removed before a new
				// one is made.
				Destroy(fxClone);
			}
			if(fx)
			{
				fxClone = Instantiate(fxObj)as GameObject;
				fxClone.transform.position = fxObj.transform.position;
				fxClone.transform.rotation = fxObj.transform.rotation;
				fxClone.SetActive(true);
			}
			
		}else{
			// Every frame without a trigger sends 0, so any MotionID value lasts only one frame.
			animator.SetInteger("MotionID",0);
		}
		clipInfo = animator.GetCurrentAnimatorClipInfo(0);

		if (clipInfo.Length != 0) {

			if (clipInfo [0].clip != oldClip) {
				
				oldClip = clipInfo [0].clip;
				statInfo = animator.GetCurrentAnimatorStateInfo (0);

				if (clipInfo [0].clip.name != "idle") {		// idle 以外はループさせたい

					// normalizedTime is captured only when the clip differs from the last one
					// recorded, so the wait is based on how far that clip has already played.
					if (nowClip != clipInfo [0].clip) {
						tempTime = statInfo.normalizedTime;		//  正規化したものからすでにどれくらい進んでいるか取得(10 秒のアニメが 2 秒進んでいた場合 2 / 10 で 0.2 が入る)
					}

					nowClip = clipInfo [0].clip;

					StartCoroutine (LoopIdol ());
				}
			}
		}
	}
	IEnumerator LoopIdol(){
		// If stCount changed during the wait, a newer motion was requested, and this stale
		// coroutine leaves MotionID alone.
		int edCount = stCount;

		// ループを開始するタイミングをまとめる
		// 正規化したものからすでにどれくらい進んでいるか取得していた場合(0.2)
		// 10 秒 * 0.8 = 8秒後にループアニメへ切り替え
		yield return new WaitForSeconds (statInfo.length - statInfo.length * tempTime);

		if (edCount == stCount) {
			animator.SetInteger ("MotionID", 1);
		}
	}
}
