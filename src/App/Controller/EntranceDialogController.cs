/*
 * Rebuilds the own user's avatar after an entrance dialog hands off to another dialog, then frees
 * cached avatar resources not on the cache's keep list. Subclasses set avatarParent first and pass
 * ExecuteBuildAvatar on as a close callback, so the rebuild runs later.
 */
namespace App.Controller
{
    using App.Util;
    using System;
    using System.Collections;
    using UnityEngine;

    public class EntranceDialogController : DialogController
    {
        /// <summary>
        /// When set, BuildAvatar creates a fresh avatar under this transform and then clears the
        /// field. When null, the avatar already in the cache is rebuilt in place.
        /// </summary>
        protected Transform avatarParent;

        protected void ExecuteBuildAvatar()
        {
            CoroutineWrapper.BeginCoroutine(this.BuildAvatar(), null);
        }

        protected IEnumerator BuildAvatar()
        {
            if (this.avatarParent != null)
            {
                var creator = SySingleton<View.Actor.AvatarCache>.Instance.CreateAndPut(Global.UserService.OwnUser.status, this.avatarParent, DateTime.Now, false, null);
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<View.Actor.AvatarCache>.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid), null);
                this.avatarParent = null;
            }
            else
            {
                View.Common.Avatar target;
                App.Model.User user;
                target = SySingleton<View.Actor.AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid).GetComponentInChildren<View.Common.Avatar>();
                user = Global.UserService.OwnUser;
                yield return target.Build(user.status.dress, user.avatar, user.CurrentJob.id, null, false, false);
            }
            SySingleton<View.Actor.AvatarCache>.Instance.FreeAvatarResourcesAll(SySingleton<View.Actor.AvatarCache>.Instance.GetKeepList());
        }
    }
}
