using System;
using UnityEngine;

namespace App.View.Battle
{
	/// <summary>
	/// HP/MP の数値: counts the label toward a new value over the given duration and calls back
	/// each time the shown number changes.
	/// </summary>
	public class BattleNumber : MonoBehaviour
	{
		[SerializeField]
		private UILabel label;

		private int value;
		private int from;
		private int to;
		private float duration;
		private float elapsed;
		private bool changing;
		private Action onChange;

		/// <summary>
		/// 表示中の値
		/// </summary>
		public int Value
		{
			get { return value; }
			set
			{
				changing = false;
				SetNumber(value);
			}
		}

		/// <summary>
		/// 値を duration 秒で value (0～max) まで変える
		/// </summary>
		public void ChangeValue(int value, int max, float duration, Action onChange = null)
		{
			from = this.value;
			to = Mathf.Clamp(value, 0, max);
			this.duration = duration;
			this.onChange = onChange;
			elapsed = 0f;
			changing = true;
			if (duration <= 0f)
			{
				Step(1f);
			}
		}

		/// <summary>
		/// 値を amount だけ増減する (減るときは負の値)
		/// </summary>
		public void ChangeAmount(int amount, int max, float duration, Action onChange = null)
		{
			ChangeValue((changing ? to : value) + amount, max, duration, onChange);
		}

		public void setFontColor(Color color)
		{
			label.color = color;
		}

		private void SetNumber(int number)
		{
			value = number;
			label.text = number.ToString();
		}

		private void Step(float t)
		{
			int number = Mathf.RoundToInt(Mathf.Lerp(from, to, t));
			if (t >= 1f)
			{
				number = to;
				changing = false;
			}
			if (number != value)
			{
				SetNumber(number);
				if (onChange != null)
				{
					onChange();
				}
			}
		}

		private void Update()
		{
			if (!changing)
			{
				return;
			}
			elapsed += Time.deltaTime;
			Step(Mathf.Clamp01(elapsed / duration));
		}
	}
}
