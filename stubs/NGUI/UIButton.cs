// Stand-in for NGUI's UIButtonColor, UIButton, UIButtonMessage, UIEventTrigger and UIEventListener
// (NGUI is not available here): they answer the press, hover, click and drag events the engine sends
// to their object; colours and sprites change as state, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	protected Color mDefaultColor = Color.white;
	protected bool mInitDone = false;
	protected State mState = State.Normal;
	protected UIWidget mWidget;

	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal && mWidget != null) mWidget.color = value;
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnInit ()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	protected virtual void OnEnable ()
	{
		if (!mInitDone) OnInit();
		SetState(State.Normal, true);
	}

	protected virtual void OnHover (bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress (bool isPressed)
	{
		if (!isEnabled) return;
		if (isPressed) SetState(State.Pressed, false);
		else SetState(UICamera.IsHighlighted(gameObject) ? State.Hover : State.Normal, false);
	}

	protected virtual void OnDragOut ()
	{
		if (isEnabled) SetState(State.Normal, false);
	}

	// The target widget takes the colour of the state.
	public virtual void SetState (State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		if (mWidget == null) return;
		switch (state)
		{
			case State.Hover: mWidget.color = hover; break;
			case State.Pressed: mWidget.color = pressed; break;
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = mDefaultColor; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string defaultSpriteName;

	[SerializeField] string mNormalSprite;

	// Disabled by its collider when it has one, else by the component itself.
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	// The sprite the target shows when the button is idle.
	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value;
			UISprite sp = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
			if (sp != null) sp.spriteName = value;
		}
	}

	public string defaultSprite
	{
		get { return normalSprite; }
		set { normalSprite = value; }
	}

	protected override void OnInit ()
	{
		base.OnInit();
		UISprite sp = tweenTarget.GetComponent<UISprite>();
		if (sp != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sp.spriteName;
	}

	protected virtual void OnClick ()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

// Sends a message to a target when its trigger event reaches this object.
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease,
	}

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void OnPress (bool isPressed)
	{
		if (!enabled) return;
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Send();
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

// Calls its lists when the matching event reaches this object.
public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDragOver = new List<EventDelegate>();

	void OnPress (bool pressed)
	{
		if (pressed) EventDelegate.Execute(onPress);
	}

	void OnClick ()
	{
		EventDelegate.Execute(onClick);
	}

	void OnDragOver (GameObject go)
	{
		EventDelegate.Execute(onDragOver);
	}
}

// Passes the events that reach its object on to delegates set from code.
public class UIEventListener : MonoBehaviour
{
	public delegate void BoolDelegate (GameObject go, bool state);

	public BoolDelegate onPress;

	void OnPress (bool isPressed)
	{
		if (onPress != null) onPress(gameObject, isPressed);
	}

	public static UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
