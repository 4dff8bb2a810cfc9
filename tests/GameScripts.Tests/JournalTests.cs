/*
 * Covers the player's own screens and the events the game raises by itself, in two styles. Facts
 * that open a PlaySession feed it a script of clicks, taps, drags, waits and "show" steps, then
 * read the dumped screen text that Run returns. After and Between cut that text down to the part
 * one step showed. Other facts change Game state directly, open a screen with OpenInTown, and read
 * its labels through Label and Dates. Every fact is in the "Game state" collection because they
 * all change the same global game data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's own screens, opened from the town and map HUDs: journal, calendar, rankings, ledger, pause,
/// bestiary and cargo; and what the game raises by itself: daily events, special occasions and tutorials.
/// The rules they rest on are played in this process.
/// </summary>
[Collection("Game state")]
public class JournalTests : GameTest
{
	/// <summary>Takes the baker's quest: two sacks of wheat in 15 days.</summary>
	const string BakerQuest = "tap baker;click LeftDialog(Clone);click AcceptQuest;";

	/// <summary>What the screen showed from the last line that contains <paramref name="text"/> on.</summary>
	static string After(string screen, string text)
	{
		// If the text is absent, LastIndexOf gives -1 and Substring throws, so the fact fails
		// there instead of asserting on the whole dump.
		return screen.Substring(screen.LastIndexOf(text, StringComparison.Ordinal));
	}

	/// <summary>Opens the screen in the home town of this process, lets <paramref name="set"/> set it up, and runs its first frames.</summary>
	static GameObject OpenInTown(string screen, Action<GameObject> set = null)
	{
		// Plays into the Location level and clicks OK before pushing the screen. The set callback
		// runs before either frame, so a value such as Calendar.FocusOnDate is already in place
		// when the screen first updates.
		Play("Location", "click OK");
		GameObject opened = ScreenManager.Current.PushScreen(screen);
		set?.Invoke(opened);
		Host.Frame();
		Host.Frame();
		return opened;
	}

	/// <summary>What the screen showed from the first line that contains <paramref name="from"/> to the next that contains <paramref name="to"/>.</summary>
	static string Between(string screen, string from, string to)
	{
		int start = screen.IndexOf(from, StringComparison.Ordinal);
		// The search for the end marker starts at the start marker, so an earlier occurrence of it
		// is ignored. For example, Between(screen, "\"Spring\"", "\"Summer\"") is the spring page
		// up to the summer header. A missing end marker gives a negative length and Substring
		// throws.
		return screen.Substring(start, screen.IndexOf(to, start, StringComparison.Ordinal) - start);
	}

	/// <summary>The calendar's dates shown on its page, first to last.</summary>
	static List<GameObject> Dates(GameObject calendar)
	{
		// Only children named Date(Clone) count, so other children of MonthView are skipped. Dates
		// come in sibling order, so index 0 is the first day of the season.
		return calendar.transform.Find("MonthView").Cast<Transform>().Select(t => t.gameObject).Where(go => go.name == "Date(Clone)").ToList();
	}

	/// <summary>The text of the label at the path under the screen.</summary>
	static string Label(GameObject screen, string path)
	{
		return screen.transform.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void TheJournalListsTheQuestsWithObjectivesDaysLeftAndRewardsAndAbandonsOne()
	{
		using (PlaySession play = new PlaySession())
		{
			// The script shows the empty journal, takes the baker's quest, and reopens the journal
			// on that quest. It then abandons the quest through the Abandon confirm and the
			// failure notice, and shows the journal a last time.
			string screen = play.Run(Welcome + "click Toolbar/Journal;show;click Close;" + BakerQuest
				+ "click Toolbar/Journal;click questItem(Clone);show;click Action;show;click OK;show;click OK;show", "Location");
			Assert.Contains("journal(Clone)/JournalEmpty \"You have no quests.\"", screen);
			Assert.Contains("questList/questItem(Clone) [x]", screen);
			Assert.Contains("questList/questItem(Clone)/QuestIcon <wheat>", screen);
			Assert.Contains("QuestBody/DescriptionText \"Bruno the baker needs two sacks of wheat before the summer.\"", screen);
			Assert.Contains("QuestBody/ObjectivesTable/objectives(Clone)/objectivesText(Clone) \"Bring 2 sacks of wheat to Bruno in Riverton.\"", screen);
			Assert.Contains("QuestBody/timelimitPanel/timelimit \"15 days remaining\"", screen);
			Assert.Contains("QuestBody/rewardPanel/rewards/objectivesText(Clone)#1 \"60\"", screen);
			Assert.Contains("QuestBody/rewardPanel/rewards/objectivesIcon(Clone) <cloth>", screen);
			Assert.Contains("okcanceldialog(Clone)/Title \"Abandon\"", screen);
			Assert.Contains("okdialog(Clone)/Description \"Bruno bought his wheat elsewhere.\"", screen);
			// Everything after the failure notice's OK is the final journal, which must be empty
			// again.
			string after = After(screen, "okdialog(Clone)/OK");
			Assert.Contains("journal(Clone)/JournalEmpty", after);
			Assert.DoesNotContain("questItem", after);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheCalendarPagesTheSeasonsMarksDueDatesAndOccasionsAndListsADaysEventsWithALinkToTheJournal()
	{
		using (PlaySession play = new PlaySession())
		{
			// A loan of 500 and the baker's quest are taken; the farmer tells of the harvest festival: the calendar pops up.
			string screen = play.Run(Welcome + "click Menu/Loans;click Loan(Clone)#1;click AcceptLoan;" + BakerQuest + TakeWheat
				+ "tap farmer;click LeftDialog(Clone);show;click Next;click Date(Clone)#1;show;click Next;click Date(Clone)#10;show;click Next;show;"
				+ "click Previous;click Previous;click Previous;click Date(Clone)#16;show;click Item(Clone)/Journal;show", "Location");
			// Each page is read from its season header up to the next page's header.
			string spring = Between(screen, "Calendar(Clone)/CurrentSeason \"Spring\"", "Calendar(Clone)/CurrentSeason \"Summer\"");
			// Spring is the first page and Winter the last, so neither offers a way past it.
			Assert.DoesNotContain("Previous", spring);
			// Today is the first; the baker wants his wheat on the 16th.
			Assert.Contains("MonthView/Date(Clone)#1 \"1\" [x]", spring);
			Assert.Contains("MonthView/Date(Clone)#16/HasImportantEvent <importantevent>", spring);
			Assert.Single(spring.Split('\n'), line => line.Contains("HasImportantEvent"));
			Assert.DoesNotContain("HasEvent", spring);

			// The loan is due in 30 days, on the first of summer.
			string summer = Between(screen, "Calendar(Clone)/CurrentSeason \"Summer\"", "Calendar(Clone)/CurrentSeason \"Autumn\"");
			// The loan is taken on day 0, so a 30-day term falls on day 30. Spring has 30 days,
			// which makes day 30 the first of summer.
			Assert.Contains("MonthView/Date(Clone)#1/HasImportantEvent <importantevent>", summer);
			Assert.Contains("Descriptions/Item(Clone) \"Loan Due Date\"", summer);
			Assert.Contains("Descriptions/Item(Clone)/Description \"Payment of 550 coins to the Guild!\"", summer);

			string autumn = Between(screen, "Calendar(Clone)/CurrentSeason \"Autumn\"", "Calendar(Clone)/CurrentSeason \"Winter\"");
			Assert.Contains("MonthView/Date(Clone)#10 \"10\" [x]", autumn);
			Assert.Contains("MonthView/Date(Clone)#10/HasEvent <event>", autumn);
			Assert.Contains("Descriptions/Item(Clone) \"Harvest Festival\"", autumn);
			Assert.Contains("Descriptions/Item(Clone)/Description \"Riverton celebrates the harvest: wheat sells for more.\"", autumn);
			string winter = Between(screen, "Calendar(Clone)/CurrentSeason \"Winter\"", "Calendar(Clone)/CurrentSeason \"Spring\"");
			Assert.Contains("MonthView/Date(Clone)#31 \"31\"", winter);
			Assert.DoesNotContain("Next", winter);

			// Three Previous clicks lead back from winter to spring. Everything after the last
			// spring header is that page, with the 16th clicked and then its journal link.
			string due = After(screen, "Calendar(Clone)/CurrentSeason \"Spring\"");
			Assert.Contains("MonthView/Date(Clone)#16 \"16\" [x]", due);
			Assert.Contains("Descriptions/Item(Clone) \"Wheat for the Baker\"", due);
			Assert.Contains("Descriptions/Item(Clone)/Description \"Due Date\"", due);
			Assert.Contains("journal(Clone)/Quest Select Scroll View/questList/questItem(Clone) [x]", due);
			Assert.Contains("journal(Clone)/Quest Body Scroll View/QuestBody/TitleText \"Wheat for the Baker\"", due);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheRankingsShowTheTopTenByNetWorthWithThePlayerAtTheRankTheirWorthGives()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run(Welcome + "click Toolbar/Rankings;show;click Close;" + BuyHouse + "click OK;click Toolbar/Rankings;show", "Location");
			// 500 gold and a wagon worth 1000 come eighth; a house adds 30000 and the lead.
			string before = screen.Substring(0, screen.IndexOf("Rankings(Clone)/Close", StringComparison.Ordinal));
			Assert.Contains("Item(Clone)#8/Rank \"8\"\nRankings(Clone)/Table/Item(Clone)#8/Name \"You\"\n"
				+ "Rankings(Clone)/Table/Item(Clone)#8/NetWorth \"1500\"", before);
			Assert.Contains("Item(Clone)#1/Name \"Lady Vessa\"", before);
			Assert.Contains("Item(Clone)#10/Name \"Widow Brann\"", before);
			Assert.DoesNotContain("Item(Clone)#11", before);
			// Brother Quill stays outside the top ten both before and after the house.
			Assert.DoesNotContain("Brother Quill", before);

			string after = After(screen, "Rankings(Clone)/Table/Item(Clone)#1/");
			Assert.Contains("Item(Clone)#1/Name \"You\"\nRankings(Clone)/Table/Item(Clone)#1/NetWorth \"31100\"", screen);
			Assert.Contains("Item(Clone)#2/Name \"Lady Vessa\"", after);
			Assert.Contains("Item(Clone)#8/Name \"The Tinker\"", after);
			Assert.DoesNotContain("Brother Quill", after);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheLedgerShowsThisAndLastYearsIncomeAndSpending()
	{
		using (PlaySession play = new PlaySession())
		{
			// The last day of the year, in Stonebridge: buy a good, then sail into the new year.
			SaveGame(play, () =>
			{
				Game.CurrentLocation = "main2";
				Game.GameData.KnownTowns.UnionWith(new[] { "main2", "main3" });
				// Day 120 is the last day of a 121-day year, so the voyage that follows crosses
				// into the next year.
				Game.GameData.CurrentDay = 120;
			});
			string screen = play.Run("click Save1;click OK;click EnterLocationButton(Clone);click Menu/Market;click item(Clone)#1;click item(Clone)#1;"
				+ "click confirm;show;click Accept;click Toolbar/Ledger;show;click Close;click Leave;click MoveToLocationButton(Clone)#2;click OK;wait 5;"
				+ "click OK;click EnterLocationButton(Clone);click Toolbar/Ledger;show");
			// The purchase cost is taken from the market's TotalCost label as shown. That lets the
			// ledger checks match it without fixing a price.
			string cost = After(screen, "TotalCost \"").Split('"')[1];
			string thisYear = Between(screen, "Ledger(Clone)/ThisYear", "Ledger(Clone)/Close");
			Assert.Contains("ThisYear/GoodPurchases \"" + cost + "\"", thisYear);
			Assert.Contains("ThisYear/TotalExpenditure \"" + cost + "\"", thisYear);
			Assert.Contains("ThisYear/ProfitLoss \"" + cost + "\"", thisYear);
			Assert.Contains("LastYear/TotalExpenditure \"0\"", thisYear);

			// The last ledger dump starts at its ThisYear rows. After the new year, the purchase
			// is found only under LastYear.
			string nextYear = After(screen, "Ledger(Clone)/ThisYear/MonsterDrops");
			Assert.Contains("ThisYear/TotalExpenditure \"0\"", nextYear);
			Assert.Contains("LastYear/GoodPurchases \"" + cost + "\"", nextYear);
			Assert.Contains("LastYear/TotalIncome \"0\"", nextYear);
			Assert.Contains("LastYear/ProfitLoss \"" + cost + "\"", nextYear);
			NoErrors(screen);
		}
	}

	[Fact]
	public void PauseHoldsAJourneyAndTurnsSoundAndMusicOffAndOnInTheMixer()
	{
		using (PlaySession play = new PlaySession())
		{
			string screen = play.Run("click OK;click MoveToLocationButton(Clone);click OK;click Pause;show;wait 10;click Sound;click Resume;click Pause;show;"
				+ "click Music;click Sound;click Resume;click Pause;show;click Resume;wait 30;show", "World");
			Assert.Contains("Pause(Clone)/Sound \"Sound\" [x]\nPause(Clone)/Music \"Music\" [x]", screen);
			Assert.Contains("Pause(Clone)/Sound \"Sound\" [ ]\nPause(Clone)/Music \"Music\" [x]", screen);
			Assert.Contains("Pause(Clone)/Sound \"Sound\" [x]\nPause(Clone)/Music \"Music\" [ ]", screen);
			// Paused, the journey stands still, 10 s among them; resumed, it goes on to its end.
			Assert.True(screen.IndexOf("battlereport(Clone)/Title", StringComparison.Ordinal) > screen.LastIndexOf("Pause(Clone)/Resume", StringComparison.Ordinal));
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheBestiaryShowsTheEnemiesKilledOnTheRoadWithTheirSpeeches()
	{
		using (PlaySession play = new PlaySession())
		{
			// A wagon with a repeater, on a day when the road is dangerous.
			SaveGame(play, () =>
			{
				Player.AddGood("repeater", true);
				Game.GameData.CurrentDay = 2;
			});
			// Each speech comes within 50 seconds and stays 10.
			string watch = string.Concat(Enumerable.Repeat("wait 5;show;", 12));
			string home = play.Run("click Save1;click OK;click EnterLocationButton(Clone);click OK;click Bestiary;" + watch);
			// Both runs load the same save. The first opens the bestiary in town, and the second
			// opens it after a road trip with a fight.
			string road = play.Run("click Save1;click MoveToLocationButton(Clone);click OK;wait 30;click OK;click EnterLocationButton(Clone);click Bestiary;" + watch);
			Assert.Contains("Table/EpicCell(Clone)/Name \"Bridge Troll\"", home);
			Assert.Contains("Table/NormalCell(Clone)#1/TopName \"Goblin\"", home);
			Assert.Contains("Table/NormalCell(Clone)#1/BottomName \"Wolf\"", home);
			Assert.DoesNotContain("SpeechBubble", home);

			// Only enemies that have dungeon speeches are checked. A killed one must say its first
			// speech, and one never killed must not.
			PersistentGameData saved = SavedGame(play, out _);
			string[] killed = saved.EnemiesKilled.Where(pair => pair.Value > 0).Select(pair => pair.Key).ToArray();
			Assert.NotEmpty(killed);
			foreach (KeyValuePair<string, int> pair in saved.EnemiesKilled.Where(pair => Game.Enemies[pair.Key]["DungeonSpeeches"].Count > 0))
			{
				string speech = "SpeechBubble(Clone) \"" + Game.Enemies[pair.Key]["DungeonSpeeches"][0].Value + "\"";
				if (pair.Value > 0)
				{
					Assert.Contains(speech, road);
				}
				else
				{
					Assert.DoesNotContain(speech, road);
				}
			}
			NoErrors(home + road);
		}
	}

	[Fact]
	public void ANewDayFiresItsDailyEventsAnOccasionsDayHasItsTownCelebrateAndATutorialShowsOnce()
	{
		using (PlaySession play = new PlaySession())
		{
			// The eve of the harvest festival, in Stonebridge: sail to Saltmere into the festival's day.
			SaveGame(play, () =>
			{
				Game.CurrentLocation = "main2";
				Game.GameData.KnownTowns.UnionWith(new[] { "main2", "main3" });
				Game.GameData.CurrentDay = 68;
			});
			string sea = play.Run("click Save1;click OK;click MoveToLocationButton(Clone)#2;click OK;wait 5;click OK;show;click OK;show");
			Assert.Contains("okdialog(Clone)/Title \"Harvest Festival\"\nokdialog(Clone)/Description \"Riverton celebrates the harvest today.\"", sea);
			// Only one titled dialog opens on the voyage, so the festival notice shows once.
			Assert.DoesNotContain("okdialog(Clone)/Title", After(sea, "okdialog(Clone)/OK"));
			// The event is recorded against day 69, the day the voyage arrived on, not the day it
			// started from.
			DailyEvent recorded = SavedGame(play, out _).PastDailyEvents.Peek();
			Assert.Equal(new object[] { 69, "Harvest Festival" }, new object[] { recorded.Day, recorded.Title });

			// On the festival's day Riverton celebrates. The equipment shop explains itself the first time only.
			SaveGame(play, () =>
			{
				Game.CurrentLocation = "main1";
				Game.GameData.CurrentDay = 69;
			});
			string home = play.Run("click Save1;click OK;click EnterLocationButton(Clone);click OK;show;click OK;"
				+ "click Menu/Equipment;show;click OK;click close;click Menu/Equipment;show");
			Assert.Contains("okdialog(Clone)/Title \"Harvest Festival\"\nokdialog(Clone)/Description \"The town is in festive mood.\"", home);
			// The equipment shop is opened twice, but its tutorial dialog appears only once.
			Assert.Single(home.Split('\n'), line => line.Contains("okdialog(Clone)/Title \"Equipment\""));
			Assert.Contains("EquipmentShop(Clone)/", After(home, "okdialog(Clone)/OK"));
			NoErrors(sea + home);
		}
	}

	[Fact]
	public void TheCargoScreenMovesAndTurnsGoodsDiscardsOneDraggedOutAfterAskingAndKeepsTheLayout()
	{
		using (PlaySession play = new PlaySession())
		{
			// This is the label of the first sack in the wagon, quoted because the path contains
			// spaces.
			const string Sack = "\"New Game Object#1/InventoryLabel\"";
			string screen = play.Run(Welcome + TakeWheat + "click Toolbar/Cargo;tap " + Sack + ";tap " + Sack + ";drag " + Sack + " InventoryTile(Clone)#12;"
				+ "drag \"New Game Object#2/InventoryLabel\" goodList;show;click confirm;show;click OK;click Toolbar/Cargo;show;click close;click Leave", "Location");
			Assert.Contains("inventoryui(Clone)/goodList/item(Clone)/quantity \"x1\"", screen);
			Assert.Contains("okcanceldialog(Clone)/Title \"Discard Goods\"", screen);
			// Everything after the discard dialog's Cancel is the reopened cargo screen. One sack
			// stays in the wagon and nothing is left on the ground list.
			string reopened = After(screen, "okcanceldialog(Clone)/Cancel");
			Assert.Single(reopened.Split('\n'), line => line.Contains("InventoryLabel/Text \"wheat\""));
			Assert.DoesNotContain("goodList/item", reopened);

			// The sack left in the wagon lies turned in the top right corner.
			Good sack = Assert.Single(SavedGame(play, out _).Goods["wheat"]);
			// The sack is turned and dragged to tile 12, which saves as X 3, Y 2 with a quarter
			// turn.
			Assert.Equal(new object[] { 3, 2, RotationEnum.DEGREE_90 }, new object[] { sack.X, sack.Y, sack.Rotation });
			NoErrors(screen);
		}
	}

	[Fact]
	public void EachCalendarPageIsTheNextSeasonWithItsOwnDaysFromTodayOrAFocusedDate()
	{
		// Day 90 is the first of winter (spring covers 0–29, summer 30–59, autumn 60–89). The
		// pages go Winter, then Spring, Summer and Autumn, each with its own number of dates.
		Game.GameData.CurrentDay = 90;
		GameObject calendar = OpenInTown("gui/Calendar");
		List<string> pages = new List<string>();
		for (int page = 0; page < 4; page++)
		{
			pages.Add(Label(calendar, "CurrentSeason") + " " + Dates(calendar).Count);
			if (page < 3)
			{
				Do("click Next");
			}
		}
		Assert.Equal(new[] { "Winter 31", "Spring 30", "Summer 30", "Autumn 30" }, pages);

		// A focused date opens its own season, that date chosen.
		Host.Reset();
		Game.GameData.CurrentDay = 0;
		// On day 0, focusing day 95 opens winter, because 95 minus 90 is 5. Index 5, the sixth
		// date, is the one chosen.
		GameObject focused = OpenInTown("gui/Calendar", screen => screen.GetComponent<Calendar>().FocusOnDate = 95);
		Assert.Equal("Winter", Label(focused, "CurrentSeason"));
		Assert.True(Dates(focused)[5].GetComponent<UIToggle>().value);
		Do("click Next");
		Assert.Equal("Spring", Label(focused, "CurrentSeason"));
	}

	[Fact]
	public void ADueDayIsMarkedImportantOverAKnownOccasionAndAnUnknownOccasionIsNotMarked()
	{
		GameObject calendar = OpenInTown("gui/Calendar");
		Func<int, string> marks = day => string.Join(" ", new[] { "HasEvent", "HasImportantEvent" }
			.Where(mark => Dates(calendar)[day].transform.Find(mark).gameObject.activeSelf));
		// Autumn: the harvest festival is its 10th day.
		Do("click Next");
		Do("click Next");
		// Index 9 is the 10th of autumn, day 69. The festival is not marked until it is added to
		// the calendar.
		Assert.Equal(string.Empty, marks(9));
		ScriptSystem.RunScript("add_special_occasion_to_calendar('HarvestFestival', false)");
		// Paging away and back redraws the page, so the new marks show.
		Do("click Previous");
		Do("click Next");
		Assert.Equal("HasEvent", marks(9));
		Player.AcceptQuest("BakersWheat");
		// On day 0, a duration of 69 makes the quest due on day 69, the same day as the festival.
		// The due date replaces the occasion's mark.
		Game.GameData.CurrentQuests[0].Duration = 69;
		Do("click Previous");
		Do("click Next");
		Assert.Equal("HasImportantEvent", marks(9));
		// Every other autumn day stays unmarked.
		Assert.Equal(new[] { string.Empty }, Enumerable.Range(0, 30).Where(day => day != 9).Select(marks).Distinct());
	}

	[Fact]
	public void AnyScreenPushedOnTheMapPausesItUntilItCloses()
	{
		Play("World", "click OK");
		Assert.False(Game.IsPaused);
		Do("click Pause");
		Assert.True(Game.IsPaused);
		Do("click Sound");
		ScreenManager.Current.PushScreen("gui/Calendar");
		Do("click Calendar(Clone)/Close");
		// Closing a screen pushed over the pause menu keeps the game paused until Resume is
		// clicked.
		Assert.True(Game.IsPaused);
		Do("click Resume");
		Assert.False(Game.IsPaused);
		float volume;
		((UnityEngine.Audio.AudioMixer)Resources.Load("Audio/MasterMixer", typeof(UnityEngine.Audio.AudioMixer))).GetFloat("SoundVolume", out volume);
		// Sound was switched off while paused, and the mixer shows this as -80 dB.
		Assert.Equal(-80f, volume);
	}

	[Fact]
	public void NetWorthCountsGoldTheWagonTheHouseAndTheGoodsInTheWagonAndInStorageAtTheirPrice()
	{
		Func<string> worth = () => ScriptSystem.RunFunction("calculate_player_net_worth", new List<string>());
		// The start is 500 gold plus a wagon worth 1000.
		Assert.Equal("1500", worth());
		Player.AddGood("wine", true);
		Game.GameData.GoodsInStorage["spices"].Add(new Good("spices"));
		// A wine in the wagon and spices in storage add 150 at their prices.
		Assert.Equal("1650", worth());
		ScriptSystem.RunScript("house_level = 1");
		Player.ChangeVehicle("Caravan");
		// A level-1 house and a caravan in place of the wagon bring the total to 34650.
		Assert.Equal("34650", worth());
	}

	[Fact]
	public void TheLedgerTotalsIncomeAgainstSpendingWhichIsCountedNegative()
	{
		Game.GameData.Loans.Add(new Loan(500, 550));
		ScriptSystem.RunScript("gold = gold + 100; gold = gold - 30; repay_loan(20)");
		GameObject ledger = OpenInTown("gui/Ledger");
		// Income is 100. Spending is the 30 taken and the 20 repaid, shown as -50. Profit is 100 -
		// 50 = 50.
		Assert.Equal(new[] { "100", "-50", "-50", "50" }, new[] { "TotalIncome", "OtherExpenditure", "TotalExpenditure", "ProfitLoss" }
			.Select(name => Label(ledger, "ThisYear/" + name)));
		Assert.Equal("0", Label(ledger, "LastYear/ProfitLoss"));
	}

	[Fact]
	public void ADailyEventRunsOnTheDaysItsConditionHoldsAndIsRecordedThoughNotShownOnAPassingDay()
	{
		Game.GameData.CurrentDay = 6;
		// Day 6 turns into day 7, Market Day, which raises prices only in main2. The third
		// argument is false, so the day passes without showing a dialog.
		Game.NewDay(true, false, false);
		DailyEvent marketDay = Assert.Single(Game.GameData.PastDailyEvents);
		Assert.Equal(new object[] { 7, "Market Day" }, new object[] { marketDay.Day, marketDay.Title });
		Assert.Equal(1.1f, Assert.Single(Game.GetLocationInfo("main2").TownPriceModifier).Modifier);
		Assert.Empty(Game.GetLocationInfo("main1").TownPriceModifier);
		Assert.Null(GameObject.Find("okdialog(Clone)"));

		Game.NewDay(true, false, false);
		// The next day adds no event, and the one-day market modifier expires.
		Assert.Single(Game.GameData.PastDailyEvents);
		Assert.Empty(Game.GetLocationInfo("main2").TownPriceModifier);
	}
}
