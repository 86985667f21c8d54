/*
 * Pushes the own user into the current panel's dispatcher and waits for it to notify, then does
 * the same for the world map dialog when it is open, so both headers show current user data.
 * DispatcherNotify starts this as a coroutine without waiting for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;

namespace App.Util
{
using Model.Master;
using Controller;
using Model;

/// <summary>
/// ヘッダー処理.
/// </summary>
public class HeaderManager
{
	public static void DispatcherNotify()
	{
		CoroutineWrapper.BeginCoroutine(DispatcherNotifyAsync(), null);
	}
	
	public static IEnumerator DispatcherNotifyAsync()
	{
        var controller = Global.SceneManager.GetCurrentPanel();

		// ヘッダー更新.
		controller.Dispatcher.Set("user", Global.UserService.OwnUser);
		// The dialog is updated only after the panel's notification finishes.
		yield return CoroutineWrapper.BeginCoroutine(controller.Dispatcher.NotifyAsync(), null);

        var dialogController = Global.SceneManager.FindDialog(SceneManager.Prefabs.WorldMapDialog) as App.Controller.WorldMap.WorldMapDialogController;
        if (dialogController != null) {
            dialogController.Dispatcher.Set("user", Global.UserService.OwnUser);
            yield return CoroutineWrapper.BeginCoroutine(dialogController.Dispatcher.NotifyAsync(), null);
        }
	}
}

}
