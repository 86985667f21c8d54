// Stand-in for NGUI's UIInput (NGUI is not available here): holds the typed value, shows it (or the
// default text when empty) on its label, and keeps which input is selected; no keyboard opens.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	static UIInput selection;

	public UILabel label;
	public int characterLimit = 0;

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
			mValue = v;
			UpdateLabel();
		}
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
