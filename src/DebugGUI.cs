/*
 * Holds text-field helpers for editing numbers in debug GUIs, and a lazily created DebugGUI that
 * persists across scenes. DebugGUI opens or closes the DebugGUIMenu prefab when the d key is
 * pressed or at least three fingers are held still.
 */
using UnityEngine;

public class DebugGUILayout
{
	public static int IntField(int arg, int min = int.MinValue, int max = int.MaxValue)
	{
		// The field always redraws arg, so text is parsed only when the user changed it this
		// frame; input that fails to parse or lies outside [min, max) leaves arg unchanged, and
		// the edit disappears on the next redraw.
		string str = GUILayout.TextField(arg.ToString());
		if(str != arg.ToString()) {
			int val = 0;
			if(int.TryParse(str, out val) && (min <= val &&  val < max)) {
				return val;
			}
		}

		return arg;
	}

	public static float FloatField(float arg)
	{
		string str = GUILayout.TextField(arg.ToString());
		if(str != arg.ToString()) {
			float val = 0;
			if(float.TryParse(str, out val)) {
				return val;
			}
		}

		return arg;
	}
}

public class DebugGUI : MonoBehaviour {

	const int TOUCH_COUNT = 3;
	const int DURATION_SECOND_STATIONARY_TOUCHES = 1;

	const string KEY_DEBUG_MODE = "d";

	const string PATH_DEBUGGUI_MENU_PREFAB = "DebugGUIMenu";
	private static DebugGUI _instance;

	public static DebugGUI Instance
	{
		get
		{
			if(_instance == null) {
				// Created on first access, hidden and kept across scene loads; Instanciate only
				// reads Instance to force this.
				_instance = new GameObject("DebugGUI", typeof(DebugGUI)).GetComponent<DebugGUI>();
				_instance.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(_instance.gameObject);
			}

			return _instance;
		}
	}

	public static void Instanciate()
	{
		var dummy = Instance;
	}

	DebugGUIMenu menu;

	/// <summary>
	/// MaxValue marks that no hold is being timed.
	/// </summary>
	System.DateTime datetimeStarted = System.DateTime.MaxValue;

	void Update()
	{
		if( Input.GetKeyDown(KEY_DEBUG_MODE) || IsStationaryTouches() ) {
			ToggleMenu();
		}
	}

	public void ToggleMenu()
	{
		if(menu != null) {
			Destroy(menu.gameObject);
		} else {
			var menuObj = (GameObject)Instantiate(Resources.Load(PATH_DEBUGGUI_MENU_PREFAB));
			DontDestroyOnLoad(menuObj);
			menu = menuObj.GetComponent<DebugGUIMenu>();
		}
	}

	bool IsStationaryTouches()
	{
		// 指で指している数を得る
		int count = System.Array.FindAll(Input.touches, touch => touch.phase == TouchPhase.Stationary).Length;

		if( count < TOUCH_COUNT ) {
			// 指1つでも離した or 所定の数より少ない場合はfalse
			// タイマーも初期化
			datetimeStarted = System.DateTime.MaxValue;
			return false;
		}

		// 指が所定の数以上であれば
		if( datetimeStarted == System.DateTime.MaxValue ) {
			// 初回の場合なら、時刻を記録して、falseを返す
			datetimeStarted = System.DateTime.Now;
			return false;
		}
		else {
			// 2回目以降なら、経過時間の長さを見る（押され続けてる時間）
			System.TimeSpan ts = System.DateTime.Now - datetimeStarted;
			// 経過時間が一定以上なら、
			if( ts > new System.TimeSpan( 0,0, DURATION_SECOND_STATIONARY_TOUCHES ) ) {
				datetimeStarted = System.DateTime.MaxValue;
				return true;
			}
		}
		// デフォルトはfalse
		return false;
	}
}
