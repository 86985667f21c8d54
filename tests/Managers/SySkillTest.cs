using Sy.Util;
using Xunit;

namespace Game.Tests.Managers
{
	public class SySkillTest
	{
		[Fact]
		public void ReadSkillsAreCountedPerJobUntilCleared()
		{
			SySkill.ClearConfig();
			SySkill.SetIsRead(1, 10, true);
			SySkill.SetIsRead(1, 11, true);
			SySkill.SetIsRead(1, 12, false);
			SySkill.SetIsRead(2, 10, true);

			Assert.True(SySkill.GetIsRead(1, 10));
			Assert.False(SySkill.GetIsRead(1, 12));
			Assert.False(SySkill.GetIsRead(3, 10));
			Assert.Equal(2, SySkill.CountIsRead(1));

			SySkill.ClearConfig();
			Assert.Equal(0, SySkill.CountIsRead(1));
		}
	}
}
