/*
 * Shows one message line in the marquee bar, and its index is its slot. An index inside the given
 * pivots array tweens the line to that pivot, while -1 tweens it off to the left and then
 * deactivates it. Awake fixes the spawn and hide positions from the serialized pivots,
 * InitializeContent sets the text and slot, and UpdateIndex moves the line down one slot.
 */
using Holoville.HOTween;
using App.Util;

using UnityEngine;

public class MarkyContent : MonoBehaviour
{

	[SerializeField]
	private GameObject[] pivots;                    // 0:start 1:left 2:right

	private App.View.Common.TextView textView;
	private Vector3 generatePosition;
	private Vector3 hiddenPosition;

	private void Awake()
	{
		textView = GetComponent<App.View.Common.TextView>();

		textView.pivot = UIWidget.Pivot.Left;
		// Free resizing lets Width report the width of the rendered text, which the controller's
		// pivot layout relies on.
		textView.overflowMethod = UILabel.Overflow.ResizeFreely;

		generatePosition = pivots[2].transform.localPosition;
		// New lines appear at the right pivot's height but at a fixed x.
		generatePosition.x = 750;

		hiddenPosition = pivots[0].transform.localPosition;
	}

	public void InitializeContent(string message, int index)
	{
		textView.text = message;
		textView.Render();

		this.index = index;
	}

	int index = -1;
	public int Index
	{
		get
		{
			return index;
		}
	}

	public int Width
	{
		get
		{
			return textView.width;
		}
	}

	public void PopContent(Vector3[] pivots)
	{
		transform.localPosition = generatePosition;
		gameObject.SetActive(true);

		TweenByIndex(pivots);
	}

	private void TweenByIndex(Vector3[] pivots)
	{
		Vector3 index = Vector3.zero;
		if (this.index == -1)
		{
			index = hiddenPosition;
			// The off-view x moves further left as the text gets wider, so a longer line is
			// carried further.
			index.x = -668 - textView.width;
		}
		else if (pivots.Length > this.index)
		{
			index = pivots[this.index];
		}

		HOTween.To(transform,
					  0.3f,
					  new TweenParms().Prop("localPosition", index)
										.Ease(EaseType.EaseOutCirc)
										.OnComplete(() => {
											// Only lines still at -1 when the tween ends are
											// deactivated, which makes them free for reuse.
											if (this.index == -1)
											{
												if (gameObject != null)
												{
													gameObject.SetActive(false);
												}
											}
										}));	
	}

	public void UpdateIndex(Vector3[] pivots)
	{
		// A line that has already been sent out is not moved again.
		if (index == -1)
		{
			return;
		}

		// Example: a line in slot 0 becomes -1 and slides out, and a line in slot 2 moves to pivot
		// 1.
		index--;
		TweenByIndex(pivots);
	}
}
