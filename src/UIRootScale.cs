/*
 * On Awake, forces the attached UIRoot to fixed-size scaling and picks its manual height from a
 * 960x640 base. The ratio property then relates the real screen height to that manual height.
 */
using App.Util;
using UnityEngine;

/// <summary>
/// 更新時に解像度に応じて基準サイズを変更してくれるスクリプト
/// </summary>
[ExecuteInEditMode]
public class UIRootScale : MonoBehaviour
{
	/// <summary>
	/// 基準となる横幅
	/// </summary>
	public const int manualWidth = 960;
	/// <summary>
	/// 基準となる縦幅
	/// </summary>
	public const int manualHeight = 640;

	/// <summary>
	/// 自身につけているUIRootコンポーネント
	/// </summary>
	private UIRoot uiRoot_;

	/// <summary>
	/// 初期化処理
	/// </summary>
	private void Awake()
	{
		// 自身につけているUIRootコンポーネントの取得
		this.uiRoot_ = GetComponent<UIRoot>();
		if (this.uiRoot_ == null)
		{
			return;
		}

		// デフォルトの基準解像度
		int height = manualHeight;
		// This is the base aspect of 1.5 divided by the screen aspect, and it exceeds 1 only for
		// screens squarer than 960x640; 1136x640, for example, gives 0.845 and leaves the height
		// at 640.
		float aspectRatio = (float)(SafeScreen.height * manualWidth)
			/ (float)(SafeScreen.width * manualHeight);
		

		// Unity上でのレイアウトをしやすくするために修正する
		if (this.uiRoot_.scalingStyle != UIRoot.Scaling.FixedSize)
		{
			this.uiRoot_.scalingStyle = UIRoot.Scaling.FixedSize;
		}

		// 基準解像度より横幅の比率が狭い場合
		if (aspectRatio > 1)
		{
			// iPhone5とiPhone4Sかそれにアスペクト比が近いものは基準解像度を変える
			if (Mathf.Abs(SafeScreen.aspect - UnityUtil.ASPECT_IPHONE5) <= UnityUtil.ASPECT_TOLERANCE
				|| Mathf.Abs(SafeScreen.aspect - UnityUtil.ASPECT_IPHONE4S) <= UnityUtil.ASPECT_TOLERANCE)
			{
				height = (int)(height * aspectRatio);
			}
		}

		if (this.uiRoot_.manualHeight != height)
		{
			this.uiRoot_.manualHeight = height;
		}
	}

	/// <summary>
	/// 現在の解像度による、基準解像度に対する拡大率
	/// </summary>
	public float ratio
	{
		get
		{
			if (!this.uiRoot_)
			{
				return 1f;
			}
			// A screen 1080 pixels high with a manual height of 640 gives 1.6875; with no UIRoot
			// the result is 1.
			return SafeScreen.height / (float)this.uiRoot_.manualHeight;
		}
	}
}
