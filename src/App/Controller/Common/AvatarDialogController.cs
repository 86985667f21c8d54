/*
 * Adds avatar handling to an expansion dialog so that the user's own avatar is restored after the
 * dialog. OnLoad records the parent transform of the cached own avatar, unless a parent was
 * already set. On unload, BuildAvatar either rebuilds the existing cached avatar in place or
 * creates a new one under the stored parent. It then frees avatar resources outside the cache's
 * keep list. avatarParent is cleared after use, so each load decides afresh.
 */
namespace App.Controller.Common
{
  using View;
  using View.Actor;
  using Util;

  using System;
  using System.Collections;

  using UnityEngine;
  using View.Common;

  public class AvatarDialogController : BaseExpansionController
  {

    protected Transform avatarParent;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      // fix : モーダル時にアバターがChair#01について消される
      // avatarParentがnullなら外部から渡されておらず、
      // モーダル内でアバター表示させていたとみなす
      if (avatarParent == null) {
        avatarParent = AvatarCache.Instance.GetAvatar(Global.UserService.OwnUser.uid).transform.parent;
      }
      yield return base.OnLoad(request).AsCoroutine();
    }

    /// <summary>
    /// The two branches handle no stored parent, where the cached avatar is rebuilt with the user's
    /// dress, avatar and current job, and a stored parent, where a new avatar is placed under it
    /// and awaited.
    /// </summary>
    protected IEnumerator BuildAvatar()
    {
      if (avatarParent == null) {
        var avatar = AvatarCache.Instance.GetAvatar(Global.UserService.OwnUser.uid).GetComponentInChildren<View.Common.Avatar>();
        var user = Global.UserService.OwnUser;
        yield return avatar.Build(user.status.dress, user.avatar, user.CurrentJob.id);
      }
      else {
        var avatar = AvatarCache.Instance.CreateAndPut(Global.UserService.OwnUser.status, avatarParent, DateTime.Now);
        yield return AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid).AsCoroutine();
        avatarParent = null;
      }
      // Releases resources for every avatar the cache does not list as kept.
      AvatarCache.Instance.FreeAvatarResourcesAll(AvatarCache.Instance.GetKeepList());
    }

    public override IEnumerator OnUnload()
    {
      // The rebuild is started without being awaited, so the base unload continues while it runs.
      BuildAvatar().AsCoroutine();
      avatarParent = null;
      yield return base.OnUnload().AsCoroutine();
    }
  }
}
