/*
 * Builds one pooled indicator icon per model and, every frame, works out the current page from how
 * far this transform has moved from startX. When the page changes, it tells the controller and
 * updates the icon highlights and the left and right arrows. UpdateView must run before the page
 * maths is meaningful, because it sets pageWidth from the grid cell width.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using App.Controller;
using App.Util;
using App.View.Common.Bind;

namespace App.View.Common
{
	public class UIScrollPageIndexView : ViewBase
	{
		[SerializeField]
		private BindScrollView listView;
		
		[SerializeField]
		private UIGrid grid;
		
		[SerializeField]
		private GameObject arrawLeft;
		
		[SerializeField]
		private GameObject arrawRight;
		
		[SerializeField]
		private GameObject pageIndexObject;

		[SerializeField]
		private string methodName;
		
		private float pageWidth;

		private int pageIndex;

		[SerializeField]
		private List<UIPageIndexIconView> pageIndexs = new List<UIPageIndexIconView>();

		// スクロールビューの原点位置（この位置からスクロールされた量から現在のページ数を計算する）
		[SerializeField]
		private float startX = 230f;

		private void Update()
		{
			SetPageIndex ();
		}

		public void UpdateView (System.Collections.IList models)
		{
			// With zero or one model, the whole indicator row is hidden and the existing icons are
			// kept.
			if ( models == null || models.Count <= 1) {
				pageIndexObject.transform.parent.gameObject.SetActive (false);
				return;
			} else {
				pageIndexObject.transform.parent.gameObject.SetActive (true);
			}

			float size = pageIndexObject.GetComponent<UISprite> ().width*1.0f;
			// Icons are spaced two widths apart. For 3 icons of width 20, the start is -(5)*20*0.5
			// = -50, giving positions -50, -10 and 30.
			float startPosition = -(models.Count*2-1)*size*0.5f;
		
			// DestroyObjects する.
			this.DestroyObjects ();
			for( int i=0 ; i < models.Count ; i++ )
			{
				GameObject pageIndex = GameObjectCacher.Instance.GetObject( pageIndexObject.transform.parent.gameObject, pageIndexObject, true, false );
				pageIndex.SetActive (true);
				pageIndex.transform.localPosition = new Vector3 (startPosition, 0, 0);
				pageIndex.transform.localScale = pageIndexObject.transform.localScale;
				this.pageIndexs.Add( pageIndex.GetComponent<UIPageIndexIconView>() );
				startPosition += size*2.0f;
			}

			this.pageWidth = grid.cellWidth;
		}

		private void SetPageIndex()
		{
			// ページ番号の取得
			int index = (int)((startX-transform.localPosition.x)/pageWidth);
			// For startX 230, pageWidth 400 and x -450, the offset is 680: the index truncates to
			// 1, and because the remainder 280 is over half a page it rounds up to 2.
			float m = (startX-transform.localPosition.x) % pageWidth;

			if (m > pageWidth*0.5)
			{
				// 次ページへを表示する場合
				index++;
			}

			// ページ番号が更新された
			if( this.pageIndex != index && index >=0 && index < pageIndexs.Count)
			{
				// An index outside the icon range is ignored, and the last valid page stays
				// selected.
				this.pageIndex = index;
				// 値が設定されていたら親にメッセージを送る
				ControllerBase controller = GetController();
				if( controller != null && methodName != null && methodName.Length > 0 )
				{
					// The controller receives the new index by name through SendMessage, only when
					// the index changes and methodName is set.
					controller.SendMessage(methodName, pageIndex);
				}
			}

			// IsSelected 更新.
			for( int i=0, max=pageIndexs.Count ; i < max ; i++ )
			{
				UIPageIndexIconView v = pageIndexs[i];
				v.onSelected = (i == pageIndex);
			}

			// 一番左に来たら左矢印は非表示.
			if( this.arrawLeft != null )
			{
				this.arrawLeft.SetActive( this.pageIndex > 0 );
			}
			// 一番右に来たら右矢印は非表示.
			if( this.arrawRight != null )
			{
				this.arrawRight.SetActive( this.pageIndex < pageIndexs.Count-1 );
			}
		}

		private void DestroyObjects()
		{
			foreach( UIPageIndexIconView v in pageIndexs )
			{
				// Icons are handed back to GameObjectCacher instead of being destroyed, so the
				// next UpdateView can reuse them.
				GameObjectCacher.Instance.DisableObject( v.gameObject, this.pageIndexObject );
			}
			pageIndexs.Clear();
		}


	}
}
