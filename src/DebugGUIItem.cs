/*
 * Base MonoBehaviour for on-screen debug panels drawn with Unity's immediate-mode GUI. On every
 * OnGUI call it draws an FPS label, which Update refreshes each half second. Unless currentItem is
 * set, it then draws a close button that destroys the GameObject, followed by the subclass's
 * GUIMain. Start seeds the FPS timer and calls the GUIStart hook. The GUIStyle fields are static,
 * so every item shares one set of styles.
 */
using UnityEngine;
using App.Model;

public class DebugGUIItem : MonoBehaviour {

	/// <summary>
	/// These are bit values that are combined in flag and tested with bitwise AND, so each member
	/// needs its own bit.
	/// </summary>
	protected enum FlagType {
		BLACK_CURTAIN	= 1,
		CLOSE_BUTTON	= 2
	}

	public static GUIStyle styleButton = null;
	public static GUIStyle styleBox = null;
	public static GUIStyle styleLabel = null;
	public static GUIStyle styleTextArea = null;
	public static bool isInitialized = false;
	protected const int FONT_SIZE = 24;

	// ------------------------------------------------------------
	// Custom GUIStyle Initialize
	// ------------------------------------------------------------
	private static void InitializeStyle() {
		// The styles are built on the first OnGUI call, where the GUI skin exists. After that,
		// isInitialized stops any later item from rebuilding them.
		if (isInitialized) return;

		styleButton = new GUIStyle("Button");
		styleButton.fontSize = FONT_SIZE;
		styleBox = new GUIStyle("Box");
		styleBox.fontSize = FONT_SIZE;
		styleLabel = new GUIStyle("Label");
		styleLabel.wordWrap = false;
		styleLabel.fontSize = FONT_SIZE;
		styleTextArea = new GUIStyle("TextArea");
		styleTextArea.wordWrap = false;
		styleTextArea.fontSize = FONT_SIZE;

		isInitialized = true;
	}

	//////////////////////////////////////////////////////////////////////
	// serialize field:
	//////////////////////////////////////////////////////////////////////
	[SerializeField]
	protected string _itemName;
	public string itemName {
		get {
			return _itemName;
		}
	}

	protected FlagType flag = FlagType.BLACK_CURTAIN | FlagType.CLOSE_BUTTON;
	private Vector2 closeSize = new Vector2( 120, 88 );
	private float closeOuterSpace = 44f;
	protected string closeText = "close";

	protected GameObject currentItem;

	float updateInterval = 0.5f;
	private float accum = 0f; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	private string fpsString = "00 FPS";

	/// <summary>
	/// This is the panel region to the right of the close-button column. With closeOuterSpace 44
	/// and closeSize.x 120, it starts at x 208 and y 44.
	/// </summary>
	public Rect area {
		get {
			return new Rect(
				closeOuterSpace * 2f + closeSize.x,
				closeOuterSpace,
				SafeScreen.width - closeSize.x,
				SafeScreen.height - closeOuterSpace * 2f
			);
		}
	}

	void OnGUI () {
		InitializeStyle();

		GUI.Label( new Rect( 5, 5, 100, 20 ), fpsString.ToString() );

		// While currentItem is set, only the FPS label is drawn.
		if(currentItem != null) {
			return;
		}

		if((flag & FlagType.CLOSE_BUTTON) != 0) {
			// The button sits 44 in from the left and 132 (88 + 44) above the bottom of the safe
			// area.
			Rect closeRect = new Rect( closeOuterSpace, SafeScreen.height - (closeSize.y + closeOuterSpace), closeSize.x, closeSize.y );
			if(GUI.Button( closeRect, closeText, styleButton )) {
				GameObject.Destroy(this.gameObject);
				// Returning here keeps GUIMain from drawing on an object that is already queued
				// for destruction.
				return;
			}
		}

		GUIMain();
	}

	/////////////////////////////////////////////////////////////////////
	// MonoBehaviour Message:
	/////////////////////////////////////////////////////////////////////

	void Start() {
		timeleft = updateInterval;
		GUIStart();
	}

	void Update() {
		timeleft -= Time.deltaTime;
		// Each frame adds its instantaneous rate scaled by timeScale. At timeScale 1 and deltaTime
		// 0.02, each frame adds 50.
		accum += Time.timeScale / Time.deltaTime;
		++ frames;

		if( timeleft <= 0 ) {
			// display two fractional digits (f2 format)
			float fps = accum / frames;
			string format = string.Format("{0:F2} FPS",fps);
			fpsString = format;


			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}

	public virtual void GUIStart() {
	}

	public virtual void GUIMain() {
	}

	public virtual void GUIChange() {
	}

	
}
