/*
 * A two-thumb range slider over integer positions minNumber..maxNumber, drawn across the width of
 * background. Each thumb's value is kept as an integer (resultMinValue/resultMaxValue) and as a
 * fraction of maxNumber that sets the thumb's x position. While a thumb is pressed, Update moves
 * it to the pointer every frame and reports through onDraggingAction (true for the max thumb,
 * false for the min). The plus and minus buttons do the same one step at a time. UpdateSliderValue
 * then pushes the other thumb aside when they meet and pulls values back into range.
 */
using UnityEngine;

public class RangeSliderController : MonoBehaviour {
    #region Serializedフィールド

    [SerializeField]
    private UISprite minThumb;

    [SerializeField]
    private UISprite maxThumb;

    private BoxCollider minThumbCollider;
    private BoxCollider maxThumbCollider;

    [SerializeField]
    private UISprite background;

    [SerializeField]
    private UISprite foreground;
    #endregion

    #region private変数

    private bool draggingMinThumb;
    private bool draggingMaxThumb;

    private bool _enableTouch;
    /// <summary>
    /// Thumb positions as fractions of the background width, 0 to 1.
    /// </summary>
    private float _maxValue = 1.0f;
    private float _minValue;

    private int _resultMaxValue;
    private int _resultMinValue;

    #endregion

    #region public変数

    public int maxNumber = 0;
    public int minNumber = 0;

    #endregion

    #region プロパティ

    /// <summary>
    /// One integer step as a fraction of the track; maxNumber 40 gives 0.025.
    /// </summary>
    public float step {
        get {
            return 1.0f / this.maxNumber;
        }
    }

    /// <summary>
    /// Turning this off hides both thumbs and the fill sprite.
    /// </summary>
    public bool enableTouch {
        set {
            _enableTouch = value;
            minThumb.enabled = value;
            maxThumb.enabled = value;
            foreground.enabled = value;
        }

        get {
            return _enableTouch;
        }
    }

    /// <summary>
    /// Clamps to [minNumber, maxNumber] and places the thumb at width × value / maxNumber; width
    /// 400, maxNumber 40 and value 10 put it at x = 100.
    /// </summary>
    public int resultMaxValue {
        set {
            _resultMaxValue = Mathf.Min(Mathf.Max(value, this.minNumber), this.maxNumber);
            _maxValue = (float)_resultMaxValue / (float)this.maxNumber;
            maxThumb.transform.localPosition = new Vector3(background.width * _maxValue,
                                                           maxThumb.transform.localPosition.y,
                                                           maxThumb.transform.localPosition.z);
        }

        get {
            return _resultMaxValue;
        }
    }

    public int resultMinValue {
        set {
            _resultMinValue = Mathf.Min(Mathf.Max(value, this.minNumber), this.maxNumber);
            _minValue = (float)_resultMinValue / (float)this.maxNumber;
            // With maxNumber 0 and a value of 0 the division is 0/0 = NaN, which is replaced by 0
            // so the thumb position stays finite.
            if(float.IsNaN(_minValue)) _minValue = 0.0f;
            minThumb.transform.localPosition = new Vector3(background.width * _minValue,
                                                           minThumb.transform.localPosition.y,
                                                           minThumb.transform.localPosition.z);

        }

        get {
            return _resultMinValue;
        }
    }
    #endregion

    #region イベント登録
    public System.Action<bool> onDraggingAction;

    /// <summary>
    /// Hooks the press handlers and caches the thumb BoxColliders that OnPress resizes.
    /// </summary>
    private void Awake() {
        var minThumbHandler = UIEventListener.Get(minThumb.gameObject);
        minThumbHandler.onPress += this.OnPressMinThumb;

        var maxThumbHandler = UIEventListener.Get(maxThumb.gameObject);
        maxThumbHandler.onPress += this.OnPressMaxThumb;

        minThumbCollider = minThumb.GetComponent<BoxCollider>();
        maxThumbCollider = maxThumb.GetComponent<BoxCollider>();
    }
    #endregion

