/*
 * Queues marquee messages and shows at most totalShowAmount of them at once. AddMarky and
 * UpdateAllMarky only append actions to actionList. MarkyRoutine runs the first queued action
 * every half second, and when the queue is empty while messages are showing, it shifts them all
 * down one slot after each five-second period. The bar tweens up before the first message and back
 * down once the last one has left. Initialize resets the count and the queue and starts the
 * routine; it runs again on enable after any disable but the first.
 */
using App.Util;
using App.View.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarkyController : MonoBehaviour
{
	private const float UpdateDuration = 5; // 1 loop = 5 sec 
	private const float markyOffset = 40;
	[SerializeField]
	private TweenPosition tweenPosition;
	[SerializeField]
	private MarkyContent[] markyObject;

	[SerializeField]
	private Transform leftPivot;

	[SerializeField]
	private Transform rightPivot;

	private int addedCount = 0;
	private UISprite sprite;

	private float currentTime = UpdateDuration;
	private bool showScenario = false;

	[SerializeField]
	private int totalShowAmount = 3; // 表示するMarkyの最大値

	private Vector3[] pivots = new Vector3[3];
	private List<Action> actionList = new List<Action>();

	private IEnumerator MarkyRoutine()
	{
		var bg = GetComponent<UISprite>();
		// The side pivots sit a third of the background width from the center and 22 up.
		leftPivot.localPosition = Vector3.left * (bg.width / 3) + Vector3.up * 22;
		rightPivot.localPosition = Vector3.right * (bg.width / 3) + Vector3.up * 22;

		while (true)
		{
			if (actionList.Count > 0)
			{
				actionList[0]();
				actionList.RemoveAt(0);
				// Running any action restarts the five-second wait.
				currentTime = UpdateDuration;
			}
			else if (addedCount > 0)
			{
				// The timer steps down by the same half second the loop waits.
				currentTime -= 0.5f;
				if (currentTime <= 0)
				{
					UpdateAllMarky();
					currentTime = UpdateDuration;
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	public void Initialize()
	{
		addedCount = 0;
		actionList.Clear();
		sprite = GetComponent<UISprite>();
		foreach (var marky in markyObject)
		{
			marky.gameObject.SetActive(false);
		}

		// A near-instant reverse tween hides the bar at the start.
		PopDown(0.01f);
		StartCoroutine(MarkyRoutine());
	}

	private bool firstTime = true;
	void OnDisable()
	{
		// The first OnDisable is ignored; only later ones make the next OnEnable call Initialize.
		if (firstTime == true)
		{
			firstTime = false;
			return;
		}
		showScenario = true;
	}

	void OnEnable()
	{
		if (showScenario)
		{
			Initialize();
		}
	}

	private MarkyContent GetFreeMarky()
	{
		foreach (var marky in markyObject)
		{
			if (marky != null && marky.gameObject.activeSelf == false)
			{
				return marky;
			}
		}

		return null;
	}

	public void AddMarky(string message)
	{
		// The pop-up is queued when no messages were counted at the time AddMarky is called.
		if (addedCount == 0)
		{
			actionList.Add(() => {
				PopUp(0.3f);
			});
		}

		actionList.Add(() =>
		{
			var marky = GetFreeMarky();
			// When no line is free or the slot limit is reached, a shift and a retry go right
			// after this action. Because the retry is inserted at 1 first and the shift after it,
			// UpdateAllMarky runs first and frees a slot before the message is tried again.
			if (marky == null || addedCount >= totalShowAmount)
			{
				actionList.Insert(1, () => { AddMarky(message); });
				actionList.Insert(1, () => { UpdateAllMarky(); });
				return;
			}

			// The new line takes the next slot, for example slot 2 when two lines are showing.
			marky.InitializeContent(message, addedCount);
			// The pivots are recomputed after the new line has its index, so its slot has a
			// position.
			CalcPivots();
			marky.PopContent(pivots);
			addedCount++;

		});
	}

	private void PopUp(float duration = 0.3f)
	{
		if (tweenPosition != null)
		{
			tweenPosition.delay = 0;
			tweenPosition.duration = duration;
			tweenPosition.PlayForward();
		}
	}

	private void PopDown(float duration = 0.3f)
	{
		if (tweenPosition != null)
		{
			tweenPosition.delay = 0.5f;
			tweenPosition.duration = duration;
			tweenPosition.PlayReverse();
		}
	}

	public void UpdateAllMarky()
	{
		// The pivots are laid out as if every shown line had already moved down one slot.
		CalcPivots(-1);
		foreach (var marky in markyObject)
		{
			marky.UpdateIndex(pivots);
		}

		// Once the count reaches 0, the bar's tween down is queued.
		addedCount--;

		if (addedCount == 0)
		{
			actionList.Add(() => {
				PopDown(0.3f);
			});
		}
	}

	private void CalcPivots(int offset = 0)
	{
		// Maps each shown line's shifted index to that line; a later line with the same index
		// replaces the earlier one.
		Dictionary<int, MarkyContent> list = new Dictionary<int, MarkyContent>();
		foreach (var marky in markyObject)
		{
			// Hidden items keep the index they last had, so only shown ones take a slot.
			if (marky.Index < 0 || !marky.gameObject.activeSelf)
			{
				continue;
			}
			var tmp = marky.Index + offset;
			if (list.ContainsKey(tmp) == true)
			{
				list.Remove(tmp);
			}
			list.Add(tmp, marky);
		}

		pivots[0] = new Vector3(-sprite.width / 2 + 10, 22, 0);
		if (list.ContainsKey(0))
		{
			pivots[1] = pivots[0] + (Vector3.right * (list[0].Width + markyOffset));
		}
		if (list.ContainsKey(1))
		{
			pivots[2] = pivots[1] + (Vector3.right * (list[1].Width + markyOffset));
		}
	}
}
