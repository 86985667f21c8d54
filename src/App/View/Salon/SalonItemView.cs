/*
 * Draws one cell of a salon list. Its icon starts from the dialog's working avatar with this
 * cell's part or colour applied. A highlight marks the item the saved avatar uses, a check mark
 * appears after a click, and a new badge shows the first time an item appears. Clicks go to the
 * enclosing SalonTabController. Whether an item counts as seen is stored in PlayerPrefs under a
 * key built from the item's kind, part and id.
 */
using App.Controller.Salon;
using App.Model;
using App.Model.Master;
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using PreviewLabs;
using UnityEngine;

namespace App.View.Salon
{
    public class SalonItemView : ListViewBase
    {
        /// <summary>
        /// Format of the per-item seen key, filled with "Parts" or "Color", the part and the id,
        /// giving for example salon_item_checked_Parts_hair_5.
        /// </summary>
        private const string SALON_ITEM_CHECKED = "salon_item_checked_{0}_{1}_{2}";

        [SerializeField]
        private AvatarIconView iconView;

        [SerializeField]
        private GameObject checkMark;

        [SerializeField]
        private UISprite highlight;

        [SerializeField]
        private GameObject newIcon;

        private SalonTabController tabController;

        public override void UpdateWidget(ModelBase model)
        {
            // The tab controller is looked up first because ToggleHighlight, called from
            // InitializeAvatar, reads its gender.
            tabController = GetComponentInParent<SalonTabController>();
            newIcon.SetActive(false);
            base.UpdateWidget(model);
            InitializeAvatar(model);
            // Each update leaves the cell unchecked; OnClickButton sets the mark.
            ToggleCheckMark(false);
        }

        private void InitializeAvatar(ModelBase model)
        {
            AvatarPartsCacher instance = ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance();
            // The saved avatar's gender picks the skin base tint below.
            int gender = Global.UserService.OwnUser.avatar.gender;
            // Any model that is not AvatarParts is handled as AvatarColor.
            bool isParts = model is AvatarParts;
            AvatarParts avatarParts = null;
            AvatarColor avatarColor = null;
            string id = string.Empty;
            if (isParts)
            {
                avatarParts = (model as AvatarParts);
                id = string.Format(SALON_ITEM_CHECKED, "Parts", avatarParts.parts, avatarParts.id);
            }
            else
            {
                avatarColor = (model as AvatarColor);
                id = string.Format(SALON_ITEM_CHECKED, "Color", avatarColor.parts, avatarColor.id);
            }
            // The icon starts from the dialog's working avatar, so the other features match the
            // current preview and only this cell's feature is overridden below.
            SalonDialogController salonDialogController = Global.SceneManager.FindDialog(SceneManager.Prefabs.SalonDialog) as SalonDialogController;
            iconView.UpdateWidget(salonDialogController.CurrentAvatar);
            if (isParts)
            {
                switch (avatarParts.parts)
                {
                    case AvatarParts.AvatarPart.hair:
                        // The same hair sprite name is also copied to every shadow sprite so the
                        // outline follows the hair shape.
                        iconView.spriteHair.spriteName = avatarParts.hair_content.GetSpriteName();
                        {
                            foreach (UISprite spriteShadow in iconView.listSpriteShadow)
                            {
                                spriteShadow.spriteName = avatarParts.hair_content.GetSpriteName();
                            }
                            ToggleHighlight(Global.UserService.OwnUser.avatar.hair == avatarParts.id);
                            break;
                        }
                    case AvatarParts.AvatarPart.eye:
                        // All three eye sprites share one base name, told apart by the pupil_,
                        // eyebrow_ and white_ prefixes.
                        iconView.spriteEyes.spriteName = "pupil_" + avatarParts.eye_content.GetSpriteName();
                        iconView.spriteEyeblows.spriteName = "eyebrow_" + avatarParts.eye_content.GetSpriteName();
                        iconView.spritePewters.spriteName = "white_" + avatarParts.eye_content.GetSpriteName();
                        ToggleHighlight(Global.UserService.OwnUser.avatar.eye == avatarParts.id);
                        break;
                    case AvatarParts.AvatarPart.mouth:
                        iconView.spriteMouth.spriteName = avatarParts.mouth_content.GetSpriteName();
                        ToggleHighlight(Global.UserService.OwnUser.avatar.mouth == avatarParts.id);
                        break;
                }
            }
            else
            {
                switch (avatarColor.parts)
                {
                    case AvatarColor.AvatarColorPart.hair:
                        iconView.spriteHair.color = UnityUtil.ConvertToColor(avatarColor.contents.color);
                        ToggleHighlight(Global.UserService.OwnUser.avatar.hair_color == avatarColor.id);
                        break;
                    case AvatarColor.AvatarColorPart.eye:
                        iconView.spriteEyes.color = UnityUtil.ConvertToColor(avatarColor.contents.color);
                        ToggleHighlight(Global.UserService.OwnUser.avatar.eye_color == avatarColor.id);
                        break;
                    case AvatarColor.AvatarColorPart.skin:
                        // The skin colour is multiplied by the base tint stored for the saved
                        // avatar's gender.
                        iconView.spriteSkin.color = UnityUtil.ConvertToColor(avatarColor.contents.color) * AvatarIconView.SkinBaseColor[gender];
                        ToggleHighlight(Global.UserService.OwnUser.avatar.skin_color == avatarColor.id);
                        break;
                }
            }
            // On the first sighting of the key, the new badge shows unless the cell is highlighted
            // as the saved item. Storing the key makes later updates skip the badge, since
            // UpdateWidget clears it each time.
            if (!PreviewLabs.PlayerPrefs.HasKey(id))
            {
                if (highlight.alpha != 1f)
                {
                    newIcon.SetActive(true);
                }
                PreviewLabs.PlayerPrefs.SetBool(id, true);
            }
        }

        /// <summary>
        /// While the tab lists a different gender from the saved avatar, the highlight is kept off
        /// whatever isShow says.
        /// </summary>
        public void ToggleHighlight(bool isShow)
        {
            if (tabController.gender != Global.UserService.OwnUser.avatar.gender)
            {
                highlight.alpha = 0f;
            }
            else
            {
                highlight.alpha = isShow ? 1 : 0;
            }
        }

        public void ToggleCheckMark(bool isShow)
        {
            checkMark.SetActive(isShow);
        }

        /// <summary>
        /// Passes the click to the tab controller first, then shows this cell's check mark.
        /// </summary>
        public void OnClickButton()
        {
            tabController.OnClickButton(this);
            ToggleCheckMark(true);
        }
    }
}