    #region イベント
    /// <summary>
    /// Enlarges the thumb's hit area sideways by 300 while held and shrinks it by the same amount
    /// on release, so each press must be paired with a release to restore the size.
    /// </summary>
    protected void OnPressMinThumb(GameObject go, bool isPressed) {
        this.draggingMinThumb = isPressed;

        if (isPressed) {
            minThumbCollider.size += new Vector3(300.0f, 0.0f, 0.0f);
        } else {
            minThumbCollider.size -= new Vector3(300.0f, 0.0f, 0.0f);
        }
    }

    protected void OnPressMaxThumb(GameObject go, bool isPressed) {
        this.draggingMaxThumb = isPressed;

        if (isPressed) {
            maxThumbCollider.size += new Vector3(300.0f, 0.0f, 0.0f);
        } else {
            maxThumbCollider.size -= new Vector3(300.0f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// If both flags are set, only the min thumb is dragged.
    /// </summary>
    private void Update() {
        if (this.draggingMinThumb) {
            this.OnDragMinThumb();
        } else if (this.draggingMaxThumb) {
            this.OnDragMaxThumb();
        }
    }

    /// <summary>
    /// Moves the thumb to the pointer's world x, then the setter snaps it to a whole step: width
    /// 400, maxNumber 99 and local x 210 give floor(0.525 × 99) = 51, which puts the thumb back at
    /// about x 206.1.
    /// </summary>
    protected void OnDragMaxThumb() {
        maxThumb.transform.position = new Vector3(UICamera.lastWorldPosition.x, maxThumb.transform.position.y,
                                                  maxThumb.transform.position.z);
        resultMaxValue = Mathf.FloorToInt((this.maxThumb.transform.localPosition.x / this.background.width) * this.maxNumber);

        //イベントハンドラを呼ぶ
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(true);
        }
    }

    protected void OnDragMinThumb() {
        minThumb.transform.position = new Vector3(UICamera.lastWorldPosition.x, minThumb.transform.position.y,
                                                  minThumb.transform.position.z);
        resultMinValue = Mathf.FloorToInt((this.minThumb.transform.localPosition.x / this.background.width) * this.maxNumber);

        //イベントハンドラを呼ぶ
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(false);
        }
    }

    /// <summary>
    /// The setter clamps, so at maxNumber the increment has no effect; the sync and the callback
    /// still run.
    /// </summary>
    public void LevelPlusOnMaxValue() {
        resultMaxValue++;
        UpdateSliderValue(true);
        //イベントハンドラを呼ぶ
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(true);
        }
    }
    public void LevelMinusOnMaxValue() {
        resultMaxValue--;
        UpdateSliderValue(true);
        //イベントハンドラを呼ぶ
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(true);
        }
    }
    public void LevelPlusOnMinValue() {
        resultMinValue++;
        UpdateSliderValue(false);
        //イベントハンドラを呼ぶ
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(false);
        }
    }
    public void LevelMinusOnMinValue() {
        resultMinValue--;
        UpdateSliderValue(false);
        if (this.onDraggingAction != null) {
            this.onDraggingAction.Invoke(false);
        }
    }

    /// <summary>
    /// Ensures the thumb that did not move gives way to the one that did.
    /// </summary>
    public void UpdateSliderValue(bool updateMax = true) {
        //スライダーの表示を同期する
        if (resultMinValue >= resultMaxValue && !updateMax) {
            this.resultMaxValue = Mathf.Min(resultMinValue + 1, maxNumber);

            this._maxValue = Mathf.Min(this._minValue + step, 1.0f);
        } else if (resultMaxValue < 2) {
            this.resultMaxValue = 2;
            this._maxValue = (float)resultMaxValue / (float)maxNumber;
        } else if (resultMaxValue > maxNumber) {
            this.resultMaxValue = maxNumber;
            this._maxValue = (float)resultMaxValue / (float)maxNumber;
        }

        // The max moved onto or below the min: the min is pulled to max − 1.
        if (resultMinValue >= resultMaxValue && updateMax) {
            this.resultMinValue = resultMaxValue - 1;

            this._minValue = this._maxValue - step;
        } else if (resultMinValue < 1) {
            this.resultMinValue = 1;
            this._maxValue = (float)resultMaxValue / (float)maxNumber;
        } else if (resultMinValue > maxNumber - 1) {
            this.resultMinValue = maxNumber - 1;
            this.resultMaxValue = maxNumber;

            this._minValue = (float)resultMinValue / (float)maxNumber;
            this._maxValue = 1.0f;
        }
    }
    #endregion
}
