// Stand-in for NGUI's UIGrid and UITable (NGUI is not available here): Reposition places the children,
// a grid by its cell size, a table by the bounds of each child's widgets.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	// Sets the order of the children when given; otherwise they keep their order under the grid.
	public System.Comparison<Transform> onCustomSort;

	public bool repositionNow = false;

	protected virtual void Start ()
	{
		Reposition();
	}

	protected virtual void Update ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public List<Transform> GetChildList ()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	public Transform GetChild (int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	public void AddChild (Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		Reposition();
	}

	// Row by row (Horizontal) or column by column (Vertical), maxPerLine to a line (0: one line).
	public virtual void Reposition ()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; ++i)
		{
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			Transform t = list[i];
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * across, z)
				: new Vector3(cellWidth * across, -cellHeight * along, z);
		}
	}
}

public class UITable : MonoBehaviour
{
	// Columns to a row; 0 puts every child in one row.
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow = false;

	protected virtual void Update ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Each child gets a cell as large as its widgets' bounds plus padding on every side; a row is as
	// tall as its tallest child.
	public void Reposition ()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		float x = 0f, y = 0f, rowHeight = 0f;
		int col = 0;
		foreach (Transform t in list)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			Vector3 pos = t.localPosition;
			pos.x = x + padding.x - b.min.x;
			pos.y = y - padding.y - b.max.y;
			t.localPosition = pos;
			x += b.size.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, b.size.y + padding.y * 2f);
			if (columns > 0 && ++col >= columns)
			{
				col = 0;
				x = 0f;
				y -= rowHeight;
				rowHeight = 0f;
			}
		}
	}
}
