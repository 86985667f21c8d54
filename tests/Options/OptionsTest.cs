using System.Linq;
using App;
using Sy.Util;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Options
{
	/// <summary>The option jobs, from Go through the header's option menu by tap lines, as a user types them into host/.</summary>
	[Collection("Engine")]
	public class OptionsTest
	{
		[Fact]
		public void TheProfileCommentAndInviteSwitchAreChanged()
		{
			using (Play.MainScreen())
			{
				Play.Option("Profile");
				Assert.True(Tap("type OptionProfileDialog(Clone)/Panel/Comment = Hi there"));
				Assert.True(Tap("tap OptionProfileDialog(Clone)/Panel/Save/Enabled"));
				Play.Closed("OptionProfileDialog");
				Assert.Equal("Hi there", Global.UserService.OwnUser.status.comment);

				// The invite switch alone turns Save on; the server keeps it off, then on again.
				foreach (bool invite in new[] { false, true })
				{
					Play.Option("Profile");
					Assert.DoesNotContain("OptionProfileDialog(Clone)/Panel/Save/Enabled", Screen());
					Assert.True(Tap("tap OptionProfileDialog(Clone)/Panel/EnableInvite"));
					Assert.True(Tap("tap OptionProfileDialog(Clone)/Panel/Save/Enabled"));
					Play.Closed("OptionProfileDialog");
					Assert.Equal(invite, Global.UserService.OwnUser.status.enable_invite);
				}
			}
		}

		[Fact]
		public void TwoNoticeSettingsAreTurnedOff()
		{
			using (Play.MainScreen())
			{
				Play.Option("Notification");
				Assert.Equal(1, Global.OptionService.Options.push_ap_max);
				Assert.Equal(1, Global.OptionService.Options.push_friend_request);
				Assert.True(Tap("tap OptionNoticeDialog(Clone)/Panel/APFull"));
				Assert.True(Tap("tap OptionNoticeDialog(Clone)/Panel/FriendInvite"));
				Assert.True(Tap("tap OptionNoticeDialog(Clone)/Panel/Save"));
				Play.Closed("OptionNoticeDialog");
				// The settings read again after the save are the server's.
				Assert.Equal(0, Global.OptionService.Options.push_ap_max);
				Assert.Equal(0, Global.OptionService.Options.push_friend_request);
				Assert.Equal(1, Global.OptionService.Options.push_chest);
			}
		}

		[Fact]
		public void APhraseIsEdited()
		{
			using (Play.MainScreen())
			{
				Play.Option("Talk");
				// A phrase over twenty characters is refused; the dialog stays open with it.
				Assert.True(Tap("type PhrasesTab/Scroll/List/List00000000000/Input = See you at the north gate"));
				Assert.True(Tap("tap OptionTalkDialog(Clone)/Panel/PhrasesTab/Save"));
				Play.Shown("MiniAlertDialog");
				Assert.True(Tap("tap MiniAlertDialog(Clone)/Panel/Yes"));
				Play.Closed("MiniAlertDialog");
				Assert.Contains("PhrasesTab/Scroll/List/List00000000000/Input = See you at the north gate", Screen());
				Assert.True(Tap("type PhrasesTab/Scroll/List/List00000000000/Input = Over here"));
				Assert.True(Tap("tap OptionTalkDialog(Clone)/Panel/PhrasesTab/Save"));
				Play.Closed("OptionTalkDialog");
				Assert.Equal("Over here", Global.PhraseService.phrases[0].content);
				Assert.Equal("Thanks!", Global.PhraseService.phrases[1].content);

				// Opened again, the dialog shows its phrase tab (the saved phrase) and the tab's Save.
				Play.Option("Talk");
				Assert.True(Engine.RunUntil(() => Screen().Contains("type OptionTalkDialog(Clone)/Panel/PhrasesTab/Scroll/List/List00000000000/Input = Over here") && Screen().Contains("tap OptionTalkDialog(Clone)/Panel/PhrasesTab/Save"), 10f), Screen());
			}
		}

		[Fact]
		public void APoseIsChosen()
		{
			using (Play.MainScreen())
			{
				Play.Option("Pose");
				Assert.True(Tap("tap MenuIdleTab/Motions/List/List00000000001"));
				Assert.True(Tap("tap OptionPoseDialog(Clone)/Panel/MenuIdleTab/Save"));
				Play.Closed("OptionPoseDialog");
				Play.Run(Global.UserService.RequestOwnUser(false));
				Assert.Equal(new[] { 2 }, Global.UserService.OwnUser.status.poses);
			}
		}

		/// <summary>The download fetches each bundle of the server's asset list at the https address the client builds
		/// (the stand-in server's TLS port), then closes the option menu.</summary>
		[Fact]
		public void TheAssetsAreDownloaded()
		{
			using (Play.MainScreen())
			{
				Play.Option("Download");
				Assert.True(Tap("tap OptionDownloadDialog(Clone)/Panel/Download"));
				Play.Closed("OptionDialog");
				Assert.Equal(1f, App.Service.AssetService.TableDownloadProgress);
			}
		}

		[Fact]
		public void TheMusicIsTurnedOff()
		{
			using (Play.MainScreen())
			{
				Play.Option("Sound");
				Assert.True(Tap("tap OptionSoundDialog(Clone)/Panel/Bgm"));
				Assert.True(Tap("tap OptionSoundDialog(Clone)/Panel/Save"));
				Play.Closed("OptionSoundDialog");
				Assert.Equal(0f, SyAudio.BGMVolume);
				Assert.Equal(1f, SyAudio.SEVolume);
				Assert.Contains("BGMVolume", PlayerPrefs.GetString("SyPlayerPrefs"));
			}
		}
	}
}
