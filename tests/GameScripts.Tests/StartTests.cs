/*
 * Drives a PlaySession with semicolon-separated typed commands (show, click, wait) and checks the
 * screen text that Run returns and the files left under the session's DataPath. Each test opens
 * its own session and disposes it at the end, while several Run calls on one session share that
 * session's saved files. Run's optional second argument names the level to start in. The tests
 * cover the start menu's slots, a new game, saving on the map, deleting a save, the contact mail
 * and the platform-gated test level.
 */
using System.IO;
using Xunit;

/// <summary>
/// The start program and the main menu's jobs, played through typed commands.
/// </summary>
public class StartTests
{
	[Fact]
	public void TheFirstSceneOpensTheStartMenuWithBothSlotsNew()
	{
		using (PlaySession play = new PlaySession())
		{
			// A fresh session shows both slots as New, with no Existing entry, no delete buttons
			// and no leaderboard.
			string screen = play.Run("show");
			Assert.Contains("Save1/New \"New\"", screen);
			Assert.Contains("Save2/New \"New\"", screen);
			Assert.DoesNotContain("Existing", screen);
			Assert.DoesNotContain("DeleteSave", screen);
			Assert.DoesNotContain("Leaderboard", screen);
			Assert.DoesNotContain("!", screen);
		}
	}

	[Fact]
	public void ANewGamePlaysTheIntroAndArrivesInTheHomeTown()
	{
		using (PlaySession play = new PlaySession())
		{
			// The first show is the intro and OK dismisses it, so the second show is the home
			// town.
			string screen = play.Run("click Save1;show;click OK;show");
			Assert.Contains("Description \"Riverton is your home town.", screen);
			Assert.Contains("LocationUI(Clone)/Menu/Leave", screen);
			Assert.DoesNotContain("!", screen);
		}
	}

	[Fact]
	public void TheWorldMapSavesAndContinuingLoadsThatGame()
	{
		using (PlaySession play = new PlaySession())
		{
			// Starting slot 1 and travelling out to the next town puts the game on the world map,
			// where the save is written.
			play.Run("click Save1;click OK;click Leave;click OK;click MoveToLocationButton(Clone);click OK;wait 30;click OK");
			// The second Run opens on the start menu again, now with slot 1 Existing, so the save
			// outlives a run, and loading it comes back on the map.
			string screen = play.Run("show;click Save1;show");
			Assert.Contains("Save1/Existing/Date \"Spring 3, Year 1\"", screen);
			Assert.Contains("Save2/New", screen);
			Assert.Contains("WorldUI(Clone)/LocationInfo(Clone)#2/TownName \"Stonebridge\"", screen);
			Assert.DoesNotContain("!", screen);
		}
	}

	[Fact]
	public void DeletingASaveAsksFirstAndCancelKeepsIt()
	{
		using (PlaySession play = new PlaySession())
		{
			play.Run("click Save1;click OK;click Leave");
			// The first delete is cancelled and its save file must still exist; only the second,
			// confirmed delete removes it.
			string screen = play.Run("click DeleteSave1;show;click Cancel;show");
			Assert.Contains("Title \"Delete Save\"", screen);
			Assert.True(File.Exists(Path.Combine(play.DataPath, "save1.sav")));
			screen = play.Run("click DeleteSave1;click OK;show");
			Assert.False(File.Exists(Path.Combine(play.DataPath, "save1.sav")));
			Assert.Contains("Save1/New", screen);
			// With the file gone the slot is New again and its delete button disappears.
			Assert.DoesNotContain("DeleteSave1", screen);
		}
	}

	[Fact]
	public void ContactUsAsksThenWritesTheMailWithTheSaveFilesThatThereAre()
	{
		using (PlaySession play = new PlaySession())
		{
			// ContactUs is cancelled once and then confirmed before any save exists; the save is
			// made later in the same run.
			string screen = play.Run("click ContactUs;show;click Cancel;click ContactUs;click OK;click Save1;click OK;click Leave");
			Assert.Contains("Description \"Send us an e-mail with your save files?\"", screen);
			string outbox = Path.Combine(play.DataPath, "outbox");
			// Only one mail is in the outbox, so the cancelled ContactUs wrote nothing, and mail1
			// has no attachment because no save file existed yet.
			Assert.Single(Directory.GetFiles(outbox));
			Assert.DoesNotContain("Attachment", File.ReadAllText(Path.Combine(outbox, "mail1.txt")));
			play.Run("click ContactUs;click OK");
			// By now slot 1 has been saved, so the second mail attaches save1.sav by its full
			// path.
			Assert.Contains("Attachment: " + Path.Combine(play.DataPath, "save1.sav"), File.ReadAllText(Path.Combine(outbox, "mail2.txt")));
		}
	}

	[Fact]
	public void TheGameCenterTestLevelKeepsItsIOSCallsBehindThePlatformCheck()
	{
		using (PlaySession play = new PlaySession())
		{
			// Quoted names let click target buttons whose labels contain spaces.
			string screen = play.Run("show;click \"Authenticate Local User\";click \"Submit Score\";click showAchievements", "GameCenter");
			Assert.Contains("[gui] Submit Score [button]", screen);
			Assert.DoesNotContain("!", screen);
		}
	}
}
