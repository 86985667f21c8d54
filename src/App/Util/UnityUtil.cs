/*
 * Static helpers for scene objects, colors, reflection, text and time labels. Most work alone:
 * AddChild relies on ChangeLayersRecursively to give a new instance its parent's layer throughout,
 * and FindAllMeshPaths keys renderers by the paths GetGameObjectPath builds. The countdown helpers
 * read the server clock and localized unit words, and return how many seconds until the label
 * should be refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using JsonFx;
using UnityEngine;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Logic;
using UnityEngine.UI;

namespace App.Util
{
	public static class UnityUtil
	{
		/// <summary>
		/// 発言の最大文字数
		/// </summary>
		public const int TALK_MAX_LENGTH = 20;

		/// <summary>
		/// 表示する発言の最大文字数
		/// </summary>
		public const int TALK_MAX_SHOW_LENGTH = 10;

		/// <summary>
		/// 自動会話で表示する発言の最大文字数
		/// </summary>
		public const int AUTO_TALK_MAX_SHOW_LENGTH = 18;


		/// <summary>
		/// iPhone5のアスペクト比
		/// </summary>
		public const float ASPECT_IPHONE5 = 1.777f;
		/// <summary>
		/// iPhone4Sのアスペクト比
		/// </summary>
		public const float ASPECT_IPHONE4S = 1.5f;

		/// <summary>
		/// アスペクト値の補正値(誤差)
		/// </summary>
		public const float ASPECT_TOLERANCE = 0.01f;

		/// <summary>
		/// 再帰的にレイヤー変更を行う
		/// </summary>
		public static void ChangeLayersRecursively(this Transform transform, int layer)
		{
			// Sets this object first, then descends depth-first through every child, so the whole
			// subtree ends on the same layer.
			transform.gameObject.layer = layer;
			foreach (Transform child in transform)
			{
				ChangeLayersRecursively(child, layer);
			}
		}

		/// <summary>
		/// #97CEF4 のようなカラーコードからColorのインスタンスを生成
		/// </summary>
		public static Color ConvertToColor(string color)
		{
			// Leading and trailing '#' are removed, so "#97CEF4" and "97CEF4" parse alike. Only
			// the first six hex digits are read and alpha is always 1; "97" gives 151, and 151/255
			// ≈ 0.592 for red.
			color = color.Trim('#');
			if (color.Length < 6)
			{
				DebugWrap.LogError("Color Format Error => " + color);
				return Color.gray;
			}

			int r = Convert.ToInt32(color.Substring(0, 2), 16);
			int g = Convert.ToInt32(color.Substring(2, 2), 16);
			int b = Convert.ToInt32(color.Substring(4, 2), 16);
			return new Color(r / 255f, g / 255f, b / 255f);
		}

		/// <summary>
		/// Unityのカラー情報をカラーコードに変換する
		/// </summary>
		public static string ConvertToColorCode(Color color)
		{
			// Each channel is truncated, not rounded: 0.5 * 255 = 127.5 becomes 127, written "7F".
			// The result has no '#' and no alpha.
			var r = ((int)(color.r * 255.0f)).ToString("X2");
			var g = ((int)(color.g * 255.0f)).ToString("X2");
			var b = ((int)(color.b * 255.0f)).ToString("X2");
			return string.Format("{0}{1}{2}", r, g, b);
		}

		/// <summary>
		/// モードにあわせて破棄するメソッドを切り替える
		/// </summary>
		public static void Destroy(UnityEngine.Object obj)
		{
			if (obj == null)
			{
				return;
			}

			// In the editor, and outside play mode, DestroyImmediate is used; with true as its
			// second argument it may also destroy assets. In a player build the deferred Destroy
			// is used.
			if (Application.isPlaying)
			{
				// Playモードの場合
				if (Application.isEditor)
				{
					// エディター上の場合
					UnityEngine.Object.DestroyImmediate(obj, true);
				}
				else
				{
					// 上記以外
					UnityEngine.Object.Destroy(obj);
				}
			}
			else
			{
				// PlayMode以外の場合
				UnityEngine.Object.DestroyImmediate(obj, true);
			}
		}

		/// <summary>
		/// プレハブから自身の子オブジェクトに生成
		/// </summary>
		public static GameObject AddChild(GameObject parent, GameObject prefab)
		{
			if (prefab == null)
			{
				return null;
			}

			var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
			if (go == null)
			{
				return null;
			}

			// ここでなるべく座標やスケールを初期化してあげる
			// プレハブ作成したものの方が座標変更しやすい
			go.SetActive(true);

			// With a null parent the instance stays at the root, active, with the prefab's
			// transform. Otherwise its local position, rotation and scale are reset, so it sits
			// exactly at the parent's origin.
			if (go != null && parent != null)
			{
				Transform t = go.transform;
				t.parent = parent.transform;

				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;

				go.layer = parent.layer;

				// レイヤーも再帰的に修正してあげる
				ChangeLayersRecursively(t, parent.layer);
			}

			return go;
		}

		/// <summary>
		/// 指定の子オブジェクトを再帰的に検索する
		/// </summary>
		public static GameObject FindRecursively(GameObject parent, string name)
		{
			// Search is depth-first with the parent checked before its children, and the first
			// match in child order wins; the parent's own name counts as a match.
			if (parent.name == name)
			{
				return parent;
			}

			foreach (Transform child in parent.transform)
			{
				GameObject result = FindRecursively(child.gameObject, name);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// オブジェクトから名称でフィールド値を取得
		/// public かつ JsonIgnoreAttribute指定されていないフィールドが対象
		/// </summary>
		public static object GetFieldValue(object obj, string name)
		{
			// GetFields with no flags lists public instance and static fields. A field matches on
			// its JSON name or its declared name, and the first match in reflection order is
			// returned. Properties are never searched, and no match returns null, just as a null
			// field value does.
			var fields = obj.GetType().GetFields();
			foreach (FieldInfo info in fields)
			{
				if (!info.IsPublic)
				{
					continue;
				}

				if (JsonIgnoreAttribute.IsJsonIgnore(info))
				{
					continue;
				}

				var jsonName = JsonNameAttribute.GetJsonName(info);
				if (name == jsonName || name == info.Name)
				{
					return info.GetValue(obj);
				}
			}
			return null;
		}

		/// <summary>
		/// プレハブ上のシェーダーをすべて修正する
		/// </summary>
		public static void ReloadShadersInEditor(GameObject obj)
		{
		}

		/// <summary>
		/// 指定のオブジェクトのパス取得
		/// </summary>
		public static string GetGameObjectPath(GameObject obj)
		{
			// The path is built from the leaf upward. Root > Panel > Button gives
			// "Root/Panel/Button", while an object with no parent gives "/Button" with a leading
			// slash.
			string path = "/" + obj.name;
			while (obj.transform.parent != null)
			{
				obj = obj.transform.parent.gameObject;
				path = obj.name + path;
				if (obj.transform.parent != null)
				{
					path = "/" + path;
				}
				else
				{
					break;
				}
			}
			return path;
		}

		/// <summary>
		/// 単一メッシュ以外のオブジェクトを全て取得するので注意
		/// </summary>
		public static Dictionary<string, GameObject> FindAllMeshPaths(GameObject[] instances)
		{
			Dictionary<string, GameObject> map =
				new Dictionary<string, GameObject>();

			foreach (var instance in instances)
			{
				var meshes = instance.GetComponentsInChildren<MeshRenderer>();

				// Paths must be unique: a duplicate path within one instance makes ToDictionary
				// throw, and one shared across instances makes map.Add throw.
				var paths = meshes.ToDictionary(
				  a => GetGameObjectPath(a.gameObject),
				  a => a.gameObject);

				foreach (var pair in paths)
				{
					map.Add(pair.Key, pair.Value);
				}
			}

			return map;
		}

		/// <summary>
		/// Replaces each run of full-width digits with ASCII digits, taking each digit's index in
		/// the table string as its value; "Lv１２" becomes "Lv12", and other characters stay as they
		/// are.
		/// </summary>
		public static string NumberToLower(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}
			// 置換する文字のカウント用
			string regex = "０１２３４５６７８９";
			// 正規化オブジェクト
			Regex r = new Regex(string.Format("[{0}]+", regex));
			// 置換処理
			str = r.Replace(str, new MatchEvaluator(delegate(Match m)
				{
					string regexRepStr = string.Empty;
					foreach (char s in m.Value.ToCharArray())
					{
						// 数値に変換
						regexRepStr += regex.IndexOf(s);
					}
					return regexRepStr;
				}));
			return str;
		}

		/// <summary>
		/// ビルド時にコンパイルされてしまうクラスを無効にされないようにする
		/// </summary>
		public static void CompilerHint()
		{
			var flare = UnityEngine.Object.FindObjectOfType<LensFlare>();
			flare.brightness = 1;
			flare.fadeSpeed = 1;

			var disposeHint = UnityEngine.Object.FindObjectOfType<Flare>();
			disposeHint.name = "flare";
		}

		/// <summary>
		/// Returns true only when the ticks exactly equal the fixed sentinel built here; any other
		/// time of day on the same day returns false.
		/// </summary>
		public static bool IsEverlasting(DateTime checkValue)
		{
			var everValue = new DateTime(2100, 12, 31, 0, 0, 0);
			if (checkValue.Equals(everValue))
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Uses the local clock, and a future access date counts as zero. From 24 hours it shows
		/// whole days, from 60 minutes whole hours, otherwise whole minutes; 90 minutes shows the
		/// hour label with 1, and 25 hours shows the day label with 1.
		/// </summary>
		public static string GetLastLoginLabel(DateTime lastAccessDate)
		{
			TimeSpan lastLogin = DateTime.Now - lastAccessDate;
			if (lastLogin < TimeSpan.Zero)
				lastLogin = TimeSpan.Zero;
			int hour = (int)lastLogin.TotalHours;
			int min = (int)lastLogin.TotalMinutes;
			if (hour >= 24)
			{
				int day = (int)lastLogin.TotalDays;
				return string.Format(Localization.Get("LastLoginTimeDay"), day);
			}
			else if (min >= 60)
			{
				return string.Format(Localization.Get("LastLoginTimeHour"), hour);
			}
			else
			{
				return string.Format(Localization.Get("LastLoginTimeMinute"), min);
			}
		}

		/// <summary>
		/// 終了時刻からの残り時間を表示する
		/// </summary>
		///<param name="label">表示テキスト</param>
		///<param name="endTime">クエスト終了時刻</param>
		///<returns>更新間隔</returns>
		public static float RunningTime(this UILabel label, DateTime endTime)
		{
			TimeSpan end = endTime - App.Service.HttpClient.ServerTimeNow;
			// Above 60 minutes it shows floored total hours plus the minutes component and asks
			// for a refresh in 60 seconds; 2h 5m 30s shows 2 hours 5 minutes.
			if (end.TotalMinutes > 60.0f)
			{
				label.text = string.Format(
						"{0}{1} {2}{3}",
						Math.Floor(end.TotalHours).ToString(),
						Localization.Get("Hour"),
						end.Minutes.ToString(),
						Localization.Get("Minute"));
				return 60f;
			}
			else if (end.TotalMinutes >= 1.0f)
			{
				label.text = string.Format(
						"{0}{1} {2}{3}",
						end.Minutes.ToString(),
						Localization.Get("Minute"),
						end.Seconds.ToString(),
						Localization.Get("Second"));
				return 1f;
			}
			else
			{
				label.text = string.Format(
						"{0}{1}",
						end.Seconds.ToString(),
						Localization.Get("Second"));
				return 1f;
			}
		}

		/// <summary>
		/// 終了時刻からの残り時間を表示する
		/// </summary>
		///<param name="label">表示テキスト</param>
		///<param name="endTime">クエスト終了時刻</param>
		///<returns>更新間隔</returns>
		public static float RunningTime(Text label, DateTime endTime, string localization_text)
		{
			// Uses the same ranges as the UILabel overload, but inserts the time text into the
			// localized format named by localization_text. The refresh stays at 1 second except in
			// the hour branch, where it is 60.
			TimeSpan end = endTime - App.Service.HttpClient.ServerTimeNow;
			string strTime = string.Empty;
			float updateSec = 1f;

			if (end.TotalMinutes > 60.0f)
			{
				strTime = string.Format(
						"{0}{1} {2}{3}",
						Math.Floor(end.TotalHours).ToString(),
						Localization.Get("Hour"),
						end.Minutes.ToString(),
						Localization.Get("Minute"));
				updateSec = 60f;
			}
			else if (end.TotalMinutes >= 1.0f)
			{
				strTime = string.Format(
						"{0}{1} {2}{3}",
						end.Minutes.ToString(),
						Localization.Get("Minute"),
						end.Seconds.ToString(),
						Localization.Get("Second"));
			}
			else
			{
				strTime = string.Format(
						"{0}{1}",
						end.Seconds.ToString(),
						Localization.Get("Second"));
			}

			label.text = string.Format(Localization.Get(localization_text), strTime);
			return updateSec;
		}

		/// <summary>
		/// ハイFPSモードを変更する
		/// </summary>
		/// <param name="highFpsMode">true:高FPSモード、false:通常モード</param>
		public static void ChangeHighFpsMode(bool highFpsMode)
		{
			// 高FPS時（オムニバス消化時、暗転中）は負荷を下げるため影を切る
			if (Application.platform == RuntimePlatform.Android)
			{
				// On Android the quality level index is 1 in high-FPS mode and 0 otherwise; other
				// platforms keep their level.
				QualitySettings.SetQualityLevel(highFpsMode ? 1 : 0);
			}

			// FPS指定
			int fpsValue = highFpsMode ? 30 :
				SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>
				.Instance().Config.targetFrameRate;

			// High-FPS mode fixes the rate at 30, while normal mode uses targetFrameRate from the
			// client config master.
			Application.targetFrameRate = fpsValue;
		}

		/// <summary>
		/// 指定ゲームオブジェクトの子オブジェクトをすべて削除する
		/// ※deactivateモードで子オブジェクトを消した直後はまだ子オブジェクトが存在する状態になる場合があるので
		///		念のため子オブジェクトの参照を外すようにしました
		/// </summary>
		/// <param name="go">清掃したいゲームオブジェクト</param>
		public static void ClearChild(this GameObject go)
		{
			Transform t = go.transform;

			// Destroy is deferred until the end of the frame, so childCount and the indexes stay
			// stable during this loop. DetachChildren then unparents the children at once, so
			// callers see zero children straight away.
			for (int i = 0; i < t.childCount; i++)
			{
				UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
			}

			t.DetachChildren();
		}

		/// <summary>
		/// システムの設定画面を開きます。
		/// </summary>
		public static void OpenSystemAppSettings()
		{
			// Goes through Unity's Java bridge, so it works only on an Android player. It builds
			// an intent for this app's details settings page, using the bundle identifier as the
			// package, and starts it from the current Unity activity.
			AndroidJavaClass settingsClass = new AndroidJavaClass("android.provider.Settings");
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaObject intentObject = new AndroidJavaObject(
				"android.content.Intent", new object[0]);

			intentObject.Call<AndroidJavaObject>("setAction", settingsClass.GetStatic<string>("ACTION_APPLICATION_DETAILS_SETTINGS"));
			intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic<AndroidJavaObject>("parse", "package:" + Application.bundleIdentifier));
			currentActivity.Call("startActivity", intentObject);
		}

	}
}
