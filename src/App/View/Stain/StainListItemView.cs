/*
 * Draws one row of the confirmation list: an artifact's icon, its name for the player's gender,
 * and up to three color slot selectors. Slots at or above the master's color_num are hidden. A
 * slot with a pending change shows "DefaultColor" for id -1; otherwise it shows the colorant's
 * color, icon and owned/needed count. An unchanged slot shows the color of the colorant whose code
 * matches the artifact's current color, or a clear background if none matches.
 */
namespace App.View.Stain
{
    using Artifact = App.Model.Artifact.Artifact;
    using App.Model.Artifact;
    using App.Model.Master;
    using App.Service;
    using App.Util;
    using App.View.Common;
    using App.View.Status;
    using System;
    using App.Controller.Stain;
    using UnityEngine;
    using System.Collections.Generic;
    using BattleServer.Shared.Logic;

    public class StainListItemView : ListViewBase
    {
        public class StainListItemModel : App.Model.ModelBase
        {
            public Artifact                             artifact;
            public Dictionary<int, StainService.ColorParam> stainParams;
            public ItemService                              service;
        }

        [SerializeField]
        private EquipmentIconView iconView;
        [SerializeField]
        private TextView                             nameLabel;

        [SerializeField]
        private StainColorSelectorController[]                       selectors;
        
        
        public override void UpdateWidget(App.Model.ModelBase model)
        {
            StainListItemModel itemModel = model as StainListItemModel;
            nameLabel.text = itemModel.artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
            iconView.UpdateWidget(itemModel.artifact);
            for (int i = 0; i < 3; i++)
            {
                // An artifact with color_num 2 shows slots 0 and 1 and hides slot 2.
                if (i >= itemModel.artifact.Master.color_num)
                {
                    selectors[i].gameObject.SetActive(false);
                }
                else
                {
                    if (itemModel.stainParams.ContainsKey(i))
                    {
                        if (itemModel.stainParams[i].id == -1)
                        {
                            selectors[i].Initialize(true, false, Color.clear , Localization.Get("DefaultColor"));
                            selectors[i].SetIconSprite(string.Empty);
                            // The default choice has no colorant cost, so no count is shown.
                            continue;
                        }
                        StainService.ColorParam param = itemModel.stainParams[i];
                        Item item = MasterCacher<ItemCacher, Item>.Instance().FindFromID(itemModel.stainParams[i].id);
                        App.Model.Item iv = Array.Find(itemModel.service.items, a => a.id == itemModel.stainParams[i].id);
                        // Owned count against param.qty. Owning 1 with 3 needed shows "1/3" in
                        // red, and a colorant missing from the item list counts as 0.
                        selectors[i].Initialize(true, false, item.color, iv != null ? iv.quantity :  0 , param.qty);
                        selectors[i].SetIconSprite(item.resourceId);
                    }
                    else
                    {
                        // Unchanged slots are matched by color code among the colorant-type master
                        // items.
                        Item item = MasterCacher<ItemCacher, Item>.Instance().FindFromType(Item.Type.colorant).Find(a => a.color_code == itemModel.artifact.color[i]);
                        if (item != null)
                        {
                            selectors[i].Initialize(true, false, item.color, string.Empty);
                            selectors[i].SetIconSprite(string.Empty);
                        }
                        else
                        {
                            selectors[i].Initialize(true, false, Color.clear, string.Empty);
                            selectors[i].SetIconSprite(string.Empty);
                        }
                    }
                }
            }
        }
    }
}
