using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
	static GameManager GM => GameManager.Instance;
	static DungeonManager DM => DungeonManager.Instance;

	/// <summary>
	/// A town menu counts as open only when GameHost.Find returns its object.
	/// </summary>
	static bool Open(string menu) => GameHost.Find("TownMenu/" + menu) != null;

	/// <summary>A new game played through the opening and the main quest, then that many of the story's steps.</summary>
	public static void PlayStory(int steps)
	{
		DungeonTests.StartQuest();
		DungeonTests.WalkEastToTown(3);
		// Story steps are always played in order from the first, since each step's quest is given
		// only after the ones before it.
		for (int i = 0; i < steps; i++) PlayStep(Content.Story[i]);
	}

	/// <summary>The town hall's talk heard (and the tavern's, once it has one), then the world map opened.</summary>
	public static void HearTheTownHall()
	{
		foreach (string menu in new[] { "TownHall", "Tavern" })
		{
			// The tavern is heard only once the second story step's switch condition holds; the
			// break ends the loop because the tavern is last.
			if (menu == "Tavern" && !GM.CheckSwitchConditions(Content.Story[1].name)) break;
			TestGame.Click("TownMenu/" + menu);
			// Polls up to 300 times, 0.1 s apart (about 30 s), until the back button can be
			// clicked; nothing fails here if it never shows.
			for (int i = 0; i < 300 && !GameHost.Click("BackToTownButton"); i++) GameHost.Wait(0.1f);
			GameHost.Wait(1f);
		}
		TestGame.Click("WorldMapButton");
		GameHost.Wait(1.5f);
	}

	/// <summary>The step's quest, given by the town hall, set out on from the world map and played to its end: each room
	/// east of the entrance entered and its stuff used until done, a boss beaten (after what is checked in the battle),
	/// the quest ended; back in town.</summary>
	public static void PlayStep(QuestData quest, System.Action inBattle = null)
	{
		HearTheTownHall();
		DungeonTests.SetOut(quest.region.ToString());
		GameHost.Wait(1f);
		// Rooms start at 1, east of the entrance. A quest without map data skips the dungeon, and
		// the walk stops once a battle begins.
		for (int room = 1; quest.mapData != null && room < quest.mapData.rooms.Count && GameHost.Scene != "Battle"; room++)
		{
			// The loading screen stands only before the first move.
			if (room == 1) DungeonTests.LeaveLoadingScreen();
			DungeonTests.Move("East", 5f);
			// Each room's object is used at most 10 times, and no more once the room has none, its
			// event is finished or the quest clear shows.
			for (int use = 0; use < 10 && GameHost.Scene == "Dungeon" && DM.playerRoom.IS != null && !DM.playerRoom.eventFinished && !DM.UI.questClear.window.activeSelf; use++)
			{
				TestGame.Click(DM.playerRoom.IS.name);
				// The press lasts 0.1 s past the button's complete time so the hold finishes.
				Assert.True(GameHost.Press("PressButton", UIManager.Instance.pressButton.completeTime + 0.1f));
				GameHost.Wait(10f);
				GameHost.Click("lootItem/window/CloseButton");
			}
		}
		if (quest.questPoint > 0 && !DM.UI.questClear.window.activeSelf) DungeonTests.Move("West", 5f); // a quest room entered with no point left
		if (quest.boss != null)
		{
			TestBattle.WaitForCommand();
			inBattle?.Invoke();
			TestBattle.AttackUntilTheEnd();
			TestGame.Click("ContinueButton");
			// Waits up to 10 s for the battle to end or the loading window to appear; only the
			// loading window needs leaving.
			for (int i = 0; i < 100 && GameHost.Scene == "Battle" && GameHost.Find("loading/window") == null; i++) GameHost.Wait(0.1f);
			if (GameHost.Scene == "Battle") DungeonTests.LeaveLoadingScreen(); else GameHost.Wait(3f);
		}
		if (quest.mapData != null)
		{
			for (int i = 0; i < 300 && !GameHost.Click("button_questEnd"); i++) GameHost.Wait(0.1f);
			DungeonTests.LeaveLoadingScreen();
		}
		Assert.Equal("Town", GameHost.Scene);
		Assert.True(GM.CheckSwitchConditions(quest.name), quest.name + " not done");
	}

	[Fact]
	public void TheTownHallGivesTheCultShrineThenTheInvasionWhoseTotemsAreDestroyedWhileIvanKeepsTheSmithy()
	{
		PlayStory(1);
		Assert.True(GM.CheckSwitchConditions("Dialog_Dungeon_FindCultShrine")); // the shrine at the exit told its tale
		// No totem is recorded before the second step, and its quest raises the count to 2.
		Assert.Equal(0, GM.GetGameRecord("TotemDestroyed"));
		PlayStep(Content.Story[1]);
		Assert.Equal(2, GM.GetGameRecord("TotemDestroyed"));
		TestGame.Click("TownMenu/Smithy");
		GameHost.Wait(1f);
		Assert.Contains("NPCname: Ivan", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EmmasRescueEndsWithTheBossThenTheSmithyWaitsForThePastAndTheChurchClosesWhileEnyaliusIsChased()
	{
		PlayStory(2);
		PlayStep(Content.Story[2], () =>
		{
			Assert.Contains("nameLabel: Latebra", GameHost.Show());
			Assert.NotNull(GameHost.Find("BossHPBar"));
		});
		Assert.False(Open("Smithy"));
		PlayStep(Content.Story[3]); // the past revealed by the town hall, then Acsam's lava lodes
		Assert.True(Open("Smithy"));
		Assert.Equal(2, GM.GetGameRecord("Mined"));
		Assert.False(Open("Church"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EnyaliusAndOmegaAreFoughtStraightFromTheWorldMapAndTheGateOpensTheAncientCity()
	{
		PlayStory(4);
		string battleFrom = null;
		// DungeonManager.Instance being null in battle shows the fight began from the world map
		// rather than a dungeon.
		PlayStep(Content.Story[4], () => battleFrom = GameHost.Scene + (DungeonManager.Instance == null ? " from town" : " from a dungeon"));
		Assert.Equal("Battle from town", battleFrom);
		Assert.True(Open("Church"));
		// Taken before the step so that only its own mining is checked.
		int mined = GM.GetGameRecord("Mined");
		PlayStep(Content.Story[5]); // its quest spot stands in the ancient city, shown once the gate's quest is given
		Assert.True(GM.GetGameRecord("Mined") > mined);
		PlayStep(Content.Story[6]);

		// the town hall's last talk plays the ending credit, whose close tells of the game's clear
		TestGame.Click("TownMenu/TownHall");
		GameHost.Wait(20f);
		TestGame.Click("FinishCreditButton");
		GameHost.Wait(7.5f);
		Assert.Contains("The End", GameHost.Show());
		Assert.True(GM.pictures.ContainsKey("Ending_5"));
		Assert.Empty(Engine.Errors);
	}
}
