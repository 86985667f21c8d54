/*
 * Fills one reward list row. For a QuestRewardItem with content, it shows the name from
 * BonusContentIconProperty, chosen by the own avatar's gender, and loads the icon texture when an
 * asset path exists. The row is then shown and the base update runs.
 */
using UnityEngine;
using App.Model;
using App.Util;
using App.Controller;
using Sy.Util;
using App.View.Common;

namespace App.View.Quest
{
	public class QuestRewardListItemView : ListViewBase
	{
		[SerializeField]
		private GameObject contentsRoot;

		[SerializeField]
		private TextView itemNameText;

		[SerializeField]
		private UITexture itemTexture;

    	public override void UpdateWidget(ModelBase model)
		{
			// A null model leaves the row as it was and skips the base update.
			if (model == null)
			{
				return;
			}

            var rewardItem = model as QuestRewardItem;
			var content = rewardItem.content;
            if (content != null)
            {
                var property = BonusContentIconProperty.CreateProperty(content, Global.UserService.OwnUser.avatar.gender);
                itemNameText.text = property.name;
                if (property.assetPath != null)
                {
                    Sy.Util.SyResources.LoadRequest(property.assetPath, 
                        (handle) => {
                            // The texture is set inside the load callback, which may come after
                            // the row is already shown.
                            itemTexture.mainTexture = handle.GetObject<Texture2D>(property.iconName);
                        });
                }
            }

			contentsRoot.gameObject.SetActive(true);
            base.UpdateWidget(model);
		}
	}
}
