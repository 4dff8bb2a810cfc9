using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start program as a player does: a child process on its own data folder, fed typed commands.
/// </summary>
public sealed class PlaySession : IDisposable
{
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "wagons-" + Guid.NewGuid().ToString("N"));

	public static string RepositoryRoot([CallerFilePath] string path = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
	}

	/// <summary>
	/// Starts the game (in <paramref name="level"/> when given), types the commands, quits, and gives all it printed.
	/// Errors the game logs go to standard error and are given as lines that start with "!".
	/// </summary>
	public string Run(string commands, string level = null, int seed = 1)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = RepositoryRoot(),
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "play.dll"));
		foreach (string arg in new[] { "--data", DataPath, "--seed", seed.ToString() })
		{
			start.ArgumentList.Add(arg);
		}
		if (level != null)
		{
			start.ArgumentList.Add("--level");
			start.ArgumentList.Add(level);
		}
		using (Process process = Process.Start(start))
		{
			var errors = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			foreach (string line in errors.Result.Split('\n'))
			{
				if (line.StartsWith("Error") || line.StartsWith("Exception"))
				{
					output += "!" + line + "\n";
				}
			}
			return output;
		}
	}

	public void Dispose()
	{
		if (Directory.Exists(DataPath))
		{
			Directory.Delete(DataPath, true);
		}
	}
}

/// <summary>
/// A test that plays in this process: each starts a new game with the shipped data, its saves in a folder of its
/// own, and ends by checking that the game logged no error.
/// </summary>
public abstract class GameTest : IDisposable
{
	/// <summary>Closes the welcome that the first visit home shows.</summary>
	protected const string Welcome = "click OK;";

	/// <summary>Takes the farmer's two sacks of wheat into the wagon and closes his thanks.</summary>
	protected const string TakeWheat = "tap farmer;click LeftDialog(Clone);click item(Clone);click item(Clone);click item(Clone);click confirm;"
		+ "click LeftDialog(Clone);";

	/// <summary>Buys the house from the mayor for 400 gold, which unlocks a perk.</summary>
	protected const string BuyHouse = "tap mayor;click RightDialog(Clone);click OK;click RightDialog(Clone);";

	readonly string dataPath_ = Directory.CreateTempSubdirectory().FullName;

	protected GameTest()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Host.Reset();
		Host.ResourcesPath = Path.Combine(PlaySession.RepositoryRoot(), "Resources");
		Host.PersistentDataPath = dataPath_;
		Game.Init();
		// Other tests put their own tables in place or add to them.
		Game.Cargo = Utilities.LoadJsonClass("data/Cargo", true);
		Game.Perks = Utilities.LoadJsonClass("data/Perks", true);
		Game.HasGameStarted = false;
		Game.StartGame();
	}

	/// <summary>
	/// No script failed and nothing threw in this process.
	/// </summary>
	public void Dispose()
	{
		Directory.Delete(dataPath_, true);
		Assert.Equal(0, Host.ErrorCount);
	}

	/// <summary>No line of what the program printed is an error the game logged.</summary>
	protected static void NoErrors(string printed)
	{
		Assert.DoesNotContain("\n!", "\n" + printed);
	}

	/// <summary>Writes the game of this process, as <paramref name="change"/> leaves it, into the session's save slot 1.</summary>
	protected static void SaveGame(PlaySession play, Action change)
	{
		change();
		Directory.CreateDirectory(play.DataPath);
		Host.PersistentDataPath = play.DataPath;
		Game.CurrentSaveFile = "save1.sav";
		Game.Save();
	}

	/// <summary>The game that the session last saved in slot 1, and its script variables.</summary>
	protected static PersistentGameData SavedGame(PlaySession play, out Dictionary<string, string> variables)
	{
		Host.PersistentDataPath = play.DataPath;
		using (ES2Reader reader = ES2Reader.Create("save1.sav"))
		{
			reader.Read<string>();
			PersistentGameData data = reader.Read<PersistentGameData>();
			variables = reader.Read<Dictionary<string, string>>();
			return data;
		}
	}

	/// <summary>
	/// Loads the level in this process as the start program does and lets it run a second, then types the commands,
	/// each followed by a second; gives what they printed.
	/// </summary>
	protected static string Play(string level, string commands = "")
	{
		Levels.Register();
		ScreenManager.LoadLevel(level);
		string printed = Command("wait 1");
		foreach (string command in commands.Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			printed += Command(command) + Command("wait 1");
		}
		return printed;
	}

	/// <summary>Types a command that must succeed, then runs the frames that let screens start and close.</summary>
	protected static void Do(string command)
	{
		Assert.Equal(string.Empty, Command(command));
		Command("wait 0.6");
	}

	/// <summary>Types a command (a quoted name is one word) as the start program does; gives what it printed.</summary>
	protected static string Command(string command)
	{
		return Program.Command(Regex.Matches(command, "\"([^\"]*)\"|(\\S+)")
			.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList());
	}
}
