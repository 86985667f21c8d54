/*
 * Opens the shop dialog for a controller found among this object's parents, and refreshes the user
 * afterwards. ShowShopDialog stops early while a quest is starting, during the tutorial, while a
 * dialog is loading, or when the owning controller is not in loading progress. The equipment, rune
 * mount, item list and package sale controllers get an OnClickExpansion message instead. Otherwise
 * the shop is shown with OnUserUpdate as its user-update callback and the optional close event.
 */
using System.Collections;
using System.Collections.Generic;
using App.Controller;
using App.Controller.ItemList;
using App.Controller.Shop;
using App.Controller.Status;
using App.Controller.WorldMap;
using App.Service;
using App.Util;
using UnityEngine;

namespace App.View.Shop
{
  public class ShopButtonView : MonoBehaviour
  {
    [SerializeField]
    private EventDelegate closeEvent;
    private ControllerBase controller;

    private ControllerBase GetController()
    {
      // The controller is found once by walking up the parents and then cached; the
      // UnityEngine.Object comparison also treats a destroyed controller as missing, so it is
      // looked up again.
      if ((Object) this.controller == (Object) null)
        this.controller = NGUITools.FindInParents<ControllerBase>(this.gameObject);
      return this.controller;
    }

    public void SetCloseEvent(EventDelegate eve)
    {
      this.closeEvent = eve;
    }

    public IEnumerator ShowShopDialog()
    {
      DialogController stgDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog);
      StageSelectController ct = stgDialog as StageSelectController;
      if ((Object) ct != (Object) null && ct.IsStartQuest)
        yield break;
      if (HttpProgress.IsTutorial())
        yield break;
      if (Global.SceneManager.dialogLoading)
        yield break;
      if (!this.GetController().InLoadingProgress)
        yield break;
      if (this.GetController() is EquipmentDialogController || this.GetController() is RuneMountDialogController || (this.GetController() is ItemListDialogController || this.GetController() is EquipmentPackageSaleController))
      {
        this.GetController().SendMessage("OnClickExpansion");
        yield break;
      }
      System.Func<IEnumerator> method = new System.Func<IEnumerator>(this.OnUserUpdate);
      DialogController.OnCloseStart onCloseStart = (DialogController.OnCloseStart) null;
      // When no close event is set this stays null, so the shop receives a null closeEvent entry.
      if (this.closeEvent != null)
        onCloseStart = (DialogController.OnCloseStart) (() => this.closeEvent.Execute());
      ControllerRequest request = ControllerRequest.Create((object) "onUserUpdateEvent", (object) method, (object) "closeEvent", (object) onCloseStart);
      yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog, request, true), null);
    }

    public IEnumerator OnUserUpdate()
    {
      // The own user is fetched again before the enclosing panel's dispatcher is given the new
      // user and notified.
      yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
      PanelController controller = NGUITools.FindInParents<PanelController>(this.gameObject);
      controller.Dispatcher.Set("user", Global.UserService.OwnUser);
      controller.Dispatcher.Notify();
    }
  }
}
