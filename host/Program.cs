// The host program: does what Unity does for the game. It sets the data folder, builds the first scene,
// runs the frames, and reads typed commands: click NAME, press NAME SECONDS, wait SECONDS, show, quit.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		// The default is a folder in the user's profile. "--data PATH" overrides it, the last one
		// wins, and a trailing "--data" with no path is ignored.
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fragmented-pixel-dungeon");
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--data") data = args[i + 1];

		GameHost.Start(data);
		string line;
		// Ends on quit, on GameHost.Quit, or at end of input.
		while (!GameHost.Quit && (line = Console.ReadLine()) != null)
		{
			// Splitting into at most two parts keeps spaces in the argument, so names may contain
			// them.
			string[] words = line.Trim().Split(' ', 2);
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "click":
					if (!GameHost.Click(arg)) Console.WriteLine("no active object named " + arg);
					break;
				case "press":
					// The seconds are the last word; everything before the last space is the name.
					int space = arg.LastIndexOf(' ');
					if (space < 0 || !TryParseSeconds(arg.Substring(space + 1), out float held))
						Console.WriteLine("press NAME SECONDS: SECONDS is a number");
					else if (!GameHost.Press(arg.Substring(0, space), held))
						Console.WriteLine("press NAME SECONDS: no active object named " + arg);
					break;
				case "wait":
					if (TryParseSeconds(arg, out float seconds)) GameHost.Wait(seconds);
					else Console.WriteLine("wait SECONDS: SECONDS is a number");
					break;
				case "show":
					Console.Write(GameHost.Show());
					break;
				case "quit":
					return 0;
				case "":
					break;
				default:
					Console.WriteLine("commands: click NAME, press NAME SECONDS, wait SECONDS, show, quit");
					break;
			}
		}
		return 0;
	}

	/// <summary>
	/// Invariant culture, so "0.5" parses the same under any locale.
	/// </summary>
	static bool TryParseSeconds(string text, out float seconds) =>
		float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds);
}
