/*
 * Draws one color slot cell in the confirmation list: a background color, a count or label, an
 * optional icon and a button. Both Initialize overloads disable the button when isSelected is
 * true. Clear blanks the cell and hides it.
 */
namespace App.Controller.Stain
{
    using App.View.Common;
    using App.View.Common.Button;
    using UnityEngine;

    public class StainColorSelectorController : MonoBehaviour
    {
        [SerializeField]
        private UITexture bg;
        [SerializeField]
        private TextView textView;
        public ButtonBase button;
        [SerializeField]
        private UISprite icon;

        public void Clear()
        {
            bg.color = Color.clear;
            textView.text = string.Empty;
            icon.enabled = false;
            this.gameObject.SetActive(false);
        }

        public void Initialize(bool isActive, bool isSelected, Color color,int ownCount, int needCount)
        {
            this.gameObject.SetActive(isActive);
            bg.color = color;
            textView.text = string.Format("{0}/{1}", ownCount, needCount);
            // The text turns red when stock is short: "2/3" is red, while "3/3" and "4/3" are dark
            // brown.
            textView.fontColor = ownCount >= needCount ? TextViewSetting.FontColor.BrownDark : TextViewSetting.FontColor.Red;
            textView.Render();
            button.buttonEnabled = !isSelected;
        }

        public void Initialize(bool isActive, bool isSelected , Color color, string text)
        {
            this.gameObject.SetActive(isActive);
            bg.color = color;
            textView.text = text;
            // An empty label marks an unchanged slot and is drawn in the disabled color.
            textView.fontColor = string.IsNullOrEmpty(text) ? TextViewSetting.FontColor.BlackDisabled : TextViewSetting.FontColor.BrownDark;
            textView.Render();
            button.buttonEnabled = !isSelected;
        }

        public void SetIconSprite(string spriteName)
        {
            // An empty sprite name hides the icon instead of setting a blank sprite.
            if (string.IsNullOrEmpty(spriteName))
            {
                icon.enabled = false;
            }
            else
            {
                icon.enabled = true;
                icon.spriteName = spriteName;
            }
        }
    }
}
