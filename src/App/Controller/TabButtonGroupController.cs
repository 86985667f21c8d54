/*
 * Switches between tab buttons found under this controller. On the first load, every tab is
 * unloaded and the first button is chosen. Later loads keep the current tab, and each load passes
 * its request to that tab. ChangeTab records the new tab, sets each button's enabled flag and
 * loads the chosen tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App.Controller
{
  using View;
  using Util;
  using View.Common;

  public class TabButtonGroupController : ControllerBase
  {
    protected TabButton[] tabButtons;

    public TabButton currentTabButton { get; protected set; }

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      // Includes inactive children; at least one TabButton is required because the first is taken
      // by index.
      tabButtons = GetComponentsInChildren<TabButton>(true);
      // currentTabButton is null only on the first load, so tabs are unloaded just once and a
      // later reload keeps the chosen tab.
      if (currentTabButton == null) {
        foreach (var button in tabButtons) {
          yield return button.UnloadTab().AsCoroutine();
        }
        currentTabButton = tabButtons[0];
      }

      yield return ChangeTab(currentTabButton, request).AsCoroutine();
    }

    public void OnClick(TabButton inButton)
    {
      // Started without waiting and with no request.
      ChangeTab(inButton).AsCoroutine();
    }

    protected virtual IEnumerator ChangeTab(TabButton inButton, ControllerRequest request = null)
    {
      currentTabButton = inButton;
      foreach (var button in tabButtons) {
        // Only the chosen button keeps buttonEnabled true; all others are set false.
        button.buttonEnabled = (button == inButton);
      }

      yield return currentTabButton.LoadTab(request).AsCoroutine();
    }
  }
}
