/*
 * Builds a stage's BGM names, landscape id and waves from a depart message. The first three come
 * from the stage master entry for the message's stage id.
 */
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;

namespace BattleServer.Shared.Model
{
    public class StageEnvironment
    {
        public string NormalBGM = string.Empty;
        public string BossBGM = string.Empty;
        public int NormalLandscapeId;
        public Wave[] Waves;

        public static StageEnvironment Create(DepartMessage message)
        {
            var msterStage = MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(message.StageId);
            // An unknown stage id gives empty BGM names, landscape 0 and null waves, and the
            // message's own waves are dropped too.
            if(msterStage == null)
            {
                return new StageEnvironment();
            }
            return new StageEnvironment()
            {
                NormalLandscapeId = msterStage.landscape_id,
                NormalBGM = msterStage.normal_bgm,
                BossBGM = msterStage.boss_bgm,
                Waves = message.Waves
            };
        }
    }
}
