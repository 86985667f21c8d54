// Stand-in for NGUI's UIInput (NGUI is not available here): holds the typed value, shows it (or the
// default text when empty) on its label, calls onChange when the value changes and onSubmit on Submit
// (the keyboard's return), and keeps which input is selected; no keyboard opens.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	static UIInput selection;

	public UILabel label;
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	protected string mDefaultText;

	// The label's text from the prefab is the default text until it is set.
	public string defaultText
	{
		get
		{
			if (mDefaultText == null) mDefaultText = label != null ? label.text : "";
			return mDefaultText;
		}
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			bool changed = mValue != v;
			mValue = v;
			UpdateLabel();
			if (changed) EventDelegate.Execute(onChange);
		}
	}

	public void Submit ()
	{
		EventDelegate.Execute(onSubmit);
	}

	void UpdateLabel ()
	{
		if (label == null) return;
		string def = defaultText;
		label.text = string.IsNullOrEmpty(mValue) ? def : mValue;
	}

	protected virtual void OnSelect (bool isSelected)
	{
		if (isSelected) OnSelectEvent();
		else OnDeselectEvent();
	}

	protected void OnSelectEvent ()
	{
		selection = this;
	}

	protected void OnDeselectEvent ()
	{
		if (selection == this) selection = null;
	}

	protected virtual void OnPress (bool isPressed) { }

	protected virtual void OnDrag (Vector2 delta) { }

	protected virtual void OnClick () { }
}
