// Stand-in for NGUI's EventDelegate (NGUI is not available here): a callback, or a method named on a
// target with the objects its parameters name, that lists of delegates call in turn.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	Callback mCallback;

	public EventDelegate () { }

	public EventDelegate (Callback call) { mCallback = call; }

	public EventDelegate (MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public bool Execute ()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		object[] args = mParameters == null || mParameters.Length == 0 ? null : System.Array.ConvertAll(mParameters, p => (object)p.obj);
		MethodInfo m = System.Array.Find(mTarget.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
			x => x.Name == mMethodName && x.GetParameters().Length == (args == null ? 0 : args.Length));
		if (m == null) return false;
		// A method that returns IEnumerator runs as a coroutine of its target.
		if (m.Invoke(mTarget, args) is System.Collections.IEnumerator routine) mTarget.StartCoroutine(routine);
		return true;
	}

	// A value handed to the method: the object named.
	[System.Serializable]
	public class Parameter
	{
		public Object obj;
	}

	public static void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		// A copy, so a callback may change the list while it runs.
		foreach (EventDelegate del in list.ToArray())
			if (del != null) del.Execute();
	}

	public static EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.mCallback == callback) return d;
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}
}
