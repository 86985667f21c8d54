/*
 * Fills a status detail dialog with a player's battle parameters and the element of their main
 * weapon. Without a UserStatus in the request, it falls back to the logged-in user's status.
 */
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.Logic;
using App.Util;
using App.Model.Users;
using App.Model;

namespace App.Controller.Status
{
    /// <summary>
    /// 詳細ダイアログのコントローラ
    /// </summary>
    public class StatusDetailDialogController : DialogController
    {
        /// <summary>
        /// 属性
        /// </summary>
        [UnityEngine.SerializeField]
        public App.View.Common.TextView element;
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="request">リクエスト内容</param>
        /// <returns>null</returns>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var status = request.Get<App.Model.Users.UserStatus>("UserStatus");
            if (status == null)
            {
                status = Global.UserService.OwnUser.status;
            }

            var dispatcher = this.dispatcher;
            var params_userStatus_ = status;
            // The same -1, true arguments are used when the summary dialog builds its battle
            // parameters.
            var userParams = App.Model.BattleParams.Create(params_userStatus_, -1, true);
            dispatcher.Set("params", userParams);

            var mainweaponKey = App.Model.Master.Artifact.Position.mainweapon.ToString();
            // An empty main weapon slot gives null, which is handled the same way as a weapon with
            // no element.
            var weapon = params_userStatus_.artifacts.ContainsKey(mainweaponKey) ? params_userStatus_.artifacts[mainweaponKey] : null;
            // Element 0 is treated as having no element, so it shows the localized element_none
            // label.
            if (weapon == null || weapon.Master.element == 0)
            {
                this.element.SetText(Localization.Get("element_none"));
            }
            else
            {
                this.element.SetText(Localization.Get(weapon.Master.GetElementLocalizeKey()));
            }

            dispatcher.Notify();
            // The dispatcher is notified synchronously, so the dialog only waits one frame before
            // it finishes loading.
            yield return 0;
        }
    }
}
