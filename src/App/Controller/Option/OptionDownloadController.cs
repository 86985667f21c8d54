/*
 * Shows a tips indicator and, once it is up, starts a coroutine that asks for every asset list
 * whose path matches no ignore entry. It copies the table download progress into the indicator
 * animation each frame until the service reports 1, then waits one second and hides the indicator.
 * It then closes this dialog and the option dialog. The device is kept awake from the start of the
 * download until just before the option dialog closes.
 */
using System;


using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.Logic;
using App.Model.Master;
using App.Util;
using App.View.Common;
using App.View.Common.Animation;

namespace App.Controller.Option
{
	public class OptionDownloadController : DialogController
    {
        /// <summary>
        /// Substrings checked with Contains, so any asset path that holds one anywhere is left out
        /// of the batch download.
        /// </summary>
        private static string[] ignoreTable = new[]{
            "artifact/prefab"
        };

        private static bool IsIgnorePath(string path)
        {
            foreach(string ignore in ignoreTable){
                if(path.Contains(ignore))
                    return true;
            }
            
            return false;
        }

		/// <summary>
		/// OptionDownloadController
		/// </summary>
		public OptionDownloadController()
			:base()
		{
            
		}

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield break;
		}

        public void Download()
        {
            Indicator.Show(Indicator.Type.Tips, string.Empty, true, () =>
                {
                    CoroutineWrapper.BeginCoroutine(BatchDownload());
                }
            );
        }

        private IEnumerator BatchDownload()
        {
            // Stops the screen from sleeping during a long download; the setting is put back to
            // the system value before the option dialog is closed.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            string[] list = SySingleton<Sy.Util.SyResources>.Instance.GetAllAssetsLists().Where(path => !IsIgnorePath(path)).ToArray();
            SySingleton<Sy.Util.SyResources>.Instance.DownloadTables(list);
            // Polls once per frame, handing the indicator the same 0..1 value the asset service
            // reports.
            while (Service.AssetService.TableDownloadProgress < 1f)
            {
                IndicatorAnimation.progress = Service.AssetService.TableDownloadProgress;
                yield return 0;
            }

            yield return new UnityEngine.WaitForSeconds(1f);

            Indicator.Hide(Indicator.Type.Tips, true);
            Close(true);

            var optionDialog = Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.OptionDialog);

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            optionDialog.Close(true);
        }
	}
}
