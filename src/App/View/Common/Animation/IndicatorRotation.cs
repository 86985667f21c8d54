/*
 * Spins the object in 45-degree steps every 0.2 seconds while enabled, one full turn every 1.6
 * seconds, because the coroutine starts itself again after each step.
 */
using UnityEngine;
using System.Collections;
using App.Util;

namespace App.View.Common.Animation
{
	public class IndicatorRotation : MonoBehaviour
	{
		private float SPEED = 0.2f;	//回転速度
		private const float ANGEL = 45.0f;	//45度回転させる

		void OnEnable()
		{
			StartCoroutine(Loop());
		}

		IEnumerator Loop()
		{
			yield return new WaitForSeconds(SPEED);	//SPEED秒待つ
			transform.eulerAngles = new Vector3( 0, 0, transform.eulerAngles.z - ANGEL );
			CoroutineWrapper.BeginCoroutine(Loop(), this);	//自分自身を実行する
		}
	}
}
