/*
 * On destruction, a player-side sub character view destroys its avatar object if one exists, then
 * runs base-class cleanup.
 */
using Sy;
using Sy.Util;

using BattleClient.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using App.Controller.Quest;
using App.Model.Master;
using App.View.Battle;
using App.View.Common;
using App.View.Actor;

using Feature = App.Model.Master.Feature;

namespace App.View.Quest
{
    public class QuestProcessSubPlayerView : QuestProcessCharacterViewBase
    {
        public override void OnDestroy()
        {
            // GetAvatar may return null when no avatar was built.
            if (GetAvatar() != null)
                Destroy(GetAvatar());

            base.OnDestroy();
        }

    }
}
