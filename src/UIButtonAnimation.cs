/*
 * An NGUI button that scales instead of tinting, and sends a message when a press is released over
 * the same object. OnPress tweens the target to the pressed, hover or resting scale. A release
 * that is not part of a drag also plays a sound and calls DispatchEvent. DispatchEvent sends the
 * message either to the ButtonBase controller or to target. SetState is empty, so the base colour
 * transitions do nothing.
 */
using UnityEngine;
using App.Controller;
using App.View.Common.Button;
using Sy.Util;

/// <summary>
/// Attaching this script to a button makes it perform a simple scale animation on hover, press, and select.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Animation")]
[RequireComponent(typeof(ButtonBase))]
public class UIButtonAnimation : UIButton
{
#region Fields
	public Transform tweenTargetTransform;
	
	[SerializeField]
	private string audioName = "sys_shorttap";

	/// <summary>
	/// Scale applied to the button on hover.
	/// </summary>

	private Vector3 hoverScale = new Vector3(1f, 1.0f, 1.0f);
	

	/// <summary>
	/// Scale applied to the button on press.
	/// </summary>

	public Vector3 pressedScale = new Vector3(0.9f, 0.9f, 0.9f);
	

	public GameObject target;
	public bool sendEventToController = false;
	public string functionName;
	public string argument;
	public bool sendGameobject;
	[System.NonSerialized]
	public bool isAnimationOverideOnStart = true;
	
	private bool isDragging;
	
	public bool isOnce;

	private Vector3 mScale;
	private bool mStarted;
#endregion

#region Unity Got
	protected virtual void Start()
	{
		if( this.isAnimationOverideOnStart )
		{
			// ボタンの最初の大きさ.
			this.hover = Color.white;
			this.pressed = Color.white;
		}
		if (!mStarted)
		{
			mStarted = true;
			if ( this.tweenTargetTransform == null ) this.tweenTargetTransform = transform;
            // mScale is the resting scale that every tween returns to; it is captured only once,
            // the first time Start runs.
            mScale = this.tweenTargetTransform.localScale;
		}
	}

	protected override void OnInit ()
	{
		base.OnInit ();
		// The base initialisation runs before Start, so the default target is this transform
		// unless something else assigns one first.
		this.tweenTargetTransform = transform;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// プールから取り出した時mStartedがtrueで残るので対策.
		if ( this.mStarted != false )
		{
			// A pooled button keeps mStarted as true, so on re-enable the hover scale is restored
			// to match the current highlight.
			OnHover(UICamera.IsHighlighted(gameObject));
		}
	}

	/// <summary>
	/// If the object should support the "pressed" state, it should define it.
	/// </summary>

	public override void SetState (UIButtonColor.State state, bool instant)
	{
	}

	private void OnDisable()
	{
		if (mStarted && tweenTargetTransform != null)
		{
			// Disabling snaps a running scale tween back to mScale and stops it, so a reused
			// button does not stay at the pressed size.
			TweenScale ts = tweenTargetTransform.GetComponent<TweenScale>();

			if (ts != null)
			{
				ts.value = mScale;
				ts.enabled = false;

			}
		}
	}

	/// <summary>
	/// Play the scale tween on mouse or touch over.
	/// </summary>
	protected virtual void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		ButtonBase btn = gameObject.GetComponent<ButtonBase>();
		if (enabled && btn.buttonEnabled)
		{
			// A click needs all of these: the button enabled, no drag in progress, the release
			// event and this object still hovered.
			if (!isDragging && !isPressed 
				&& UICamera.hoveredObject != null && UICamera.hoveredObject.Equals(gameObject))
			{
				if(!string.IsNullOrEmpty(this.audioName))
				{
					SyAudio.PlaySystemSE(this.audioName);
				}
				DispatchEvent();
			}
			
			// ダイアログ表示中に２指押しで消えて、同時にもう一方の指で押し被ったら外になったけど有効化になって動いたので修正.
			// OnDragOutでこっちに入る、でもその後に入るOnPress(false)にて有効化されるので.
			if ( this.isDragging && !isPressed )
			{
				// The drag flag is cleared only after the click check above, so the release that
				// ends a drag never dispatches.
				this.isDragging = false;
			}

			if (!mStarted) Start();

			// With mScale (2,2,1), a press tweens to (1.8,1.8,0.9); hoverScale is (1,1,1), so
			// hover and rest give the same scale.
			TweenScale.Begin(tweenTargetTransform.gameObject, duration, isPressed ?
				Vector3.Scale(mScale, pressedScale) :
				(UICamera.IsHighlighted(gameObject) ? Vector3.Scale(mScale, hoverScale) : mScale))
				.method = UITweener.Method.EaseInOut;
		}
	}

	protected void OnDragStart()
	{
		this.isDragging = true;
	}

	protected override void OnDragOut()
	{
		base.OnDragOut();

		if (enabled)
		{
			TweenScale.Begin(tweenTargetTransform.gameObject, duration, Vector3.Scale(mScale, hoverScale)).method = UITweener.Method.EaseInOut;
		}
	}

	/// <summary>
	/// Play the scale tween when the controller button gets selected.
	/// </summary>

	void OnSelect (bool isSelected)
	{
		// Deselecting always restores the hover state; selecting does so only under the controller
		// control scheme.
		if (enabled && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
			OnHover(isSelected);
	}

	protected virtual void DispatchEvent()
	{
		if( this.isOnce )
		{
			// With isOnce set, the component is disabled before the checks below, even if no
			// message is sent.
			this.enabled = false;
		}

		ButtonBase btn = gameObject.GetComponent<ButtonBase>();
		if (!btn.buttonEnabled)
		{
			return;
		}
		
		if (string.IsNullOrEmpty(this.functionName))
		{
			return ;
		}
		
		if( this.sendEventToController )
		{
			// この gameObject には付いてない事もある.
			ButtonBase b = transform.GetComponent<ButtonBase>();
			if( b == null )
			{
				return ;
			}

			ControllerBase controller = b.GetController();
			if( controller != null && controller.gameObject.activeSelf)
			{
				// A non-empty argument string wins, then the GameObject if sendGameobject is set;
				// otherwise the message is sent with no argument.
				if (!string.IsNullOrEmpty( this.argument ))
				{
					controller.SendMessage( this.functionName, this.argument );
				}
				else if( this.sendGameobject )
				{
					controller.SendMessage( this.functionName, gameObject );
				}
				else
				{
					controller.SendMessage( this.functionName );
				}
			}
		}
		else
		{
			if( this.target == null )
			{
				this.target = this.gameObject;
			}
			
			// With no target set, the message goes to this object, and a missing receiver does not
			// raise an error.
			this.target.SendMessage( this.functionName, this.gameObject, SendMessageOptions.DontRequireReceiver );
		}
	}
#endregion
}
