/*
 * Draws one reward. Setting content resolves it for the gender of the own avatar, writes the
 * quantity label, hides all four icon views and then shows the view the type needs. Runes go to
 * the RuneIconView. Artifacts go to the EquipmentIconView unless isEquipmentArtifact is cleared.
 * Every other known type is drawn as a sprite from the BonusContentIconProperty result. The
 * display name is kept for bonusContentName.
 */
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using App.Controller;
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.Util;
using App.View.Equip;
using App.View.Status;

namespace App.View.Common
{
    /// <summary>
    /// ユーザーに付与される報酬を表示するためのView部品。
    /// 実際に付与されるBonusContentと、UIに乗るオブジェクト名が合致していないとダメですよ。
    /// 
    /// BonusContentのType別で処理を分けているルーティング部。
    /// IconProperty用クラスで、AtlasとかコントロールしているBonusContentIconPropertyクラス。
    /// 装備品JITニセ用のScript。
    /// ルーン専用IconView。
    /// 統一されてない各Prefab。
    /// </summary>
    public class BonusContentView : MonoBehaviour
    {
        /// <summary>
        /// When false, artifacts are drawn as a plain sprite icon instead of a full equipment
        /// preview.
        /// </summary>
        public bool isEquipmentArtifact = true;

        [SerializeField]
        private UISprite icon;

        [SerializeField]
        private UITexture textureView;

        [SerializeField]
        private RuneIconView runeIconView;

        [SerializeField]
        private TextView textQuantity;

        [SerializeField]
        private GameObject[] RarityIcons;

        [SerializeField]
        private EquipmentIconView equipmentIcon;

        /// <summary>
        /// Icon scale as first seen, restored before each sprite icon is drawn.
        /// </summary>
        private Vector3? iconScale;

        /// <summary>
        /// Display name of the last content set, read through bonusContentName.
        /// </summary>
        private string name;

        /// <summary>
        /// Write-only; each assignment redraws the whole view.
        /// </summary>
        public BonusContent content {
            set {
                UpdateContent(value, Global.UserService.OwnUser.avatar.gender);
            }
        }

        /// <summary>
        /// Hides the quantity label; later content assignments do not show it again.
        /// </summary>
        public void QuantityHide()
        {
            textQuantity.gameObject.SetActive(false);
        }

        /// <summary>
        /// 装備プレビュー用のアイコン
        /// </summary>
        public EquipmentIconView GetEquipmentIcon()
        {
            return this.equipmentIcon;
        }

        public string bonusContentName {
            get {
                return name;
            }
        }

        #region private
        private void UpdateContent(BonusContent bonusContent, int gender)
        {
            // Exp shows its amount after an Exp prefix; other types show ×quantity only above 1,
            // so a quantity of 3 shows ×3 and a quantity of 1 shows nothing.
            if (bonusContent.type == BonusContentType.exp) {
                textQuantity.text = string.Format("Exp{0}", bonusContent.quantity);
            } else {
                textQuantity.text = bonusContent.quantity > 1 ? string.Format("×{0}", bonusContent.quantity) : string.Empty;
            }

            // All icon views are hidden first, so nothing from a previous content stays visible
            // when the view is reused.
            runeIconView.gameObject.SetActive(false);
            icon.gameObject.SetActive(false);
            textureView.gameObject.SetActive(false);
            equipmentIcon.gameObject.SetActive(false);

            // Runes return before CreateProperty, so their name comes from UpdateRuneIcon alone.
            if (bonusContent.type == BonusContentType.rune) {
                runeIconView.gameObject.SetActive(true);
                UpdateRuneIcon(bonusContent);
                return;
            }

            var property = BonusContentIconProperty.CreateProperty(bonusContent, gender);

            // Lupi and orb fold the quantity into the name, for example 500 followed by the
            // localized Lupi label, and blank the quantity label set above.
            if (bonusContent.type == BonusContentType.lupi) {

                textQuantity.text = string.Empty;
                name = string.Format("{0}{1}", bonusContent.quantity, Localization.Get("Lupi"));

            } else if (bonusContent.type == BonusContentType.orb || bonusContent.type == BonusContentType.orb_additional) {
                textQuantity.text = string.Empty;
                name = string.Format("{0}{1}", bonusContent.quantity, Localization.Get("Orb"));

            } else {
                name = property.name;
            }

            switch (bonusContent.type) {

            case BonusContentType.artifact:
                if (isEquipmentArtifact) {
                    equipmentIcon.gameObject.SetActive(true);
                    var artifact = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(bonusContent.id);
                    var equipment = App.Model.Artifact.Artifact.CopyArtifact(artifact);
                    // Only the first rune among the additional contents is drawn over the
                    // equipment icon. UpdateRuneIcon also overwrites name, which is why name is
                    // set to the artifact name after the loop.
                    if (bonusContent.addContents.Length > 0) {
                        foreach (var content in bonusContent.addContents) {
                            if (content.type == BonusContentType.rune) {
                                runeIconView.gameObject.SetActive(true);
                                runeIconView.UpdateArtifactIconAddRune();
                                UpdateRuneIcon(content);
                                break;
                            }
                        }
                    }
                    this.name = artifact.GetNameForGender(gender);
                    equipmentIcon.UpdateWidget(equipment);
                } else {
                    UpdateIcon(property);  
                }
                break;

            case BonusContentType.lupi:
            case BonusContentType.orb:
            case BonusContentType.orb_additional:
            case BonusContentType.exp:
            case BonusContentType.chest:
            case BonusContentType.item_bundle:
            case BonusContentType.item:
            case BonusContentType.map:
            case BonusContentType.ep:
            case BonusContentType.gacha_ticket:
            case BonusContentType.guild_key:
            case BonusContentType.mileage:
            case BonusContentType.token:
            case BonusContentType.random:
                UpdateIcon(property);
                break;

            case BonusContentType.ap:
                UpdateIcon(property);
                // The AP sprite is scaled unevenly, to 0.6 by 0.8; UpdateIcon restores the
                // original scale for other types.
                icon.transform.localScale = new Vector3(0.6f, 0.8f);
                break;

            // Types with no case here are logged and leave every icon hidden, although the
            // quantity label and name are already set.
            default:
                DebugWrap.LogError("type not found =" + bonusContent.type + "id=" + bonusContent.id);
                break;
            }
        }

        private void UpdateRuneIcon(BonusContent bonusContent)
        {
            // Looks the rune up in the master cache by id, takes its name and hands it to
            // runeIconView through the rune property.
            var rune = MasterCacher<RuneCacher, App.Model.Master.Rune>.Instance().FindFromID(bonusContent.id);
            this.name = rune.name;
            runeIconView.rune = rune;

        }

        private void UpdateIcon(BonusContentIconProperty property)
        {
            // Captured before the AP branch ever rescales the icon, because that branch calls
            // UpdateIcon first, so the stored value is never the AP scale.
            if (iconScale == null) {
                iconScale = icon.transform.localScale;
            }
            icon.transform.localScale = iconScale.Value;
            icon.atlas = property.atlas;
            icon.spriteName = property.iconName;
            icon.gameObject.SetActive(true);
        }
        #endregion

    }
}
