// Stand-in for NGUI's UILocalize (NGUI is not available here): on start it shows the text that the
// game's Localization.Get gives for its key (found by name, since the game assembly builds after this).
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	// Puts the text on the label on this object.
	public virtual string value
	{
		set
		{
			UILabel label = GetComponent<UILabel>();
			if (label != null && !string.IsNullOrEmpty(value)) label.text = value;
		}
	}

	void Start ()
	{
		if (string.IsNullOrEmpty(key)) return;
		foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
		{
			System.Type t = asm.GetType("Localization");
			System.Reflection.MethodInfo get = t != null ? t.GetMethod("Get", new System.Type[] { typeof(string) }) : null;
			if (get == null) continue;
			value = get.Invoke(null, new object[] { key }) as string;
			return;
		}
	}
}
