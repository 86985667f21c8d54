using BattleServer.Shared.Message;
using App.Model.Users;

namespace App.Controller.Quest
{
	/// <summary>
	/// What the result screen shows after a cleared quest: the reward, the job level before and
	/// after it, the players of the room who may be asked as friends, and the feature quest result
	/// (null outside a feature quest).
	/// </summary>
	public class QuestResult
	{
		public int stageId;
		public int questId;
		public QuestReward reward;
		public int startLevel;
		public int nextLevel;
		public UserStatus[] requestUsers;
		public FeatureQuestResult feature;
		public int jobId;

		public QuestResult(int stageId, int questId, QuestReward reward, int startLevel, int nextLevel, UserStatus[] requestUsers, FeatureQuestResult feature, int jobId)
		{
			this.stageId = stageId;
			this.questId = questId;
			this.reward = reward;
			this.startLevel = startLevel;
			this.nextLevel = nextLevel;
			this.requestUsers = requestUsers;
			this.feature = feature;
			this.jobId = jobId;
		}
	}
}
