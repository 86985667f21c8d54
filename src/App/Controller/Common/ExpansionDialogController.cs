/*
 * Shows the cost of the next capacity expansion for artifacts, runes or items and performs it with
 * either currency. OnLoad finds the current expansion tier from the request's maxNumber, then
 * follows its next_id to the next tier. It binds that tier's step and prices plus the user's
 * balances to the dispatcher. A click on a currency button leads to OnClickExecute. That method
 * calls the matching service, refreshes the user and the current panel, and closes. The caller's
 * close handler is held back and restored only after a successful expansion.
 */
using System.Collections;

namespace App.Controller.Common
{
  using Util;
  using Model;
  using Service;
  using View.Common;
  using Model.Master;
  using View.Animation;

  public class ExpansionDialogController : DialogController
  {
    private ExpansionCostType possessionType;
    private OnCloseStart closeEvent_;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      possessionType = request.Get<ExpansionCostType>("possessionType");
      int maxNumber = request.Get<int>("maxNumber");
      int nowNumber = request.Get<int>("nowNumber");

      // FindFromMax locates the tier matching the current cap. The dialog then displays the tier
      // that follows it, not the current one.
      var nowExpansion = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.ExpansionCacher, ExpansionCost>.Instance().FindFromMax(possessionType, maxNumber);
      var nextExpansion = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.ExpansionCacher, ExpansionCost>.Instance().FindFromID(nowExpansion.next_id);

      // The title embeds the localized name from key "ExpansionType_" plus the tier type name.
      var dialogTitle = string.Format(Localization.Get("ExpansionDialogTitle"), Localization.Get(string.Format("ExpansionType_{0}", nowExpansion.type.ToString())));

      OnCloseStart closeEvent = request.Get<OnCloseStart>("closeEvent");
      if (closeEvent != null)
      {
        closeEvent_ = closeEvent;
      }
      // Clearing onCloseStart keeps the caller's handler from running if the dialog is dismissed
      // without expanding.
      onCloseStart = null;

      dispatcher.Set("title",       dialogTitle);
      // Shown as "now/max", for example "45/50".
      dispatcher.Set("nowExpansion",string.Format("{0}/{1}",nowNumber,maxNumber));
      dispatcher.Set("step",        nextExpansion.step);
      dispatcher.Set("lupi",        nextExpansion.lupi);
      dispatcher.Set("orb",         nextExpansion.orb);
      dispatcher.Set("userLupi",    string.Format(Localization.Get("PossessionLupi"),Global.UserService.OwnUser.lupi));
      dispatcher.Set("userOrb",     string.Format(Localization.Get("PossessionOrb"),Global.UserService.OwnUser.orb));

      yield return dispatcher.NotifyAsync().AsCoroutine();
    }

    public void OnClickLupi()
    {
      var consumeAmount = (int)dispatcher.Get("lupi");
      // Passes the lupi price and OnClickExecuteLupi as the continuation.
      Lupi.Execute(consumeAmount, OnClickExecuteLupi);
    }

    public IEnumerator OnClickExecuteLupi()
    {
      yield return OnClickExecute(Model.Master.ConsumeType.lupi).AsCoroutine();
    }

    public void OnClickOrb()
    {
      var consumeOrb = (int)dispatcher.Get("orb");
      // With too few orbs, the user is offered the shop dialog and this dialog closes; nothing is
      // spent.
      if (Global.UserService.OwnUser.orb < consumeOrb)
      {
        this.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", () => Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.ShopDialog)));
        Close(true);
      }
      else
      {
        OnClickExecuteOrb().BeginCoroutine();
      }
    }

    public IEnumerator OnClickExecuteOrb()
    {
      yield return OnClickExecute(Model.Master.ConsumeType.orb).AsCoroutine();
    }

    public IEnumerator OnClickExecute(Model.Master.ConsumeType type)
    {
      // closeDialogButton.buttonEnabled acts as a lock, so a second click while a request runs is
      // ignored.
      if (!closeDialogButton.buttonEnabled)yield break;
      closeDialogButton.buttonEnabled = false;

      switch (possessionType)
      {
        case ExpansionCostType.artifact:
          // type selects the currency spent, while possessionType selects which list grows.
          yield return Global.ArtifactService.ExpandArtifactList(type).AsCoroutine();
          break;

        case ExpansionCostType.rune:
          yield return Global.RuneService.ExpandRuneList(type).AsCoroutine();
          break;

        case ExpansionCostType.item:
          // Items use a fresh ItemService instance rather than a global one.
          ItemService service = new ItemService();
          yield return service.ExpandItemList(type).AsCoroutine();
          break;
      }
      // The user is reloaded so that new balances and capacity reach the current panel's "user"
      // binding.
      yield return Global.UserService.RequestOwnUser(useCache: false).AsCoroutine();
      Global.UserService.SetOrbPushTags();

      Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
      yield return Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync().AsCoroutine();

      // Restoring the stored handler makes Close(true) run the caller's callback only after
      // success.
      onCloseStart = closeEvent_;
      closeDialogButton.buttonEnabled = true;
      Close(true);
    }

  }
}
