/*
 * Runs the avatar salon dialog. It copies the player's saved appearance into a working avatar,
 * which the tabs change through SelectItem and the gender and hide-head buttons, and the preview
 * is rebuilt after each edit. The result is then bought with a salon ticket or with orbs.
 * selectedList holds only the choices that differ from the saved avatar, and together with the
 * gender check it decides whether the confirm button is enabled. OnLoad must run before any click
 * handler, because it fills currentAvatar, currentArtifact, ticket and req. After a purchase the
 * saved avatar is overwritten, the user is fetched again and the dialog reloads through
 * ResetRoutine.
 */
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;
using App.Controller.Common;
using App.Controller.Quest;
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View.Actor;
using App.View.Common;
using App.View.Common.Animation;
using App.View.Common.Button;
using App.View.Quest;
using App.View.Salon;
using Holoville.HOTween;
using JsonFx;
using System.Linq;

namespace App.Controller.Salon
{
    using Artifact = App.Model.Artifact.Artifact;
    public class SalonDialogController : AvatarDialogController
    {
        [SerializeField]
        private SalonTabButton[] tabButton;

        [SerializeField]
        private AvatarRenderTexture avatarView;

        [SerializeField]
        private GameObject renderTexture;

        [SerializeField]
        private TextView currentOwnLabel;

        [SerializeField]
        private TextView useOrbLabel;

        [SerializeField]
        private TextView currentOwnOrbLabel;

        [SerializeField]
        private ButtonBase buyWithOrbButton;

        [SerializeField]
        private GameObject confirmDialog;

        [SerializeField]
        private UISprite mask;

        [SerializeField]
        private ButtonBase confirmButton;

        [SerializeField]
        private Transform backGround;

        [SerializeField]
        private BoxCollider closeDialogButtonCollider;

        [SerializeField]
        private TextView hideHeadButtonLabel;

        [SerializeField]
        private TextView changeGenderButtonLabel;

        private HeaderSideMenuView headerSideMenu;

        /// <summary>
        /// Pending changes keyed by salon category. An entry exists only while the chosen item
        /// differs from the saved avatar, so an empty map with an unchanged gender means there is
        /// nothing to buy.
        /// </summary>
        public Dictionary<SalonType, ModelBase> selectedList = new Dictionary<SalonType, ModelBase>();

        /// <summary>
        /// Working avatar that the tabs edit and that ConfirmRoutine sends. OnLoad builds it from
        /// the saved avatar, and ResetRoutine sets it to null until the reload builds it again.
        /// </summary>
        private App.Model.Avatar currentAvatar;

        /// <summary>
        /// Saved avatar's gender when the dialog loaded; comparing against it tells whether a
        /// gender change alone is pending.
        /// </summary>
        private int defaultGender;

        /// <summary>
        /// Dress copied by a JSON round trip, so removing the head entry for the preview leaves the
        /// user's status dress as it is.
        /// </summary>
        private Dictionary<string, Artifact> currentArtifact;

        /// <summary>
        /// Owned salon ticket item, or null when the item list has none.
        /// </summary>
        private App.Model.Item ticket;

        /// <summary>
        /// Request from OnLoad, kept so ResetRoutine can flag it and reload the dialog with it.
        /// </summary>
        private ControllerRequest req;

        /// <summary>
        /// Index into tabButton of the open tab; SalonTabButton.OnClick sets it and OnUnload resets
        /// it to 0.
        /// </summary>
        public int currentTabIndex;

        public SalonTabController currentSelectedTabController;

        /// <summary>
        /// Head artifact taken out of currentArtifact while the head is hidden, kept so the next
        /// toggle can put it back.
        /// </summary>
        private Artifact artifactHead;

        /// <summary>
        /// Part ids saved when switching away from the loaded gender and restored when switching
        /// back.
        /// </summary>
        private int lastEye;

        private int lastHair;

        private int lastMouth;

        /// <summary>
        /// Pending selections taken out of selectedList on a gender switch, or null when there were
        /// none; they are restored on switching back.
        /// </summary>
        private ModelBase lastEyeModel;

        private ModelBase lastHairModel;

        private ModelBase lastMouthModel;

        public App.Model.Avatar CurrentAvatar
        {
            get
            {
                return currentAvatar;
            }
        }

