using App.Util;
using App.View.Actor;

namespace App.View.Common.Bind
{
    /// <summary>
    /// Put on each character model the avatar cache creates: UpdateView rebuilds the model from
    /// the user's current status when the model is the own user's and that status is newer than
    /// the one it last built from (a build ends with UpdateView, so the same status builds once).
    /// </summary>
    public class BindCharacterView : ViewBase
    {
        private App.Model.Users.UserStatus builtStatus;

        public override void UpdateView()
        {
            var status = Global.UserService.OwnUser.status;
            if (SySingleton<AvatarCache>.Instance.GetUid(this.gameObject) != status.uid || status == builtStatus)
            {
                return;
            }
            builtStatus = status;
            CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.BuildUserAvatar(status, this.gameObject, true), this);
        }
    }
}
