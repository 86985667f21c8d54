/*
 * A marker for one enemy. strength indexes the spriteColors table to set the sprite color and a
 * square widget size. no writes the number label, and isBoss swaps the sprite and shadow between
 * two sprite name pairs.
 */
using UnityEngine;
using System;
using App.Util;
using App.View.Common;

namespace App.View.Quest {
	[Serializable]
	internal class StrengthSpriteColor
	{
		public int strength;
		public int size;
		public Color color = Color.white;
	}

	public class EnemyStrengthView : ViewBase {
		[SerializeField]
		private UISprite sprite;
		[SerializeField]
		private UISprite shadow;
		[SerializeField]
		private TextView textNo;

		[SerializeField]
		private StrengthSpriteColor[] spriteColors;

		public int strength {
			set {
				var widget = GetComponent<UIWidget>();

				// value must be a valid index into spriteColors. The entry's own strength field is
				// not read here.
				sprite.color = spriteColors[value].color;
				widget.width = spriteColors[value].size;
				widget.height = spriteColors[value].size;
			}
		}
		public int no { set { textNo.text = value.ToString(); } }
		public bool isBoss {
			set {
				sprite.spriteName = value ? "battle_enemy_001" : "battle_enemy_003";
				shadow.spriteName = value ? "battle_enemy_002" : "battle_enemy_004";
			}
		}
	}
}
