/*
 * A guild achievement entry with its title, time and rank, plus the response wrapper that lists
 * such entries.
 */
namespace App.Model
{
    using System;

    public class GuildAchievement : ModelBase
    { 
        public string title;
        public DateTime datetime;
        public int rank;
    }
    
    public class ResponseGuildAchievementList
    {
        public GuildAchievement[] achievements;
    }
}
