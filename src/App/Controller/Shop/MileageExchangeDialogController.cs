/*
 * Detail dialog for trading gacha mileage for one artifact. OnLoad looks up the artifact, counts
 * owned copies, and fills the name, level cap, growth maxima, skill texts and cost. The button is
 * enabled only when mileage covers the cost and the stock text is not "0". The exchange button
 * sends the request and refreshes the list and user. It then updates the mileage shop's coin
 * label, shows a confirmation and closes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using App.Util;
using Prefabs = App.Util.SceneManager.Prefabs;
using App.Model.Master;
using static App.Service.GachaService;
using App.View;
using App.View.Common;
using App.View.Gacha;
using App.View.Status;
using BattleServer.Shared.Logic;

namespace App.Controller.Shop {
	public class MileageExchangeDialogController : DialogController
    {
        [SerializeField]private TextView nameLabel;
        [SerializeField]private TextView maxLevelLabel;
        [SerializeField]private TextView medalCount;
        [SerializeField] public TextView limited;
        [SerializeField] public TextView limitedTitle;
        [SerializeField]private EquipmentIconView iconView;
        [SerializeField]private TextView quantity;
        [SerializeField]private TextView[] paramTitle;
        [SerializeField]private TextView[] paramValue;
        [SerializeField]private TextView passiveSkill;
        [SerializeField]private TextView needAmount;
        [SerializeField]private App.View.Common.Button.ButtonBase button;

        private int shopId;
        private GachaExchangeArtifact exchangeArtifact;
        private Artifact artifact;
        /// <summary>
        /// Keeps the close callback taken in OnLoad. Only a successful exchange hands it back.
        /// </summary>
        private OnCloseStart closeStartAction;

        public override IEnumerator OnLoad (ControllerRequest request)
        {
        	// Clearing onCloseStart keeps the close callback from running while the dialog is
        	// open.
        	closeStartAction = onCloseStart;
        	onCloseStart = null;
        	shopId = request.Get<int>("shopId");
        	exchangeArtifact = request.Get<GachaExchangeArtifact>("exchangeArtifact");

        	artifact = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(exchangeArtifact.id);
        	// Copies are matched by master id, so quantity counts every owned artifact of this
        	// kind.
        	List<Model.Artifact.Artifact> artifactList = UserArtifactCacher.Instance().GetAll().Where(a => a.artifactMasterId == artifact.id).ToList();

        	quantity.text = artifactList.Count().ToString();
        	medalCount.text = Global.UserService.OwnUser.privacyData.gacha_mileage.ToString();
        	nameLabel.text = artifact.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
        	maxLevelLabel.text = string.Format( Localization.Get("GachaMaxLevelMessage"), artifact.level_max );

        	button.buttonEnabled = exchangeArtifact.point <= Global.UserService.OwnUser.privacyData.gacha_mileage;

        	Dictionary<string, GrowthParam> growthParamDictionary = artifact.growthParams.basicStatus.GetGrowthParamDictionary();
        	// Hides every row first, so rows beyond the number of growth parameters stay hidden.
        	for(int i = 0; i < paramTitle.Length; i++)
        	{
        		paramTitle[i].gameObject.SetActive(false);	// 一旦全部非表示
        		paramValue[i].gameObject.SetActive(false);
        	}
        	int index = 0;
        	// Fills rows in dictionary order with each parameter's max value, stopping after the
        	// sixth.
        	foreach(var param in artifact.growthParams.basicStatus.GetGrowthParamDictionary() )
        	{
        		paramTitle[index].gameObject.SetActive(true);
        		paramValue[index].gameObject.SetActive(true);
        		paramTitle[index].text = Localization.Get(param.Key);
        		paramValue[index].text = param.Value.max.ToString();
        		index++;

        		if(index==6) break;
        	}

        	iconView.UpdateWidget(Model.Artifact.Artifact.CopyArtifact(artifact));

        	List<string> skills = new List<string>();
        	foreach(var skillId in artifact.passiveSkillIds)
        	{
        		skills.Add( MasterCacher<SkillCacher, Skill>.Instance().FindFromID(skillId).description );
        	}
        	passiveSkill.text = string.Join( "\n", skills.ToArray() );

        	needAmount.text = exchangeArtifact.point.ToString();

			// A null limited text hides both labels. A text of "0" shows them and disables the
			// button whatever the mileage.
			if(exchangeArtifact.limited == null )
        	{
	        	limited.gameObject.SetActive(false);
    	    	limitedTitle.gameObject.SetActive(false);
        	}
        	else
        	{
	        	limited.gameObject.SetActive(true);
    	    	limitedTitle.gameObject.SetActive(true);
        		limited.text = exchangeArtifact.limited;
        		if(exchangeArtifact.limited == "0") button.buttonEnabled = false;
        	}

        	yield return 0;
        }

        public IEnumerator OnClickExchangeButton()
        {
        	// Each step finishes before the next, so the coin label reads the refreshed mileage.
        	yield return this.BeginCoroutine(Global.GachaService.RequestExchange(shopId, artifact.id));
        	yield return this.BeginCoroutine(Global.GachaService.RequestExchangeList());
        	yield return this.BeginCoroutine(Global.UserService.RequestOwnUser(false));
        	var dialog = Global.SceneManager.FindDialog(Prefabs.MileageShopDialog) as MileageShopDialogController;
        	dialog.UpdateCurrentCoin();

        	// DialogOutro実行赦可
        	base.onCloseStart = this.closeStartAction;

			// Closes the alert and returns an enumerator that yields nothing, so the callback ends
			// at once.
			Func<IEnumerator> onOk = () => {
                Global.SceneManager.FindDialog(Prefabs.ShopMiniAlertDialog).Close();
                return (new System.Collections.ArrayList()).GetEnumerator();
			};

        	var request = ControllerRequest.Create(
            		"TitleText", string.Format(Localization.Get("MileageDialogSuccessNote"), artifact.GetNameForGender(Global.UserService.OwnUser.avatar.gender)),
            		"ConfirmText", Localization.Get("MileageDialogSuccessSubNote"),
	                "YesButtonText", Localization.Get("Close"),
                    "onOk", onOk
					);

			// Not awaited, so this dialog closes while the alert opens.
			this.BeginCoroutine(Global.SceneManager.ShowDialog( Prefabs.ShopMiniAlertDialog, request));

        	this.Close();
        }

    }
}
