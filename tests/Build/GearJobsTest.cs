using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using App.Model.Master;
using App.Service;
using App.Util;
using BattleServer.Shared.Logic;
using Xunit;

namespace Game.Tests.Build
{
	/// <summary>
	/// The gear jobs past equip and enhance, as their dialogs run them: evolve and transcend,
	/// skill synthesis, runes, storage expansion, dyeing and the salon; the same service requests in the
	/// controller's order against the stand-in server, then the server's and the client's view.
	/// </summary>
	[Collection("Engine")]
	public class GearJobsTest
	{
		static User Own { get { return Global.UserService.OwnUser; } }

		static App.Model.Artifact.Artifact Listed(BuildJobsTest.Session session, int id)
		{
			var list = new ArtifactService();
			session.Run(list.RequestList(false));
			return list.artifacts.FirstOrDefault(a => a.artifactId == id);
		}

		[Fact]
		public void EvolveTakesTheShownLupiAndTranscendRaisesTheCount()
		{
			using (var session = new BuildJobsTest.Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var artifact = Global.ArtifactService.artifacts.First(a => a.Master.IsEvolve);
				var to = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(artifact.Master.GetEvolveArtifactId());
				// EquipmentEvolveMaterialTab: the lupi shown, then RequestEvolve and the own user.
				int cost = App.Model.Master.Artifact.GetEvolveLupi(artifact.Master.rarity + 1, to.rarity);
				int lupi = Own.lupi;
				session.Run(Global.ArtifactService.RequestEvolve(artifact.artifactId));
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(artifact.artifactId, Global.ArtifactService.evolveArtifactId);
				Assert.Equal(to.id, Listed(session, artifact.artifactId).artifactMasterId);
				Assert.Equal(lupi - cost, Own.lupi);

				// EquipmentEvolveTranscendTab: the dragged material goes into RequestTranscend.
				var evolved = Listed(session, artifact.artifactId);
				var material = Global.ArtifactService.artifacts.First(a => a.artifactId != artifact.artifactId && a.artifactId != Own.CurrentJob.equipment.mainweapon.artifactId);
				cost = App.Model.Master.Artifact.GetTranscendenceLupi(evolved.level, evolved.Master.rarity);
				session.Run(Global.ArtifactService.RequestTranscend(artifact.artifactId, material.artifactId));
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(evolved.transcendLevel + 1, Listed(session, artifact.artifactId).transcendLevel);
				Assert.Null(Listed(session, material.artifactId));
				Assert.Equal(lupi - App.Model.Master.Artifact.GetEvolveLupi(artifact.Master.rarity + 1, to.rarity) - cost, Own.lupi);
			}
		}

		[Fact]
		public void SynthesizeUsesUpTheMaterialAndTheChosenSkillFillsTheSlot()
		{
			using (var session = new BuildJobsTest.Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var main = Own.CurrentJob.equipment.mainweapon.artifactId;
				var baseArtifact = Global.ArtifactService.artifacts.First(a => a.artifactId == main);
				var use = Global.ArtifactService.artifacts.First(a => a.artifactId != main);
				// EquipmentSynthesizeConfirmController: the slot's candidates, then the synthesis
				// for the lupi the button passes to Lupi.Execute.
				session.Run(Global.ArtifactService.RequestAllSynthesizes(baseArtifact.artifactMasterId, baseArtifact.artifactId, 0));
				Assert.All(ArtifactManager.GetSynthesizeSkills(Global.ArtifactService.synthesizeSkillIds), Assert.NotNull);
				int lupi = Own.lupi;
				int cost = App.Model.Master.Artifact.GetSynthesizeLupi(baseArtifact.level, baseArtifact.Master.rarity);
				session.Run(Global.ArtifactService.RequestSynthesize(baseArtifact.artifactId, 0, use.artifactId));
				session.Run(Global.ArtifactService.RequestList(true));
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(lupi - cost, Own.lupi);
				Assert.Null(Listed(session, use.artifactId));
				Assert.Contains(Global.ArtifactService.synthesizeSkillId, Global.ArtifactService.synthesizeSkillIds);

				// EquipmentSynthesizeSelectController.SelectNewlyIcon keeps the new skill.
				int skill = Global.ArtifactService.synthesizeSkillId;
				session.Run(Global.ArtifactService.RequestSelectSynthesize(baseArtifact.artifactId, 0, skill));
				session.Run(Global.ArtifactService.RequestList());
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				Assert.Equal(skill, UserArtifactCacher.Instance().FindFromID(baseArtifact.artifactId).synthesis[0]);
				Assert.Equal(skill, Listed(session, baseArtifact.artifactId).synthesis[0]);
			}
		}
	

