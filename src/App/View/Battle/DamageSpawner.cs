using App.View.Common;
using BattleServer.Shared.Model;
using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// Spawns the floating damage/heal numbers of a battle under this object, coloured by the
	/// command type from DamageNumberViewSetting; each number removes itself after lifeTime.
	/// </summary>
	public class DamageSpawner : MonoBehaviour
	{
		// The prefab holds the number label and, as a child, the background shown for the own
		// user's numbers.
		[SerializeField]
		private GameObject damagePrefab;
		[SerializeField]
		private float lifeTime = 1.0f;
		[SerializeField]
		private float criticalScale = 1.5f;

		private const string BACKGROUND = "Background";

		public GameObject Spawn(int amount, Vector3 position, bool showBackground, bool critical, DamageCommandType type)
		{
			return Spawn(amount, position, showBackground, critical, 1.0f, type);
		}

		public GameObject Spawn(int amount, Vector3 position, bool showBackground, bool critical, float weakMagnification, DamageCommandType type)
		{
			GameObject number = NGUITools.AddChild(gameObject, damagePrefab);
			number.transform.localPosition = position;
			float scale = weakMagnification * (critical ? criticalScale : 1.0f);
			number.transform.localScale = Vector3.one * scale;

			UILabel label = number.GetComponentInChildren<UILabel>();
			bool isMiss = type == DamageCommandType.MissOwner || type == DamageCommandType.MissOther;
			label.text = isMiss ? "MISS" : amount.ToString();
			label.color = DamageNumberViewSetting.GetTopGradientColor(type);

			Transform background = number.transform.Find(BACKGROUND);
			if (background != null)
			{
				background.gameObject.SetActive(showBackground);
			}

			Destroy(number, lifeTime);
			return number;
		}
	}
}
