/*
 * Holds the enums of the app's model layer: auto talk triggers, bonus content, key kinds, artifact
 * skill kinds, chat channel commands and types, friend and feed states, master data types, present
 * results and match preferences. Most members use lowercase names and implicit values counted from
 * zero in declaration order. StageGradeType is the only one here with explicit values, and
 * CastTimeTargetType and SkillBoostType are marked Serializable.
 */
using System;

namespace App.Model
{
    public enum AutoTalkType
    {
        questlobby_in,
        questlobby_in_otherpeople,
        questlobby_out_room,
        questlobby_set_ok,
        battlestart_fastwave,
        battle_levelup,
        battle_resurrection,
        battle_defeat_boss,
        battle_win,
        battle_death
    }

    public enum BonusContentType
    {
        lupi,
        orb,
        orb_additional,
        exp,
        ap,
        chest,
        artifact,
        item_bundle,
        item,
        map,
        ep,
        rune,
        gacha_ticket,
        guild_coin,
        guild_exp,
        guild_key,
        guild_chest,
        mileage,
        token,
        random_box,
        random
    }

    /// <summary>
    /// Values follow declaration order: silver 0, gold 1, bronze 2.
    /// </summary>
    public enum KeyType
    {
        silver,
        gold,
        bronze
    }
}

namespace App.Model.Artifact
{
    public enum ArtifactSkillType
    {
        mystery,
        skill,
        passive,
        autoattack,
        npcactive,
        mainactive
    }
}

namespace App.Model.Chat
{
    public enum ChannelMessageCommand
    {
        None,
        /// <summary>
        /// P and Publish are separate members, 1 and 2, so a handler that matches one does not
        /// catch the other.
        /// </summary>
        P,
        Publish,
        Create,
        Delete,
        Rename,
        ChangedMembers,
        FriendRequest,
        FriendAccept,
        QuestInvite,
        ChannelInvite,
        ChannelReject,
        ChannelRemove,
        FeatureFriendRequest,
        FeatureFriendAccept,
        FriendActivity,
        FriendMessage,
        GuildEventUpdate
    }

    public enum ChannelType
    {
        open,
        group,
        personal,
        feed,
        instant,
        invite,
        guild
    }

    /// <summary>
    /// None is 0, so an unset limitation reads as None.
    /// </summary>
    public enum InviteLimitationType
    {
        None,
        JobLv,
        SumStatus,
        TotalJobLv
    }
}

namespace App.Model.Friend
{
    /// <summary>
    /// none is declared last, with value 5, so an unassigned FriendStatusType reads as friend
    /// rather than none.
    /// </summary>
    public enum FriendStatusType
    {
        friend,
        waiting,
        waitfor,
        blacklistmine,
        blacklisttheirs,
        none
    }
}

namespace App.Model.Information
{
    public enum FeedType
    {
        quest_invite,
        chat_invite,
        friend_request,
        friend_accept,
        chat_accept,
        guild_invite,
        guild_requesting,
        console_invite
    }
}

namespace App.Model.Master
{
    [Serializable]
    public enum CastTimeTargetType
    {
        all,
        phy,
        mag,
        specific
    }

    public enum ConsumeType
    {
        orb,
        lupi
    }

    public enum ExpansionCostType
    {
        artifact,
        item,
        rune
    }

    public enum HateBoostTarget
    {
        all,
        damage,
        heal,
        buff,
        debuff
    }

    [Serializable]
    public enum SkillBoostType
    {
        wave_st,
        atk_dmg,
        def_dmg
    }

    /// <summary>
    /// Numbering starts at 1, so default(StageGradeType) is 0, which matches no member.
    /// </summary>
    public enum StageGradeType
    {
        normal = 1,
        hard = 2,
        expert = 3
    }

    public enum TutorialTriggerType
    {
        MyPage,
        CharaMake,
        Gacha
    }
}

namespace App.Model.Present
{
    /// <summary>
    /// success is 0, so an unassigned status reads as success.
    /// </summary>
    public enum PresentStatusType
    {
        success,
        expiration,
        failure,
        received,
        limit_over
    }
}

namespace App.Model.Users
{
    public enum CloseMatchSelectType
    {
        yes,
        no,
        whichever
    }
}
