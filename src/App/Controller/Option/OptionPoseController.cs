/*
 * Hosts the pose tabs. On load it selects the first tab without its click sound and plays a
 * balloon sound instead. Saving starts SetRequest on every pose tab child, inactive ones included,
 * and closes without waiting for them.
 */
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using App.Util;
using App.View.Common;
using App.View.Common.Button;


namespace App.Controller.Option
{
    public class OptionPoseController : DialogController
    {
        [UnityEngine.SerializeField]
        private TabManager tabManager;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            List<UnityEngine.GameObject> tabButtons = tabManager.GetTabs();
            // At least one tab is needed; index 0 is the one opened.
            TabChangeButton tabChangeButton = tabButtons[0].GetComponent<TabChangeButton>();

            tabChangeButton.OnClickWithoutSE();
            SyAudio.PlaySE("sys_balloon");
            yield return 0;
        }

        public void SaveAndClose()
        {
            var tabList = this.GetComponentsInChildren<OptionPoseTabController>(true);
            foreach (var item in tabList)
            {
                CoroutineWrapper.BeginCoroutine(item.SetRequest());
            }

            Close();
        }
    }
}
