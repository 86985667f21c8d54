// Stand-in for NGUI's UIProgressBar, UISlider and UIScrollBar (NGUI is not available here): a value
// from 0 to 1 whose changes call the onChange list; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}

	// The alpha of the bar's own widget.
	public float alpha
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) w.alpha = value;
		}
	}

	public void ForceUpdate () { }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}
