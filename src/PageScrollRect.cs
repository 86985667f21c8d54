using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A horizontal pager: the content is a row of pages pageWidth apart. A drag moves the row and the
/// release snaps to the nearest page; ShowPage slides to a page, MovePage jumps there.
/// </summary>
public class PageScrollRect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	[SerializeField]
	private Transform content;
	[SerializeField]
	private float pageWidth = 640f;
	[SerializeField]
	private int pageCount = 1;
	// Fraction of the remaining distance covered per second while sliding.
	[SerializeField]
	private float slideSpeed = 10f;

	public Action onBeginDrag;
	public Action onEndDrag;
	public UnityEvent onPageChanged = new UnityEvent();

	public int pageIndex { get; private set; }

	private bool isDragging;
	private bool isSliding;

	private int PageCount
	{
		get { return content != null && content.childCount > 0 ? content.childCount : pageCount; }
	}

	public void MovePage(int index)
	{
		SetPage(index);
		isSliding = false;
		SetX(TargetX());
	}

	public void ShowPage(int index)
	{
		SetPage(index);
		isSliding = true;
	}

	public void OnPointerDown(PointerEventData data)
	{
		isDragging = true;
		isSliding = false;
		if (onBeginDrag != null) {
			onBeginDrag();
		}
	}

	public void OnDrag(PointerEventData data)
	{
		if (!enabled || !isDragging) {
			return;
		}
		SetX(content.localPosition.x + data.delta.x);
	}

	public void OnPointerUp(PointerEventData data)
	{
		isDragging = false;
		if (enabled) {
			ShowPage(Mathf.RoundToInt(-content.localPosition.x / pageWidth));
		}
		if (onEndDrag != null) {
			onEndDrag();
		}
	}

	void Update()
	{
		if (!isSliding) {
			return;
		}
		float x = Mathf.Lerp(content.localPosition.x, TargetX(), Mathf.Clamp01(slideSpeed * Time.deltaTime));
		if (Mathf.Abs(x - TargetX()) < 0.5f) {
			x = TargetX();
			isSliding = false;
		}
		SetX(x);
	}

	private void SetPage(int index)
	{
		int page = Mathf.Clamp(index, 0, Mathf.Max(0, PageCount - 1));
		bool changed = page != pageIndex;
		pageIndex = page;
		if (changed) {
			onPageChanged.Invoke();
		}
	}

	private float TargetX()
	{
		return -pageIndex * pageWidth;
	}

	private void SetX(float x)
	{
		Vector3 position = content.localPosition;
		position.x = x;
		content.localPosition = position;
	}
}
