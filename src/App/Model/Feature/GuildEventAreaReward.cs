// 地力攻略採掘のエリア報酬
namespace App.Model.Feature 
{
    /// <summary>
    /// Reward lists for an area, grouped as first-clear, boss, boss bonus and treasure rewards.
    /// </summary>
    public class GuildEventAreaReward
    {
        public BonusContent[] first_reward;
        public BonusContent[] boss_reward;
        public BonusContent[] boss_bonus_reward;
        public BonusContent[] treasure_reward;
    }
}
