// Stand-in for NGUI's BetterList<T> (NGUI is not available here): a plain growable list.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	readonly List<T> mList = new List<T>();

	public int size { get { return mList.Count; } }

	public T this[int i]
	{
		get { return mList[i]; }
		set { mList[i] = value; }
	}

	public void Add (T item) { mList.Add(item); }

	public IEnumerator<T> GetEnumerator () { return mList.GetEnumerator(); }

	IEnumerator IEnumerable.GetEnumerator () { return mList.GetEnumerator(); }
}
