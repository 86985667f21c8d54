using System.Collections;
using App.Model;
using App.View.Common;
using UnityEngine;

namespace App.Controller.Guild
{
    /// <summary>
    /// Every achievement of the own guild (GuildOptionDialog's list button), newest first as the
    /// service sorts them.
    /// </summary>
    public class GuildAchievementListDialogController : DialogController
    {
        [SerializeField] private ScrollView listView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            listView.UpdateView(request.Get<GuildAchievement[]>("archievements"), false);
            yield return Util.CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
        }
    }
}
