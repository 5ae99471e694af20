/*
 * Checks the shop's rolls, parts, dust, equipping, loot-crate parameters and in-app purchases
 * through GameRun scripts. SavedShop seeds a save: a first run writes the ball and hat lists, and
 * the test's own run on the same folder reads them at start; Roll is the command sequence for one
 * free gold roll. The last test instead drives GameHost directly, so it can make the store pay and
 * read the store's state afterwards.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class ShopTests
	{
		// A saved shop (written in a first run, read at the next start) where every item is unlocked but the
		// Football (id 3, rare: 2 parts), which has footballParts of them.
		static string SavedShop(int footballParts, params string[] more)
		{
			string data = GameRun.NewData();
			// Each entry pairs an item id i with u, which is -1 for an unlocked item and otherwise
			// the Football's part count; more commands run after the writes in the same first run,
			// and the folder is returned for the next.
			var script = new List<string> { "wait 8",
				"press GameDataManager.PlayerPrefsSetString shopBallsData {\"data\":[{\"i\":0,\"u\":-1},{\"i\":1,\"u\":-1},{\"i\":2,\"u\":-1},{\"i\":3,\"u\":" + footballParts + "},{\"i\":4,\"u\":-1}]} true",
				"press GameDataManager.PlayerPrefsSetString shopHatsData {\"data\":[{\"i\":0,\"u\":-1},{\"i\":1,\"u\":-1},{\"i\":2,\"u\":-1},{\"i\":3,\"u\":-1}]} true" };
			script.AddRange(more);
			GameRun.Run(data, script.ToArray());
			return data;
		}

		// A free gold ticket's roll: the ticket, the machine, the closed ball opened, its labels shown, back to the lottery.
		static readonly string[] Roll = { "press Shop.ButtonRoll 1", "wait 6", "press Shop.OpenBall", "wait 2", "show", "wait 3", "press Shop.ShowLottery", "wait 1" };

		[Fact]
		public void GoldRollsAddTheFootballsFirstPartThenUnlockItAtItsNeededParts()
		{
			// at least half of the gold rolls go to the one locked item, so 7 rolls hit it twice whatever the random numbers, almost surely
			string data = SavedShop(0, "press GameDataManager.SetInt freeTickets 7");
			var script = new List<string> { "wait 8", "press GameManager.ShowShop", "wait 1.5" };
			for (int i = 0; i < 7; i++) script.AddRange(Roll);
			script.AddRange(new[] { "press Shop.ShowBallsShop False", "wait 1", "press ShopPreview.SelectSlot 3", "wait 1.5", "show" });
			string output = GameRun.Run(data, script.ToArray());

			int part = output.IndexOf("duplicateText: NEW PART!\n  Labels/itemNameText: Football 1/2\n");
			int whole = output.IndexOf("duplicateText: NEW BALL!\n  Labels/itemNameText: Football\n");
			// Requiring whole after part checks that the half label came first; the output is the
			// failure message, so a miss shows the whole run.
			Assert.True(part >= 0 && whole > part, output);
			Assert.Contains("buttonEquip/Text: EQUIP\n  Shop/objectName: Football\n", output);
			Assert.DoesNotContain("Exception", output);
		}

		[Fact]
		public void EquippedBallAndHatAreKeptAcrossARestartAndTheHatUnequips()
		{
			// Every item is unlocked, so any ball and hat can be equipped; ball slot 4 is the
			// Disco Ball and hat slot 3 the Crown.
			string data = SavedShop(-1);
			GameRun.Run(data, "wait 8", "press GameManager.ShowShop", "wait 1.5", "press Shop.ShowBallsShop False", "wait 1",
				"press ShopPreview.SelectSlot 4", "wait 1", "press Shop.ButtonEquip", "press Shop.ShowHatsShop False", "wait 1",
				"press ShopPreview.SelectSlot 3", "wait 1", "press Shop.ButtonEquip");

			// The second start reads the equipped items back: the menu preview shows ball 4 and
			// hat 3, and unequipping the hat selects No Hat.
			string output = GameRun.Run(data, "wait 8", "press GameManager.ShowShop", "wait 1",
				"print Shop.equippedBall.itemName", "print Shop.menuPlayerPreview.ballPreviews.4.activeSelf", "print Shop.menuPlayerPreview.hatPreviews.3.activeSelf",
				"press Shop.ShowHatsShop False", "wait 1.5", "show", "press Shop.ButtonUnequipHat", "wait 1.5", "show", "print Shop.equippedHat.itemName");
			Assert.Contains("Shop.equippedBall.itemName = Disco Ball\n", output);
			Assert.Contains("Shop.menuPlayerPreview.ballPreviews.4.activeSelf = True", output);
			Assert.Contains("Shop.menuPlayerPreview.hatPreviews.3.activeSelf = True", output);
			Assert.Contains("buttonUnequip/Text: UNEQUIP\n  Shop/objectName: Crown\n", output);
			Assert.Contains("buttonEquip/Text: EQUIP\n  Shop/objectName: No Hat\n", output);
			Assert.Contains("Shop.equippedHat.itemName = No Hat", output);
		}

		// saved balls that can't be read are imported again; the saved hats stay
		[Fact]
		public void CorruptSavedBallsKeepTheSavedHats()
		{
			// The extra command overwrites the balls list written just before with an unreadable
			// string, in the same first run.
			string data = SavedShop(-1, "press GameDataManager.PlayerPrefsSetString shopBallsData corrupt true");
			string output = GameRun.Run(data, "wait 8", "press GameManager.ShowShop", "wait 1", "print ShopPreview.hatSlots.3.Item.IsUnlocked");
			Assert.Contains("ShopPreview.hatSlots.3.Item.IsUnlocked = True", output);
		}

		[Fact]
		public void DuplicateTurnsIntoDustByRarityAndTenDustMakeAFreeGoldTicket()
		{
			// Dust starts at 9 and every item is unlocked, so the paid roll is a duplicate whose
			// dust, 1, 2 or 5 by rarity, reaches 10 and gives a free gold ticket.
			string data = SavedShop(-1, "press GameDataManager.SetInt dust 9");
			string output = GameRun.Run(data, GameRun.Script("wait 8", GameRun.RedeemDiamonds(data, 75000), "print BoardManager.currentBoard", "press GameManager.ShowShop", "wait 1.5",
				"press Shop.ButtonRoll 0", "wait 7.5", "press Shop.OpenBall", "wait 2", "show", "wait 3", "show", "print MissionsBoardController.Diamonds",
				"press Shop.ButtonRoll 1", "wait 6", "print MissionsBoardController.Diamonds", "print Shop.FreeTickets"));

			// enough diamonds for a ticket: the lottery tutorial when the level select comes up
			Assert.Contains("BoardManager.currentBoard = shopTutorial", output);
			Assert.Contains("Labels/duplicateText: DUPLICATE", output);
			string rarity = Regex.Match(output, "rarityLabel/Text: (NORMAL|RARE|LEGENDARY)").Groups[1].Value;
			// For example a rare duplicate gives 9 + 2 - 10 = 1 and the slider reads 1/10; a
			// legendary one gives 4/10.
			int dust = 9 + (rarity == "NORMAL" ? 1 : rarity == "RARE" ? 2 : 5) - 10;
			Assert.Contains("TicketButtons/sliderText: " + dust + "/10", output);
			Assert.Contains("TicketButtons/goldFreeText: Free [1]", output);
			// 75000 - 74600 = 400 is the paid roll's price; the second print is unchanged because
			// roll 1 is paid with the free ticket, which leaves none.
			Assert.Equal(2, Regex.Matches(output, "MissionsBoardController.Diamonds = 74600\n").Count);
			Assert.Contains("Shop.FreeTickets = 0", output);
		}

		[Fact]
		public void ARollWithoutEnoughDiamondsOpensTheDiamondShopInstead()
		{
			// A fresh save has no diamonds and no free tickets, so both rolls switch to the
			// diamond shop; the shop is opened again before the second.
			string output = GameRun.Run(null, "wait 8", "press GameManager.ShowShop", "wait 1.5", "press Shop.ButtonRoll 0", "print BoardManager.currentBoard", "wait 1",
				"press GameManager.ShowShop", "wait 1.5", "press Shop.ButtonRoll 1", "print BoardManager.currentBoard", "print MissionsBoardController.Diamonds");
			Assert.Equal(2, Regex.Matches(output, "BoardManager.currentBoard = diamondShop\n").Count);
			Assert.Contains("MissionsBoardController.Diamonds = 0", output);
		}

		[Fact]
		public void LootCrateParamsFromTheRemoteParametersSetTheNeededPartsAndTheSlotMeshes()
		{
			// the shipped LOOT_CRATE_PARAMS ask 4 parts for a legendary item (Shop's default is 3)
			string output = GameRun.Run(null, "wait 8", "press GameManager.ShowShop", "wait 1",
				"print ShopPreview.ballSlots.4.Item.NeededParts", "print ShopSlotMeshBuilder.SlotCovers.2.vertexCount",
				"print ShopPreview.ballSlots.4.partMeshes.Length", "print ShopPreview.ballSlots.4.partMeshes.0.sharedMesh.vertexCount",
				"print ShopPreview.ballsTransform.children.0.childCount", "press Shop.ShowBallsShop False", "wait 1", "press ShopPreview.SelectSlot 4", "wait 1.5", "show");
			// Slot 4 is the legendary Disco Ball: four parts, each part a 6-vertex mesh, while the
			// second slot cover has 24 vertices.
			Assert.Contains("ShopPreview.ballSlots.4.Item.NeededParts = 4", output);
			Assert.Contains("ShopSlotMeshBuilder.SlotCovers.2.vertexCount = 24", output);
			Assert.Contains("ShopPreview.ballSlots.4.partMeshes.Length = 4", output);
			Assert.Contains("ShopPreview.ballSlots.4.partMeshes.0.sharedMesh.vertexCount = 6", output);
			// the rebuild for the new params leaves a slot for each ball and a dummy at each end
			Assert.Contains("ShopPreview.ballsTransform.children.0.childCount = 7", output);
			Assert.Contains("Shop/objectName: Disco Ball 0/4", output);
		}

		// The store on this machine answers every purchase unpaid: the failure's event, nothing credited, the welcome offer kept.
		[Fact]
		public void UnpaidPurchasesFailCreditNothingAndKeepTheWelcomeOffer()
		{
			string data = GameRun.NewData();
			string output = GameRun.Run(data, "wait 8", "print PluginsBinding.priceTexts.0.text",
				"press PluginsBinding.BuyProduct mediumDiamondsPack", "print MissionsBoardController.Diamonds",
				"press GameManager.ShowDiamondShop", "wait 1", "show", "press WellcomeOfferButton.OnButtonOfferPressed", "wait 1", "show",
				"press MissionsManager.BuyStarterPack", "print MissionsBoardController.Diamonds", "print EnergyManager.CurrentEnergy");
			Assert.Contains("PluginsBinding.priceTexts.0.text = $2.19 editor", output);
			Assert.Contains("SmallPack/PriceTxt: 1.88 PLN", output);
			// The timer may start with 47 or 48 depending on when the show lands, so both are
			// accepted.
			Assert.Matches("WellcomeOfferButton/TimerTxt: 4[78]:", output);
			Assert.Contains("StarterPack/PriceTxt: 3.33 PLN", output);
			Assert.Contains("[PM] BuyInapp starterPack (Starter Pack) from wellcome_offer", output);
			Assert.Contains("Purchase: item=medium_diamond_pack, action=fail", output);
			// Both diamond prints read 0: neither the pack nor the starter pack credits anything,
			// and energy stays at its start value of 15.
			Assert.Equal(2, Regex.Matches(output, "MissionsBoardController.Diamonds = 0\n").Count);
			Assert.Contains("EnergyManager.CurrentEnergy = 15", output);
			Assert.DoesNotContain("Exception", output);

			Assert.Contains("TimerTxt", GameRun.Run(data, "wait 8", "press GameManager.ShowDiamondShop", "wait 1.5", "show"));
		}

		// Only a test's own code makes the store pay: the game runs in this test's process, through the host's GameHost.
		[Fact]
		public void PaidPurchasesCreditTheirPacksEndTheWelcomeOfferAndRestore()
		{
			var log = new StringWriter();
			System.Console.SetOut(log);
			PM.AppStore.paysPurchases = true;
			GameHost.Start(GameRun.NewData());
			// Each command's output is kept at its index: 2 is the diamonds after the pack, 8 and
			// 9 after the starter pack, 11 the energy state, 14 the diamond shop dump; the restore
			// prints land at 17 and 18.
			var output = new List<string>();
			foreach (string line in new[] { "wait 8", "press PluginsBinding.BuyProduct mediumDiamondsPack", "print MissionsBoardController.Diamonds",
				"press GameManager.ShowDiamondShop", "wait 1", "press WellcomeOfferButton.OnButtonOfferPressed", "wait 1",
				"press MissionsManager.BuyStarterPack", "print MissionsBoardController.Diamonds", "print EnergyManager.CurrentEnergy",
				"press PluginsBinding.BuyProduct infinityEnergy24h", "print EnergyManager.currentState",
				"press GameManager.ShowDiamondShop", "wait 1.5", "show", "press GameManager.ShowSettings", "wait 1" })
				output.Add(GameHost.Run(line));
			// RestoreInapps is called on the instance directly; its text reads restoring... at
			// once and restore purchases again after a second.
			PluginsBinding.Instance.RestoreInapps();
			output.Add(GameHost.Run("print PluginsBinding.restorePurchaseButtonTxt.text"));
			GameHost.Run("wait 1");
			output.Add(GameHost.Run("print PluginsBinding.restorePurchaseButtonTxt.text"));
			var store = (PlatformPluginManager)UnityEngine.Object.FindObjectOfType(typeof(EditorPluginManager));
			// The static store switch and standard output are reset before any assertion, so a
			// failing assertion cannot leave later tests with a paying store or the captured log
			// writer.
			PM.AppStore.paysPurchases = false;
			System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });

			Assert.Equal("MissionsBoardController.Diamonds = 15000", output[2]);
			// The starter pack adds 2000 diamonds to the 15000 and 20 energy to the start value of
			// 15.
			Assert.Equal("MissionsBoardController.Diamonds = 17000", output[8]);
			Assert.Equal("EnergyManager.CurrentEnergy = 35", output[9]);
			Assert.Equal("EnergyManager.currentState = infinite24h", output[11]);
			// The paid starter pack ends the welcome offer: the diamond shop no longer shows its
			// timer.
			Assert.DoesNotContain("TimerTxt", output[14]);
			Assert.Equal("PluginsBinding.restorePurchaseButtonTxt.text = restoring...", output[17]);
			Assert.Equal("PluginsBinding.restorePurchaseButtonTxt.text = restore purchases", output[18]);
			Assert.True(store.IsInappBought("mediumDiamondsPack") && !store.IsInappBought("smallDiamondsPack"));
			Assert.Contains("[infoc] CurrencyCirculation: action=produce, amount=15000, produceSource=diamond_packPurchase", log.ToString());
			Assert.Contains("[infoc] Purchase: item=medium_diamond_pack, action=success", log.ToString());
			Assert.DoesNotContain("Exception", log.ToString());
		}
	}
}