        public override System.Collections.IEnumerator OnLoad(ControllerRequest request)
        {
            artifactHead = null;
            // The header side menu is found once from the current panel and hidden while the
            // dialog is open; OnUnload shows it again.
            if (headerSideMenu == null)
            {
                headerSideMenu = (Global.SceneManager.GetCurrentPanel() as QuestTopPanelController).headerSideMenu;
            }
            if (headerSideMenu != null)
            {
                headerSideMenu.gameObject.SetActive(false);
            }
            yield return CoroutineWrapper.BeginCoroutine(((QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).LoadCustomBG("omm000055", Localization.Get("SalonBGText"), this));
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            // The preview is built only when the base load reports completion, through this
            // callback.
            onLoadComplete = delegate
            {
                CoroutineWrapper.BeginCoroutine(BuildAvatarRoutine());
            };
            req = request;
            // Stays disabled until SelectItem or a gender change makes something pending.
            confirmButton.buttonEnabled = false;
            ItemService service = new ItemService();
            yield return CoroutineWrapper.BeginCoroutine(service.RequestItemList());
            // First owned item whose master type is salon. It is null when none is owned, and the
            // label then shows 0.
            ticket = System.Array.Find(service.items, (App.Model.Item i) => i.Master.type == App.Model.Master.Item.Type.salon);
            if (ticket != null)
            {
                currentOwnLabel.text = string.Format(Localization.Get("RemainTicketCount"), ticket.quantity);
            }
            else
            {
                currentOwnLabel.text = string.Format(Localization.Get("RemainTicketCount"), 0);
            }
            // The price comes from the first salon entry in the item master;
            // OnClickConfirmByOrbButton compares the player's orbs against the same entry.
            useOrbLabel.text = string.Format(Localization.Get("ChangeCostMessage"), MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.salon)[0].price);
            currentOwnOrbLabel.text = string.Format(Localization.Get("PossessionOrb"), Global.UserService.OwnUser.orb);
            renderTexture.SetActive(false);
            // A new Avatar object, so later edits through currentAvatar leave the saved avatar's
            // fields alone until ReplaceToAvatar writes them back.
            currentAvatar = new App.Model.Avatar
            {
                gender = Global.UserService.OwnUser.avatar.gender,
                skin_color = Global.UserService.OwnUser.avatar.skin_color,
                mouth = Global.UserService.OwnUser.avatar.mouth,
                eye = Global.UserService.OwnUser.avatar.eye,
                eye_color = Global.UserService.OwnUser.avatar.eye_color,
                hair = Global.UserService.OwnUser.avatar.hair,
                hair_color = Global.UserService.OwnUser.avatar.hair_color,
                voice = Global.UserService.OwnUser.avatar.voice
            };
            defaultGender = currentAvatar.gender;
            ChangeGenderButtonLabel();
            // The serialize-then-deserialize round trip yields an independent dictionary that the
            // hide-head toggle can change freely.
            currentArtifact = JsonSerializer.Deserialize<Dictionary<string, Artifact>>(JsonWriter.Serialize(Global.UserService.OwnUser.status.dress));
            ButtonBase button = hideHeadButtonLabel.GetComponentInParent<ButtonBase>();
            // The hide-head button is enabled only when a head artifact is equipped and not
            // stealth; a missing, null or stealth head disables it.
            if (currentArtifact.Keys.Contains("head") && currentArtifact["head"] != null && !currentArtifact["head"].stealth)
            {
                button.buttonEnabledStatus = true;
            }
            else
            {
                button.buttonEnabledStatus = false;
            }
            // Reopens the stored tab (0 after an unload) and triggers its click without the sound
            // effect, so its controller fills the list.
            currentSelectedTabController = tabButton[currentTabIndex].salontabController;
            tabButton[currentTabIndex].OnClickWithoutSE();
        }

