/*
 * Extends NGUI's UIGrid so cells can be aligned left, centered or right: after the base layout,
 * Reposition shifts every child by an offset derived from the row width.
 */
using UnityEngine;

public class UIList : UIGrid
{
	public enum Side
	{
		Left,
		Center,
		Right,
	}
	[SerializeField] private Side side = Side.Left;

	/// <summary>
	/// Distance from the first to the last cell center on one row; every child is counted, capped
	/// at maxPerLine, so 4 children with cellWidth 100 give 300 and Center shifts by -150.
	/// </summary>
	private float width
	{
		get
		{
			var num = 0;
			foreach (Transform trans in transform)
			{
				num++;
			}
			if (maxPerLine > 0) num = Mathf.Min(num, maxPerLine);
			return (num-1) * cellWidth;
		}
	}
	public void AddChild(Transform trans)
	{
		trans.parent = transform;
		trans.localScale = Vector3.one;
		Reposition ();
	}
	public override void Reposition()
	{
		base.Reposition ();
		var offset = GetOffset ();
		foreach(Transform t in transform)
		{
			// The offset is in the grid's local units and is scaled by lossyScale.x into a world
			// distance for Translate.
			t.Translate(offset*transform.lossyScale.x,0,0);
		}
	}
	private float GetOffset()
	{
		switch (side) {
		case Side.Left:
			return 0;
		case Side.Center:
			return -width*0.5f;
		case Side.Right:
			return -width;
		}
		return 0;
	}
}
