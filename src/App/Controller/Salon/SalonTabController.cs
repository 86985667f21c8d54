/*
 * Fills one tab of the avatar salon with eye, mouth or hair shapes for the current avatar's
 * gender, or with eye, hair or skin colours. Only entries flagged for players and open at the
 * current server time are kept. The salon dialog owns the pending choices in selectedList. Clicks
 * go to the dialog's SelectItem, and the check marks are redrawn from its answer. Highlights set
 * by ResetItemStatus mark what the user's saved avatar already uses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using App.Util;
using App.View;
using App.View.Common;
using App.View.Salon;
using App.Model.Master;
using Prefabs = App.Util.SceneManager.Prefabs;
using BattleServer.Shared.Logic;


namespace App.Controller.Salon
{
    public class SalonTabController : TabController
    {
        /// <summary>
        /// Picks the master list OnLoad shows and the key this tab uses in the dialog's
        /// selectedList.
        /// </summary>
        [SerializeField]
        private SalonType type;
        [SerializeField]
        private App.View.Common.ScrollView scrollView;

        /// <summary>
        /// Stays 0 until OnLoad copies the gender of the dialog's current avatar. Only the shape
        /// lists are split by it.
        /// </summary>
        public int gender = 0;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // Empties the list before the base load, so rows from an earlier visit are not shown
            // meanwhile.
            scrollView.UpdateView(null);

            var scroll = scrollView.GetComponentInParent<App.NGUI.NGUIUIScrollView>();
            if (scroll != null)
            {
                scroll.ForceUpdateVerticalScrollBar(0);
            }

            yield return this.BeginCoroutine( base.OnLoad(request) );

            var avatarMaster = ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance();
            var colorMaster = ArrayMasterCacher<AvatarColorCacher, AvatarColor>.Instance();
            var salonDialog = Global.SceneManager.FindDialog(Prefabs.SalonDialog) as SalonDialogController;
            gender = salonDialog.CurrentAvatar.gender;

            List<AvatarParts> partsList = null;
            List<AvatarColor> colorList = null;

            // Each case keeps entries with is_player == 1 that IsOpen accepts. Any other type
            // leaves both lists null.
            switch (type)
            {
                case SalonType.eye:
                    partsList = avatarMaster.GetList(AvatarParts.AvatarPart.eye, gender).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
                case SalonType.eye_color:
                    colorList = colorMaster.GetList(AvatarColor.AvatarColorPart.eye).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
                case SalonType.hair:
                    partsList = avatarMaster.GetList(AvatarParts.AvatarPart.hair, gender).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
                case SalonType.hair_color:
                    colorList = colorMaster.GetList(AvatarColor.AvatarColorPart.hair).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
                case SalonType.skin_color:
                    colorList = colorMaster.GetList(AvatarColor.AvatarColorPart.skin).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
                case SalonType.mouth:
                    partsList = avatarMaster.GetList(AvatarParts.AvatarPart.mouth, gender).Where(a => a.is_player == 1 && this.IsOpen(a)).ToList();
                    break;
            }

            // A colour list wins. When neither list was built, UpdateView gets null and the tab
            // stays empty.
            if (colorList == null)
            {
                scrollView.UpdateView(partsList);
            }
            else
            {
                scrollView.UpdateView(colorList);
            }

            // Restores the check mark for a choice already made in this dialog, matching views by
            // model reference. If that entry was filtered out, no view is found and nothing is
            // marked.
            if (salonDialog.selectedList.ContainsKey(type))
            {
                var model = salonDialog.selectedList[type];
                var view = Array.Find(this.scrollView.GetViews(), v => v.model == model) as SalonItemView;
                if (view != null)
                {
                    view.ToggleCheckMark(true);
                }
            }
        }

        /// <summary>
        /// Both bounds are strict, so an entry whose open_date or close_date equals the server time
        /// is rejected.
        /// </summary>
        private bool IsOpen(AvatarParts parts)
        {
            if (parts.open_date < App.Service.HttpClient.ServerTimeNow &&
                parts.close_date > App.Service.HttpClient.ServerTimeNow)
            {
                return true;
            }
            return false;
        }

        private bool IsOpen(AvatarColor color)
        {
            if (color.open_date < App.Service.HttpClient.ServerTimeNow &&
                color.close_date > App.Service.HttpClient.ServerTimeNow)
            {
                return true;
            }
            return false;
        }

        public override IEnumerator OnUnload()
        {
            scrollView.UpdateView(null);
            yield return 0;
        }

        /// <summary>
        /// Maps a salon type to the id in the user's saved avatar, or 0 for an unmapped type. The
        /// parameter hides the field of the same name.
        /// </summary>
        private int GetIdFromUserDataBySalonType(SalonType type)
        {
            switch (type)
            {
                case SalonType.eye:
                    return Global.UserService.OwnUser.avatar.eye;
                case SalonType.eye_color:
                    return Global.UserService.OwnUser.avatar.eye_color;
                case SalonType.hair:
                    return Global.UserService.OwnUser.avatar.hair;
                case SalonType.hair_color:
                    return Global.UserService.OwnUser.avatar.hair_color;
                case SalonType.skin_color:
                    return Global.UserService.OwnUser.avatar.skin_color;
                case SalonType.mouth:
                    return Global.UserService.OwnUser.avatar.mouth;
            }
            return 0;
        }

        /// <summary>
        /// True when the model's id matches the saved avatar, e.g. a hair row with id 12 while
        /// avatar.hair is 12. Shape tabs cast to AvatarParts and colour tabs to AvatarColor.
        /// </summary>
        private bool IsCurrentItem(SalonItemView itemView)
        {
            switch (type)
            {
                case SalonType.hair:
                case SalonType.eye:
                case SalonType.mouth:
                    if ((itemView.model as AvatarParts).id == this.GetIdFromUserDataBySalonType(type))
                    {
                        return true;
                    }
                    break;
                case SalonType.hair_color:
                case SalonType.skin_color:
                case SalonType.eye_color:
                    if ((itemView.model as AvatarColor).id == this.GetIdFromUserDataBySalonType(type))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Clears every pending check mark and highlights only the row the saved avatar already
        /// uses.
        /// </summary>
        public void ResetItemStatus()
        {
            foreach (var view in this.scrollView.GetViews())
            {
                var itemView = view as SalonItemView;
                itemView.ToggleCheckMark(false);
                itemView.ToggleHighlight(IsCurrentItem(itemView));
            }
        }

        /// <summary>
        /// Assumes the salon dialog is the current dialog. After SelectItem, only the view holding
        /// the stored model for this type is checked. If there is no entry, every mark is cleared.
        /// </summary>
        public void OnClickButton(SalonItemView itemView)
        {
            var dialog = Global.SceneManager.CurrentDialog as SalonDialogController;
            dialog.SelectItem(type, itemView);
            if (dialog.selectedList.ContainsKey(type))
            {
                var model = dialog.selectedList[type];
                foreach (var view in this.scrollView.GetViews())
                {
                    var itemView_ = view as SalonItemView;
                    itemView_.ToggleCheckMark(itemView_.model == model);
                }
            }
            else
            {
                foreach (var view in this.scrollView.GetViews())
                {
                    var itemView_ = view as SalonItemView;
                    itemView_.ToggleCheckMark(false);
                }
            }
        }
    }
}