        /// <summary>
        /// Waits briefly, then for the cached avatar build of the user's uid, and only then shows
        /// the upper-body preview, which OnLoad had hidden.
        /// </summary>
        private System.Collections.IEnumerator BuildAvatarRoutine()
        {
            yield return new WaitForSeconds(0.3f);
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid));
            avatarView.SetAvatarToUpperBody(Global.UserService.OwnUser.status);
            renderTexture.SetActive(true);
        }

        /// <summary>
        /// Restores the header menu and hides the custom background. It also resets the tab index
        /// and pending choices, so the next opening starts on the first tab with nothing selected.
        /// </summary>
        public override System.Collections.IEnumerator OnUnload()
        {
            if (headerSideMenu != null)
            {
                headerSideMenu.gameObject.SetActive(true);
            }
            (Global.SceneManager.GetCurrentPanel() as QuestTopPanelController).HideCustomBG(this);
            currentTabIndex = 0;
            selectedList.Clear();
            yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
        }

        /// <summary>
        /// Rebuilds the preview from currentArtifact and currentAvatar under a loading indicator,
        /// hiding the render texture for the length of the build. Every edit handler starts this
        /// routine.
        /// </summary>
        public System.Collections.IEnumerator UpdateAvatar()
        {
            renderTexture.SetActive(false);
            Indicator.Show(Indicator.Type.Transition, Localization.Get("MissionLoading"));
            yield return avatarView.avatar.Build(currentArtifact, currentAvatar, Global.UserService.OwnUser.job_id);
            Indicator.Hide(Indicator.Type.Transition);
            renderTexture.SetActive(true);
        }

        /// <summary>
        /// Compares the item's id with the saved avatar, not the working one. Part categories cast
        /// the model to AvatarParts and colour categories to AvatarColor. Any other category
        /// returns false.
        /// </summary>
        private bool IsCurrentAvatarId(SalonType type, SalonItemView item)
        {
            App.Model.Avatar avatar = Global.UserService.OwnUser.avatar;
            switch (type)
            {
                case SalonType.eye:
                    return avatar.eye == (item.model as AvatarParts).id;
                case SalonType.hair:
                    return avatar.hair == (item.model as AvatarParts).id;
                case SalonType.mouth:
                    return avatar.mouth == (item.model as AvatarParts).id;
                case SalonType.eye_color:
                    return avatar.eye_color == (item.model as AvatarColor).id;
                case SalonType.hair_color:
                    return avatar.hair_color == (item.model as AvatarColor).id;
                case SalonType.skin_color:
                    return avatar.skin_color == (item.model as AvatarColor).id;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Keeps selectedList limited to real differences. Picking the saved value removes the
        /// entry, and any other value adds or replaces it. Example: saved hair 3, pick 5 adds
        /// hair→5; picking 3 again removes it, and with nothing else pending and the gender
        /// unchanged the confirm button turns off.
        /// </summary>
        public void SelectItem(SalonType type, SalonItemView item)
        {
            if (selectedList.ContainsKey(type))
            {
                if (IsCurrentAvatarId(type, item))
                {
                    selectedList.Remove(type);
                }
                else
                {
                    selectedList[type] = item.model;
                }
            }
            else
            {
                if (!IsCurrentAvatarId(type, item))
                {
                    selectedList.Add(type, item.model);
                }
            }
            confirmButton.buttonEnabled = (selectedList.Count > 0 || (defaultGender != currentAvatar.gender));
            // The working avatar takes the picked id in every case, even when it equals the saved
            // one, so the preview always shows the last pick.
            switch (type)
            {
                case SalonType.eye: currentAvatar.eye = (item.model as AvatarParts).id; break;
                case SalonType.hair: currentAvatar.hair = (item.model as AvatarParts).id; break;
                case SalonType.mouth: currentAvatar.mouth = (item.model as AvatarParts).id; break;
                case SalonType.eye_color: currentAvatar.eye_color = (item.model as AvatarColor).id; break;
                case SalonType.hair_color: currentAvatar.hair_color = (item.model as AvatarColor).id; break;
                case SalonType.skin_color: currentAvatar.skin_color = (item.model as AvatarColor).id; break;
            }
            CoroutineWrapper.BeginCoroutine(UpdateAvatar());
        }

        /// <summary>
        /// Opens the confirm dialog. Tabs and the close button are locked, the dialog scales in,
        /// and the mask fades in. The preview is raised to depth 200 so it stays visible above the
        /// mask; OnClickCloseConfirmDialogButton reverses each step.
        /// </summary>
        public void OnClickSubmitButton()
        {
            for (int i = 0; i < tabButton.Length; i++)
            {
                tabButton[i].IsEnabled = false;
            }
            closeDialogButtonCollider.enabled = false;
            HOTween.To(confirmDialog.transform, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
            mask.gameObject.SetActive(true);
            renderTexture.GetComponent<UITexture>().depth = 200;
            HOTween.To(mask, 0.1f, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseOutCubic));
        }

        public void OnClickResetButton()
        {
            CoroutineWrapper.BeginCoroutine(ResetRoutine());
        }

        /// <summary>
        /// Drops every pending choice, rebuilds the preview from the saved avatar and reloads the
        /// dialog with the request flagged ResetRoutine. currentAvatar stays null from here until
        /// OnLoad runs again and recreates it.
        /// </summary>
        private System.Collections.IEnumerator ResetRoutine()
        {
            selectedList.Clear();
            currentSelectedTabController.ResetItemStatus();
            currentAvatar = null;
            confirmButton.buttonEnabled = false;
            renderTexture.SetActive(false);
            yield return avatarView.avatar.Build(currentArtifact, Global.UserService.OwnUser.avatar, Global.UserService.OwnUser.job_id);
            req.Set("ResetRoutine", true);
            Reload(req, true);
        }

        /// <summary>
        /// A ticket purchase starts only when at least one ticket is owned; otherwise a message
        /// dialog is shown and nothing is sent.
        /// </summary>
        public void OnClickConfirmButton()
        {
            if (ticket != null && ticket.quantity > 0)
            {
                CoroutineWrapper.BeginCoroutine(ConfirmRoutine(true));
            }
            else
            {
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(Localization.Get("LessTicketMessage"), "OK", null));
            }
        }

        public void OnClickConfirmByOrbButton()
        {
            // When orbs fall short of the salon price, the failure dialog's callback opens the
            // shop. The shop's close event then refreshes the orb label so a top-up shows at once.
            if (Global.UserService.OwnUser.orb < MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.salon)[0].price)
            {
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", delegate
                {
                    DialogController.OnCloseStart closeEvent = delegate
                    {
                        currentOwnOrbLabel.text = string.Format(Localization.Get("PossessionOrb"), Global.UserService.OwnUser.orb);
                    };
                    ControllerRequest arg = ControllerRequest.Create("closeEvent", closeEvent);
                    return Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog, arg);
                }), this);
            }
            else
            {
                CoroutineWrapper.BeginCoroutine(ConfirmRoutine(false));
            }
        }

        /// <summary>
        /// Sends the working avatar either with the owned ticket's id and quantity 1, or with the
        /// master salon item's id and quantity 0 for an orb purchase.
        /// </summary>
        private System.Collections.IEnumerator ConfirmRoutine(bool buyWithTicket)
        {
            closeDialogButton.buttonEnabled = false;
            SalonService.AvatarInfo info = new SalonService.AvatarInfo(currentAvatar);
            if (buyWithTicket)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.SalonService.RequestChangeAvatar(ticket.id.ToString(), 1, info, buyWithTicket, false));
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.SalonService.RequestChangeAvatar(MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.salon).ToArray()[0].id.ToString(), 0, info, buyWithTicket, false));
            }
            // The order matters: close the confirm dialog, copy the choices into the saved avatar,
            // fetch the user again, and only then reset, so the reload compares against the new
            // appearance.
            OnClickCloseConfirmDialogButton();
            ReplaceToAvatar();
            yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());
            yield return CoroutineWrapper.BeginCoroutine(ResetRoutine());
            // The close button stays disabled until the preview's render texture is active again.
            while (!renderTexture.activeSelf)
            {
                yield return 0;
            }
            closeDialogButton.buttonEnabled = true;
        }

        /// <summary>
        /// Fetches the orb balance and the own user again, then hands the user to the current
        /// panel's dispatcher and notifies it, so views bound to "user" redraw.
        /// </summary>
        private System.Collections.IEnumerator OnUserUpdate()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOrbBalance());
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));
            PanelController controller = Global.SceneManager.GetCurrentPanel();
            controller.Dispatcher.Set("user", Global.UserService.OwnUser);
            controller.Dispatcher.Notify();
        }

        /// <summary>
        /// Writes the working values into the saved avatar and points status.avatar at that same
        /// object, so both references show the new look before the server refresh.
        /// </summary>
        private void ReplaceToAvatar()
        {
            Global.UserService.OwnUser.avatar.gender = currentAvatar.gender;
            Global.UserService.OwnUser.avatar.skin_color = currentAvatar.skin_color;
            Global.UserService.OwnUser.avatar.mouth = currentAvatar.mouth;
            Global.UserService.OwnUser.avatar.eye = currentAvatar.eye;
            Global.UserService.OwnUser.avatar.eye_color = currentAvatar.eye_color;
            Global.UserService.OwnUser.avatar.hair = currentAvatar.hair;
            Global.UserService.OwnUser.avatar.hair_color = currentAvatar.hair_color;
            Global.UserService.OwnUser.avatar.voice = currentAvatar.voice;
            Global.UserService.OwnUser.status.avatar = Global.UserService.OwnUser.avatar;
        }

        public void OnClickCloseConfirmDialogButton()
        {
            for (int i = 0; i < tabButton.Length; i++)
            {
                tabButton[i].IsEnabled = true;
            }
            closeDialogButtonCollider.enabled = true;
            HOTween.To(confirmDialog.transform, 0.1f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutCubic));
            renderTexture.GetComponent<UITexture>().depth = -200;
            HOTween.To(mask, 0.1f, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic).OnComplete(delegate()
            {
                mask.gameObject.SetActive(false);
            }));
        }

        /// <summary>
        /// Toggles the head artifact in the preview copy only. The first click moves it into
        /// artifactHead and turns the label lemon chiffon, and the next puts it back with a white
        /// label. With neither a head entry nor a stored one, only the redraw happens.
        /// </summary>
        public void OnClickHideHeadButton()
        {
            if (currentArtifact.Keys.Contains("head"))
            {
                artifactHead = currentArtifact["head"];
                currentArtifact.Remove("head");
                hideHeadButtonLabel.SetTextColor(TextViewSetting.FontColor.LemonChiffon);
            }
            else if (artifactHead != null)
            {
                currentArtifact.Add("head", artifactHead);
                artifactHead = null;
                hideHeadButtonLabel.SetTextColor(TextViewSetting.FontColor.White);
            }
            CoroutineWrapper.BeginCoroutine(UpdateAvatar());
        }

        public void OnClickChangeGenderButton()
        {
            // Flips between 1 and 2; any value other than 1 becomes 1.
            currentAvatar.gender = ((currentAvatar.gender != 1) ? 1 : 2);
            ChangeGenderButtonLabel();
            // Moving away from the loaded gender resets eye, hair and mouth to id 1, remembering
            // the old ids and any pending choices for them; moving back restores both. Example:
            // loaded gender 2 with eye 7 pending; a click gives gender 1, eye 1, lastEye 7, and
            // eye removed from selectedList; a second click restores eye 7 and its entry.
            if (currentAvatar.gender != defaultGender)
            {
                lastEye = currentAvatar.eye;
                currentAvatar.eye = 1;
                lastHair = currentAvatar.hair;
                currentAvatar.hair = 1;
                lastMouth = currentAvatar.mouth;
                currentAvatar.mouth = 1;
                if (selectedList.ContainsKey(SalonType.eye))
                {
                    lastEyeModel = selectedList[SalonType.eye];
                    selectedList.Remove(SalonType.eye);
                }
                else
                {
                    lastEyeModel = null;
                }
                if (selectedList.ContainsKey(SalonType.hair))
                {
                    lastHairModel = selectedList[SalonType.hair];
                    selectedList.Remove(SalonType.hair);
                }
                else
                {
                    lastHairModel = null;
                }
                if (selectedList.ContainsKey(SalonType.mouth))
                {
                    lastMouthModel = selectedList[SalonType.mouth];
                    selectedList.Remove(SalonType.mouth);
                }
                else
                {
                    lastMouthModel = null;
                }
            }
            else
            {
                currentAvatar.eye = lastEye;
                currentAvatar.hair = lastHair;
                currentAvatar.mouth = lastMouth;
                if (lastEyeModel != null)
                {
                    if (selectedList.ContainsKey(SalonType.eye))
                    {
                        selectedList[SalonType.eye] = lastEyeModel;
                    }
                    else
                    {
                        selectedList.Add(SalonType.eye, lastEyeModel);
                    }
                }
                if (lastHairModel != null)
                {
                    if (selectedList.ContainsKey(SalonType.hair))
                    {
                        selectedList[SalonType.hair] = lastHairModel;
                    }
                    else
                    {
                        selectedList.Add(SalonType.hair, lastHairModel);
                    }
                }
                if (lastMouthModel != null)
                {
                    if (selectedList.ContainsKey(SalonType.mouth))
                    {
                        selectedList[SalonType.mouth] = lastMouthModel;
                    }
                    else
                    {
                        selectedList.Add(SalonType.mouth, lastMouthModel);
                    }
                }
            }
            // Reloads the open tab so its items match the new gender.
            tabButton[currentTabIndex].salontabController.Reload(null);
            CoroutineWrapper.BeginCoroutine(UpdateAvatar());
            // Same rule as in SelectItem: confirm is enabled by any pending choice or by a gender
            // change alone.
            confirmButton.buttonEnabled = (selectedList.Count > 0 || (defaultGender != currentAvatar.gender));
        }

        /// <summary>
        /// Gender 2 shows the ChangeToMale text; any other value shows ChangeToFemale.
        /// </summary>
        private void ChangeGenderButtonLabel()
        {
            if (currentAvatar.gender == 2)
            {
                changeGenderButtonLabel.text = Localization.Get("ChangeToMale");
            }
            else
            {
                changeGenderButtonLabel.text = Localization.Get("ChangeToFemale");
            }
        }
    }
}
