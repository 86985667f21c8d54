/*
 * Runs a looping, auto-scrolling banner carousel. SetFeatures keeps only the features active at
 * server time that have a banner image. It pads that list with wrap copies so it reads [last, real
 * items…, first]. StartBannerAnims fills the scroll view, places it on the first real page, and
 * waits for that page's image before unpausing and sliding the banner in. Update advances one cell
 * every WAIT_TIME seconds unless stopped and lights the indicator for pageIndex. CheckIndex snaps
 * a copy page back to its real twin, which makes the loop seamless.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model.Master;

namespace App.View.Quest
{
	public class MyRoomBanner : ViewBase
	{
		private const float WAIT_TIME = 5.0f;

		[SerializeField]
		private UITexture image;
		[SerializeField]
		private GameObject animationTarget;
		[SerializeField]
		private UITable table;
		[SerializeField]
		private UISprite[] lights;
		[SerializeField]
		private Common.ScrollView scrollView;

		private bool _isStop = false;
		private float time;
		private List<Feature> bannerFeature;
		private int bannerIndex;

		private bool isStarted = false;

		private int startPosition = -175;

		private float _cellWidth = 0;

		private float initX;

		/// <summary>
		/// Last real page index: Count includes the two wrap copies, so n real banners give n - 1.
		/// </summary>
		private float lastIndex {
			get {
				return bannerFeature.Count - 3f;
			}
		}

		private float cellWidth {
			get {
				// Zero means not yet read; the grid's cell width is fetched once and cached.
				if (_cellWidth == 0) {
					_cellWidth = scrollView.GetComponent<UIGrid> ().cellWidth;
				}

				return _cellWidth;
			}
		}

		public bool isStop {
			get{ return _isStop; }
			set {
				_isStop = value;

				// Any running page tween on the scroll parent is killed on both pause and resume;
				// pausing also snaps off a copy page.
				Holoville.HOTween.HOTween.Kill (scrollView.transform.parent);

				if (value) {
					CheckIndex ();
				}
			}
		}

		private void CheckIndex ()
		{
			if (bannerFeature == null) {
				return;
			}

			Vector3 pos = scrollView.transform.parent.localPosition;

			// Snaps the copy pages to their real twins. With 3 banners the list is [C,A,B,C,A] and
			// lastIndex is 2. Taking cellWidth as 100, the end copy A sits at x = -575, so
			// pageIndex = round((-175-100+575)/100) = 3, which wraps to 0, and x becomes -275, the
			// real A.
			if (pageIndex == 0) {
				scrollView.transform.parent.localPosition = new Vector3 (startPosition - cellWidth, pos.y);
			} else if (pageIndex == lastIndex) {
				float _x = cellWidth * (bannerFeature.Count - 2f);
				scrollView.transform.parent.localPosition = new Vector3 (startPosition - _x, pos.y, 0);
			}
		}

		public override void Start ()
		{
			animationTarget.transform.localPosition = new Vector3 (400, 0, 0);
			initX = scrollView.transform.parent.localPosition.x;
			UIScrollView view = scrollView.transform.parent.GetComponent<UIScrollView> ();
			// A drag that comes to rest also runs CheckIndex, so manual scrolling wraps too.
			view.onStoppedMoving = CheckIndex;
			base.Start ();
		}

		public void SetFeatures (Feature[] features)
		{
			DateTime now = App.Service.HttpClient.ServerTimeNow;
			Feature[] arr = Array.FindAll (
				        features, a => a.from <= now && a.to >= now && !string.IsNullOrEmpty (a.bannerImage)
			        );

			bannerFeature = arr.ToList ();

			for (int i = 0; i < lights.Length; ++i) {
				lights [i].gameObject.SetActive (i < bannerFeature.Count);
				lights [i].color = Color.black;
			}

			// The copies are only added when the filtered list has at least one banner.
			if (arr.Length > 0) {
				// The leading copy of the last banner and the trailing copy of the first let
				// scrolling pass either end before CheckIndex jumps back.
				bannerFeature.Insert (
					0,
					arr [arr.Length - 1]
				);

				bannerFeature.Add (
					arr [0]
				);
			}

			isStop = true;
			table.Reposition ();
		}
		
		private void Update ()
		{
			if (bannerFeature == null) {
				return;
			}

			if (isStop) {
				// While paused, the timer stays at zero, so a full WAIT_TIME must elapse after
				// resuming.
				time = 0;
			} else {
				time += Time.deltaTime;
				if (time >= WAIT_TIME) {
					GotoNextPage ();
				}
			}


			if (pageIndex == bannerIndex) {
				return;
			}
			// Lights are refreshed only when the page changes; bannerIndex remembers the last lit
			// page.
			bannerIndex = pageIndex;
			Array.ForEach (
				Array.FindAll (lights, a => a.color == Color.white),
				child
				=> child.color = Color.black
			);
			// With more banners than lights, pages past the last light leave every light off.
			if (bannerIndex >= 0 && bannerIndex < lights.Length) {
				lights [bannerIndex].color = Color.white;
			}
		}

		private void GotoNextPage ()
		{
			time = 0;
			// Each step moves one cell to the left over 0.3 seconds, and CheckIndex runs when the
			// tween completes.
			float posX = scrollView.transform.parent.localPosition.x - cellWidth;
			Holoville.HOTween.HOTween.To (
				scrollView.transform.parent,
				0.3f,
				new Holoville.HOTween.TweenParms ()
				.Prop (
					"localPosition",
					new Vector3 (
						posX, 
						scrollView.transform.parent.localPosition.y,
						0)
				)
				.Ease (Holoville.HOTween.EaseType.EaseOutCirc)
				.OnComplete (CheckIndex)
			);
		}
		
		private int pageIndex {
			get {
				if (bannerFeature == null) {
					return 0;
				}
				// Page 0 is the first real banner, one cell left of startPosition. A result of -1
				// is the leading copy and maps to lastIndex; a result above lastIndex is the
				// trailing copy and maps to 0.
				double page = Mathf.RoundToInt (
					              (startPosition - cellWidth - scrollView.transform.parent.localPosition.x) / cellWidth
				              );

				if (page < 0) {
					page = lastIndex;
				} else if (page > lastIndex) {
					page = 0;
				}

				return (int)page;
			}
		}

		public void StartBannerAnims ()
		{
			if (bannerFeature == null || bannerFeature.Count == 0) {
				return;
			}

			// -1 matches no page, so the next Update always lights the current indicator.
			bannerIndex = -1;

			scrollView.UpdateView (
				bannerFeature,
				false
			);
			// Shifts one cell left past the leading copy so the first real banner is shown.
			scrollView.transform.parent.localPosition = new Vector3
				(
					initX - cellWidth,
					scrollView.transform.parent.localPosition.y,
					0);

			ListViewBase[] childs = scrollView.GetViews ();
			CoroutineWrapper.BeginCoroutine (
				CheckStartBannerAnims (childs [1] as MyRoomBannerChild),
				this
			);
		}

		private IEnumerator CheckStartBannerAnims (MyRoomBannerChild child)
		{
			// Auto-scroll and the slide-in wait for the first real banner's texture to finish
			// loading.
			while (!child.loadOver) {
				yield return 0;
			}

			isStop = false;

			Holoville.HOTween.HOTween.To (
				animationTarget.transform,
				0.3f,
				new Holoville.HOTween.TweenParms ()
				.Prop ("localPosition", new Vector3 (0, 0, 0))
				.Ease (Holoville.HOTween.EaseType.EaseOutCirc)
				);
		}
	}
}
