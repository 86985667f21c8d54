/*
 * Opens the expansion dialog for a possession type, passing the current and maximum numbers and a
 * close callback. It does nothing while the close button is disabled. It shows an error
 * confirmation instead when the master cost row for this maximum has no next step.
 */
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using App.Model;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View.Common;

namespace App.Controller
{
    public class BaseExpansionController : DialogController
    {   
        public void OpenExpansion(ExpansionCostType possessionType, int currentNum, int maxNum, OnCloseStart closeEvent)
        {   
            if (closeDialogButton != null && closeDialogButton.buttonEnabled == false) return;
            
            ExpansionCost result = ExpansionCacher.Instance().FindFromMax(possessionType, maxNum);
            // A next_id of 0 marks the last expansion tier; when no cost row matches maxNum,
            // result is null and the dialog still opens.
            if (result != null && result.next_id == 0)
            {
                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ExpansionMaxError", "OK", null, true, false), this);
                return;
            }

            ControllerRequest request = ControllerRequest.Create("maxNumber", maxNum, "nowNumber", currentNum, "possessionType", possessionType, "closeEvent", closeEvent);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ExpansionDialog, request, true), null);
        }
    }

}
