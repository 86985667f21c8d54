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
		/// <summary>A line as the host takes it, then frames until the screen shows `until` and no dialog or tab is loading.</summary>
		static void Tap(string line, string until)
		{
			Assert.True(global::Host.Player.Tap(line), line);
			Assert.True(Engine.RunUntil(() => !Global.SceneManager.dialogLoading && !Global.SceneManager.tabLoading && global::Host.Player.Screen().Contains(until), 20f), line + " shows no " + until);
		}

		/// <summary>Frames until the condition holds.</summary>
		static void Until(Func<bool> condition)
		{
			Assert.True(Engine.RunUntil(condition, 20f));
		}

		/// <summary>The main screen once its load has taken the day's login (and its bonus) from the server.</summary>
		static Play.Game Start(Action<Newtonsoft.Json.Linq.JObject> data = null)
		{
			var game = MainScreen(data);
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
		public void EquipTwoDraggedPiecesKeepThemAsANamedSetAndPutItOnAfterARestart()
		{
			using (var game = Start())
			{
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				// Wooden Shield (3) to the shield slot beside the Bronze Sword (1) worn: both are saved.
				const string Dialog = "EquipmentDialog(Clone)/Panel/";
				// The dialog counts the pieces held and shows the cost allowed.
				Assert.Equal(Gear().Length + "/" + Own.privacyData.max_af_num, Label(Dialog + "ArtifactNum"));
				Assert.Equal(Own.privacyData.cost.ToString(), Label(Dialog + "MaxCost"));
				Tap("drag " + Item(Dialog + "Scroll/List/", 3) + " > " + Dialog + "Containers/subweapon", "subweapon/Name  \"Wooden Shield\"");
				Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.subweapon?.artifactId == 3);
				Assert.Equal(1, Stored().CurrentJob.equipment.mainweapon?.artifactId);
				Assert.Equal(Gear().Where(a => a.artifactId == 1 || a.artifactId == 3).Sum(a => a.Master.cost).ToString(), Label(Dialog + "UsedCost"));

				// Iron Sword (2) to the main weapon.
				Tap("drag " + Item(Dialog + "Scroll/List/", 2) + " > " + Dialog + "Containers/mainweapon", "mainweapon/Name  \"Iron Sword\"");
				Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 2);

				var equipment = Stored().CurrentJob.equipment;
				Assert.Equal(2, equipment.mainweapon.artifactId);
				Assert.Equal(3, equipment.subweapon.artifactId);

				// The equipment kept as a named set.
				const string Set = "EquipmentSet(Clone)/Panel/";
				var sets = new ArtifactService();
				var thrown = new System.Collections.Generic.List<string>();
				Application.LogCallback heard = (line, stack, type) => { if (type == LogType.Exception && !line.Contains("ErrorLogAsException")) thrown.Add(line); };
				Application.logMessageReceived += heard;
				Tap("tap " + Dialog + "Set", "ComboBox/Title  \"Set 1\"");
				Tap("type " + Set + "Name = Main gear", "Name = Main gear");
				Tap("tap " + Set + "Save", "\"EquipmentSetDone\"");
				Run(sets.RequestSetList());
				Assert.Equal("Main gear", sets.artifactsets[0].name);
				Assert.Equal(2, sets.artifactsets[0].equips.mainweapon.artifactId);
				Assert.Equal(3, sets.artifactsets[0].equips.subweapon.artifactId);
				// Its list: a row per slot, the 12 empty ones as the status summary's list shows them.
				string[] Rows() { return System.Text.RegularExpressions.Regex.Matches(global::Host.Player.Screen(), System.Text.RegularExpressions.Regex.Escape(Set) + "Equipment/List/List\\d+/Name  \"(.*)\"").Select(m => m.Groups[1].Value).ToArray(); }
				var rows = new[] { "Iron Sword", "Wooden Shield" }.Concat(Enumerable.Repeat("NoArtifact", 12));
				Assert.Equal(rows, Rows());
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", "dialog EquipmentSet");
				Tap("tap " + Set + "Close", "dialog EquipmentDialog");
				Closed("EquipmentSet");

				// A Bronze Sword (4) on instead; after a restart the set opens under its name and its Equip puts the Iron Sword on again.
				Tap("drag " + Item(Dialog + "Scroll/List/", 4) + " > " + Dialog + "Containers/mainweapon", "mainweapon/Name  \"Bronze Sword\"");
				Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 4);
				game.Restart();
				Engine.RunUntil(() => false, 0.2f);
				Tap("Go", "panel QuestTopPanel");
				Until(() => Global.LoginBonusService.response != null && !Global.SceneManager.dialogLoading);
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				Tap("tap " + Dialog + "Set", "ComboBox/Title  \"Main gear\"");
				Assert.Equal("Main gear", Label(Set + "Name = "));
				Assert.Equal(rows, Rows());
				Tap("tap " + Set + "Equip", "tap " + Dialog + "Save/Enabled");
				Assert.Contains("mainweapon/Name  \"Iron Sword\"", global::Host.Player.Screen());
				Application.logMessageReceived -= heard;
				Assert.Empty(thrown);
				Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 2);
				Assert.Equal(2, Stored().CurrentJob.equipment.mainweapon.artifactId);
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
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Enhance/Enabled", "EnhanceListTitle");
				Tap("tap " + Item(List, 1), "EquipmentEnhanceDialog(Clone)/Panel/Enhance");
				Tap("tap EquipmentEnhanceDialog(Clone)/Panel/Plus", "(+2)");
				// Its name and level with the levels to add, their cost and the lupi held.
				Assert.Equal("Bronze Sword　Lv.1 [FFFF00](+2)[-]", Label("EquipmentEnhanceDialog(Clone)/Panel/Name"));
				Assert.Equal(App.Model.Master.Artifact.GetEnhanceLupi(2, 3).ToString(), Label("EquipmentEnhanceDialog(Clone)/Panel/NeedLupi"));
				Assert.Equal(lupi.ToString(), Label("EquipmentEnhanceDialog(Clone)/Panel/Lupi"));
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
				// Each evolvable piece's back light shows.
				var evolvable = UnityEngine.Object.FindObjectsOfType<App.View.Status.EquipmentIconView>().Where(v => v.GetArtifact()?.Master.IsEvolve == true && v.transform.parent.name == "List");
				Assert.NotEmpty(evolvable);
				Assert.All(evolvable, v => Assert.True(v.transform.Find("BackLight").gameObject.activeSelf));
				Tap("tap " + Item(List, 4), "MaterialTab/Evolve");
				// The material tab names the piece and what it becomes, with their levels.
				Assert.Equal("Bronze Sword Lv.1/10", Label("MaterialTab/Name") + " " + Label("MaterialTab/Level"));
				Assert.Equal("Iron Sword Lv.1/[ffff00]10[-]", Label("MaterialTab/To/Name") + " " + Label("MaterialTab/To/Level"));
				Tap("tap EquipmentEvolveDialog(Clone)/Panel/MaterialTab/Evolve", "MaterialTab/Result/Ok");
				var evolved = Gear().First(a => a.artifactId == 4);
				Assert.Equal(1002, evolved.artifactMasterId);
				Assert.Equal(evolved.Master.color, evolved.color);
				Assert.Equal(lupi - App.Model.Master.Artifact.GetEvolveLupi(2, 2), Stored().lupi);

				// Put on, it opens the dye shop: it has no colour slot, so a dye picks none and Done stays off.
				Tap("tap EquipmentEvolveDialog(Clone)/Panel/Close", "EvolveListTitle");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Close", "panel QuestTopPanel");
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				PutOnFromItsDetail(4, "mainweapon/Name  \"Iron Sword\"");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 4);
				Tap("tap EquipmentDialog(Clone)/Panel/Close/Enabled", "panel QuestTopPanel");
				Tap("tap QuestTopPanel(Clone)/Footer/Adventure", "AdventureEntranceDialog(Clone)/Panel/Stain");
				Tap("tap AdventureEntranceDialog(Clone)/Panel/Stain", Stain + "MainWeapon/Scroll/List/List00000000001/Name  \"Red Dye\"");
				var thrown = new System.Collections.Generic.List<string>();
				Application.LogCallback heard = (line, stack, type) => { if (type == LogType.Exception && !line.Contains("ErrorLogAsException")) thrown.Add(line); };
				Application.logMessageReceived += heard;
				Tap("tap " + Stain + "MainWeapon/Scroll/List/List00000000001/Enabled", "dialog StainDialog");
				Application.logMessageReceived -= heard;
				Assert.Empty(thrown);
				Assert.DoesNotContain("Slots/Slot0", global::Host.Player.Screen());
				Assert.False(global::Host.Player.Tap("tap " + Stain + "Done/Enabled"));
			}
		}

		[Fact]
		public void SynthesizeConvertToARuneSellTheRuneAndExpandStorage()
		{
			using (Start())
			{
				// Synthesize two Bronze Swords (4, 5) into one Iron Sword for the pair's price.
				const string Synth = "EquipmentPackageSynthesizeDialog(Clone)/Panel/";
				int lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/Synthesize");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Synthesize", "PackageSynthesizeButton");
				Tap("tap " + Item(Synth + "Scroll/List/", 4), Synth + "Price");
				Tap("tap " + Item(Synth + "Scroll/List/", 5), "Price  \"600\"");
				Tap("tap " + Synth + "Synthesize", "Result/Scroll/List/1  \"Iron Sword\"");
				var gear = Gear();
				Assert.Equal(1002, gear.First(a => a.artifactId == 4).artifactMasterId);
				Assert.Equal(gear.First(a => a.artifactId == 4).Master.color, gear.First(a => a.artifactId == 4).color);
				Assert.DoesNotContain(gear, a => a.artifactId == 5);
				Assert.Equal(lupi - App.Model.Master.Artifact.GetEvolveSynthesizeLupi(1, 2), Stored().lupi);
				Tap("tap Result/Close", Synth + "Close");
				Tap("tap " + Synth + "Close", "panel QuestTopPanel");

				// Convert Iron Sword (6) to a rune for its rune lupi.
				lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/Rune");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Rune/Enabled", "RuneCreateButton");
				Tap("tap " + Item(Synth + "Scroll/List/", 6), "Price  \"100\"");
				Tap("tap " + Synth + "Synthesize", "Result/Scroll/List/1  \"Power Rune\"");
				Assert.DoesNotContain(Gear(), a => a.artifactId == 6);
				Assert.Equal(lupi - 100, Stored().lupi);
				Tap("tap Result/Close", Synth + "Close");
				Tap("tap " + Synth + "Close", "panel QuestTopPanel");

				// Sell one of the runes from the list's rune tab.
				var runes = new RuneService();
				Run(runes.RequestRuneList());
				int held = runes.list.Sum(r => r.quantity);
				lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/List");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/List", "Tabs/RuneTab");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Tabs/RuneTab", "RuneList/Scroll/List/List00000000000/Name  \"Power Rune\"");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/RuneList/Scroll/List/List00000000000", "RuneSellDialog(Clone)/Panel/Number/Sell");
				// At 0 Sell is off: its tap finds nothing; back at 1 it sells one.
				Tap("tap RuneSellDialog(Clone)/Panel/Number/Minus", "Number/Count  \"0\"");
				Assert.False(global::Host.Player.Tap("tap RuneSellDialog(Clone)/Panel/Number/Sell/Enabled"));
				Tap("tap RuneSellDialog(Clone)/Panel/Number/Plus", "Number/Count  \"1\"");
				Tap("tap RuneSellDialog(Clone)/Panel/Number/Sell/Enabled", "Expansion/Num  \"" + (held - 1) + "/100\"");
				Run(runes.RequestRuneList());
				Assert.Equal(held - 1, runes.list.Sum(r => r.quantity));
				Assert.Equal(lupi + 20, Stored().lupi);

				// Expand the rune storage by the next tier for lupi.
				var next = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.ExpansionCacher, App.Model.Master.ExpansionCost>.Instance();
				var tier = next.FindFromID(next.FindFromMax(App.Model.Master.ExpansionCostType.rune, 100).next_id);
				lupi = Stored().lupi;
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Expansion/Button", "ExpansionDialog(Clone)/Panel/Lupi");
				// The runes held of the storage, and the tier's step, lupi and orbs.
				Assert.Equal(held - 1 + "/100 " + tier.step, Label("ExpansionDialog(Clone)/Panel/Now") + " " + Label("ExpansionDialog(Clone)/Panel/Step"));
				Assert.Equal(tier.lupi + " " + tier.orb, Label("ExpansionDialog(Clone)/Panel/Lupi") + " " + Label("ExpansionDialog(Clone)/Panel/Orb"));
				Tap("tap ExpansionDialog(Clone)/Panel/Lupi", "\"ExpansionMaxUpMessage\"");
				var stored = Stored();
				Assert.Equal(100 + tier.step, stored.privacyData.max_rune_num);
				Assert.Equal(lupi - tier.lupi, stored.lupi);
			}
		}

		[Fact]
		public void SellGearFromTheSaleList()
		{
			using (Start())
			{
				// Check Iron Sword (2) and Bronze Sword (7) in the sale list and sell them.
				int lupi = Stored().lupi;
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/Sell");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/Sell", "EquipmentEvolveListDialog(Clone)/Panel/Sell");
				int price = App.Model.Master.Artifact.GetSellLupi(1, 2) + App.Model.Master.Artifact.GetSellLupi(1, 1);
				Tap("tap " + Item(List, 2), "Price");
				Tap("tap " + Item(List, 7), "Price  \"" + price + "\"");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Sell", "Price  \"0\"");
				var gear = Gear();
				Assert.DoesNotContain(gear, a => a.artifactId == 2 || a.artifactId == 7);
				Assert.Equal(lupi + price, Stored().lupi);
			}
		}

		[Fact]
		public void SellAndExchangeItems()
		{
			using (Start())
			{
				const string Items = "EquipmentEvolveListDialog(Clone)/Panel/ItemListDialog/Scroll/List/";
				Tap("tap QuestTopPanel(Clone)/Footer/Item", "PropertyEntranceDialog(Clone)/Panel/List");
				Tap("tap PropertyEntranceDialog(Clone)/Panel/List", "Tabs/ItemTab");
				Tap("tap EquipmentEvolveListDialog(Clone)/Panel/Tabs/ItemTab", "Name  \"Potion\"");
				string potion = Items + UnityEngine.Object.FindObjectsOfType<App.View.ItemList.ItemListChildView>().First(v => v.item.id == 2001).name;

				// Exchange: at quantity 0 the exchange does nothing; one exchange takes five potions for a feather.
				Tap("tap " + potion + "/Exchange", "To/Quantity  \"x0\"");
				Tap("tap ItemExchangeDialog(Clone)/Panel/Exchange", "To/Quantity  \"x0\"");
				Assert.Equal(10, Stored().status.items.First(i => i.id == 2001).quantity);
				Tap("tap ItemExchangeDialog(Clone)/Panel/Plus", "To/Quantity  \"x1\"");
				Tap("tap ItemExchangeDialog(Clone)/Panel/Exchange", "dialog MiniAlertDialog");
				var items = Stored().status.items;
				Assert.Equal(5, items.First(i => i.id == 2001).quantity);
				Assert.Equal(4, items.First(i => i.id == 1050).quantity);
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", "Tabs/ItemTab");

				// Sell: two potions for their lupi_sell each; the count and its price follow Plus and Minus.
				int lupi = Stored().lupi;
				Tap("tap " + potion + "/Sell", "ItemSellDialog(Clone)/Panel/Price  \"10\"");
				Tap("tap ItemSellDialog(Clone)/Panel/Plus", "ItemSellDialog(Clone)/Panel/Price  \"20\"");
				Tap("tap ItemSellDialog(Clone)/Panel/Plus", "ItemSellDialog(Clone)/Panel/Price  \"30\"");
				Tap("tap ItemSellDialog(Clone)/Panel/Minus", "ItemSellDialog(Clone)/Panel/Price  \"20\"");
				Assert.Contains("Quantity  \"[FFFF00]2[-]/5\"", global::Host.Player.Screen());
				Tap("tap ItemSellDialog(Clone)/Panel/Sell", "Quantity  \"x3\"");
				var stored = Stored();
				Assert.Equal(3, stored.status.items.First(i => i.id == 2001).quantity);
				Assert.Equal(lupi + 20, stored.lupi);

				// A Phoenix Feather and a Red Dye sell at their master's price, 0 lupi, with no alert.
				foreach (int id in new[] { 1050, 5001 })
				{
					Closed("ItemSellDialog");
					string row = Items + UnityEngine.Object.FindObjectsOfType<App.View.ItemList.ItemListChildView>().First(v => v.item.id == id).name;
					int held = Stored().status.items.First(i => i.id == id).quantity;
					Tap("tap " + row + "/Sell", "ItemSellDialog(Clone)/Panel/Price  \"0\"");
					Tap("tap ItemSellDialog(Clone)/Panel/Sell", row + "/Quantity  \"x" + (held - 1) + "\"");
					Assert.DoesNotContain("HttpStatus", global::Host.Player.Screen());
					Assert.Equal(held - 1, Stored().status.items.First(i => i.id == id).quantity);
				}
				// The revive count follows the feathers held: four after the exchange, three after the sale.
				Assert.Equal(3, Stored().status.reviveSkillCount);
				Assert.Equal(lupi + 20, Stored().lupi);
			}
		}

		[Fact]
		public void OpenTheStatusDetailAndChangeJob()
		{
			using (Start())
			{
				const string Summary = "StatusSummaryDialog(Clone)/Panel/View/Own/";
				// The job, its level and exp as the server holds them.
				var job = Stored().CurrentJob;
				Tap("tap QuestTopPanel(Clone)/Footer/Status", "StatusSummaryDialog(Clone)/Panel/Job  \"Fighter\"");
				Assert.Contains("StatusSummaryDialog(Clone)/Panel/Level  \"" + job.job_level + "\"", global::Host.Player.Screen());
				Assert.Contains("StatusSummaryDialog(Clone)/Panel/Exp  \"" + job.exp + "\"", global::Host.Player.Screen());
				Tap("tap " + Summary + "Detail", "StatusDetailsDialog(Clone)/Panel/Element");
				Tap("tap StatusDetailsDialog(Clone)/Panel/Close", Summary + "JobChange");

				// Mage, second in the job list, for the current Fighter.
				Tap("tap " + Summary + "JobChange", "Main/List/List00000000001  \"Mage\"");
				Tap("tap JobChangeDialog(Clone)/Panel/Main/List/List00000000001", "JobChangeDialog(Clone)/Panel/Change");
				Tap("tap JobChangeDialog(Clone)/Panel/Change", "\"JobChangeConfirmText\"");
				Tap("tap ConfirmDialog(Clone)/Panel/Yes", "StatusSummaryDialog(Clone)/Panel/Job  \"Mage\"");
				Assert.Equal(2, Stored().job_id);

				// The Mage learns Fire Bolt (102), node 1 of its tree.
				const string Learn = "SkillLearnDialog(Clone)/Panel/";
				var skills = new SkillService();
				Tap("tap " + Summary + "Skill", Learn + "Tree/Skills/1");
				Tap("tap " + Learn + "Tree/Skills/1", "tap Confirm/Learn");
				Tap("tap Confirm/Learn", Learn + "Reset");
				Run(skills.RequestSkillList(false));
				Assert.Contains(skills.activeSkills, a => a.id == 102);
			}
		}

		[Fact]
		public void LearnASkillAndResetTheTree()
		{
			using (Start(data => data["player"]["arrival_counts"]["skills"] = 1))
			{
				const string Learn = "SkillLearnDialog(Clone)/Panel/";
				var tree = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.SkillTreeCacher, App.Model.Master.SkillTree>.Instance().Find(2, Own.job_id);
				int points = Own.CurrentJob.skill_point;
				int tickets = Own.status.items.First(i => i.id == 4001).quantity;
				var skills = new SkillService();
				Tap("tap QuestTopPanel(Clone)/Footer/Status", "StatusSummaryDialog(Clone)/Panel/View/Own/Skill");
				Tap("tap StatusSummaryDialog(Clone)/Panel/View/Own/Skill", Learn + "Tree/Skills/2  \"SP " + tree.point + "\"");

				// A tap on node 2, the one skill to learn, marks it seen, and it stays seen when the dialog is opened again.
				Tap("tap " + Learn + "Tree/Skills/2", "tap Confirm/Learn");
				Tap("tap " + Learn + "Confirm/Close", "dialog SkillLearnDialog");
				Tap("tap " + Learn + "Close", "StatusSummaryDialog(Clone)/Panel/View/Own/Skill");
				Closed("SkillLearnDialog");
				Tap("tap StatusSummaryDialog(Clone)/Panel/View/Own/Skill", Learn + "Tree/Skills/2  \"SP " + tree.point + "\"");
				Assert.True(global::Sy.Util.SySkill.GetIsRead(Own.job_id, 2));

				// Node 2 of the job's tree: its confirm, then learn for its skill points.
				Tap("tap " + Learn + "Tree/Skills/2", "tap Confirm/Learn");
				Tap("tap Confirm/Learn", Learn + "Reset");
				Until(() => Own.CurrentJob.skill_point == points - tree.point);
				Run(skills.RequestSkillList(false));
				Assert.Contains(skills.activeSkills.Concat(skills.passiveSkills), a => a.id == tree.skill_id);

				// The unlock effect ends after its play time and gives the dialog's close back.
				var learnDialog = UnityEngine.Object.FindObjectOfType<App.Controller.SkillLearnDialog>();
				Until(() => learnDialog.closeDialogButton.buttonEnabled && learnDialog.transform.Find("Panel/Reset").GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled);

				// Reset with the held ticket: the skill goes, the points come back, one ticket is used.
				Tap("tap " + Learn + "Reset", "SkillResetConfirmDialog(Clone)/Panel/Reset");
				Tap("tap SkillResetConfirmDialog(Clone)/Panel/Reset", "dialog SkillLearnDialog");
				Until(() => Own.CurrentJob.skill_point == points);
				Run(skills.RequestSkillList(false));
				Assert.DoesNotContain(skills.activeSkills.Concat(skills.passiveSkills), a => a.id == tree.skill_id);
				Assert.Equal(tickets - 1, Stored().status.items.First(i => i.id == 4001).quantity);
			}
		}

		[Fact]
		public void SetABattleCommandByDraggingItToASlot()
		{
			using (Start())
			{
				// The status's command button, then the list's first command dragged to the empty second slot; closing saves.
				const string Dialog = "BattleCommandDialog(Clone)/Panel/";
				Tap("tap QuestTopPanel(Clone)/Footer/Status", "StatusSummaryDialog(Clone)/Panel/View/Own/Command");
				Tap("tap StatusSummaryDialog(Clone)/Panel/View/Own/Command", Dialog + "Slider/Scroll/List/List00000000000");
				int first = Own.skills[0].id;
				int dragged = UnityEngine.Object.FindObjectsOfType<App.View.BattleCommand.BattleCommandIconChildView>().First(v => v.name == "List00000000000" && v.transform.parent.name == "List").skill.id;
				Tap("drag " + Dialog + "Slider/Scroll/List/List00000000000 > " + Dialog + "Slots/Slot1", Dialog + "Slots/Slot1/List00000000000");
				Tap("tap " + Dialog + "Close", "dialog StatusSummaryDialog");
				Closed("BattleCommandDialog");
				Assert.Equal(new[] { first, dragged, 0, 0 }, Stored().skills.Select(s => s.id));
				Assert.Equal(new[] { first, dragged, 0, 0 }, Own.skills.Select(s => s.id));
			}
		}

		/// <summary>In the open equipment dialog: the piece's detail, its Equip (the dialog then shows `shows`), Save, Yes.</summary>
		static void PutOnFromItsDetail(int artifactId, string shows)
		{
			const string Dialog = "EquipmentDialog(Clone)/Panel/";
			Tap("tap " + Item(Dialog + "Scroll/List/", artifactId), "EquipDetail(Clone)/Panel/Equip");
			Tap("tap EquipDetail(Clone)/Panel/Equip", shows);
			Closed("EquipDetail");
			Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
			Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
		}

		const string Stain = "StainDialog(Clone)/Panel/";

		/// <summary>The adventure menu's dye shop (Done off while nothing is chosen: its tap finds nothing), Red Dye for the main weapon's colour slot, then Done: the confirm list.</summary>
		static void PickRedForTheWeapon(string need)
		{
			Tap("tap QuestTopPanel(Clone)/Footer/Adventure", "AdventureEntranceDialog(Clone)/Panel/Stain");
			Tap("tap AdventureEntranceDialog(Clone)/Panel/Stain", Stain + "MainWeapon/Scroll/List/List00000000001/Name  \"Red Dye\"");
			Assert.False(global::Host.Player.Tap("tap " + Stain + "Done/Enabled"));
			Tap("tap " + Stain + "MainWeapon/Scroll/List/List00000000001/Enabled", Stain + "MainWeapon/Slots/Slot0/Text  \"*\"");
			Tap("tap " + Stain + "Done/Enabled", "Slots/Slot0/Text  \"" + need + "\"");
		}

		[Fact]
		public void DyeTheWeaponWithOwnedDyes()
		{
			using (Start())
			{
				// Two of the five Red Dyes colour the Bronze Sword's (1) one slot.
				PickRedForTheWeapon("5/2");
				Tap("tap ConfirmColorChangeDialog(Clone)/Panel/Confirm", Stain + "MainWeapon/Scroll/List/List00000000001/Num  \"3\"");
				Assert.Equal("FF0000", Gear().First(a => a.artifactId == 1).color[0]);
				Assert.Equal(3, Stored().status.items.First(i => i.id == 5001).quantity);

				// Back to the default colour: no dye is used.
				Tap("tap " + Stain + "MainWeapon/Scroll/List/List00000000000/Enabled", Stain + "MainWeapon/Slots/Slot0/Text  \"*\"");
				Tap("tap " + Stain + "Done/Enabled", "Slots/Slot0/Text  \"DefaultColor\"");
				Tap("tap ConfirmColorChangeDialog(Clone)/Panel/Confirm", "dialog StainDialog");
				var stain = UnityEngine.Object.FindObjectOfType<App.Controller.Stain.StainDialogController>();
				Until(() => Own.artifacts["mainweapon"].color[0] == "AA8844" && stain.closeDialogButton.buttonEnabled);
				Assert.Equal("AA8844", Gear().First(a => a.artifactId == 1).color[0]);
				Assert.Equal(3, Stored().status.items.First(i => i.id == 5001).quantity);

				// Another Bronze Sword (4), put on from its detail, takes the Red Dye too.
				Tap("tap " + Stain + "Close", "panel QuestTopPanel");
				Closed("StainDialog");
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				PutOnFromItsDetail(4, "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 4);
				Tap("tap EquipmentDialog(Clone)/Panel/Close/Enabled", "panel QuestTopPanel");
				Closed("EquipmentDialog");
				PickRedForTheWeapon("3/2");
				Tap("tap ConfirmColorChangeDialog(Clone)/Panel/Confirm", Stain + "MainWeapon/Scroll/List/List00000000001/Num  \"1\"");
				Assert.Equal("FF0000", Gear().First(a => a.artifactId == 4).color[0]);
			}
		}

		[Fact]
		public void ShortOfDyesTheyAreBoughtWithOrbs()
		{
			using (Start(d => d["player"]["status"]["items"].First(i => (int)i["i"] == 5001)["q"] = 1))
			{
				// One Red Dye held, two needed: the shortfall's dialog buys the dyeing with orbs.
				int orb = Own.orb;
				PickRedForTheWeapon("1/2");
				Tap("tap ConfirmColorChangeDialog(Clone)/Panel/Confirm", "LessItemDialog(Clone)/Panel/Items  \"Red Dye ×1\"");
				Tap("tap LessItemDialog(Clone)/Panel/BuyWithOrb", "dialog StainDialog");
				Closed("LessItemDialog");
				Until(() => Own.orb < orb);
				Assert.Equal("FF0000", Gear().First(a => a.artifactId == 1).color[0]);
				Assert.Equal(orb - 1, Stored().orb);
			}
		}

		[Fact]
		public void ChangeTheHairColourInTheSalonForOrbs()
		{
			using (Start())
			{
				// The second hair colour of the salon's tab, then change, paid with the salon item's orb price.
				const string Salon = "SalonDialog(Clone)/Panel/";
				int orb = Own.orb;
				Tap("tap QuestTopPanel(Clone)/Footer/Adventure", "AdventureEntranceDialog(Clone)/Panel/Salon");
				Tap("tap AdventureEntranceDialog(Clone)/Panel/Salon", "tap " + Salon + "HairColor/Scroll/List/List00000000001");
				Tap("tap " + Salon + "HairColor/Scroll/List/List00000000001", "dialog SalonDialog");
				Tap("tap " + Salon + "Submit/Enabled", "tap " + Salon + "Confirm/Orb");
				Tap("tap " + Salon + "Confirm/Orb", "dialog SalonDialog");
				var salon = UnityEngine.Object.FindObjectOfType<App.Controller.Salon.SalonDialogController>();
				Until(() => Own.avatar.hair_color == 2 && salon.closeDialogButton.buttonEnabled);
				var stored = Stored();
				Assert.Equal(2, stored.avatar.hair_color);
				Assert.Equal(orb - 10, stored.orb);
			}
		}

		[Fact]
		public void LockAndPutOnAPieceFromItsDetail()
		{
			using (var game = Start())
			{
				// A tap on the Wooden Shield (3) in the equipment list: its detail locks it, then puts it on; the dialog saves.
				const string Dialog = "EquipmentDialog(Clone)/Panel/";
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/mainweapon/Name  \"Bronze Sword\"");
				Tap("tap " + Item(Dialog + "Scroll/List/", 3), "EquipDetail(Clone)/Panel/Name  \"Wooden Shield\"");
				Tap("tap EquipDetail(Clone)/Panel/Lock", "dialog EquipDetail");
				Until(() => Gear().First(a => a.artifactId == 3).isLock);
				Tap("tap EquipDetail(Clone)/Panel/Equip", "subweapon/Name  \"Wooden Shield\"");
				// The cost shown is at once the worn pieces': the Bronze Sword's 5 and the shield's 10.
				Assert.Equal("15", Label(Dialog + "UsedCost"));
				Closed("EquipDetail");
				Tap("tap " + Dialog + "Save/Enabled", "\"EquipConfirm\"");
				Tap("tap MiniConfirmDialog(Clone)/Panel/Yes", "dialog EquipmentDialog");
				Until(() => Own.CurrentJob.equipment.subweapon?.artifactId == 3);
				Assert.Equal(1, Stored().CurrentJob.equipment.mainweapon?.artifactId);
				Assert.Equal(3, Stored().CurrentJob.equipment.subweapon.artifactId);

				// The other Iron Sword (6) put on from its detail: the shield stays on.
				PutOnFromItsDetail(6, "mainweapon/Name  \"Iron Sword\"");
				Until(() => Own.CurrentJob.equipment.mainweapon.artifactId == 6);
				Assert.Equal(3, Stored().CurrentJob.equipment.subweapon?.artifactId);

				// After a restart both show; with nothing changed Save is off (its tap finds nothing) and Close asks nothing.
				game.Restart();
				Engine.RunUntil(() => false, 0.2f);
				Tap("Go", "panel QuestTopPanel");
				Tap("tap QuestTopPanel(Clone)/Footer/Equipment", "Containers/subweapon/Name  \"Wooden Shield\"");
				Assert.Contains("Containers/mainweapon/Name  \"Iron Sword\"", global::Host.Player.Screen());
				Engine.RunUntil(() => false, 1f);
				Assert.False(global::Host.Player.Tap("tap " + Dialog + "Save/Enabled"));
				Engine.RunUntil(() => false, 0.5f);
				Assert.DoesNotContain("EquipConfirm", global::Host.Player.Screen());
				Assert.True(global::Host.Player.Tap("tap " + Dialog + "Close/Enabled"));
				Closed("EquipmentDialog");
			}
		}
	}
}
