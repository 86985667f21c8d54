/*
 * Shows the items an artifact needs to evolve and sends the item-based evolve request. The base
 * OnLoad calls this SetData, which builds an Evolve model for the artifact, fills the material
 * slots from it, sets the evolve button and centres the material row before the base SetData runs.
 * ShowItemDetailed reads that same model by slot index.
 */
using System.Collections;
using App.View.Common;
using BattleServer.Shared.Logic;
using App.Model;
using App.Util;
using System.Collections.Generic;
using App.View.Common.Button;
using UnityEngine;
using Sy.Util;
using App.Controller;

namespace App.Controller.Status
{
	using Master = App.Model.Master.Artifact;
	
	public class EquipmentEvolveMaterialTab : EquipmentEvolveTab
	{
		[SerializeField]
		private EvolveItemConfirmController evolveItemConfirmController;
		[SerializeField]
		private GameObject necessaryMaterial;
		[SerializeField]
		private List<UISprite> necessaryMaterialSprites;
		[SerializeField]
		private List<TextView> necessaryMaterialLabels;
		
		private Evolve evolve;
		private float necessaryMaterialsWidth = 483;
		
		public override IEnumerator OnLoad (ControllerRequest request)
		{
			// Hidden first so that ShowItemDetailed opens it as a dialog instead of reinitialising
			// it.
			evolveItemConfirmController.gameObject.SetActive(false);
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
		}
		
		protected override IEnumerator SetData ()
		{
			evolve = new Evolve();
			evolve.BaseArtifact = artifact;
			
			ShowItem();
			
			if(artifact.Master.IsEvolve && evolve.CanEvolve) {
				btnEvolution.buttonEnabled = true;
			}
			else {
				btnEvolution.buttonEnabled = false;
			}
			
			necessaryMaterial.SetActive(artifact.Master.IsEvolve);
			
			// The row's width is the right edge of the last active label. Example: a label at x
			// 250 with width 33 gives 283, so the row moves to (483 - 283) * 0.5 = 100.
			float width = 0;
			foreach(TextView materialLabel in necessaryMaterialLabels) {
				if(!materialLabel.gameObject.activeSelf) {
					break;
				}
				width = materialLabel.transform.localPosition.x + materialLabel.width;
			}
			
			necessaryMaterial.transform.localPosition = new Vector3((necessaryMaterialsWidth - width) * 0.5f, 0, 0);
			
			yield return CoroutineWrapper.BeginCoroutine(base.SetData());
		}
		
		protected override int GetEvolveLupi()
		{
			// toArtifact is set by the base SetData, so this cost is valid only after that has
			// run.
			return Master.GetEvolveLupi(artifact.Master.rarity+1, toArtifact.Master.rarity);
		}
		
		protected override IEnumerator ArtifactEvolutionRun()
		{
			btnEvolution.buttonEnabled = false;
			TabsEnabled(false);
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestEvolve(artifact.artifactId), this);
			
			yield return CoroutineWrapper.BeginCoroutine(base.ArtifactEvolutionRun(), this);
		}
		
		public void ShowItemDetailed (string itemIndex)
		{
			int index = int.Parse(itemIndex);
			UISprite itemIcon = necessaryMaterialSprites[index];
			App.Model.Master.Item itemMaster = evolve.MaterialItems[index];
			// An already open confirm dialog is reused and pointed at the new item.
			if(evolveItemConfirmController.gameObject.activeSelf){
				evolveItemConfirmController.Init(itemIcon.gameObject, itemMaster);
			}
			else{
				ControllerRequest request = ControllerRequest.Create (new object[]{"itemIcon", itemIcon.gameObject, "itemMaster", itemMaster});
				
				Global.SceneManager.LoadDialog(evolveItemConfirmController, request, false);
			}
		}
		
		private void AddOutline (UISprite sprite)
		{
			// Clears the outline left by an earlier SetData so that copies do not stack up.
			for (int i = 0; i < sprite.transform.childCount; i++) {
				Destroy(sprite.transform.GetChild(i).gameObject);
			}
			
			UISprite effectSprite = new GameObject().AddComponent<UISprite>();
			effectSprite.atlas = sprite.atlas;
			effectSprite.spriteName = sprite.spriteName;
			
			effectSprite.transform.parent = sprite.transform;
			effectSprite.transform.localPosition = Vector3.zero;
			effectSprite.transform.localRotation = Quaternion.identity;
			effectSprite.transform.localScale = Vector3.one;
			
			// The black copy sits one depth below the icon and is 4 pixels larger, so it shows as
			// a 2-pixel border on each side.
			effectSprite.depth = sprite.depth - 1;
			effectSprite.color = Color.black;
			effectSprite.width = sprite.width + 4;
			effectSprite.height = sprite.height + 4;
		}
		
		private void ShowItem ()
		{
			int i = 0;
			foreach (var item_master in evolve.MaterialItems) {
				// Slots pair with materials by position, so there must be at least as many slots
				// as materials.
				UISprite sprite = necessaryMaterialSprites[i];
				TextView label = necessaryMaterialLabels[i];
				sprite.gameObject.SetActive(true);
				label.gameObject.SetActive(true);
				
				sprite.atlas = item_master.GetAtlas();
				sprite.spriteName = item_master.resourceId;
				sprite.ResetAndUpdateAnchors();
				label.ResetAndUpdateAnchors();
				
				Item item = System.Array.Find(Global.UserService.OwnUser.status.items, (Item userItem) => { return (userItem.id == item_master.id); });
				int quantity = 0;
				if(item != null)
					quantity = item.quantity;
				// Example: owning 3 of a required 5 shows "3/5" in red. An item the user does not
				// own counts as 0.
				label.SetTextColor(quantity < item_master.quantity ? TextViewSetting.FontColor.Red : TextViewSetting.FontColor.White);
				label.text = string.Format("{0}/{1}", quantity, item_master.quantity);
				
				AddOutline(sprite);
				
				i++;
			}
			// Hides the leftover slots, and SetData's width loop stops at the first of them.
			for (int j = i, limit = necessaryMaterialSprites.Count; j < limit; j++) {
				UISprite sprite = necessaryMaterialSprites[j];
				TextView label = necessaryMaterialLabels[j];
				sprite.gameObject.SetActive(false);
				label.gameObject.SetActive(false);
			}
		}
	}
}
