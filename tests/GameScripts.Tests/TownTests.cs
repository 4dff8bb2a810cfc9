/*
 * Exercises the town level in two ways: full play sessions started in "Location" that read back
 * the screen text, and direct calls on Game, Player, Companion, ScriptSystem and TownNPC that
 * check the rules underneath. The class derives from GameTest and sits in the "Game state" xUnit
 * collection, so it never runs in parallel with the other classes in that collection that share
 * game state. The direct tests lean on base-class helpers (Play, Command, Host.Frame) and on
 * command prefixes such as Welcome, TakeWheat and BuyHouse. Asserting EndsWith TownOnly proves
 * that no companion, speech bubble or dialog is left open at the end of a session.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The towns, played through typed commands in the home town: the menu and the way out, townsfolk who speak,
/// give and take goods, quests, companions, town events and the hero house. The rules they rest on are played
/// in this process.
/// </summary>
[Collection("Game state")]
public class TownTests : GameTest
{
	/// <summary>The end of the town's screen with no companion, speech or dialog shown.</summary>
	const string TownOnly = "LocationUI(Clone)/Menu/Leave \"Leave town\" [button]\nLocationUI(Clone)/ForSale(Clone) \"House\" [button]\n";

	[Fact]
	public void TheTownOpensWithItsMenuByConditionAndTownsfolkByStateAndTheLeaveButtonGoesToTheMap()
	{
		using (PlaySession play = new PlaySession())
		{
			// Tapping a townsperson who is not in the scene prints a "no named" line, which the
			// asserts use to tell who is present.
			string screen = play.Run("show;click OK;show;tap builder;tap farmer;click Leave;show", "Location");
			Assert.Contains("okdialog(Clone)/Title \"Welcome Home\"", screen);
			Assert.Contains("LocationUI(Clone)/Menu/Market \"Market\" [button]", screen);
			Assert.Contains("LocationUI(Clone)/Menu/Loans \"Loans\" [button]", screen);
			Assert.Contains("LocationUI(Clone)/ForSale(Clone) \"House\" [button]", screen);
			// Repairs at full health and other wagons before Stonebridge is visited are hidden.
			Assert.DoesNotContain("Menu/Repair", screen);
			Assert.DoesNotContain("Menu/Wagons", screen);
			Assert.DoesNotContain("Companion", screen);
			// The builder comes only when the town grows; the farmer stands there now.
			Assert.Contains("no named builder\n", screen);
			Assert.DoesNotContain("no named farmer", screen);
			Assert.Contains("WorldUI(Clone)/EnterLocationButton(Clone) \"Enter\" [button]", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TownsfolkSpeakHintGiveGoodsAndGo()
	{
		using (PlaySession play = new PlaySession())
		{
			// The villager is tapped three times: the first talk gives a hint, the second says
			// goodbye, and the third finds nobody.
			string screen = play.Run(Welcome + "tap villager;show;click LeftDialog(Clone);tap villager;show;click LeftDialog(Clone);tap villager;"
				+ "tap farmer;click LeftDialog(Clone);show;click item(Clone);click item(Clone);click confirm;show;click OK;show;"
				+ "click Leave;show", "Location");
			Assert.Contains("LeftDialog(Clone)/Label \"Stonebridge pays well for wheat, they say.\"", screen);
			Assert.Contains("LeftDialog(Clone)/Label \"I must get back to the fields. Goodbye!\"", screen);
			// The villager has left after the goodbye line, so the third tap finds no one.
			Assert.Contains("no named villager\n", screen);
			Assert.Contains("inventoryui(Clone)/GoodsLabel \"Goods Given\"", screen);
			Assert.Contains("goodList/item(Clone)/quantity \"x2\"", screen);
			// One sack taken, one left: leaving it asks first.
			Assert.Contains("okcanceldialog(Clone)/Title \"Discard Goods\"", screen);
			Assert.Contains("inventory/New Game Object/InventoryLabel/Text \"wheat\"", screen);
			Assert.Contains("LeftDialog(Clone)/Label \"Sell it where it is wanted!\"", screen);
			// After the villager's hint the rumour counter reads 1.
			Assert.Contains("Hint/HintCount \"1\"", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void AQuestIsAcceptedThenCompletedWithTheGoodsItAsksForAndPaysItsRewards()
	{
		using (PlaySession play = new PlaySession())
		{
			// The baker offers the quest and it is accepted; wheat is taken, then the baker is
			// visited again to complete it and two sacks are dragged into the give list.
			string screen = play.Run(Welcome + "tap baker;click LeftDialog(Clone);show;click AcceptQuest;" + TakeWheat
				+ "tap baker;click LeftDialog(Clone);show;click CompleteQuest;click OK;"
				+ "drag \"New Game Object#1/InventoryLabel\" goodList;drag \"New Game Object/InventoryLabel\" goodList;click confirm;show;"
				+ "click OK;show;click OK;click item(Clone);click item(Clone);click confirm;show", "Location");
			Assert.Contains("questui(Clone)/Scroll View/Body/TitleText \"Wheat for the Baker\"", screen);
			Assert.Contains("ObjectivesTable/objectives(Clone)/objectivesIcon(Clone) <wheat>", screen);
			Assert.Contains("timelimitPanel/timelimit \"15 days\"", screen);
			Assert.Contains("rewards/objectivesIcon(Clone) <cloth>", screen);
			Assert.Contains("questui(Clone)/AcceptQuest \"Accept\" [button]", screen);
			Assert.Contains("questui(Clone)/CompleteQuest \"Complete\" [button]", screen);
			Assert.Contains("okcanceldialog(Clone)/Title \"Give Goods\"", screen);
			Assert.Contains("inventoryui(Clone)/GoodsLabel \"Reward\"", screen);
			Assert.Contains("okdialog(Clone)/Title \"Reward\"", screen);
			// Completing the quest shows both the reward dialog and the baker's payment line.
			Assert.Contains("LeftDialog(Clone)/Label \"Bruno pays you 60 gold and adds a bolt of cloth.\"", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void CompanionsJoinOnTheCompanionScreenShowOnTheHudAndLeaveWhenReplacedOrRemoved()
	{
		using (PlaySession play = new PlaySession())
		{
			// Brom joins from the guard, then Sister Ada replaces him through the pilgrim's quest,
			// and Brom is finally asked to stay behind in Riverton.
			string screen = play.Run(Welcome + "tap guard;click RightDialog(Clone);show;click OK;click Companion;show;"
				+ "tap pilgrim;click RightDialog(Clone);click AcceptQuest;show;click OK;show;"
				+ "tap guard;click RightDialog(Clone);click OK;tap guard;click RightDialog(Clone);show;click OK;click RightDialog(Clone);wait 5;show", "Location");
			Assert.Contains("NewCompanion(Clone)/Name \"Brom\"", screen);
			Assert.Contains("NewCompanion(Clone)/Description \"Brom haggles for you: goods cost 10% less.\"", screen);
			Assert.Contains("LocationUI(Clone)/Companion/CompanionSprite <guard>", screen);
			Assert.Contains("LocationUI(Clone)/CompanionStatus/Name \"Brom\"", screen);
			Assert.Contains("NewCompanion(Clone)/Name \"Sister Ada\"", screen);
			Assert.Contains("LocationUI(Clone)/Companion/CompanionSprite <pilgrim>", screen);
			Assert.Contains("okcanceldialog(Clone)/Description \"Leave Brom in Riverton?\"", screen);
			// After the last removal and a short wait, nothing but the town menu and house button
			// remains on screen.
			Assert.EndsWith(TownOnly, screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void OnEnteringAndTalkingTheTownUnlocksPerksPopsUpOccasionsAndRunsItsEventsOnce()
	{
		using (PlaySession play = new PlaySession())
		{
			// The opening show captures the welcome dialog, so the count below covers the whole
			// visit, including re-entering from the map.
			string screen = play.Run("show;" + Welcome + BuyHouse + "show;click OK;"
				+ "tap farmer;click LeftDialog(Clone);click close;show;click LeftDialog(Clone);tap farmer;click LeftDialog(Clone);show;click Close;"
				+ "click Leave;click OK;click EnterLocationButton(Clone);show", "Location");
			Assert.Contains("LocationNewUnlock(Clone)/Title \"Homeowner\"", screen);
			Assert.Contains("LeftDialog(Clone)/Label \"Suit yourself.\"", screen);
			Assert.Contains("Calendar(Clone)/CurrentSeason", screen);
			// Welcome Home appears on exactly one line, so the entry event did not run again when
			// the town was re-entered.
			Assert.Single(screen.Split('\n'), line => line.Contains("\"Welcome Home\""));
			Assert.EndsWith(TownOnly, screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheHeroHouseOpensOnceBoughtAndItsStorageKeepsGoods()
	{
		using (PlaySession play = new PlaySession())
		{
			// The house button shows a For Sale message before buying and opens the hero house
			// after BuyHouse.
			string screen = play.Run(Welcome + "click ForSale(Clone);show;click OK;" + TakeWheat + BuyHouse + "click OK;click ForSale(Clone);show;"
				+ "click Storage;drag \"New Game Object#1/InventoryLabel\" goodList;click confirm;click ExitButton;show;"
				+ "click ForSale(Clone);click Storage;show", "Location");
			Assert.Contains("okdialog(Clone)/Title \"For Sale\"", screen);
			// The house bubble picks one of three lines, so the regex accepts any of them.
			Assert.Matches("HeroHouse\\(Clone\\)/Bubble/Dialog \"(Welcome home! Your storeroom is ready.|Rest a while by the fire.|The roof held through the storm.)\"", screen);
			Assert.Contains("HeroHouse(Clone)/Storage \"Storage\" [button]", screen);
			// Only the text from the last Storage view onward is checked, so the goods found there
			// come from reopening storage after the exit.
			string storage = screen.Substring(screen.LastIndexOf("GoodsLabel \"Storage\"", StringComparison.Ordinal));
			Assert.Contains("inventory/New Game Object/InventoryLabel/Text \"wheat\"", storage);
			Assert.Contains("goodList/item(Clone)/quantity \"x1\"", storage);
			NoErrors(screen);
		}
	}

	[Fact]
	public void HandingGoodsToATownspersonTakesTheOneDraggedOutAsksAndRunsTheirScript()
	{
		using (PlaySession play = new PlaySession())
		{
			// The confirm button starts disabled and is enabled by dragging one sack into the
			// list.
			string screen = play.Run(Welcome + TakeWheat + "tap beggar;click LeftDialog(Clone);show;click OK;"
				+ "drag \"New Game Object#1/InventoryLabel\" goodList;show;click confirm;show;click OK;click LeftDialog(Clone);tap beggar;show", "Location");
			Assert.Contains("inventoryui(Clone)/GoodsLabel \"Goods Selected\"", screen);
			Assert.Contains("okdialog(Clone)/Title \"Hand Over Goods\"", screen);
			Assert.Contains("inventoryui(Clone)/confirm \"OK\" [button, disabled]", screen);
			// The sack at the pointer left the wagon; the one beside it stayed.
			Assert.Contains("inventory/New Game Object/InventoryLabel/Text \"wheat\"", screen);
			Assert.Contains("goodList/item(Clone)/quantity \"x1\"", screen);
			Assert.Contains("inventoryui(Clone)/confirm \"OK\" [button]", screen);
			Assert.Contains("okcanceldialog(Clone)/Title \"Give Goods\"", screen);
			Assert.Contains("LeftDialog(Clone)/Label \"I won't forget your kindness.\"", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void SpeechIsTheFirstWhoseConditionHoldsAndAConversationGoesOnToTheNextLine()
	{
		// The NPC is built on a bare GameObject with only its data set, so UpdateSpeech is tested
		// outside any scene.
		TownNPC baker = new GameObject("baker").AddComponent<TownNPC>();
		baker.Data = Game.NPC["Baker"].AsObject;
		// With no quest held, the baker's first matching speech is the quest offer, shown in the
		// quest bubble.
		baker.UpdateSpeech(false);
		Assert.Equal("BakersWheat", baker.SpeechData["StartQuest"].Value);
		Assert.Equal("NPCQuest(Clone)", baker.SpeechBubble.name);

		// A quest is started only by one who does not hold it, and ended only by one who does.
		Assert.True(Player.AcceptQuest("BakersWheat"));
		baker.UpdateSpeech(false);
		Assert.Equal("BakersWheat", baker.SpeechData["EndQuest"].Value);
		// Setting baker_paid and dropping the held quest leaves neither quest speech matching, so
		// the plain line and speech bubble are chosen.
		ScriptSystem.RunScript("baker_paid = true");
		Game.GameData.CurrentQuests.Clear();
		baker.UpdateSpeech(false);
		Assert.Equal("Fresh bread every morning!", baker.SpeechData["Speech"].Value);
		Assert.Equal("NPCSpeech(Clone)", baker.SpeechBubble.name);

		TownNPC farmer = new GameObject("farmer").AddComponent<TownNPC>();
		farmer.Data = Game.NPC["Farmer"].AsObject;
		farmer.UpdateSpeech(false);
		Assert.True(farmer.SpeechData.Contains("GoodsGiven"));
		// Passing true advances the conversation: the next line has no GoodsGiven entry and the
		// one after has it again.
		farmer.UpdateSpeech(true);
		Assert.False(farmer.SpeechData.Contains("GoodsGiven"));
		farmer.UpdateSpeech(true);
		Assert.True(farmer.SpeechData.Contains("GoodsGiven"));
	}

	[Fact]
	public void AQuestWhoseAcceptanceConditionFailsIsNotTaken()
	{
		// The acceptance condition rejects day 60 and accepts day 59, and a rejected quest is not
		// added to the list.
		Game.GameData.CurrentDay = 60;
		Assert.False(Player.AcceptQuest("BakersWheat"));
		Assert.Empty(Game.GameData.CurrentQuests);

		Game.GameData.CurrentDay = 59;
		Assert.True(Player.AcceptQuest("BakersWheat"));
		// The accepted quest's duration of 15 matches the "15 days" shown in the quest screen.
		Assert.Equal(15, Assert.Single(Game.GameData.CurrentQuests).Duration);
	}

	[Fact]
	public void ACompanionChangesPricesUntilReplacedOrRemovedByName()
	{
		GoodInfo wheat = Game.CurrentLocationInfo.GoodInfos["wheat"];
		GoodInfo fish = Game.CurrentLocationInfo.GoodInfos["fish"];
		// Baseline modifiers are read before any companion joins, so every later check compares
		// against them.
		float buy = wheat.CalculatedBuyModifier;
		float sell = fish.CalculatedSellModifier;

		Companion.JoinParty("Guard");
		// The guard scales buying by 0.9, so a base buy modifier of 2 reads 1.8, while selling is
		// left unchanged; comparisons are to 4 decimals.
		Assert.Equal(buy * 0.9f, wheat.CalculatedBuyModifier, 4);
		Assert.Equal(sell, fish.CalculatedSellModifier, 4);

		// Joining the pilgrim replaces the guard, which removes the buy discount and applies a 1.1
		// sell bonus instead.
		Companion.JoinParty("Pilgrim");
		Assert.Equal("Pilgrim", Player.CurrentCompanion.ID);
		Assert.Equal(buy, wheat.CalculatedBuyModifier, 4);
		Assert.Equal(sell * 1.1f, fish.CalculatedSellModifier, 4);

		// Removing a companion who is not the current one has no effect.
		ScriptSystem.RunScript("remove_companion('Guard')");
		Assert.Equal("Pilgrim", Player.CurrentCompanion.ID);
		ScriptSystem.RunScript("remove_companion('Pilgrim')");
		Assert.Null(Player.CurrentCompanion);
		Assert.Equal(sell, fish.CalculatedSellModifier, 4);
		// The removed companion stays behind at main1, the town in play.
		Assert.Equal("main1", Game.GameData.Companions["Pilgrim"].LocationID);
	}

	[Fact]
	public void AtAnotherTownStateOnlyTheTownsfolkOfThatStateAppear()
	{
		// The town state is set before the level loads, so only townsfolk of state 1 are placed.
		Game.CurrentLocationInfo.LocationState = 1;
		Play("Location", "click OK");

		Assert.NotNull(GameObject.Find("builder"));
		// The townsfolk in the data come at the first state: the placed ones stay silent or, if they may, hide.
		Assert.Null(GameObject.Find("mother").GetComponent<TownNPC>().SpeechData);
		Assert.Null(GameObject.Find("villager"));
	}

	[Fact]
	public void TheHouseKeeperSaysTheFirstLineOfTheHighestPriorityThatHoldsThenFallsSilent()
	{
		Play("Location");
		// Health 10 makes the repair remark the highest-priority line that holds.
		Game.GameData.Health = 10;
		GameObject house = ScreenManager.Current.PushScreen("gui/HeroHouse");
		Host.Frame();
		Assert.Equal("Your wagon looks battered. The smith in town can mend it.", house.FindChild("Dialog").GetComponent<UILabel>().text);

		// The loop counts 6.5 seconds in fixedDeltaTime steps, one Host.Frame each; at 0.02 that
		// is 325 frames, after which the bubble has closed.
		for (int i = 0; i < 6.5f / Time.fixedDeltaTime; i++)
		{
			Host.Frame();
		}
		Assert.False(house.FindChild("Bubble").activeSelf);
	}

	[Fact]
	public void StorageConfirmedWithNothingMovedKeepsWhatIsStored()
	{
		Play("Location");
		Game.GameData.GoodsInStorage["wheat"].Add(new Good("wheat"));
		// The static discarded good is cleared so that nothing left over from another test reaches
		// this screen.
		InventoryGUI.CurrentGoodDiscarded = null;
		ScreenManager.Current.PushScreen("gui/inventoryui").GetComponent<InventoryGUI>().AccessStorage = true;
		Host.Frame();

		// Confirming with nothing moved returns no output, and the single stored sack remains.
		Assert.Equal(string.Empty, Command("click confirm"));
		Assert.Single(Game.GameData.GoodsInStorage["wheat"]);
	}
}
