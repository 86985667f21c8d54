using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// Plays the tap effect where the screen is tapped. Init loads the effect once; without the
	/// prefab taps show nothing.
	/// </summary>
	public class TapEffectManager : SySingleton<TapEffectManager>
	{
		private const string EFFECT_PATH = "Prefabs/TapEffect";

		/// <summary>
		/// Seconds an effect stays before it is removed.
		/// </summary>
		private const float EFFECT_LIFETIME = 1f;

		private GameObject effectPrefab;

		public void Init()
		{
			if (this.effectPrefab == null)
			{
				this.effectPrefab = Resources.Load(EFFECT_PATH) as GameObject;
			}
		}

		private void Update()
		{
			if (this.effectPrefab == null || !Input.GetMouseButtonDown(0) || Camera.main == null)
			{
				return;
			}
			Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			GameObject effect = Object.Instantiate(this.effectPrefab) as GameObject;
			effect.transform.position = new Vector3(position.x, position.y, 0f);
			Object.Destroy(effect, EFFECT_LIFETIME);
		}
	}
}
