// Starts the game through the host, as `dotnet run --project host` does, on a fresh data folder.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
	static readonly string root = Path.Combine(Path.GetTempPath(), "fpd-tests");

	/// <summary>
	/// Runs once per test run, before the first use of TestGame, clearing folders left by earlier
	/// runs.
	/// </summary>
	static TestGame()
	{
		if (Directory.Exists(root)) Directory.Delete(root, true);
	}

	public static string NewDataFolder()
	{
		// Format "N" gives 32 hex digits without hyphens, so every test gets its own empty folder.
		string dir = Path.Combine(root, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Starts the host on a data folder (a new one if none) and waits through the title's fade-in.</summary>
	public static void StartTitle(string data = null)
	{
		GameHost.Start(data ?? NewDataFolder(), 1);
		GameHost.Wait(5f);
	}

	public static void Click(string name) => Assert.True(GameHost.Click(name), "no active object named " + name);
}
