/*
 * Plays the arena through its buttons. EnterArena takes a new game's heroes to the wanted level,
 * then goes through the world map and a loading screen into the Arena scene. Each test then runs a
 * conquest or a challenge with TestBattle and checks the labels on screen and GameManager's streak
 * fields. The tests cover a one-win streak ended by retreating, a conquest lost by only defending,
 * and a challenge that opens once another challenge's switch is set.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ArenaTests
{
	static GameManager GM => GameManager.Instance;

	/// <summary>A new game's Aria and Tila, raised to that level, through the world map's arena (open after the town
	/// hall's dialogue) to the Arena scene.</summary>
	static void EnterArena(int level)
	{
		QuestTests.OpenWorldMap();
		foreach (HeroControl hero in GM.entryHero)
		{
			while (hero.stats.level < level) hero.stats.UpLevel();
			// Called after the last UpLevel, so the max status is taken at the final level.
			hero.stats.MakeMaxStatus();
		}
		TestGame.Click("arena");
		LoadingKey();
	}

	static void LoadingKey()
	{
		// Waits at most 100 steps of 0.1 s (10 s) for the loading window, lets it settle before
		// the click, then gives the next scene 3 s.
		for (int i = 0; i < 100 && GameHost.Find("loading/window") == null; i++) GameHost.Wait(0.1f);
		GameHost.Wait(1.5f);
		TestGame.Click("loading/window");
		GameHost.Wait(3f);
	}

	[Fact]
	public void AWinStreakGivesExpLootAndItsReward()
	{
		EnterArena(5);
		CharacterStats warrior = GM.entryHero[0].stats;
		// Ten short of cap[4], so the 21 exp gained later is enough for the level 6 asserted after
		// the retreat.
		warrior.exp = warrior.statsDB.levelUp.cap[4] - 10;
		TestGame.Click("ConquestButton");
		TestGame.Click("StartConquestButton");
		TestBattle.WaitForCommand();
		Assert.Equal("Entry_Slimes", TestBattle.BM.monsterDB.name);
		TestBattle.AttackUntil(() => TestBattle.BM.winStreak == 1);
		Assert.Contains("battleStateText: 1 wins in a row!", GameHost.Show());

		TestBattle.WaitForCommand();
		Assert.Equal("Entry_Goblins", TestBattle.BM.monsterDB.name);
		// Retreating after the first win ends the run with a streak of 1, which becomes the
		// record.
		TestGame.Click("RetreatButton");
		TestGame.Click("accept");
		LoadingKey();
		string screen = GameHost.Show();
		Assert.Contains("label_newRecord: 1 wins in a row! /  New record!", screen);
		Assert.Contains("label_exp: Exp gained : 21", screen); // (6 + 1) * 1 * 3: a streak of 1 to 5 is level 1
		Assert.Equal(6, warrior.level);
		// The loot icon can take a moment to appear; up to 10 s is allowed.
		for (int i = 0; i < 100 && GameHost.Find("LootIcon0") == null; i++) GameHost.Wait(0.1f);
		TestGame.Click("LootIcon0");
		TestGame.Click("lootItem/window/CloseButton");
		GameHost.Wait(1f);
		Assert.Contains("label_rewardGet: Conquest reward for 1 wins", GameHost.Show());
		TestGame.Click("RewardOKButton");
		GameHost.Wait(1f);
		Assert.DoesNotContain("label_exp", GameHost.Show());
		Assert.Equal(1, ItemManager.Instance.CheckInventoryItem(Content.ArenaMedal));
		Assert.Equal(1, GM.maxWinStreak);
		// Leaving ends the current streak, while the best one stays.
		Assert.Equal(0, GM.arenaWinStreak);
		TestGame.Click("ConquestButton");
		Assert.Contains("label_streakRecord: Best record : 1", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ALostConquestEndsTheStreakAndTheNextStartsOver()
	{
		// At level 1 and only defending, the party loses the conquest.
		EnterArena(1);
		TestGame.Click("ConquestButton");
		TestGame.Click("StartConquestButton");
		TestBattle.WaitForCommand();
		while (TestBattle.BM.battlePhase != BATTLEPHASE.BATTLEEND) TestBattle.Command("Defense");
		GameHost.Wait(1f);
		Assert.Contains("battleStateText: The fight is over", GameHost.Show());
		LoadingKey();
		Assert.Equal("Arena", GameHost.Scene);
		Assert.Equal(0, GM.arenaWinStreak);
		Assert.Equal(0, GM.maxWinStreak);
		Assert.DoesNotContain("label_newRecord", GameHost.Show());

		TestGame.Click("ConquestButton");
		TestGame.Click("StartConquestButton");
		TestBattle.WaitForCommand();
		// The new conquest starts from no wins and with the first entry.
		Assert.Equal(0, TestBattle.BM.winStreak);
		Assert.Equal("Entry_Slimes", TestBattle.BM.monsterDB.name);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AChallengeStaysLockedUntilItsSwitchAndTheArenaLeadsBackToTown()
	{
		EnterArena(5);
		TestGame.Click("ChallengeButton");
		TestGame.Click("Challenge_Goblins");
		// Without the Arena_Ogre switch, the Goblins challenge has no start button.
		Assert.Null(GameHost.Find("StartChallengeButton"));
		TestGame.Click("Challenge_Ogre");
		TestGame.Click("StartChallengeButton");
		TestBattle.WaitForCommand();
		Assert.Equal("Entry_Ogre", TestBattle.BM.monsterDB.name);
		TestBattle.AttackUntilTheEnd();
		TestGame.Click("ContinueButton");
		LoadingKey();
		// Winning the Ogre challenge sets that switch.
		Assert.True(GM.CheckSwitchConditions("Arena_Ogre"));
		Assert.Contains("label_rewardGet: Challenge reward for 1 wins", GameHost.Show());
		TestGame.Click("RewardOKButton");
		GameHost.Wait(1f);

		TestGame.Click("ChallengeButton");
		TestGame.Click("Challenge_Goblins");
		Assert.NotNull(GameHost.Find("StartChallengeButton"));
		TestGame.Click("ChallengeMenu/BackButton");
		TestGame.Click("ReturnToTownButton");
		LoadingKey();
		Assert.Equal("Town", GameHost.Scene);
		Assert.Empty(Engine.Errors);
	}
}
