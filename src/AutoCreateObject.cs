using App.Util;
using App.View.Common;
using Sy.Util;
using UnityEngine;

/// <summary>
/// Creates the effect named effectName under itself. The scene manager hides these while a
/// dialog covers the panel and shows them again when it closes.
/// </summary>
public class AutoCreateObject : MonoBehaviour
{
	public string effectName;

	private GameObject createdObject;

	public void Create(Vector3 position)
	{
		CoroutineWrapper.BeginCoroutine(SyResources.Load(AssetBundleTable.BundleName.Effect, effectName, false, handle => {
			// 読み込み前に破棄された場合は生成しない
			if (this == null) return;
			if (createdObject != null) Destroy(createdObject);
			createdObject = Instantiate(handle.GetObject<GameObject>()) as GameObject;
			createdObject.transform.parent = this.transform;
			createdObject.transform.localPosition = position;
			createdObject.transform.localScale = Vector3.one;
			UnityUtil.ChangeLayersRecursively(createdObject.transform, this.gameObject.layer);
		}), this);
	}

	public void Hide()
	{
		if (createdObject != null) createdObject.SetActive(false);
	}

	public void Show()
	{
		if (createdObject != null) createdObject.SetActive(true);
	}
}
