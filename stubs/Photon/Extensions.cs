// Stand-in for the Extensions class that Photon PUN ships (global namespace): the array helper the
// game calls as ids.Contains(id) or Extensions.Contains(ids, id).
public static class Extensions
{
	/// <summary>Whether the array holds the item; a null array holds nothing.</summary>
	public static bool Contains<T>(this T[] target, T nr)
	{
		if (target == null)
		{
			return false;
		}
		for (int i = 0; i < target.Length; i++)
		{
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(target[i], nr))
			{
				return true;
			}
		}
		return false;
	}
}
