using UnityEngine;

namespace App.View.Battle
{
	using Skill = App.Model.Master.Skill;
	/// <summary>
	/// キャラクターの吹き出し: shows one chat or action message for its duration. An action
	/// message replaces the one shown only when its priority is not lower; a chat message always
	/// replaces an action message when overwrite is set.
	/// </summary>
	public class ChatBalloonView : MonoBehaviour
	{
		[SerializeField]
		private UILabel labelText;
		[SerializeField]
		private UISprite spriteBalloon;
		[SerializeField]
		private GameObject balloonRoot;
		// BalloonType 順 (Action, Chat) の吹き出しスプライト名
		[SerializeField]
		private string[] balloonSpriteNames;
		// BalloonSubType 順の文字色
		[SerializeField]
		private Color[] subTypeColors;

		private float remainTime;
		private int currentPriority;
		private bool showing;
		private Color textColor = Color.white;

		/// <summary>
		/// 通常の文字色 (HP に応じて変わる)
		/// </summary>
		public Color TextColor
		{
			set { textColor = value; labelText.color = value; }
		}

		/// <summary>
		/// 吹き出しの高さ
		/// </summary>
		public float offsetY
		{
			set
			{
				Transform target = balloonRoot != null ? balloonRoot.transform : transform;
				Vector3 position = target.localPosition;
				position.y = value;
				target.localPosition = position;
			}
		}

		/// <summary>
		/// Skills from an artifact (装備スキル) get their own balloon colour by category when a
		/// player or friend uses them; any other source or skill gets Normal.
		/// </summary>
		public static BalloonSubType GetBalloonSubType(BalloonSourceType sourceType, App.Model.Master.Skill.SkillUseType useType, App.Model.Master.Skill.Category category)
		{
			if (useType != App.Model.Master.Skill.SkillUseType.artifact
				|| (sourceType != BalloonSourceType.Player && sourceType != BalloonSourceType.Friend))
			{
				return BalloonSubType.Normal;
			}
			switch (category)
			{
			case App.Model.Master.Skill.Category.damage:
				return BalloonSubType.ArtifactSkillDamage;
			case App.Model.Master.Skill.Category.heal:
				return BalloonSubType.ArtifactSkillHeal;
			case App.Model.Master.Skill.Category.debuff:
				return BalloonSubType.ArtifactSkillDebuff;
			default:
				return BalloonSubType.Normal;
			}
		}

		public void AddChatMessage(string text, float duration, bool overwrite = true)
		{
			if (showing && !overwrite)
			{
				return;
			}
			currentPriority = int.MaxValue;
			Show(text, duration, BalloonType.Chat, textColor);
		}

		public void AddActionMessage(string text, float duration, BalloonSourceType type, int priority, BalloonSubType subType)
		{
			if (showing && priority < currentPriority)
			{
				return;
			}
			currentPriority = priority;
			Color color = subType != BalloonSubType.Normal && subTypeColors != null && (int)subType < subTypeColors.Length
				? subTypeColors[(int)subType]
				: textColor;
			Show(text, duration, BalloonType.Action, color);
		}

		private void Show(string text, float duration, BalloonType balloonType, Color color)
		{
			labelText.text = text;
			labelText.color = color;
			if (spriteBalloon != null && balloonSpriteNames != null && (int)balloonType < balloonSpriteNames.Length)
			{
				spriteBalloon.spriteName = balloonSpriteNames[(int)balloonType];
			}
			SetVisible(true);
			remainTime = duration;
		}

		private void SetVisible(bool visible)
		{
			showing = visible;
			if (balloonRoot != null)
			{
				balloonRoot.SetActive(visible);
			}
			else
			{
				labelText.gameObject.SetActive(visible);
			}
		}

		private void Update()
		{
			if (!showing)
			{
				return;
			}
			remainTime -= Time.deltaTime;
			if (remainTime <= 0f)
			{
				SetVisible(false);
			}
		}
	}
}
