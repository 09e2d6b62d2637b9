/*
 * Drives a new game from the title screen to the first dungeon room with clicks and timed waits,
 * then checks the state the game is in when it arrives. StartNewGame is the setup that other test
 * classes reuse. The Fact repeats the same steps on Hard, reading what each stage shows along the
 * way, and finally checks the party, the quest and the first room.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests
{
	/// <summary>From the title: an empty profile, a difficulty, the opening dialogue, the loading screen's key, the dungeon.</summary>
	public static void StartNewGame(string difficulty = "Normal")
	{
		TestGame.StartTitle();
		TestGame.Click("Profile0");
		TestGame.Click("Difficulty_" + difficulty);
		// Thirty seconds covers the opening dialogue and the loading screen. The Fact splits the
		// same span into 8 and 22 seconds so it can read the dialogue line and then the key
		// prompt.
		GameHost.Wait(30f);
		TestGame.Click("loading/window");
		GameHost.Wait(5f);
	}

	[Fact]
	public void NewGameTalksThroughTheOpeningThenEntersTheDungeonWithAriaAndTila()
	{
		TestGame.StartTitle();
		TestGame.Click("Profile0");
		// GameHost.Click returns false when nothing answers the click. A fresh profile must
		// therefore offer no continue button.
		Assert.False(GameHost.Click("ContinueButton"));
		TestGame.Click("Difficulty_Hard");
		GameHost.Wait(8f);
		Assert.Contains("talkLabel: Aria! Wake up. The forest is getting dark.", GameHost.Show());
		GameHost.Wait(22f);
		Assert.Contains("label: Press any key", GameHost.Show());
		TestGame.Click("loading/window");
		GameHost.Wait(5f);

		GameManager gm = GameManager.Instance;
		Assert.Equal("Dungeon", GameHost.Scene);
		Assert.Equal(GameDifficulty.Hard, gm.difficulty);
		Assert.Equal(new[] { "Aria", "Tila" }, gm.entryHero.Select(h => h.stats.characterName));
		Assert.Equal(JOB.FIGHTER, gm.entryHero[1].stats.job);
		Assert.Same(Content.TilaShield, gm.entryHero[1].stats.equippedItem[1].data);
		Assert.Same(Content.OpeningQuest, gm.playingQuest);
		DungeonManager dm = DungeonManager.Instance;
		Assert.Equal(DUNGEONEVENT.ENTERANCE, dm.playerRoom.dungeonEvent);
		Assert.True(dm.playerRoom.revealed && dm.playerRoom.visited);
		Assert.NotNull(GameHost.Find("MoveArrow_East"));
		Assert.Null(GameHost.Find("GiveUpButton")); // the opening quest cannot be given up
		Assert.NotNull(gm.entryHero[0].previewCharacter);
		Assert.Empty(Engine.Errors);
	}
}
