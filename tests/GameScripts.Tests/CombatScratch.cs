using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Game state")]
public class CombatScratch
{
	[Fact]
	public void WriteSaves()
	{
		Write("/tmp/scratch/fight", () =>
		{
			Player.ChangeVehicle("Caravan");
			Player.AddGood("crossbow", true);
			Player.AddGood("firebomb", true);
			Player.AddGood("repeater", true);
		});
		Write("/tmp/scratch/wagon", () =>
		{
			Player.AddGood("crossbow", true);
			Player.AddGood("repeater", true);
		});
	}

	static void Write(string dataPath, Action change)
	{
		Directory.CreateDirectory(dataPath);
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Host.Reset();
		Host.ResourcesPath = Path.Combine(PlaySession.RepositoryRoot(), "Resources");
		Host.PersistentDataPath = dataPath;
		Game.Init();
		Game.Cargo = Utilities.LoadJsonClass("data/Cargo", true);
		Game.HasGameStarted = false;
		Game.StartGame();
		change();
		Game.CurrentSaveFile = "save1.sav";
		Game.Save();
		Assert.Equal(0, Host.ErrorCount);
	}
}
