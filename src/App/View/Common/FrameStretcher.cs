using UnityEngine;

namespace App.View.Common
{
	[ExecuteInEditMode]
	public class FrameStretcher : MonoBehaviour {

		/// <summary>
		/// 枠背景のSprite
		/// </summary>
		public UISprite sprite;

		/// <summary>
		/// 枠メンバー
		/// </summary>
		public UIWidget[] widgets;

		/// <summary>
		/// 枠内部のマージン
		/// </summary>
		public float margin;

		/// <summary>
		/// 最低限の高さを設定
		/// </summary>
		public float minScaleY;
		private void Awake()
		{
			if(this.sprite == null){
				this.sprite = this.GetComponent<UISprite>();
			}
		}

		/// <summary>
		/// 枠増加分の高さ
		/// </summary>
		private float marginY{
			get{
				// Margins go above, below and between widgets; for example, three widgets with
				// margin 10 add 40.
				return this.margin * (widgets.Length + 1);
			}
		}
		// Update is called once per frame
		void Update () {
			Resize();


		}

		private void Resize()
		{
			// 大きさ取得
			float scaleY = this.marginY;
			for(int i=0; i<widgets.Length; i++){
				UIWidget widget = widgets[i];

				if(widget == null)continue;

				scaleY += widget.height;
			}

			// The frame never gets shorter than minScaleY.
			scaleY = Mathf.Max(minScaleY,scaleY);

			this.sprite.height = Mathf.RoundToInt(scaleY);

		}
	}
}
