/*
 * Lays out one artifact skill line as a single label: an optional "+n" transcend prefix, a
 * localized Skill or Passive tag, and the description. Active skills also get an icon placed at
 * the measured width of the prefix and tag, with a transparent spacer character reserving room for
 * it. GetHeight reports the line's height, including the separate transcend row when it is shown.
 */
using App.Model.Artifact;
using App.View.Common;

namespace App.View.Status
{
    /// <summary>
    /// 聖戦士スキル詳細情報ビュー.
    /// </summary>
    public class GachaArtifactSkillItemView : ListViewBase
    {
        #region static

        /// <summary>
        /// Extra height that GetHeight adds when the transcend row is visible.
        /// </summary>
        public const float transcendHeight = 27;

        #endregion

        #region field

        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text label = null;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text transcend = null;
        [UnityEngine.SerializeField]
        private Image_NGUI icon = null;

        #endregion

        /// <summary>
        /// スキルとアイコン表示初期化用(超越部分を非表示にしているので)
        /// </summary>
        /// <param name="skill">スキルマスター情報.</param>
        /// <param name="index">超越レベル</param>
        public void SetSkillAndIcon(App.Model.Master.Skill skill, int index)
        {
            // The level goes to the transcend row, and SetSkill gets index 0 so the label itself
            // carries no "+n". Example: index 2 shows "+2" in the row and only the tag in the
            // label.
            transcend.text = string.Format("+{0}", index);
            this.SetSkill (skill, 0, true);
        }

        public void SetSkill(App.Model.Master.Skill skill, int index = 0, bool transcendEnable = false)
        {
            transcend.gameObject.SetActive(transcendEnable);

            // Index 3 gives "+3" before the tag; 0 or less gives nothing.
            string transendText = index > 0 ? string.Format ("+{0}", index) : string.Empty;
            var artifactSkill = new ArtifactSkill (skill);

            string remarksText = string.Empty;
            string skillNameText = string.Empty;
            string spaceText = string.Empty;

            {
                this.icon.gameObject.SetActive (artifactSkill.isActive);
                if (artifactSkill.isActive)
                {
                    // Double quotes are stripped from the description.
                    remarksText = string.Format ("{0}：{1}", skill.name, skill.description.Replace ("\"", string.Empty));
                    skillNameText = string.Format("{0}【{1}】", transendText, Localization.Get("Skill"));
                    // A full-width underscore coloured fully transparent (alpha 00) keeps a gap in
                    // the text where the icon sits.
                    spaceText = string.Format ("<color=#ffffff00>＿</color>", string.Empty);
                    // アイコン領域の空白を開ける処理
                    this.label.text = skillNameText;
                    float textWidth = this.GetTextWidth ();
                    this.icon.rectTransform.anchoredPosition = new UnityEngine.Vector2 (textWidth, this.icon.rectTransform.anchoredPosition.y);
                    this.icon.atlas = artifactSkill.skill.GetAtlas ();
                    this.icon.spriteName = artifactSkill.skill.icon;
                }
                else
                {
                    remarksText = skill.description.Replace("\"", string.Empty);
                    skillNameText = string.Format("{0}【{1}】", transendText, Localization.Get("Passive"));
                    spaceText = string.Empty;
                }
            }

            this.label.text = string.Format("{0}{1}{2}", skillNameText, spaceText, remarksText);
        }

        public float GetHeight()
        {
            // Example: a preferredHeight of 40 gives 42, or 69 with the transcend row shown.
            var labelHight = this.label.preferredHeight + 2;
            return this.transcend.gameObject.activeSelf ? labelHight + transcendHeight : labelHight;
        }

        /// <summary>
        /// UILabelは表示文字数を文字数以内に収めるため、テキストが表示幅を超えているか判断できないので表示幅を計算
        /// </summary>
        /// <returns>The text width.</returns>
        private float GetTextWidth()
        {
            // Characters are requested into the font texture first, so GetCharacterInfo has data
            // for each one. The width is the sum of each character's advance at the label's font
            // size.
            this.label.font.RequestCharactersInTexture (this.label.text, this.label.fontSize, this.label.fontStyle);
            UnityEngine.CharacterInfo characterInfo;
            float sumWidth = 0;
            for (int i = 0; i < this.label.text.Length; i++) 
            {
                this.label.font.GetCharacterInfo (this.label.text [i], out characterInfo, this.label.fontSize);
                sumWidth += characterInfo.advance;
            }
            return sumWidth;
        }
    }
}
