/*
 * A LetterMission that adds bonus text and a failure count and reports itself as a guild mission.
 */
namespace App.Model
{
    public class ResponseGuildMission
    {
        public GuildMission[] mission;
    }

    public class GuildMission : LetterMission
    {
        public string bonus_text;

        // 失敗回数
        public int failure_count;

        public override bool IsGuildMission { get { return true; } }
    }
}
