/*
 * Shows one exchangeable artifact in the mileage shop list and opens its exchange dialog on
 * demand. UpdateWidget resolves the artifact master record from the exchange entry id. It then
 * fills the name, point cost, optional limit text, icon and the number already owned.
 * OnClickDetail finds the exchange series that holds that id and loads the exchange dialog with
 * it.
 */
using App.Controller;
using App.Controller.Shop;
using App.Model;
using App.Model.Master;
using static App.Service.GachaService;
using App.Util;
using App.View.Common;
using App.View.Status;
using BattleServer.Shared.Logic;
using System.Linq;
using UnityEngine;

namespace App.View.Shop
{
  public class MileageShopListItemView : ListViewBase
  {
    public TextView name;
    public TextView amount;
    public TextView point;
    public TextView limited;
    public TextView limitedTitle;
    [SerializeField]
    private EquipmentIconView iconView;
    private GachaExchangeArtifact exchangeArtifact;
    private App.Model.Master.Artifact artifact;

    public override void UpdateView()
    {
    }

    public override void UpdateWidget(ModelBase model)
    {
      this.exchangeArtifact = model as GachaExchangeArtifact;
      this.artifact = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(this.exchangeArtifact.id);
      this.name.text = this.artifact.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
      this.point.text = this.exchangeArtifact.point.ToString();
      // A null limit hides both the limit value and its title; any other string, even an empty
      // one, shows them.
      if (this.exchangeArtifact.limited == null)
      {
        this.limited.gameObject.SetActive(false);
        this.limitedTitle.gameObject.SetActive(false);
      }
      else
      {
        this.limited.gameObject.SetActive(true);
        this.limitedTitle.gameObject.SetActive(true);
        this.limited.text = this.exchangeArtifact.limited;
      }
      this.iconView.UpdateWidget(App.Model.Artifact.Artifact.CopyArtifact(this.artifact));
      // The owned amount is the number of the user's artifacts whose master id matches, e.g. two
      // copies give "2".
      this.amount.text = UserArtifactCacher.Instance().GetAll().Count<App.Model.Artifact.Artifact>(a => a.artifactMasterId == this.artifact.id).ToString();
    }

    public void OnClickDetail()
    {
      MileageShopDialogController shopDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.MileageShopDialog) as MileageShopDialogController;
      // First expects some exchange series to list this artifact id, and that series' id becomes
      // the shopId.
      ControllerRequest request = ControllerRequest.Create("shopId", Global.GachaService.responseExchangeSeries.First<GachaExchangeSeries>(a => a.artifacts.Any<GachaExchangeArtifact>(artifact => artifact.id == this.exchangeArtifact.id)).id, "exchangeArtifact", this.exchangeArtifact);
      // On closing, the mileage dialog is looked up again and its current tab is clicked so the
      // list is rebuilt.
      shopDialog.exchangeDialogController.onCloseStart = () => (Global.SceneManager.FindDialog(SceneManager.Prefabs.MileageShopDialog) as MileageShopDialogController).CurrentTab.OnClick();
      Global.SceneManager.LoadDialog(shopDialog.exchangeDialogController, request, true);
    }
  }
}
