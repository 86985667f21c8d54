/*
 * Guild reward lists grouped by source, where each entry wraps a BonusContent together with an
 * isBonus flag.
 */
namespace App.Model
{
    //中身
    public class GuildRewardContent
    {
        public bool isBonus;
        public BonusContent content;
    }

    //報酬本体
    public class GuildReward
    {
        public GuildRewardContent[] boss_defeat_reward;
        public GuildRewardContent[] first_clear_reward;
        public GuildRewardContent[] treasure_reward;
    }
}
