using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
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
