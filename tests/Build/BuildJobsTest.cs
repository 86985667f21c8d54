using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Model.Artifact;
using App.Service;
using App.Util;
using BattleServer.Shared.Logic;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Build
{
	/// <summary>
	/// The character-build jobs as their dialogs run them: the same service requests with the
	/// arguments the controller passes, on frames, against the stand-in game server after the
	/// start's sign-in; then the player as the server now stores it (a fresh /user/get) and the
	/// client's model.
	/// </summary>
	[Collection("Engine")]
	public class BuildJobsTest
	{
		/// <summary>
		/// The stand-in server on a free port and the start's network part (sign-in, masters, own
		/// user); Run plays a coroutine to its end on frames.
		/// </summary>
		public sealed class Session : IDisposable
		{
			readonly GameServer.Server server;

			public Session()
			{
				string root = Play.Root();
				Engine.Reset();
				Engine.DataPath = Path.Combine(root, "src", "Assets");
				Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "build-jobs");
				int port = Play.FreePort();
				server = GameServer.Server.Start(port);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				AppInitialize.InitializeFields();
				Global.Initialize();
				Run(Play.StartNetwork());
			}

			public void Run(IEnumerator job)
			{
				Play.Run(job);
			}

			/// <summary>
			/// The player as the server stores it now, through a fresh /user/get.
			/// </summary>
			public App.Model.User Stored()
			{
				var service = new UserService();
				Run(service.RequestOwnUser(false));
				return service.OwnUser;
			}

			public void Dispose()
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}

		static App.Model.User Own { get { return Global.UserService.OwnUser; } }

		[Fact]
		public void EquipPutsTheDraggedArtifactInTheJobsSlot()
		{
			using (var session = new Session())
			{
				// EquipmentDialogController: OnLoad lists the artifacts; a drop sets the slot; CallAPI saves.
				session.Run(Global.ArtifactService.RequestList());
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				var equipment = new EquipmentStatus();
				var other = Global.ArtifactService.artifacts.First(a => a.artifactId != Own.CurrentJob.equipment.mainweapon.artifactId);
				equipment.SetArtifact(App.Model.Master.Artifact.Position.mainweapon, other);
				session.Run(Global.ArtifactService.RequestEquip(equipment.GetArtifact(), new Dictionary<string, int>(), equipment.stealth));
				session.Run(Global.UserService.RequestOwnUser());

				Assert.Equal(other.artifactId, session.Stored().CurrentJob.equipment.mainweapon.artifactId);
				Assert.Equal(other.artifactId, Own.CurrentJob.equipment.mainweapon.artifactId);
			}
		}

		[Fact]
		public void EnhanceRaisesTheArtifactsLevel()
		{
			using (var session = new Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var artifact = Global.ArtifactService.artifacts.First();
				int level = artifact.level;
				// EquipmentEnhanceController.ArtifactEnhancepRun with two levels added.
				session.Run(Global.ArtifactService.RequestEnhancement(artifact.artifactId, 2));
				session.Run(Global.ArtifactService.RequestList());
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				session.Run(Global.UserService.RequestOwnUser());

				Assert.Equal(level + 2, UserArtifactCacher.Instance().FindFromID(artifact.artifactId).level);
				session.Run(new ArtifactService().RequestList(false));
				Assert.Equal(level + 2, Global.ArtifactService.artifacts.First(a => a.artifactId == artifact.artifactId).level);
			}
		}

		[Fact]
		public void SellTakesTheArtifactAway()
		{
			using (var session = new Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var artifact = Global.ArtifactService.artifacts.First(a => a.artifactId != Own.CurrentJob.equipment.mainweapon.artifactId);
				// EquipmentSellController.ArtifactSellAndUpdate.
				session.Run(Global.ArtifactService.RequestSell(artifact.artifactId));
				session.Run(Global.ArtifactService.RequestList());
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				session.Run(Global.UserService.RequestOwnUser());

				Assert.DoesNotContain(Global.ArtifactService.artifacts, a => a.artifactId == artifact.artifactId);
				Assert.Null(UserArtifactCacher.Instance().FindFromID(artifact.artifactId));
				var list = new ArtifactService();
				session.Run(list.RequestList(false));
				Assert.DoesNotContain(list.artifacts, a => a.artifactId == artifact.artifactId);
			}
		}

		[Fact]
		public void ChangeJobMakesTheChosenJobCurrent()
		{
			using (var session = new Session())
			{
				int jobId = MasterCacher<JobCacher, App.Model.Master.Job>.Instance().ToList().First(j => j.id != Own.job_id).id;
				// JobChangeDialogController: ChangeUserJob(MainJobId, SubJobId), then the own user.
				session.Run(new JobService().ChangeUserJob(jobId, 0));
				session.Run(Global.UserService.RequestOwnUser(true));
				Global.UserService.SetJobPushTags();

				Assert.Equal(jobId, session.Stored().job_id);
				Assert.Equal(jobId, Own.job_id);
				Assert.Equal(jobId, Own.CurrentJob.job_id);
			}
		}

		[Fact]
		public void SetCommandPutsTheSkillsInTheCommandSlots()
		{
			using (var session = new Session())
			{
				// BattleCommandController: InitSkills lists the learned skills; SaveSkillCommand
				// sends one array of slot_num skill ids, 0 for an empty slot.
				var skills = new SkillService();
				session.Run(skills.RequestSkillList(true));
				var commands = new int[Own.privacyData.slot_num];
				commands[commands.Length - 1] = skills.activeSkills[0].id;
				session.Run(new JobService().RequestSetcommand(new List<int[]> { commands }));
				session.Run(Global.UserService.RequestOwnUser(true));

				Assert.Equal(commands, session.Stored().skills.Select(s => s.id));
				Assert.Equal(commands, Own.skills.Select(s => s.id));
			}
		}

		[Fact]
		public void LearnAddsTheSkillAndResetTakesTheLearnedOnesBack()
		{
			using (var session = new Session())
			{
				var skills = new SkillService();
				session.Run(skills.RequestSkillList(true));
				int jobId = Own.job_id;
				int points = Own.CurrentJob.skill_point;
				// SkillLearnDialog offers the job's tree nodes; SkillLearnConfirmDialog.OnClickLearnButton learns one.
				var tree = SkillTreeCacher.Instance().First(t => t.job_id == jobId && !skills.activeSkills.Any(a => a.id == t.skill_id));
				var skill = SkillCacher.Instance().FindMasterFromID(tree.skill_id);
				session.Run(skills.RequestLearn(new Dictionary<string, string> { { "skill_id", skill.id.ToString() }, { "job_id", jobId.ToString() } }));
				session.Run(Global.UserService.RequestOwnUser(true));
				var learned = new SkillService();
				session.Run(learned.RequestSkillList(false));
				Assert.Contains(learned.activeSkills, s => s.id == skill.id);
				Assert.Equal(points - tree.point, Own.CurrentJob.skill_point);

				// SkillResetConfirmDialog: the held reset item, then RequestResetSkill(item.id, jobId).
				var items = new ItemService();
				session.Run(items.RequestItemList());
				var item = Array.Find(items.items, a => a.Master.type == App.Model.Master.Item.Type.sp_reset);
				session.Run(skills.RequestResetSkill(item.id, jobId));
				session.Run(Global.UserService.RequestOwnUser(true));
				session.Run(learned.RequestSkillList(false));
				Assert.DoesNotContain(learned.activeSkills, s => s.id == skill.id);
				Assert.Equal(points, Own.CurrentJob.skill_point);
				Assert.Equal(item.quantity - 1, session.Stored().status.items.First(i => i.id == item.id).quantity);
			}
		}

		[Fact]
		public void ItemSellTakesTheSoldQuantity()
		{
			using (var session = new Session())
			{
				// ItemListDialogController lists the items; ItemSellController.Sell sells some of one.
				var items = new ItemService();
				session.Run(items.RequestItemList());
				var item = items.items.First(i => i.Master.lupi_sell > 0 && i.quantity > 1);
				session.Run(new ItemService().SellItem(item.id, 2));
				session.Run(Global.UserService.RequestOwnUser(true));

				Assert.Equal(item.quantity - 2, Own.status.items.First(i => i.id == item.id).quantity);
				var list = new ItemService();
				session.Run(list.RequestItemList());
				Assert.Equal(item.quantity - 2, list.items.First(i => i.id == item.id).quantity);
			}
		}

		/// <summary>
		/// The lupi a dialog shows is the lupi the server takes or gives: the enhance cost
		/// (Artifact.GetEnhanceLupi over the levels gained), the sale price (Artifact.GetSellLupi of
		/// level and rarity), an item's lupi_sell times the quantity; short of lupi, the enhance
		/// button's Lupi.Execute sends nothing.
		/// </summary>
		[Fact]
		public void TheLupiTheDialogsShowIsWhatTheServerTakesOrGives()
		{
			using (var session = new Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var artifact = Global.ArtifactService.artifacts.First(a => a.artifactId != Own.CurrentJob.equipment.mainweapon.artifactId);
				int lupi = Own.lupi;
				int cost = App.Model.Master.Artifact.GetEnhanceLupi(artifact.level + 1, artifact.level + 2);
				session.Run(Global.ArtifactService.RequestEnhancement(artifact.artifactId, 2));
				session.Run(Global.UserService.RequestOwnUser());
				Assert.Equal(lupi - cost, Own.lupi);

				session.Run(Global.ArtifactService.RequestList());
				artifact = Global.ArtifactService.artifacts.First(a => a.artifactId == artifact.artifactId);
				int price = App.Model.Master.Artifact.GetSellLupi(artifact.level, artifact.Master.rarity);
				session.Run(Global.ArtifactService.RequestSell(artifact.artifactId));
				session.Run(Global.UserService.RequestOwnUser());
				Assert.Equal(lupi - cost + price, Own.lupi);

				var items = new ItemService();
				session.Run(items.RequestItemList());
				var item = items.items.First(i => i.Master.lupi_sell > 0 && i.quantity > 1);
				session.Run(items.SellItem(item.id, 2));
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(lupi - cost + price + 2 * item.Master.lupi_sell, Own.lupi);

				bool sent = false;
				IEnumerator Send()
				{
					sent = true;
					yield break;
				}
				Lupi.Execute(Own.lupi, Send);
				Assert.True(sent);
				sent = false;
				Lupi.Execute(Own.lupi + 1, Send);
				Assert.False(sent);
			}
		}
	}
}
