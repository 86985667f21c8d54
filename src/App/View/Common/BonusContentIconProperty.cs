/*
 * Resolves a bonus reward, given its type and id, into the sprite name, display name and atlas
 * needed to draw its icon. CreateProperty switches on the content type. Most types look the id up
 * in a master cache or master array. Currency-like types use fixed sprite names with localized
 * labels. The exp and ap types may borrow the atlas of a sprite in the open dialog. A failed
 * lookup is logged and leaves those fields null, and BonusContentView draws whatever comes back.
 */
using System;
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using App.Model;
using App.Model.Master;
using App.Util;
using BattleServer.Shared.Logic;

namespace App.View.Common
{
    using Item = App.Model.Master.Item;
    using Job = App.Model.Master.Job;
    /// <summary>
    /// A plain holder filled only by CreateProperty; its public fields stay at their defaults when
    /// a branch cannot fill them.
    /// </summary>
    internal class BonusContentIconProperty
    {
        /// <summary>
        /// テクスチャ扱いかどうかのフラグ
        /// </summary>
        public bool isTexture;

        /// <summary>
        /// 表示用の名前
        /// </summary>
        public string name;

        /// <summary>
        /// アイコン名
        /// </summary>
        public string iconName;

        /// <summary>
        /// アトラス取得用のパス
        /// </summary>
        public string assetPath;

        /// <summary>
        /// アトラス
        /// </summary>
        public UIAtlas atlas;

