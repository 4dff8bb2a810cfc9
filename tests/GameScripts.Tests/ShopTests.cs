using System;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// The town's shops, played through typed commands in the home town: the market, the equipment shop, the wagon
/// shop, repairs, guild assignments and loans. The trade rules they rest on are played in this process.
/// </summary>
[Collection("Game state")]
public class ShopTests : GameTest
{
	/// <summary>Leaves the home town for Stonebridge on the first, quiet day of travel and closes the report and the arrival message.</summary>
	const string ToStonebridge = "click Leave;click OK;click MoveToLocationButton(Clone);click OK;wait 5;click OK;click OK;";

	/// <summary>The text of the label with that name or path under the UI root.</summary>
	static string Text(string name)
	{
		return GameObject.Find("UI Root").FindChild(name).GetComponent<UILabel>().text;
	}

	[Fact]
	public void TheMarketShowsPricesBuysIntoTheGridSellsWhatIsDraggedOutAndTradesOnAccept()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run(Welcome + "click Market;click item(Clone)#1;show;click item(Clone)#1;drag item(Clone)#1 InventoryTile(Clone)#7;"
				+ "click item(Clone)#2;click item(Clone)#2;show;click confirm;show;click Accept;click Market;show;"
				+ "drag \"New Game Object#1/InventoryLabel\" goodList;show;click confirm;show;click Cancel;"
				+ "click item(Clone);click item(Clone);click item(Clone);click item(Clone);click item(Clone);click item(Clone);show", "Location");
			Assert.Contains("Market(Clone)/goodInfo/buyPrice \"23\"", screen);
			Assert.Contains("Market(Clone)/goodInfo/sellPrice \"11\"", screen);
			Assert.Contains("Market(Clone)/inventory/New Game Object#3/InventoryLabel/Text \"cloth\"", screen);
			Assert.Contains("Market(Clone)/total \"-97\"", screen);
			Assert.Contains("ConfirmTrade(Clone)/Scroll View/Table/BuyItem(Clone)#1/Price \"-46\"", screen);
			Assert.Contains("ConfirmTrade(Clone)/Scroll View/Table/Total(Clone)/TotalCost \"-97\"", screen);
			// Accepted: gold paid, stock down and the price up.
			Assert.Contains("Market(Clone)/Gold \"Gold 403  Wagon 100/100\"", screen);
			Assert.Contains("Market(Clone)/goodList/item(Clone)#1/quantity \"x14\"", screen);
			Assert.Contains("Market(Clone)/goodList/item(Clone)#1/goodPrice \"24\"", screen);
			// A sack dragged out is sold at half price, at a loss on the 23 paid.
			Assert.Contains("Market(Clone)/goodList/soldItem(Clone)/quantity \"x1\"", screen);
			Assert.Contains("Market(Clone)/total \"+12\"", screen);
			Assert.Contains("ConfirmTrade(Clone)/Scroll View/Table/SellItem(Clone)/Profit \"-11\"", screen);
			// Five more bolts of cloth overflow the wagon: the trade is refused.
			Assert.Contains("Market(Clone)/InvalidInventory \"The goods do not fit.\"", screen);
			Assert.EndsWith("Market(Clone)/confirm \"Trade\" [button, disabled]\n", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheEquipmentShopEquipsWhatIsPlacedOnItsSlotAndRefusesWhatGoldCannotPay()
	{
		using (PlaySession play = new PlaySession())
		{
			// Stonebridge sells armour: iron plates go on a passive (blue) slot.
			string screen = play.Run(Welcome + ToStonebridge + "click EnterLocationButton(Clone);click Equipment;show;click OK;"
				+ "click item(Clone)#2;click item(Clone)#2;show;drag \"New Game Object/InventoryLabel\" \"inventory/InventoryTile(Clone)#6\";show;"
				+ "click item(Clone)#1;click item(Clone)#1;click item(Clone)#4;click item(Clone)#4;show;"
				+ "drag \"New Game Object#3/InventoryLabel\" goodList;show;click confirm;click Accept;click Equipment;show", "Location");
			Assert.Contains("okdialog(Clone)/Title \"Equipment\"", screen);
			Assert.Contains("EquipmentShop(Clone)/goodInfo/goodName \"Iron Plates\"", screen);
			Assert.Contains("EquipmentShop(Clone)/goodInfo/sellPrice \"188\"", screen);
			// Bought onto the active slot, the plates work only once moved onto a passive one.
			Assert.True(screen.IndexOf("EquippedToolTip", StringComparison.Ordinal) > screen.IndexOf("total \"-250\"", StringComparison.Ordinal));
			Assert.Contains("New Game Object/InventoryLabel/EquippedToolTip \"Equipped\"", screen);
			// Spiked wheels and herbs are more than the purse holds; without the herbs the trade goes through.
			Assert.Contains("EquipmentShop(Clone)/total \"-530\"\nEquipmentShop(Clone)/close \"Close\" [button]\nEquipmentShop(Clone)/confirm \"Trade\" [button, disabled]", screen);
			Assert.Contains("EquipmentShop(Clone)/total \"-450\"\nEquipmentShop(Clone)/close \"Close\" [button]\nEquipmentShop(Clone)/confirm \"Trade\" [button]", screen);
			Assert.Contains("EquipmentShop(Clone)/Gold \"Gold 50  Wagon 96/120\"", screen);
			NoErrors(screen);
		}
		// A pack of fire bombs with one charge of three left sells for a third; where the town sells equipment at
		// four fifths, a crossbow costs 240.
		Play("Location", "click OK");
		Player.AddGood("firebomb", true);
		Game.GameData.Goods["firebomb"][0].NumberOfCharges = 1;
		Game.Perks["TestPerk"] = JSON.Parse("{\"LocationModifier\": {\"EquipmentPriceModifier\": 0.8}}");
		Game.CurrentLocationInfo.Perks.Add("TestPerk");
		Game.CurrentLocationInfo.IsPerkModifierCurrent = false;
		Do("click Equipment");
		Do("click OK");
		Do("click item(Clone)#1");
		Assert.Equal("240", Text("goodInfo/buyPrice"));
		Do("drag \"New Game Object/InventoryLabel\" goodList");
		Assert.Equal("+" + Mathf.RoundToInt(Game.CurrentLocationInfo.GoodInfos["firebomb"].SellPrice / 3f), Text("total"));
	}

	[Fact]
	public void TheWagonShopSellsANewWagonForItsPriceLessTheOldOnesScrapAndRefitsTheCargo()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run(Welcome + "click Loans;click Loan(Clone)#4;click AcceptLoan;" + ToStonebridge
				+ "click EnterLocationButton(Clone);click Wagons;click OK;show;click buyVehicleButton(Clone)#2;show;click Buy;show;"
				+ "click OK;show;click OK;click confirm;click Wagons;show", "Location");
			// Only the wagons whose condition holds, the current one first.
			Assert.Contains("vehicleInventory/buyVehicleButton(Clone)#1/Current \"Current\"", screen);
			Assert.Contains("vehicleInventory/buyVehicleButton(Clone)#2/PricePanel/Price \"4000\"", screen);
			Assert.Contains("WagonShop(Clone)/WagonDetails/DisplaySpeed \"450\"", screen);
			// The old wagon, shaken on the bridge, scraps for half its price less its repairs.
			Assert.Contains("WagonShop(Clone)/total \"-3,540\"", screen);
			Assert.Contains("ConfirmWagonPurchase(Clone)/ScrapValue \"460\"", screen);
			Assert.Contains("ConfirmWagonPurchase(Clone)/PurchasePrice \"-4,000\"", screen);
			Assert.Contains("ConfirmWagonPurchase(Clone)/TotalCost \"-3,540\"", screen);
			Assert.Contains("okdialog(Clone)/Title \"New Wagon\"", screen);
			Assert.Contains("WagonShop(Clone)/Gold \"Gold 960  Wagon 180/180\"", screen);
			Assert.Contains("WagonShop(Clone)/WagonInfo/Name \"Caravan\"", screen);
			Assert.EndsWith("WagonShop(Clone)/Buy \"Buy\" [button, disabled]\nWagonShop(Clone)/close \"Close\" [button]\n", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void RepairsCostWhatTheDamageCallsForAndFillTheHealth()
	{
		using (PlaySession play = new PlaySession())
		{
			// The old bridge of Stonebridge takes a fifth of the wagon's health on the first arrival.
			string screen = play.Run(Welcome + ToStonebridge + "click EnterLocationButton(Clone);click Repair;show;click repair;show;wait 3;show;"
				+ "click Market;show", "Location");
			Assert.Contains("Repair(Clone)/WagonSprite <caravan1>", screen);
			Assert.Contains("Repair(Clone)/health/HealthText \"80/100\"", screen);
			Assert.Contains("Repair(Clone)/RepairCost \"40\"\nRepair(Clone)/repair \"Repair\" [button]", screen);
			Assert.Contains("Repair(Clone)/RepairCost \"0\"\nRepair(Clone)/repair \"Repair\" [button, disabled]", screen);
			// Full again, the screen closes and the town offers no repairs.
			Assert.Contains("LocationUI(Clone)/Menu/Wagons \"Wagons\" [button]\nLocationUI(Clone)/Menu/Guild", screen);
			Assert.Contains("Market(Clone)/Gold \"Gold 460  Wagon 100/100\"", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheGuildGivesAssignmentsUpToTheLimitPaysForThoseDoneAndTakesBackThoseAbandoned()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run(Welcome + "click Guild;show;click OK;click availableAssignments/questItem(Clone)#3;click AcceptQuest;click OK;"
				+ "click availableAssignments/questItem(Clone)#1;click AcceptQuest;click OK;click availableAssignments/questItem(Clone);click AcceptQuest;show;"
				+ "click OK;click currentAssignments/questItem(Clone)#2;click AbandonQuest;show;click OK;show;click OK;click close;"
				+ "click Market;click item(Clone)#1;click item(Clone)#1;click item(Clone)#1;click item(Clone)#1;click confirm;click Accept;"
				+ "click Guild;show;click CompleteQuest;show;click OK;click close;click Guild;show", "Location");
			Assert.Contains("okdialog(Clone)/Title \"Assignments\"", screen);
			Assert.Contains("availableAssignments/questItem(Clone)#3/TitleText \"Stock the Guild Store\"", screen);
			Assert.Contains("Guild(Clone)/QuestBody/ObjectivesTable/objectives(Clone)/objectivesText(Clone) \"Buy 3 sacks of wheat at the Riverton market.\"", screen);
			Assert.Contains("currentAssignmentCount \"2/2\"", screen);
			Assert.Contains("okdialog(Clone)/Title \"Too Many Assignments\"", screen);
			Assert.Contains("okcanceldialog(Clone)/Description \"Give up this assignment?\"", screen);
			Assert.Contains("okdialog(Clone)/Title \"Assignment Abandoned\"", screen);
			Assert.Contains("okdialog(Clone)/Description \"The goblins are still out there.\"", screen);
			// Three sacks bought at the market finish the store's assignment.
			Assert.Contains("currentAssignments/questItem(Clone)/Completed \"Done\"", screen);
			Assert.Contains("Guild(Clone)/CompleteQuest \"Complete\" [button]", screen);
			Assert.Contains("okdialog(Clone)/Description \"The guild pays you 50 gold.\"", screen);
			Assert.Contains("Guild(Clone)/Gold \"Gold 481  Wagon 100/100\"", screen);
			Assert.Contains("currentAssignmentCount \"0/2\"", screen.Substring(screen.LastIndexOf("Guild(Clone)/Gold", StringComparison.Ordinal)));
			NoErrors(screen);
		}
	}

	[Fact]
	public void ALoanAddsItsGoldUntilTheMayorCollectsItWithItsInterest()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run(Welcome + "click Loans;show;click Loan(Clone)#2;show;click AcceptLoan;show;"
				+ "tap mayor;click RightDialog(Clone);show;click OK;click RightDialog(Clone);show;click Market;show", "Location");
			Assert.Contains("SelectLoan/Table/Loan(Clone)#1/Amount \"500\"", screen);
			Assert.Contains("SelectLoan/Table/Loan(Clone)#4/Amount \"4000\"", screen);
			Assert.Contains("Loans(Clone)/ConfirmLoan/ConfirmLoanAmount \"1000\"", screen);
			Assert.Contains("Loans(Clone)/ConfirmLoan/ConfirmRepayAmount \"1120\"", screen);
			Assert.Contains("Loans(Clone)/ConfirmLoan/ConfirmDue \"30\"", screen);
			Assert.Contains("okcanceldialog(Clone)/Description \"Repay 1120 gold to the guild?\"", screen);
			Assert.Contains("Market(Clone)/Gold \"Gold 380  Wagon 100/100\"", screen);
			// No second loan while one is held; the menu offers loans again once it is repaid.
			Assert.Contains("Menu/Guild \"Guild\" [button]\nLocationUI(Clone)/Menu/Leave", screen);
			Assert.Contains("Menu/Guild \"Guild\" [button]\nLocationUI(Clone)/Menu/Loans \"Loans\" [button]", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void BuyingMoreOfAHeldGoodAveragesWhatWasPaidForAll()
	{
		Play("Location", "click OK");
		Game.GameData.Goods["wheat"].Add(new Good("wheat") { PurchasePrice = 10 });
		GoodInfo wheat = Game.CurrentLocationInfo.GoodInfos["wheat"];
		float stock = wheat.Quantity;
		Do("click Market");
		Do("click item(Clone)#1");
		Do("click item(Clone)#1");
		Assert.Equal("-23", Text("total"));
		Do("click confirm");
		Do("click Accept");

		Assert.Equal(477, Game.GameData.Gold);
		Assert.All(Game.GameData.Goods["wheat"], good => Assert.Equal(16, good.PurchasePrice));
		Assert.Equal(2, Game.GameData.Goods["wheat"].Count);
		Assert.Equal(stock - 1, wheat.Quantity);
		Assert.Equal(1, wheat.Bought);
		Assert.Equal(-23, Game.GameData.ThisYearStats.GoodPurchases);
		Assert.Equal(23, Game.CurrentLocationInfo.GoldSpentForGoods);
	}

	[Fact]
	public void AWagonTooSmallForTheCargoLeavesTheRestOutAndTakesItBackWhereThereIsRoom()
	{
		Play("Location", "click OK");
		Player.ChangeVehicle("Caravan");
		for (int i = 0; i < 13; i++)
		{
			Player.AddGood("wheat", false);
		}
		InventoryGUI.CheckInventory("Wagon", null);
		Command("wait 0.6");
		Assert.Equal("Not Enough Space", Text("okdialog(Clone)/Title"));
		Do("click OK");
		Assert.Equal("x1", Text("goodList/item(Clone)/quantity"));

		// One sack out from the middle of the wagon, the one left behind back in: it goes to the cell freed.
		Do("drag \"New Game Object#5/InventoryLabel\" goodList");
		Do("click item(Clone)");
		Do("click item(Clone)");
		InventoryContainer wagon = GameObject.Find("inventory").GetComponent<InventoryContainer>();
		Assert.Equal(12, wagon.Items.Length);
		Assert.True(wagon.IsValid());
		Do("click confirm");
		Do("click OK");
		Assert.All(Game.GameData.Goods["wheat"], good => Assert.True(good.X < 4 && good.Y < 3));
		Assert.Equal(12, Game.GameData.Goods["wheat"].Count);
	}

	[Fact]
	public void AWagonCanBeBoughtOnlyWithGoldForItsPriceLessTheScrap()
	{
		Play("Location", "click OK");
		Game.GetLocationInfo("main2").Visited = 1;
		ScreenManager.Current.PushScreen("gui/WagonShop");
		Command("wait 0.6");
		Do("click OK");
		Do("click buyVehicleButton(Clone)#1");
		Assert.False(GameObject.Find("Buy").GetComponent<UIButton>().isEnabled);
		Do("click buyVehicleButton(Clone)#2");
		Assert.False(GameObject.Find("Buy").GetComponent<UIButton>().isEnabled);

		Game.GameData.Gold = 3500;
		Do("click buyVehicleButton(Clone)#1");
		Do("click buyVehicleButton(Clone)#2");
		Assert.True(GameObject.Find("Buy").GetComponent<UIButton>().isEnabled);

		// Where the town halves wagon prices, the caravan costs 2000 less the scrap, as shown and as paid.
		Game.Perks["TestPerk"] = JSON.Parse("{\"LocationModifier\": {\"WagonCostModifier\": 0.5}}");
		Game.CurrentLocationInfo.Perks.Add("TestPerk");
		Game.CurrentLocationInfo.IsPerkModifierCurrent = false;
		Game.GameData.Gold = 1600;
		Do("click buyVehicleButton(Clone)#1");
		Do("click buyVehicleButton(Clone)#2");
		Assert.True(GameObject.Find("Buy").GetComponent<UIButton>().isEnabled);
		Assert.Equal("-1,500", Text("total"));
		Do("click Buy");
		Assert.Equal("-2,000", Text("ConfirmWagonPurchase(Clone)/PurchasePrice"));
		Assert.Equal("-1,500", Text("ConfirmWagonPurchase(Clone)/TotalCost"));
		Do("click OK");
		Do("click OK");
		Do("click confirm");
		Assert.Equal(100, Game.GameData.Gold);
	}

	[Fact]
	public void AnAssignmentPaysByTheTownsGuildModifierAndRemindsOfAnOverdueLoan()
	{
		Play("Location", "click OK");
		// A perk of the town, in the perks that the set-up loads afresh.
		Game.Perks["TestPerk"] = JSON.Parse("{\"LocationModifier\": {\"GuildRewardModifier\": 1.5}}");
		Game.CurrentLocationInfo.Perks.Add("TestPerk");
		Game.CurrentLocationInfo.IsPerkModifierCurrent = false;
		Assert.True(Player.AcceptQuest("SupplyRun"));
		Game.CurrentLocationInfo.GoodInfos["wheat"].Bought += 3;
		Game.GameData.Loans.Add(new Loan(500, 550));
		Game.GameData.CurrentDay += Game.LoanDuration + 1;

		Do("click Guild");
		Do("click OK");
		Assert.Equal("75", Text("currentAssignments/questItem(Clone)/GoldReward"));
		Do("click CompleteQuest");
		Assert.Equal("The guild pays you 75 gold.", Text("okdialog(Clone)/Description"));
		Assert.Equal(575, Game.GameData.Gold);
		Assert.Equal(75, Game.GameData.ThisYearStats.AssignmentRewards);
		Assert.Equal(1, Game.GameData.GuildQuestsCompleted);
		Do("click OK");
		Assert.Equal("Loan Overdue", Text("okdialog(Clone)/Title"));
	}

	[Fact]
	public void TheLoansOfferedEndAtTheEarnedTierStopAtTheLastAndLendTheOneChosen()
	{
		Play("Location", "click OK");
		Game.GameData.GuildQuestsCompleted = 10;
		Do("click Loans");
		Transform tiers = GameObject.Find("Table").transform;
		Assert.Equal(4, tiers.childCount);
		Assert.Equal("1000", tiers.GetChild(0).FindChild("Amount").GetComponent<UILabel>().text);
		Assert.Equal("8000", tiers.GetChild(3).FindChild("Amount").GetComponent<UILabel>().text);

		Do("click Loan(Clone)#1");
		Do("click AcceptLoan");
		Loan loan = Assert.Single(Game.GameData.Loans);
		Assert.Equal(1000, loan.Amount);
		Assert.Equal(1120, loan.Repay);
		Assert.Equal(Game.GameData.CurrentDay, loan.Start);
		Assert.Equal(1500, Game.GameData.Gold);
	}
}
