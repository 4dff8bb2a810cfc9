using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Game, the hub, with the shipped data: a new game, save and load, a day passing, the calendar and
/// events shown one after another.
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
	public void ANewGameHasEveryTownPricedAndStartsOnlyOnce()
	{
		PersistentGameData data = Game.GameData;
		Assert.Equal(new[] { "main1", "main2", "main3" }, data.LocationInfos.Keys.OrderBy(id => id));
		foreach (LocationInfo town in data.LocationInfos.Values)
		{
			Assert.Contains(town.GoodInfos.Values, good => good.IsProducedAndSoldByShop && good.BuyPrice > 0);
			Assert.Contains(town.GoodInfos.Values, good => !good.CanBeSoldByShop && good.SellPrice > 0);
		}
		Assert.Equal("main1", Game.CurrentLocation);
		Assert.Equal("Riverton", Game.CurrentLocationInfo.Name);
		Assert.Equal(Game.Cargo.Count, data.Goods.Count);
		Assert.Equal(200, data.Bosses["troll"].CurrentHealth);
		Assert.Equal(100, Player.MaxHealth);
		Assert.Equal(Player.MaxHealth, data.Health);
		Assert.Equal(3, data.Rumors.Count);
		Assert.Equal("main2", data.Rumors[0].Location);

		data.Gold = 7;
		Game.StartGame();
		Assert.Same(data, Game.GameData);
		Assert.Equal(7, Game.GameData.Gold);
	}

	[Fact]
	public void LoadGivesBackWhatSaveWrote()
	{
		Game.CurrentSaveFile = "save1.sav";
		Player.AddGood("crossbow", true);
		Player.AddGood("wine", true);
		Assert.True(Player.AcceptQuest("MotherLove1"));
		Game.GameData.Loans.Add(new Loan(500, 550));
		Game.GameData.Gold = 1234;
		Game.GameData.Health = 40;
		Game.CurrentLocation = "main2";
		ScriptSystem.RunScript("@met_will = true");
		ScriptSystem.RunScript("showRate = true");
		Game.GameData.CompletedRoutes.Add(new KeyValuePair<string, string>("main1", "main2"));
		Game.GameData.Goods.Remove("spices");
		Good wine = Game.GameData.Goods["wine"][0];
		Game.Save();

		using (ES2Reader reader = ES2Reader.Create("save1.sav"))
		{
			Assert.Equal("Spring 1, Year 1", reader.Read<string>());
		}

		Game.HasGameStarted = false;
		Game.StartGame();
		Game.Load();

		PersistentGameData data = Game.GameData;
		Assert.True(Game.HasGameStarted);
		Assert.Equal(1234, data.Gold);
		Assert.Equal(40, data.Health);
		Assert.Equal(100, Player.MaxHealth);
		Good loaded = Assert.Single(data.Goods["wine"]);
		Assert.Equal(new object[] { wine.X, wine.Y, wine.Rotation }, new object[] { loaded.X, loaded.Y, loaded.Rotation });
		Assert.Single(data.Goods["crossbow"]);
		Assert.Empty(data.Goods["spices"]);
		Assert.Equal("MotherLove1", Assert.Single(data.CurrentQuests).ID);
		Assert.Equal(10, data.CurrentQuests[0].Duration);
		Assert.Equal(550, Assert.Single(data.Loans).Repay);
		Assert.Equal(new[] { "main2", "main1" }, new[] { Game.CurrentLocation, data.LastLocation });
		Assert.Equal(1, Player.GetRoadLevel("main2", "main1"));
		Assert.True(ScriptSystem.ParseCondition("@met_will && showRate && mother_asked"));
		Assert.True(Game.CurrentLocationInfo.GoodInfos["wheat"].SellPrice > 0);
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
		Game.GameData.CurrentDay = Game.NumberOfDaysInSeasons.Sum() - 1;
		WorldController.NewDay = false;

		Game.NewDay(true, false, false);

		Assert.Equal(121, Game.GameData.CurrentDay);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Game.Year - 1, Game.DayOfTheYear, Game.DayOfTheSeason });
		Assert.Equal(5, Game.GameData.LastYearStats.OtherIncome);
		Assert.Equal(0, Game.GameData.ThisYearStats.OtherIncome);
		Assert.Equal(wheat + 2, home.GoodInfos["wheat"].Quantity);
		Assert.Equal(4, home.GoodInfos["fish"].Quantity);
		Assert.Equal(1.5f, Assert.Single(home.TownPriceModifier).Modifier);
		Assert.Empty(Game.GameData.CurrentQuests);
		Assert.True(WorldController.NewDay);

		for (int i = 0; i < 5; i++)
		{
			Game.NewDay(true, false, false);
		}
		Assert.Equal(20, home.GoodInfos["wheat"].Quantity);
		Assert.Equal(0, home.GoodInfos["fish"].Quantity);
	}

	[Fact]
	public void TheCalendarHasFourSeasonsInA121DayYearAndSevenDayWeeks()
	{
		Assert.Equal(121, Game.NumberOfDaysInSeasons.Sum());
		Assert.Equal(new[] { 0, 0, 1, 3, 0 }, new[] { 0, 29, 30, 120, 121 }.Select(Game.GetSeason));
		Assert.Equal(new[] { 1, 30, 1, 31 }, new[] { 0, 29, 30, 120 }.Select(Game.GetDayOfTheSeason));
		Assert.Equal(new[] { 0, 6, 0 }, new[] { 0, 6, 7 }.Select(Game.GetDayOfTheWeek));
		Assert.Equal(6, Game.GetSeasonCount(121 + 60));
		Assert.Equal("Autumn", Game.GetSeasonName(60));

		// The harvest festival is the 10th of autumn (day 69): known within five days.
		Game.GameData.CurrentDay = 62;
		Game.NewDay(true, false, false);
		Assert.False(Game.CurrentSpecialOccasions.ContainsKey("HarvestFestival"));
		Game.NewDay(true, false, false);
		Assert.Equal(69, Game.CurrentSpecialOccasions["HarvestFestival"]);
		Assert.Equal("5", ScriptSystem.RunFunction("days_from_special_occasion", new List<string> { "HarvestFestival" }));
	}

	[Fact]
	public void EventsRunInTurnAndThenCallBack()
	{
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
		Assert.Equal(new[] { "1", "", "" }, new[] { "seen", "second", "third" }.Select(ScriptSystem.Lookup));

		Do("click OK");
		Assert.Equal(new object[] { "1", "1", 0 }, new object[] { ScriptSystem.Lookup("second"), ScriptSystem.Lookup("third"), done });
		Do("click OK");
		Assert.Equal(1, done);
		Assert.Equal(string.Empty, ScriptSystem.Lookup("never"));

		// Nothing fires: the callback runs at once. A failed quest on an interactive day waits for its dialog.
		Game.ProcessEvents(events.Skip(3).ToList(), () => done++);
		Assert.Equal(2, done);
		Player.AcceptQuest("MotherLove1");
		Game.GameData.CurrentQuests[0].Duration = 1;
		Game.NewDay(true, false, true, () => done++);
		Host.Frame();
		Assert.Equal(2, done);
		Do("click OK");
		Assert.Equal(3, done);
	}
}
