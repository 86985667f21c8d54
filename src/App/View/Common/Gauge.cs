/*
 * Sets layering and width for a gauge built from child sprites named Base, Gauge and HighLight.
 * SetDepth stacks them at depth, depth+1 and depth+2, for example 10, 11 and 12, and skips any
 * missing child. SetWidth gives Base and Gauge the same width and moves Gauge to its parent's
 * origin.
 */
using UnityEngine;

namespace App.View.Common
{
	// UDATEや武器破壊で使用する
	public class Gauge : MonoBehaviour
	{
		public int depth = 0;

		public int baseImageWidth = 100;

		private const int MARGIN = 0;

		/// デブス設定
		public void SetDepth(int depth)
		{
			//最下層に置く
			UISprite target = this.GetSprite("Base");
			if( target != null ) target.depth = depth;

			//その上に置く
			target = this.GetSprite("Gauge");
			if( target != null ) target.depth = (depth+1);

			//LEVEL LABELがあることが前提なので、計算しなくて良い
			//+2しているのは矢印やUDATE MESSAGEなどを考慮してのこと
			target = this.GetSprite("HighLight");
			if( target != null ) target.depth = (depth + 2);
		}

		// width width設定
		public void SetWidth(int width)
		{
			baseImageWidth = width;

			// These lookups have no null check like the one in GetSprite, so SetWidth needs both
			// the Base and Gauge children to exist.
			UISprite sprite = this.transform.FindChild("Base").GetComponent<UISprite>();

			sprite.width = baseImageWidth;

			Transform gauge = this.transform.FindChild("Gauge");
			sprite = gauge.GetComponent<UISprite>();
			sprite.width = baseImageWidth;
			gauge.localPosition = new Vector3(0, 0, 0);
		}

		/// 存在チェック付きのSprite取得
		private UISprite GetSprite(string name)
		{
			Transform trans = this.transform.FindChild(name);
			if( trans == null ) return null;

			return trans.GetComponent<UISprite>();
		}
	}
}