		[Fact]
		public void ConvertedRuneIsHeldMountedRemovedAndSold()
		{
			using (var session = new BuildJobsTest.Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var main = Global.ArtifactService.artifacts.First(a => a.artifactId == Own.CurrentJob.equipment.mainweapon.artifactId);
				var artifact = Global.ArtifactService.artifacts.First(a => a.artifactId != main.artifactId);
				session.Run(Global.RuneService.RequestRuneList());
				int lupi = Own.lupi;
				// RuneCreateController.RuneCreateRunAsync for the master's rune lupi.
				int cost = artifact.Master.runeLupi;
				session.Run(Global.ArtifactService.RequestConvertrune(artifact.artifactId));
				session.Run(Global.ArtifactService.RequestList(true));
				UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				session.Run(Global.UserService.RequestOwnUser(true));
				int runeId = Global.ArtifactService.convertruneIds[0];
				Assert.NotNull(RuneCacher.Instance().FindFromID(runeId));
				Assert.Null(UserArtifactCacher.Instance().FindFromID(artifact.artifactId));
				Assert.Equal(lupi - cost, Own.lupi);
				var held = new RuneService();
				session.Run(held.RequestRuneList());
				var rune = held.list.First(r => r.id == runeId);
				int quantity = Global.RuneService.list.Where(r => r.id == runeId).Sum(r => r.quantity);
				Assert.Equal(quantity + 1, rune.quantity);

				// RuneConfirmDialogController.Equiprune for the rune's lupi_equip; RuneMountDialogController takes it off.
				lupi = Own.lupi;
				session.Run(Global.ArtifactService.RequestEquiprune(main.artifactId, 0, runeId));
				session.Run(Global.ArtifactService.RequestList(true));
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(ArtifactService.EquipRuneStatus.success, Global.ArtifactService.equipStatus);
				Assert.Equal(runeId, Listed(session, main.artifactId).rune[0]);
				Assert.Equal(lupi - rune.Master.lupi_equip, Own.lupi);
				session.Run(Global.ArtifactService.RequestRemoverune(main.artifactId, 0));
				Assert.Equal(0, Listed(session, main.artifactId).rune[0]);

				// RuneSellController: SellRune(rune.Master.id, number) at the master's lupi_sell.
				lupi = Own.lupi;
				session.Run(Global.RuneService.SellRune(rune.Master.id, 1));
				session.Run(Global.RuneService.RequestRuneList());
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(lupi + rune.Master.lupi_sell, Own.lupi);
				Assert.Equal(rune.quantity - 1, Global.RuneService.list.Where(r => r.id == runeId).Sum(r => r.quantity));
			}
		}
	

