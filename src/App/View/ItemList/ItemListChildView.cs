/*
 * Shows one item row, either the owned item itself or what the item exchanges into. UpdateWidget
 * shows the bound item and its quantity. UpdateWidgetType branches on the master's exchange type
 * to show a plain item, an artifact or a rune. Only one of the three icon objects is left active.
 * The stored itemData, exposed as item, is what SetItem and UpdateQuantity read.
 */
using UnityEngine;
using App.Model;
using App.Model.Master;
using App.View.Common;
using App.Util;

using Item = App.Model.Item;
using Artifact = App.Model.Artifact.Artifact;
using EquipmentIconView = App.View.Status.EquipmentIconView;
using BattleServer.Shared.Logic;
using System.Collections.Generic;
using App.View.Common.Bind;

namespace App.View.ItemList
{
    public class ItemListChildView : ListViewBase
    {
        [SerializeField] private UISprite itemIcon;
        [SerializeField] private EquipmentIconView equipIcon;
        [SerializeField] private RuneIconView runeIcon;
        [SerializeField] private TextView message;
        [SerializeField] private TextView name;
        [SerializeField] private TextView quantity;
        [SerializeField] private UnityEngine.GameObject exchangeButton;
        private Item itemData;

        #region Dictionaries
        private static Dictionary<string, int> dia;
        #endregion

        /// <summary>
        /// Starts with an empty item, so an exchange type other than the three cases leaves every
        /// label unchanged. For "item", a new item carrying only the exchange id is shown through
        /// SetItem. Artifacts and runes are shown from their master records instead.
        /// </summary>
        public void UpdateWidgetType(Item item)
        {
            itemData = new Item();
            switch (item.Master.exchangeType)
            {
                case ("item"):
                    itemData = new Item() { id = item.Master.exchangeId };
                    SetItem();
                    break;
                case ("artifact"):
                    SetArtifact(MasterCacher<ArtifactCacher, Model.Master.Artifact>.Instance().FindFromID(item.Master.exchangeId));
                    break;
                case ("rune"):
                    SetRune(MasterCacher<RuneCacher, Rune>.Instance().FindFromID(item.Master.exchangeId));
                    break;
            }
        }

        public override void UpdateWidget(ModelBase model)
        {
            base.UpdateWidget(model);
            itemData = model as Item;
            // Items with id 0 or below skip the name and icon but still get the quantity label.
            if (itemData.id > 0)
            {
                SetItem();
            }
            UpdateQuantity();
        }

        private void SetItem()
        {
            // Reads the master through the item property, so it shows whatever itemData currently
            // holds. That may be the exchange target built by UpdateWidgetType.
            var data = item.Master;
            name.text = data.name;
            itemIcon.gameObject.SetActive(true);
            itemIcon.atlas = data.GetAtlas();
            itemIcon.spriteName = data.GetResourceFileName();
            if (equipIcon != null)
            {
                equipIcon.gameObject.SetActive(false);
            }
            if (runeIcon != null)
            {
                runeIcon.gameObject.SetActive(false);
            }
            if (message != null)
            {
                message.text = data.description;
            }
            if (exchangeButton != null)
            {
                // The exchange button appears only when this item's master has an exchange id
                // above zero.
                exchangeButton.SetActive(itemData.Master.exchangeId > 0);
            }
        }

        private void SetArtifact(Model.Master.Artifact master)
        {
            // The artifact name depends on the player's avatar gender.
            int gender = Global.UserService.OwnUser.avatar.gender;
            name.text = master.GetNameForGender(gender);
            equipIcon.gameObject.SetActive(true);
            itemIcon.gameObject.SetActive(false);
            runeIcon.gameObject.SetActive(false);
            // The equipment icon is fed an artifact built from the master record, not an owned
            // artifact.
            equipIcon.UpdateWidget(Artifact.CopyArtifact(master));
        }

        private void SetRune(Rune master)
        {
            name.text = master.name;
            runeIcon.gameObject.SetActive(true);
            equipIcon.gameObject.SetActive(false);
            itemIcon.gameObject.SetActive(false);
            runeIcon.rune = master;
        }

        /// <summary>
        /// Shows the count as "x" followed by the number. A quantity of 5 gives "x5".
        /// </summary>
        private void UpdateQuantity()
        {
            quantity.text = string.Format("x{0}", item.quantity);
        }

        public Item item
        {
            get
            {
                return this.itemData;
            }
        }

        public void SetIconColor(UnityEngine.Color color)
        {
            this.itemIcon.color = color;
        }

        /// <summary>
        /// Recolors every TextView under this row, including the name, message and quantity labels.
        /// </summary>
        public void SetTextColor(TextViewSetting.FontColor color)
        {
            var texts = GetComponentsInChildren<TextView>();
            foreach (var text in texts)
            {
                text.SetTextColor(color);
            }
        }

        public string GetName()
        {
            return name.text;
        }
    }
}
