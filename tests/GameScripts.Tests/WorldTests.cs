/*
 * Exercises the world map and travel in two ways: full play sessions started in "World" or
 * "WorldMapPoster" that read back the screen text, and direct tests that edit Game state before
 * calling Play. Every new game first shows a departure message, so most command strings open with
 * Depart. The class derives from GameTest and is in the "Game state" xUnit collection, so it never
 * runs in parallel with other classes in that collection. Rumour, rate-prompt and sea tests reload
 * slot 1 in later Run calls, which relies on a session's saves carrying over from one run to the
 * next.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The world map and travel, played through typed commands: town info, details, perks, travel by road and sea,
/// rumours, the rate prompt and the poster level. The rules they rest on are played in this process.
/// </summary>
[Collection("Game state")]
public class WorldTests : GameTest
{
	/// <summary>Closes the first-departure message that every new game shows on the map.</summary>
	const string Depart = "click OK;";

	/// <summary>Travels from Riverton to Stonebridge, closes the report and the arrival message, then on to Saltmere.</summary>
	const string ToSaltmere = Depart + "click MoveToLocationButton(Clone);click OK;wait 5;click OK;click OK;"
		+ "click MoveToLocationButton(Clone)#2;click OK;wait 5;click OK;";

	[Fact]
	public void TheMapShowsTheKnownTownsInfoAndNothingOfUnknownOnes()
	{
		using (PlaySession play = new PlaySession())
		{
			// Saltmere is not yet known, so its name must not appear anywhere on the map.
			string screen = play.Run("show", "World");
			Assert.Contains("LocationInfo(Clone)#1/TownName \"Riverton\"", screen);
			Assert.Contains("LocationInfo(Clone)#1/produceTable/goodItem(Clone)#1 <wheat>", screen);
			Assert.Contains("LocationInfo(Clone)#1/equipmentTable/goodItem(Clone)#1 <crossbow>", screen);
			Assert.Contains("LocationInfo(Clone)#1/demandTable/goodItem(Clone)#1/modifier <increase>", screen);
			Assert.Contains("EnterLocationButton(Clone) \"Enter\" [button]", screen);
			Assert.DoesNotContain("Saltmere", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TheInfoButtonOpensTheTownsSupplyEquipmentAndDemand()
	{
		using (PlaySession play = new PlaySession())
		{
			// A path with a slash picks the info button under one particular town's panel.
			string screen = play.Run(Depart + "click LocationInfo(Clone)#1/LocationInfoButton;show", "World");
			Assert.Contains("LocationDetails(Clone)/NameText \"Riverton\"", screen);
			Assert.Contains("SupplyTable/goodItem(Clone)#1 \"Wheat\"", screen);
			Assert.Contains("EquipmentTable/goodItem(Clone)#2 \"Smoke Bombs\"", screen);
			Assert.Contains("DemandTable/goodItem(Clone)#1 \"Fish\"", screen);
			Assert.Contains("DemandTable/goodItem(Clone)#1/Sprite <fish>", screen);
			Assert.Contains("DemandTable/goodItem(Clone)#1/modifier <increase>", screen);
			Assert.DoesNotContain("DemandTable/goodItem(Clone)#2/modifier", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void ThePerkButtonListsTheTownsPerksWithTheirUnlockProgress()
	{
		using (PlaySession play = new PlaySession())
		{
			// Stonebridge's perk list omits Riverton's Granary and shows no condition button,
			// while its unlock shows 0 of 3 visits.
			string screen = play.Run(Depart + "click LocationInfo(Clone)#2/LocationPerkButton;show;click UnlockButton;show", "World");
			Assert.Contains("LocationUnlocks(Clone)/Title \"Stonebridge's Perks\"", screen);
			Assert.Contains("PerksTable/Perk(Clone)/Title \"Smithy\"", screen);
			Assert.DoesNotContain("Granary", screen);
			Assert.DoesNotContain("ConditionButton", screen);
			Assert.Contains("LocationUnlockCondition(Clone)/ConditionText \"Visit Stonebridge 3 times.\"", screen);
			Assert.Contains("LocationUnlockCondition(Clone)/Progress/ProgressText \"0 of 3 visits\"", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void TravelAsksThenGoesByRoadAndSeaAndReportsOnArrival()
	{
		using (PlaySession play = new PlaySession())
		{
			string road = play.Run(Depart + "click MoveToLocationButton(Clone);show;click Cancel;show;"
				+ "click MoveToLocationButton(Clone);click OK;wait 2.5;show;wait 2.5;show;click OK;click OK", "World");
			// Asked once: Cancel closed the question and the wagon stayed.
			Assert.Single(road.Split("Description \"Travel to Stonebridge? (2 days)\"").Skip(1));
			// The two 2.5-second waits cover the two-day trip, with the new-day banner shown along
			// the way.
			Assert.Contains("NewDayDate(Clone) \"A new day\"", road);
			Assert.Contains("battlereport(Clone)/TownFrom \"Riverton\"", road);
			Assert.Contains("battlereport(Clone)/TownTo \"Stonebridge\"", road);
			Assert.Contains("battlereport(Clone)/Gold/goldGained \"0\"", road);
			Assert.Contains("battlereport(Clone)/HealthLost/star2(Clone) <star>", road);
			Assert.DoesNotContain("EnemiesKilled/star", road);

			// Halfway over the sea the wagon is a ship with no health bar, and the map shows nothing but Pause.
			const string toSaltmere = "click Save1;click MoveToLocationButton(Clone)#2;click OK;";
			// At 1.4 seconds into the sea trip the only line on screen is the Pause button.
			Assert.Equal("WorldUI(Clone)/Pause \"Pause\" [button]\n", play.Run(toSaltmere + "wait 1.4;show"));
			string sea = play.Run(toSaltmere + "wait 5;show;click OK;click EnterLocationButton(Clone);show");
			Assert.Contains("battlereport(Clone)/TownTo \"Saltmere\"", sea);
			Assert.Contains("LocationUI(Clone)", sea);
			NoErrors(road + sea);
		}
	}

	[Fact]
	public void TheHintButtonCyclesThroughTheRumoursHeardWithTheirDays()
	{
		using (PlaySession play = new PlaySession())
		{
			string none = play.Run(Depart + "click Hint;show", "World");
			Assert.Contains("HintMessage(Clone) \"You have heard no rumours yet.\"", none);
			Assert.DoesNotContain("HintMessage(Clone)/Date", none);

			// The saved game is edited to day 5 with three rumours heard on days 5, 4 and 2,
			// giving ages of 0, 1 and 3 days.
			SaveGame(play, () =>
			{
				List<Rumor> rumors = Game.GameData.Rumors;
				Game.GameData.CurrentDay = 5;
				int[] days = { 5, 4, 2 };
				for (int i = 0; i < days.Length; i++)
				{
					rumors[i].Day = days[i];
					Player.HeardRumor(rumors[i]);
				}
			});
			string screen = play.Run("click Save1;" + Depart + "click Hint;show;click Hint;show;click Hint;show;click Hint;show");
			// Splitting on the Hint button line gives one piece per show, in click order.
			string[] shows = screen.Split("WorldUI(Clone)/NonCombat/Hint \"Rumours\"").Skip(1).ToArray();
			Assert.Contains("HintCount \"3\"", shows[0]);
			Assert.Contains("HintMessage(Clone) \"They say Stonebridge pays well for wheat.\" [button]", shows[0]);
			Assert.Contains("HintMessage(Clone)/Date \"Today\"", shows[0]);
			Assert.Contains("HintMessage(Clone)/Image <Speech>", shows[0]);
			Assert.Contains("HintMessage(Clone)/Date \"Yesterday\"", shows[1]);
			Assert.Contains("HintMessage(Clone)/Date \"3 days ago\"", shows[2]);
			Assert.Contains("HintMessage(Clone)/Image <troll>", shows[2]);
			// The fourth click wraps back to the first rumour, dated Today.
			Assert.Contains("HintMessage(Clone)/Date \"Today\"", shows[3]);
			NoErrors(none + screen);
		}
	}

	[Fact]
	public void TheRatePromptAsksOnEnteringTheMapUntilRated()
	{
		using (PlaySession play = new PlaySession())
		{
			// The first arrival does not ask for a rating; the prompt only appears when the map is
			// next entered from the save.
			Assert.DoesNotContain("rate the game", play.Run(ToSaltmere + "show", "World"));
			string asked = play.Run("click Save1;show;click OK");
			Assert.Contains("okcanceldialog(Clone)/Description \"Would you like to rate the game?\"", asked);
			// Answering the prompt leaves a haveRated file, and with it present the prompt does
			// not return.
			Assert.True(File.Exists(Path.Combine(play.DataPath, "haveRated")));
			string again = play.Run("click Save1;show");
			Assert.Contains("WorldUI(Clone)", again);
			Assert.DoesNotContain("rate the game", again);
			NoErrors(asked + again);
		}
	}

	[Fact]
	public void ThePosterLevelShowsEveryTownWithItsGoods()
	{
		using (PlaySession play = new PlaySession())
		{
			// The poster level shows every town, including the unknown Saltmere, with no "??"
			// placeholders.
			string screen = play.Run("show", "WorldMapPoster");
			Assert.Contains("LocationInfo(Clone)#1/LocationName \"Riverton\"", screen);
			Assert.Contains("LocationInfo(Clone)#1/GoodTable/Good(Clone)#1 <wheat>", screen);
			Assert.Contains("LocationInfo(Clone)#3/LocationName \"Saltmere\"", screen);
			Assert.Contains("LocationInfo(Clone)#3/GoodTable/Good(Clone)#2 <spices>", screen);
			Assert.DoesNotContain("??", screen);
			NoErrors(screen);
		}
	}

	[Fact]
	public void FogClearsFarAroundVisitedTownsAndLittleAroundKnownOnes()
	{
		// Saltmere is made known and visited before the map loads, so its fog is cleared from the
		// start.
		Game.GameData.KnownTowns.Add("main3");
		Game.GetLocationInfo("main3").Visited = 1;
		Play("World", Depart);
		List<Vector3> fog = WorldController.FogOfWar.transform.Cast<Transform>().Select(t => t.position).ToList();
		// (30, 0) is 16 from visited Saltmere and 10 from Stonebridge, known but not visited.
		Assert.DoesNotContain(new Vector3(30, 0, 0), fog);
		// Points just beyond the cleared radii stay fogged, such as (30, 10) and the far corner
		// (-10, -30).
		Assert.Contains(new Vector3(30, 10, 0), fog);
		Assert.DoesNotContain(new Vector3(20, 0, 0), fog);
		Assert.Contains(new Vector3(-10, -30, 0), fog);
	}

	[Fact]
	public void AnOwnedPerkShowsItsConditionAsCompleted()
	{
		// The Granary perk is given to Riverton directly, so its condition shows as completed
		// without buying anything.
		Game.GetLocationInfo("main1").Perks.Add("RivertonGranary");
		string screen = Play("World", Depart + "click LocationInfo(Clone)#1/LocationPerkButton;show;click ConditionButton;show");
		Assert.Contains("PerksTable/Perk(Clone)#1 [ ]", screen);
		Assert.Contains("LocationUnlockCondition(Clone)/ConditionText \"Buy 10 wheat in Riverton.\"", screen);
		Assert.Contains("LocationUnlockCondition(Clone)/Progress/ProgressText \"Completed\"", screen);
	}

	[Fact]
	public void ARumourPansTheCameraToItsTownWhenTheTownIsKnown()
	{
		Game.GameData.KnownTowns.Add("main3");
		// The rumour heard here is expected to concern main3, which the line above makes known, so
		// the camera pans to it.
		Player.HeardRumor(Game.GameData.Rumors[1]);
		Play("World", Depart + "click Hint;wait 5");
		// After 5 seconds the camera's x position lies between 30 and 40.
		Assert.InRange(Camera.main.transform.position.x, 30f, 40f);
	}
}