		/// <summary>
		/// ExpansionDialogController for each holding: the next tier of the ExpansionCost master
		/// from the current maximum, then OnClickExecute with lupi or orbs and the own user.
		/// </summary>
		[Fact]
		public void ExpandRaisesEachLimitByTheNextTiersStepForItsPrice()
		{
			using (var session = new BuildJobsTest.Session())
			{
				var expansions = ArrayMasterCacher<ExpansionCacher, ExpansionCost>.Instance();
				foreach (var (type, pay) in new[] { (ExpansionCostType.artifact, ConsumeType.lupi), (ExpansionCostType.rune, ConsumeType.orb), (ExpansionCostType.item, ConsumeType.lupi) })
				{
					var privacy = Own.privacyData;
					int max = type == ExpansionCostType.artifact ? privacy.max_af_num : type == ExpansionCostType.rune ? privacy.max_rune_num : privacy.max_item_num;
					var next = expansions.FindFromID(expansions.FindFromMax(type, max).next_id);
					int lupi = Own.lupi, orb = Own.orb;
					if (type == ExpansionCostType.artifact) session.Run(Global.ArtifactService.ExpandArtifactList(pay));
					else if (type == ExpansionCostType.rune) session.Run(Global.RuneService.ExpandRuneList(pay));
					else session.Run(new ItemService().ExpandItemList(pay));
					session.Run(Global.UserService.RequestOwnUser(false));

					privacy = Own.privacyData;
					Assert.Equal(max + next.step, type == ExpansionCostType.artifact ? privacy.max_af_num : type == ExpansionCostType.rune ? privacy.max_rune_num : privacy.max_item_num);
					Assert.Equal(pay == ConsumeType.lupi ? lupi - next.lupi : lupi, Own.lupi);
					Assert.Equal(pay == ConsumeType.orb ? orb - next.orb : orb, Own.orb);
				}
			}
		}
	

		[Fact]
		public void DyeTakesTheColorantsAndPutsTheirColorInTheSlot()
		{
			using (var session = new BuildJobsTest.Session())
			{
				session.Run(Global.ArtifactService.RequestList());
				var artifact = Global.ArtifactService.artifacts.First(a => a.artifactId == Own.CurrentJob.equipment.mainweapon.artifactId);
				var items = new ItemService();
				session.Run(items.RequestItemList());
				var dye = items.items.First(i => i.Master.type == App.Model.Master.Item.Type.colorant);
				// StainDialogController.OnClickItemView: the dye for slot 0, its quantity from the
				// colorants master; ConfirmColorChangeDialogController sends one entry per artifact.
				var param = new StainService.ColorParam { id = dye.id, idx = 0 };
				param.qty = MasterCacher<ArtifactColorantsCacher, ArtifactColorants>.Instance().FirstOrDefault(c => c.position == artifact.Master.position.ToString() && c.rarity == artifact.Master.rarity).num;
				var list = new List<StainService.DyingParam> { new StainService.DyingParam { aid = artifact.artifactId.ToString(), color = new[] { param } } };
				session.Run(Global.StainService.RequestArtifactdying(list, false));

				Assert.Equal(dye.quantity - param.qty, Global.StainService.responseItemList.items.First(i => i.id == dye.id).quantity);
				Assert.Equal(dye.Master.color_code, Listed(session, artifact.artifactId).color[0]);
				session.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(dye.Master.color_code, Own.CurrentJob.equipment.mainweapon.color[0]);
			}
		}
	

		[Fact]
		public void SalonChangesTheAvatarForTheSalonItemsOrbPrice()
		{
			using (var session = new BuildJobsTest.Session())
			{
				// SalonDialogController.ConfirmRoutine(false): the master salon item's id, quantity 0.
				var salon = MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.salon).ToArray()[0];
				var avatar = new Avatar { gender = Own.avatar.gender, skin_color = Own.avatar.skin_color, mouth = Own.avatar.mouth, eye = Own.avatar.eye, eye_color = Own.avatar.eye_color, hair = Own.avatar.hair + 1, hair_color = Own.avatar.hair_color, voice = Own.avatar.voice };
				int orb = Own.orb;
				session.Run(Global.SalonService.RequestChangeAvatar(salon.id.ToString(), 0, new SalonService.AvatarInfo(avatar), false, false));
				session.Run(Global.UserService.RequestOrbBalance());
				session.Run(Global.UserService.RequestOwnUser(false));

				Assert.Equal(avatar.hair, Own.avatar.hair);
				Assert.Equal(avatar.hair, session.Stored().avatar.hair);
				Assert.Equal(orb - salon.price, Own.orb);
			}
		}
	}
}
