/*
 * Shows one colorant entry in a stain tab list. UpdateWidget binds an Item. A real colorant gets
 * its color, name, icon and owned count from the StainDialog's itemService. An item with an empty
 * color code becomes the "DefaultColor" entry, and its id is set to -1, which the stain code
 * treats as the free default. A NEW badge appears the first time a colorant is shown while the
 * dispatcher's hasArtifact is true, tracked by a PlayerPrefs key per color code. Clicks are
 * forwarded to the parent StainTabController.
 */
namespace App.View.Stain
{
    using System;
    using App.Controller.Stain;
    using App.Model.Master;
    using App.Util;
    using App.View.Common;
    using App.View.Common.Button;
    using App.View.Status;
    using UnityEngine;

    public class StainItemView : ListViewBase
    {

        [SerializeField]
        private TextView colorName;
        [SerializeField]
        private TextView inkNum;
        [SerializeField]
        private UISprite inkSprite;
        [SerializeField]
        private UITexture bgTexture;
        [SerializeField]
        private UISprite highlight;
        [SerializeField]
        private GameObject checkMark;
        [SerializeField]
        private ButtonBase baseButton;

        public Item Item
        {
            get;
            set;
        }

        private StainTabController tabController;

        private const string STAIN_ITEM_CHECKED = "stain_item_checked_{0}";

        [SerializeField]
        private GameObject newIcon;
        
        public override void UpdateWidget(App.Model.ModelBase model)
        {
            // The parent tab is cached here because OnClickButton forwards to it.
            tabController = this.GetComponentInParent<StainTabController>();
            
            base.UpdateWidget(model);
            Item colorants = model as Item;
            Item = colorants;
            
            newIcon.SetActive(false);
            
            if (!String.IsNullOrEmpty(colorants.color_code))
            {
                bool hasArtifact = GetController().Dispatcher.Get<bool>("hasArtifact");

                if (hasArtifact) {
                    string checkKey = String.Format(STAIN_ITEM_CHECKED, colorants.color_code);
                    // The key is written as soon as the badge is shown, so each color code gets
                    // the badge only once per stored prefs.
                    if (!PreviewLabs.PlayerPrefs.HasKey(checkKey)) {
                        newIcon.SetActive(true);

                        PreviewLabs.PlayerPrefs.SetBool(checkKey, true);
                    }
                }
                
                
                StainDialogController parentController = Global.SceneManager.FindDialog(SceneManager.Prefabs.StainDialog) as StainDialogController;
                bgTexture.color = UnityUtil.ConvertToColor(colorants.color_code);
                colorName.text = colorants.name;
                inkNum.gameObject.SetActive(true);
                inkSprite.gameObject.SetActive(true);
                // Counts come from the dialog's local item list, which the done callback
                // decrements after dyeing. An item not found shows 0.
                App.Model.Item item = Array.Find(parentController.itemService.items, a => a.id == colorants.id);
                if (item != null)
                {
                   inkNum.text = item.quantity.ToString();
                }
                else
                {
                    inkNum.text = "0";
                }
                inkSprite.spriteName = colorants.resourceId;
            }
            else
            {
                inkNum.gameObject.SetActive(false);
                inkSprite.gameObject.SetActive(false);
                bgTexture.color = Color.clear;
                colorName.text = Localization.Get("DefaultColor");
                // Item refers to the same model object, so the model's id is changed to -1 too.
                // StainDialogController.OnClickItemView relies on -1 for zero cost.
                Item.id = -1;
            }
            ToggleCheckMark(false);
            checkMark.SetActive(false);
        }

        public void UpdateStatus(bool showHighlight, bool showCheckMark, bool isDefaultColor)
        {
            // デフォルトカラーならボタンを押せなくする
            baseButton.buttonEnabled = !isDefaultColor;

            // Alpha switches the highlight rather than activating or deactivating its object.
            highlight.alpha = showHighlight ? 1 : 0;
            checkMark.SetActive(showCheckMark);
            StainDialogController parentController = Global.SceneManager.FindDialog(SceneManager.Prefabs.StainDialog) as StainDialogController;
            
            App.Model.Item item = Array.Find(parentController.itemService.items, a => a.id == Item.id);

            if (item != null)
            {
                inkNum.text = item.quantity.ToString();
            }
            else
            {
                inkNum.text = "0";
            }
        }

        public void ToggleCheckMark(bool isShow)
        {
            checkMark.SetActive(isShow);
        }

        public void OnClickButton()
        {
            // The check mark is shown before the tab controller handles the selection.
            ToggleCheckMark(true);
            tabController.OnClickButton(this);
        }
        
    }
    
    
}
