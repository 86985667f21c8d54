using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// HP/MP ゲージ: the fill of the gauge sprite is the ratio of the value to its maximum, moved
	/// toward a new ratio over the given duration.
	/// </summary>
	public class BattleGauge : MonoBehaviour
	{
		[SerializeField]
		private UISprite spriteGauge;

		private float from;
		private float to;
		private float duration;
		private float elapsed;
		private bool changing;

		/// <summary>
		/// 現在の割合 (0～1)
		/// </summary>
		public float Value
		{
			get { return spriteGauge.fillAmount; }
			set
			{
				changing = false;
				spriteGauge.fillAmount = Mathf.Clamp01(value);
			}
		}

		/// <summary>
		/// 割合を duration 秒で ratio まで変える
		/// </summary>
		public void ChangeValue(float ratio, float duration)
		{
			from = spriteGauge.fillAmount;
			to = Mathf.Clamp01(ratio);
			this.duration = duration;
			elapsed = 0f;
			changing = true;
			if (duration <= 0f)
			{
				Value = to;
			}
		}

		/// <summary>
		/// 値を value / max まで変える
		/// </summary>
		public void ChangeValue(int value, int max, float duration)
		{
			ChangeValue(max != 0 ? (float)value / (float)max : 0f, duration);
		}

		/// <summary>
		/// 値を amount だけ増減する (減るときは負の値)
		/// </summary>
		public void ChangeAmount(int amount, int max, float duration)
		{
			float target = (changing ? to : spriteGauge.fillAmount) + (max != 0 ? (float)amount / (float)max : 0f);
			ChangeValue(target, duration);
		}

		public void StopChange()
		{
			changing = false;
		}

		private void Update()
		{
			if (!changing)
			{
				return;
			}
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(elapsed / duration);
			spriteGauge.fillAmount = Mathf.Lerp(from, to, t);
			if (t >= 1f)
			{
				changing = false;
			}
		}
	}
}