        /// <summary>
        /// Create Property
        /// </summary>
        /// <returns>The property.</returns>
        /// <param name="content">Content.</param>
        /// <param name="gender">Gender.</param>
        public static BonusContentIconProperty CreateProperty(BonusContent content, int gender)
        {
            // gender matters only for artifacts, whose icon and name vary by it.
            var iconProperty = new BonusContentIconProperty();

            switch (content.type) {

            // Of the listed types, only artifact leaves isTexture false.
            case BonusContentType.artifact:
                var artifactMaster = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(content.id);
                // A missing master entry is logged and leaves iconName, name and atlas as null.
                if (artifactMaster == null) {
                    DebugWrap.LogError("artifactMaster not found. id=" + content.id);
                    break;
                }
                iconProperty.iconName = artifactMaster.GetIconName(gender);
                iconProperty.name = artifactMaster.GetNameForGender(gender);
                // The atlas is chosen from the icon name, so iconName has to be resolved first.
                iconProperty.atlas = artifactMaster.GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.item_bundle:
                // isTexture is set before the lookup, so it stays true even when the bundle is
                // missing.
                iconProperty.isTexture = true;
                var bundle = MasterCacher<ItemBundleCacher, ItemBundle>.Instance().FindFromID(content.id);
                if (bundle == null) {
                    DebugWrap.LogError("bundle not found. id=" + content.id);
                } else {
                    iconProperty.iconName = bundle.GetResourceFileName();
                    iconProperty.name = bundle.name;
                    iconProperty.atlas = bundle.GetAtlas();
                }
                break;

            case BonusContentType.item:
                iconProperty.isTexture = true;
                var item = MasterCacher<ItemCacher, Item>.Instance().FindFromID(content.id);
                if (item == null) {
                    DebugWrap.LogError("item not found. id=" + content.id);
                } else {
                    iconProperty.iconName = item.GetResourceFileName();
                    iconProperty.name = item.name;
                    iconProperty.atlas = item.GetAtlas ();
                }
                break;

            case BonusContentType.chest:
                iconProperty.isTexture = true;
                var chest = MasterCacher<ChestCacher, Chest>.Instance().FindFromID(content.id);
                if (chest == null) {
                    DebugWrap.LogError("chest not found. id=" + content.id);
                } else {
                    iconProperty.iconName = chest.resourceId;
                    iconProperty.name = chest.name;
                    // Chests go through the Item atlas lookup with a fresh Item, passing
                    // resourceId as the sprite name.
                    iconProperty.atlas = new Item().GetAtlas(chest.resourceId);
                }
                break;

            case BonusContentType.rune:
                iconProperty.isTexture = true;
                var rune = MasterCacher<RuneCacher, Rune>.Instance().FindFromID(content.id);
                if (rune == null) {
                    DebugWrap.LogError("rune not found. id=" + content.id);
                } else {
                    iconProperty.iconName = rune.IconSprite;
                    iconProperty.name = rune.name;
                    // Rune and gacha ticket icons find their atlas through the shared
                    // Item.iconAtlasList, keyed by sprite name.
                    iconProperty.atlas = Item.iconAtlasList.GetAtlas(rune.IconSprite);
                }
                break;

            case BonusContentType.gacha_ticket:
                iconProperty.isTexture = true;
                var feature = MasterCacher<FeatureCacher, Feature>.Instance().FindFromID(content.id);
                if (feature == null) {
                    DebugWrap.LogError("gacha not found. id=" + content.id);
                } else {
                    iconProperty.iconName = feature.ticketImage;
                    // The ticket name comes from App.Gacha, given the whole feature, not from a
                    // field of the feature.
                    iconProperty.name = App.Gacha.GetTicketName (feature);
                    iconProperty.atlas = Item.iconAtlasList.GetAtlas(feature.ticketImage);
                }
                break;
                
            case BonusContentType.lupi:
                iconProperty.isTexture = true;
                // Lupi, orb, mileage, token and random rewards ignore content.id and use a fixed
                // sprite with a localized label.
                iconProperty.iconName = "oicur00007";
                iconProperty.name = Localization.Get("Lupi");
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.orb:
            // orb and orb_additional share one branch, so they look the same.
            case BonusContentType.orb_additional:
                iconProperty.isTexture = true;
                iconProperty.iconName = "oicur00001";
                iconProperty.name = Localization.Get("Orb");
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.mileage:
                iconProperty.isTexture = true;
                iconProperty.iconName = "oitkt00009";
                iconProperty.name = Localization.Get("Mileage");
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.token:
                iconProperty.isTexture = true;
                iconProperty.iconName = "oitkt00014";
                iconProperty.name = Localization.Get("Token");
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.ep:
                iconProperty.isTexture = true;
                var epFeature = MasterCacher<FeatureCacher, Feature>.Instance().FindFromID(content.id);
                if (epFeature == null) {
                    DebugWrap.LogError("feature not found. id=" + content.id);
                } else {
                    iconProperty.iconName = epFeature.epImage;
                    iconProperty.name = epFeature.epName;
                    iconProperty.atlas = epFeature.GetEpAtlas();
                }
                break;

            case BonusContentType.map:
                iconProperty.isTexture = true;
                // Maps are found by a linear scan of the missionExplore array rather than through
                // a cache; Array.Find returns null when no entry matches.
                var map = Array.Find(Global.MasterService.missionExplore, a => a.id == content.id);
                if (map == null) {
                    DebugWrap.LogError("map not found. id=" + content.id);
                } else {
                    iconProperty.iconName = map.GetResourceFileName();
                    iconProperty.name = map.name;
                    iconProperty.atlas = map.GetAtlas();
                }
                break;

            case BonusContentType.exp:
                iconProperty.isTexture = true;
                // The sprite name pads the id to two digits: id 3 gives oiexp_00003 and id 12
                // gives oiexp_00012.
                iconProperty.iconName = string.Format("oiexp_000{0}", content.id.ToString("00"));
                var job = MasterCacher<JobCacher, Job>.Instance().FindMasterFromID(content.id);
                // When no job master matches, the sprite name is swapped for a fixed one and name
                // stays null. The atlas is borrowed from the first UISprite under the current
                // dialog if a dialog is active and has one; otherwise atlas stays null.
                if (job == null) {
                    iconProperty.iconName = "exp_002";
                    if (Global.SceneManager.DialogIsActive()) {
                        var sprite = Global.SceneManager.CurrentDialog.GetComponentInChildren<UISprite>();
                        if (sprite != null) {
                            iconProperty.atlas = sprite.atlas;
                        }
                    }
                } else {
                    // The job name fills the placeholder of the localized HelperReportExpLabel
                    // text.
                    iconProperty.name = string.Format (Localization.Get("HelperReportExpLabel"), job.name);
                    iconProperty.atlas =  new Item().GetAtlas(iconProperty.iconName);
                }
                break;
                
            case BonusContentType.ap:
                iconProperty.isTexture = true;
                iconProperty.iconName = "icon_AP_001";
                // AP uses a literal, unlocalized label and the same dialog-borrowed atlas as the
                // exp fallback.
                iconProperty.name = "AP";
                if (Global.SceneManager.DialogIsActive()) {
                    var uiSprite = Global.SceneManager.CurrentDialog.GetComponentInChildren<UISprite>();
                    if (uiSprite != null) {
                        iconProperty.atlas = uiSprite.atlas;
                    }
                }
                break;

            case BonusContentType.guild_key:
                iconProperty.isTexture = true;
                // For guild keys the id is the KeyType value itself; an id outside bronze, silver
                // and gold leaves iconName null, which is still passed to GetAtlas.
                var keyType = (KeyType)content.id;
                switch (keyType) {
                case KeyType.bronze :
                    iconProperty.iconName = "oikey00001";
                    break;
                case KeyType.silver :
                    iconProperty.iconName = "oikey00002";
                    break;
                case KeyType.gold :
                    iconProperty.iconName = "oikey00003";
                    break;
                }
                // Keys get an empty name rather than null.
                iconProperty.name = String.Empty;
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;

            case BonusContentType.random:
                iconProperty.isTexture = true;
                iconProperty.iconName = "oirandom00000";
                iconProperty.name = Localization.Get("RandomReward");
                iconProperty.atlas = new Item().GetAtlas(iconProperty.iconName);
                break;
            }
            // A type with no case above returns a property with isTexture false and all other
            // fields null.
            return iconProperty;
        }

    }

}
