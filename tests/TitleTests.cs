/*
 * Covers the title screen: three empty profiles and the quit confirm, difficulties offered only
 * for an empty profile, and the host's console loop answering malformed commands with usage text.
 * The last test runs Program.Main on redirected standard input and output, and restores the output
 * writer in finally.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void TitleShowsThreeEmptyProfilesAndQuitsAfterItsConfirm()
	{
		TestGame.StartTitle();
		string screen = GameHost.Show();
		Assert.Contains("scene: Title", screen);
		// Splitting on "New Game" gives one more piece than there are matches, so three empty
		// profiles give four pieces.
		Assert.Equal(3, screen.Split("New Game").Length - 1);
		Assert.Equal(0f, UIManager.Instance.blackOutTween.GetComponent<UISprite>().alpha);

		TestGame.Click("QuitButton");
		Assert.Contains("warning: Quit the game?", GameHost.Show());
		// Quit stays false until the confirm is accepted.
		Assert.False(GameHost.Quit);
		TestGame.Click("accept");
		Assert.True(GameHost.Quit);
		Assert.Equal(1, PlayerPrefs.GetInt("QuitGameSuccessfully"));
	}

	[Fact]
	public void OnlyAnEmptyProfileOffersTheDifficultiesOfANewGameAndTheTitlePlaysItsMusic()
	{
		NewGameTests.StartNewGame(); // saved in profile 1 as the dungeon loads
		TestGame.StartTitle(Application.persistentDataPath);
		Assert.Equal("Title", SoundManager.Instance.music.clip.name);
		// Before a profile is picked no difficulty button is active, and a saved profile shows
		// Continue instead.
		Assert.False(GameHost.Click("Difficulty_Normal"));
		TestGame.Click("Profile0");
		Assert.False(GameHost.Click("Difficulty_Normal"));
		Assert.NotNull(GameHost.Find("ContinueButton"));
	}

	[Fact]
	public void TheHostAnswersAMistypedNumberWithItsUsage()
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		// Each line is one host command. "soon" is not a number, so wait and press print their
		// usage, show prints the screen, and quit ends the loop with exit code 0.
		Console.SetIn(new StringReader("wait soon\npress QuitButton soon\nshow\nquit\n"));
		Console.SetOut(output);
		try { Assert.Equal(0, Program.Main(new[] { "--data", TestGame.NewDataFolder() })); }
		finally { Console.SetOut(console); }
		Assert.Contains("wait SECONDS: SECONDS is a number", output.ToString());
		Assert.Contains("press NAME SECONDS: SECONDS is a number", output.ToString());
		Assert.Contains("scene: Title", output.ToString());
	}
}
