using System;
using System.Linq;
using App;
using App.Model.Artifact;
using App.Service;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Build
{
	/// <summary>
	/// The gear, job, skill and item jobs as a player runs them: from the main screen (Go) through their dialogs by the
	/// host's tap lines, against the stand-in server; then the player as the server now stores it (a fresh read).
	/// </summary>
	[Collection("Engine")]
	public class GearJobsTest
	{
		/// <summary>A line as the host takes it, then frames until the screen shows `until` and no dialog is loading.</summary>
		static void Tap(string line, string until)
		{
			Assert.True(global::Host.Player.Tap(line), line);
			Assert.True(Engine.RunUntil(() => !Global.SceneManager.dialogLoading && global::Host.Player.Screen().Contains(until), 20f), line + " shows no " + until);
		}

		/// <summary>Frames until the condition holds.</summary>
		static void Until(Func<bool> condition)
		{
			Assert.True(Engine.RunUntil(condition, 20f));
		}

		/// <summary>The main screen once its load has taken the day's login (and its bonus) from the server.</summary>
		static Play.Game Start()
		{
			var game = MainScreen();
			Until(() => Global.LoginBonusService.response != null && !Global.SceneManager.dialogLoading);
			return game;
		}

		static App.Model.User Own { get { return Global.UserService.OwnUser; } }

		/// <summary>The player as the server stores it now, through a fresh /user/get.</summary>
		static App.Model.User Stored()
		{
			var service = new UserService();
			Run(service.RequestOwnUser(false));
			return service.OwnUser;
		}

		/// <summary>The player's gear as the server stores it now.</summary>
		static Artifact[] Gear()
		{
			var service = new ArtifactService();
			Run(service.RequestList(false));
			return service.artifacts;
		}

		const string List = "EquipmentEvolveListDialog(Clone)/Panel/EquipmentEvolveList/Scroll/List/";

		/// <summary>The item under the list at `list` that shows the artifact with this id.</summary>
		static string Item(string list, int artifactId)
		{
			string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
			App.View.Status.EquipmentIconView icon = null;
			Until(() => (icon = UnityEngine.Object.FindObjectsOfType<App.View.Status.EquipmentIconView>().FirstOrDefault(v => v.GetArtifact()?.artifactId == artifactId && PathOf(v.transform).EndsWith(list + v.name))) != null);
			return PathOf(icon.transform);
		}

		[Fact]
		public void EquipTwoDraggedPiecesAndSave()
		{
			using (Start())
			{
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				// Iron Sword (2) to the main weapon, Wooden Shield (3) to the shield slot.
				const string Dialog = "EquipmentDialog(Clone)/Panel/";
				Tap("drag " + Item(Dialog + "Scroll/List/", 2) + " > " + Dialog + "Containers/mainweapon", "mainweapon/Name  \"Iron Sword\"");
				Tap("drag " + Item(Dialog + "Scroll/List/", 3) + " > " + Dialog + "Containers/subweapon", "subweapon/Name  \"Wooden Shield\"");
				Tap("tap " + Dialog + "Save", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 2);

				var equipment = Stored().CurrentJob.equipment;
				Assert.Equal(2, equipment.mainweapon.artifactId);
				Assert.Equal(3, equipment.subweapon.artifactId);
			}
		}

		[Fact]
		public void EnhanceAndEvolveFromTheItemMenu()
		{
			using (Start())
			{
				// Enhance Bronze Sword (1) by two levels: the enhance list, the piece, plus once, enhance.
				int lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/Enhance");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Enhance", "EnhanceListTitle");
				Tap("tap " + Item(List, 1), "EquipmentEnhanceDialog(Clone)/Panel/Enhance");
				Tap("tap EquipmentEnhanceDialog(Clone)/Panel/Plus", "EquipmentEnhanceDialog");
				Tap("tap EquipmentEnhanceDialog(Clone)/Panel/Enhance", "EquipmentEnhanceDialog");
				Until(() => Own.lupi == lupi - App.Model.Master.Artifact.GetEnhanceLupi(2, 3));
				Assert.Equal(3, Gear().First(a => a.artifactId == 1).level);
				Assert.Equal(lupi - App.Model.Master.Artifact.GetEnhanceLupi(2, 3), Stored().lupi);
				Tap("tap EquipmentEnhanceDialog(Clone)/Panel/Close", "EnhanceListTitle");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Close", "panel QuestTopPanel");

				// Evolve another Bronze Sword (4) into an Iron Sword for the lupi the material tab shows.
				lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/Evolve");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Evolve", "EvolveListTitle");
				Tap("tap " + Item(List, 4), "MaterialTab/Evolve");
				Tap("tap EquipmentEvolveDialog(Clone)/Panel/MaterialTab/Evolve", "MaterialTab/Result/Ok");
				Assert.Equal(1002, Gear().First(a => a.artifactId == 4).artifactMasterId);
				Assert.Equal(lupi - App.Model.Master.Artifact.GetEvolveLupi(2, 2), Stored().lupi);
			}
		}
	}
}
