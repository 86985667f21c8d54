/*
 * Shows tip pages one at a time while a download indicator runs, fading a mask panel between
 * pages. SetData fills the scroll view, waits for the dispatcher so the pooled children exist,
 * hides them all, then shows the first one. Update adds up frame time and calls GotoNextPage once
 * WAIT_TIME has passed. GotoNextPage fades the mask to opaque, and when that finishes GotoPage
 * swaps the visible child and fades the mask back out. After the last page, once
 * IndicatorAnimation.progress is 1, ToSkip sets IsEnd and destroys the tips resource; the skip
 * button appears at that same progress.
 */
namespace App.Controller.IndicatorDownload {
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Holoville.HOTween;
	using Model.Master;
	using Util;
	using Model;
	using View;
	using View.Common;
	using App.View.Common.Animation;

	public class IndicatorDownloadController : DialogController {
		[SerializeField]
		private UIGrid grid;
		[SerializeField]
		private UIPanel mask;
		[SerializeField]
		private GameObject confirmWindow;
		[SerializeField]
		private GameObject skipButton;
		[SerializeField]
		private float DELAY_TIME = 0.5f;
		[SerializeField]
		private float SPEED = 1.0f;
		[SerializeField]
		private float WAIT_TIME = 7.5f;
		[SerializeField]
		private ScrollView scrollView;
		private ListViewBase[] modelList;
		private int pageIndex;
		private ListViewBase nowChild;
		private float time;
		private bool isEnd;


		void OnEnable() {
			Init();
		}

		private void Init()
		{
			this.isEnd = false;
			skipButton.SetActive(false);
		}

		public bool IsEnd
		{
			get{ return this.isEnd; }
		}

		public void CloseConfirm() {
			confirmWindow.SetActive(false);
		}

		public IEnumerator SetData(List<ModuleTips> tipsList) {
			Init();

			scrollView.UpdateView(tipsList, false, 0);
			// プールの間に合せる
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());

			modelList = grid.GetComponentsInChildren<ListViewBase>();

			foreach( var child in modelList ) {
				child.transform.localScale = Vector3.zero;
				child.transform.localPosition = Vector3.zero;
			}

			pageIndex = 0;
			GotoPage();
		}

		public void ToSkip() {
			this.isEnd = true;
			SySingleton<SyResourcesSlot>.Instance.Tips.Destroy();
		}

		public void GotoPage() {
			if ( nowChild != null ) {
				nowChild.transform.localScale = Vector3.zero;
			}

			nowChild = modelList[pageIndex];
			nowChild.transform.localScale = Vector3.one;
			HOTween.To(mask, SPEED, new TweenParms().Prop("alpha", 0.0f).Ease(EaseType.Linear).Delay(DELAY_TIME));
		}

		public void GotoNextPage() {
			if ( gameObject == null ) {
				return;
			}

			if ( ReferenceEquals(modelList, null) ) {
				return;
			}

			// While a fade is running, a page turn is ignored, so the Update calls made during the
			// fade cannot skip pages.
			if ( HOTween.IsTweening(mask) ) {
				return;
			}

			++ pageIndex;

			// Past the last page nothing more is shown; the controller ends here only if progress
			// has already reached 1.
			if ( modelList.Length <= pageIndex ) {

				if (IndicatorAnimation.progress == 1) {
					this.ToSkip();
				}

				return;
			}

			time = 0;
			HOTween.To(mask, SPEED, new TweenParms().Prop("alpha", 1.0f).Ease(EaseType.Linear).OnComplete(()=>{
				GotoPage();
			}));

		}

		void Update() {
			if ( gameObject == null ) {
				return;
			}

			if ( ReferenceEquals(modelList, null) ) {
				return;
			}

			if (confirmWindow.activeSelf)	{
				return;
			}

			if (IndicatorAnimation.progress == 1 && !this.skipButton.activeSelf) {
				this.skipButton.SetActive(true);
			}

			time += Time.deltaTime;

			if ( WAIT_TIME <= time ) {
				GotoNextPage();
			}
		}

		public override IEnumerator OnUnload() {
			if ( HOTween.IsTweening(mask) ) {
				HOTween.Kill(mask);
			}

			yield return 0;
		}
	}
}
