/*
 * Checks the Game hub against the shipped data: starting a game that is already running, one day
 * passing at the turn of the year, and event lists that run one after another. Every fact shares
 * global game state through the "Game state" collection, so xUnit does not run these facts
 * alongside the others in that collection. The constructor loads a level that holds only a UI root
 * before any fact acts, so event dialogs have a root to open under.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Game, the hub, with the shipped data: a new game, a day passing, the calendar and events shown one after
/// another.
/// </summary>
[Collection("Game state")]
public class GameCoreTests : GameTest
{
	/// <summary>
	/// A level with only a UI root, for the dialogs of events.
	/// </summary>
	public GameCoreTests()
	{
		Host.RegisterLevel("GameCoreTest", () => new GameObject("UI Root").AddComponent<UIRoot>());
		ScreenManager.LoadLevel("GameCoreTest");
		Host.Frame();
	}

	[Fact]
	public void ANewGameStartsOnlyOnce()
	{
		// A second StartGame has to leave the running data alone: the same object is kept, and so
		// is the gold set just before.
		PersistentGameData data = Game.GameData;
		data.Gold = 7;
		Game.StartGame();
		Assert.Same(data, Game.GameData);
		Assert.Equal(7, Game.GameData.Gold);
	}

	[Fact]
	public void ANewDayMovesStockDurationsAndTheCalendar()
	{
		LocationInfo home = Game.CurrentLocationInfo;
		float wheat = home.GoodInfos["wheat"].Quantity;
		home.GoodInfos["fish"].Quantity = 5;
		home.TownPriceModifier.Add(new PriceModifier { Modifier = 2, Duration = 1 });
		home.TownPriceModifier.Add(new PriceModifier { Modifier = 1.5f, Duration = 2 });
		Player.AcceptQuest("MotherLove1");
		Game.GameData.CurrentQuests[0].Duration = 1;
		Game.GameData.ThisYearStats.OtherIncome = 5;
		// The seasons add up to 121 days, so this is day 120, the last day of the year. One NewDay
		// makes it day 121, which is year 2, day 1 of the year and day 1 of the season.
		Game.GameData.CurrentDay = Game.NumberOfDaysInSeasons.Sum() - 1;
		WorldController.NewDay = false;

		Game.NewDay(true, false, false);

		Assert.Equal(121, Game.GameData.CurrentDay);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Game.Year - 1, Game.DayOfTheYear, Game.DayOfTheSeason });
		// The rollover moves this year's stats to last year and starts the new year at zero.
		Assert.Equal(5, Game.GameData.LastYearStats.OtherIncome);
		Assert.Equal(0, Game.GameData.ThisYearStats.OtherIncome);
		Assert.Equal(wheat + 2, home.GoodInfos["wheat"].Quantity);
		Assert.Equal(4, home.GoodInfos["fish"].Quantity);
		// The one-day modifier expires and only the two-day one remains. The quest with one day
		// left fails and is removed.
		Assert.Equal(1.5f, Assert.Single(home.TownPriceModifier).Modifier);
		Assert.Empty(Game.GameData.CurrentQuests);
		Assert.True(WorldController.NewDay);

		for (int i = 0; i < 5; i++)
		{
			Game.NewDay(true, false, false);
		}
		// Starting from 4 fish, five more days leave 0 fish rather than a negative amount.
		Assert.Equal(20, home.GoodInfos["wheat"].Quantity);
		Assert.Equal(0, home.GoodInfos["fish"].Quantity);
	}

	[Fact]
	public void EventsRunInTurnAndThenCallBack()
	{
		// The second and third events hold only once the first has set seen. The fourth can never
		// hold. Only the first and third have a Title or Description to show.
		List<JSONNode> events = new List<JSONNode>
		{
			JSONNode.Parse("{\"Condition\": \"!seen\", \"Effects\": \"seen = 1\", \"Title\": \"One\"}"),
			JSONNode.Parse("{\"Condition\": \"seen == 1\", \"Effects\": \"second = 1\"}"),
			JSONNode.Parse("{\"Condition\": \"seen == 1\", \"Effects\": \"third = 1\", \"Description\": \"Three\"}"),
			JSONNode.Parse("{\"Condition\": \"false\", \"Effects\": \"never = 1\", \"Title\": \"Never\"}"),
		};
		int done = 0;
		Game.ProcessEvents(events, () => done++);
		Host.Frame();
		// After one frame only the first event's effects have run, because the rest wait behind
		// its dialog.
		Assert.Equal(new[] { "1", "", "" }, new[] { "seen", "second", "third" }.Select(ScriptSystem.Lookup));

		Do("click OK");
		// Closing the first dialog runs the second event without a dialog and the third event with
		// one. The callback still waits.
		Assert.Equal(new object[] { "1", "1", 0 }, new object[] { ScriptSystem.Lookup("second"), ScriptSystem.Lookup("third"), done });
		Do("click OK");
		// The callback runs exactly once, after the last dialog closes.
		Assert.Equal(1, done);
		Assert.Equal(string.Empty, ScriptSystem.Lookup("never"));

		// Nothing fires: the callback runs at once. A failed quest on an interactive day waits for its dialog.
		Game.ProcessEvents(events.Skip(3).ToList(), () => done++);
		Assert.Equal(2, done);
		Player.AcceptQuest("MotherLove1");
		Game.GameData.CurrentQuests[0].Duration = 1;
		// The third argument is true here, so the failed quest's dialog opens and the callback
		// waits for its OK.
		Game.NewDay(true, false, true, () => done++);
		Host.Frame();
		Assert.Equal(2, done);
		Do("click OK");
		Assert.Equal(3, done);
	}
}
