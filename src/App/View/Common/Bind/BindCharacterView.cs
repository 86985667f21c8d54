using App.Util;
using App.View.Actor;

namespace App.View.Common.Bind
{
    /// <summary>
    /// Put on each character model the avatar cache creates: UpdateView rebuilds the model from
    /// the user's current status when the model is the own user's.
    /// </summary>
    public class BindCharacterView : ViewBase
    {
        public override void UpdateView()
        {
            var status = Global.UserService.OwnUser.status;
            if (SySingleton<AvatarCache>.Instance.GetUid(this.gameObject) != status.uid)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.BuildUserAvatar(status, this.gameObject, true), this);
        }
    }
}
