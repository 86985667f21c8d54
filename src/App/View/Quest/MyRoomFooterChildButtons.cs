/*
 * Animates a pop-out submenu of buttons over a stretching background. Awake records the
 * background's full height and each button's layout position. It then collapses the background to
 * a square, hides everything and parks the buttons at startPosition. OpenOrClose chooses the
 * direction from whether the background is active. Opening activates each part as its tween starts
 * and grows it out with EaseOutBack. Closing shrinks everything back with EaseInBack and
 * deactivates each part when its tween completes.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System;

namespace App.View.Quest
{
	public class MyRoomFooterChildButtons : ViewBase
	{
		private const float SPEED = 0.28f;

		public bool opened {
			get {
				// Open state is the background's active flag, which changes at the start of
				// opening and at the end of closing.
				return background.gameObject.activeSelf;
			}
		}

		public bool tweening {
			get {
				return HOTween.IsTweening (background);
			}
		}
		
		[SerializeField]
		private GameObject[] buttons;
		[SerializeField]
		private UISprite background;

		private int backgroundHeight;
		
		private List<Vector3> buttonPositions = new List<Vector3> ();
		private Vector3 startPosition = new Vector3 (0, -271);

		private void Awake ()
		{
			// Full height is read from the layout before it is collapsed; opening tweens back to
			// this value.
			backgroundHeight = background.height;
			background.height = background.width;
			background.gameObject.SetActive (false);
			
			foreach (GameObject button in buttons) {
				// Positions are stored in button order, and opening tweens buttons[i] to
				// buttonPositions[i].
				buttonPositions.Add (button.transform.localPosition);
				button.transform.localPosition = startPosition;
				button.SetActive (false);
			}
		}
		
		public void OpenOrClose (Action<bool> complete = null)
		{
			Sy.Util.SyAudio.PlaySE ("sys_balloon");

			GameObject button;
			
			if (background.gameObject.activeSelf) {
				HOTween.To (background, SPEED, 
					new TweenParms ()
					.Prop ("height", background.width)
					.Ease (EaseType.EaseInBack)
					.OnComplete (() => {
					background.gameObject.SetActive (false);
					// complete receives false only after closing finishes, but true as soon as
					// opening starts.
					if (complete != null) complete (false);
				}));
				
				for (int i=0;i<buttons.Length;i++) {
					button = buttons [i];
					// Each button is passed as a tween parameter because the captured variable is
					// shared across iterations; reading e.parms makes each callback act on its own
					// button.
					HOTween.To (button.transform, SPEED, 
						new TweenParms ()
						.Prop ("localPosition", startPosition)
						.Ease (EaseType.EaseInBack)
						.OnComplete ((e) => {
						((e.parms [0] as GameObject)).SetActive (false);
					},button)
					);
				}
			} else {
				HOTween.To (background, SPEED, 
					new TweenParms ()
					.Prop ("height", backgroundHeight)
					.Ease (EaseType.EaseOutBack)
					.OnStart (() => {
					background.gameObject.SetActive (true);
					if (complete != null) complete (true);
				}));
				
				for (int i=0;i<buttons.Length;i++) {
					button = buttons [i];
					HOTween.To (button.transform, SPEED, 
						new TweenParms ().
						Prop ("localPosition", buttonPositions [i])
						.Ease (EaseType.EaseOutBack)
						.OnStart ((e) => {
						((e.parms [0] as GameObject)).SetActive (true);
					}, button)
					);
				}
			}
		}
	}
}
