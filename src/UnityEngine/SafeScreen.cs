using UnityEngine;

namespace UnityEngine
{
	/// <summary>
	/// Unityの解像度処理をラップした物をつかいましょう
	/// </summary>
	public class SafeScreen
	{
		/// <summary>
		/// 解像度管理用
		/// </summary>
		public static readonly int width, height;
		/// <summary>
		/// アスぺクト比
		/// </summary>
		public static readonly float aspect;
		/// <summary>
		/// 逆アスペクト比
		/// </summary>
		public static readonly float aspectInverse;

		/// <summary>
		/// 初期化処理
		/// </summary>
		static SafeScreen()
		{
			// 解像度が縦横どちらであっても常にwidth >= heightにならうようにする
			var w = Screen.width;
			var h = Screen.height;
			// Width and height are swapped so width is always the longer side, making aspect at
			// least 1 in either orientation.
			if (w > h)
			{
				width = w;
				height = h;
			}
			else
			{
				width = h;
				height = w;
			}

			// アスペクト比の計算
			aspect = (float)width / (float)height;
			aspectInverse = (float)height / (float)width;
		}

		/// <summary>
		/// 解像度情報をVector2型で返します
		/// </summary>
		public static Vector2 vector2 { get { return new Vector2(width, height); } }
	}
}
