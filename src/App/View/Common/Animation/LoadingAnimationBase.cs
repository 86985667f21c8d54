/*
 * Default loading animation that shows or hides nothing and calls the complete callback at once;
 * hideDisplay and onClick are not used here.
 */
using UnityEngine;

namespace App.View.Common.Animation
{
	public class LoadingAnimationBase : MonoBehaviour
	{
		public virtual void Show(bool hideDisplay = true, System.Action complete = null, System.Action onClick = null)
		{
			if (complete != null)
			{
				complete();
			}
		}
		public virtual void Hide(bool hideDisplay = true, System.Action complete = null)
		{
			if (complete != null)
			{
				complete();
			}
		}
	}
}
