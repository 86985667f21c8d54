/*
 * Declares the view-side contracts. IView answers OnNotify and IsReady, and IListView refreshes
 * one widget from a ModelBase. The file also holds enums for battle balloons, location categories
 * and types, mileage tabs and guild member buttons, a delegate for type-write completion, and a
 * serializable struct that pairs a monster id with a RenderTransform.
 */
using System;

namespace App.View
{
    public interface IListView
    {
        void UpdateWidget(App.Model.ModelBase model);
    }

    public interface IView
    {
        void OnNotify();

        bool IsReady();
    }
}

namespace App.View.Battle
{
    public enum BalloonSourceType
    {
        System,
        Player,
        Friend,
        MonsterToPlayer,
        MonsterToOther
    }

    public enum BalloonSubType
    {
        Normal,
        ArtifactSkillDamage,
        ArtifactSkillHeal,
        ArtifactSkillDebuff
    }

    public enum BalloonType
    {
        /// <summary>
        /// Action is 0, so an unset BalloonType reads as Action.
        /// </summary>
        Action,
        Chat
    }
}

namespace App.View.Common
{
    public enum LocationCategory
    {
        unknown,
        map,
        character
    }

    public enum LocationType
    {
        none,
        effect_root,
        effect_head_top,
        effect_head_front,
        effect_spine,
        effect_spine_center,
        effect_breath,
        effect_scale,
        shadow,
        all
    }

    public enum MapLocationType
    {
        none,
        effect_all_player,
        effect_all_enemy,
        effect_all_center
    }

    public delegate void OnCompleteTypeWrite();
}

namespace App.View.Common.Button
{
    public enum MileageTabType
    {
        HeavyArmor,
        LightArmor,
        AttackCloth,
        HealCloth,
        LightCloth,
        Special
    }
}

namespace App.View.Guild
{
    public enum GuildMemberListChildViewButtonType
    {
        NoButton,
        RequestedInvite,
        ChangeLeader,
        ChangeSubLeader,
        FireMember
    }
}

namespace App.View.Quest
{
    /// <summary>
    /// Marked Serializable, with two public fields and no methods; being a struct it is copied on
    /// assignment, so changing a copy's monsterId leaves the original as it was.
    /// </summary>
    [Serializable]
    public struct MonsterModelTransform
    {
        public int monsterId;
        public RenderTransform transform;
    }
}
