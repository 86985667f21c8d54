/*
 * Data holder for one guild member list row: profile, guild and button type.
 */
namespace App.View.Guild
{
	using App.Model;
	using App.Model.Friend;

	public class GuildMemberLisChildViewModel : ModelBase
	{
		public Profile profile;

		public GuildMemberListChildViewButtonType type;

		public Guild guild;
	}
}
