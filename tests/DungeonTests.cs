using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonTests
{
	/// <summary>Points at the move arrow (its press button shows) and holds the press button.</summary>
	public static void Move(string direction)
	{
		TestGame.Click("MoveArrow_" + direction);
		Assert.True(GameHost.Press("PressButton", 0.5f), "no press button on MoveArrow_" + direction);
		GameHost.Wait(3f);
	}

	public static void LeaveLoadingScreen()
	{
		GameHost.Wait(3f);
		TestGame.Click("loading/window");
		GameHost.Wait(5f);
	}

	/// <summary>The quest of that region chosen on the world map (after the town hall's dialogue) and started with
	/// Aria and Tila (and a ranger hired into the party when asked).</summary>
	public static DungeonManager StartQuest(string region = "FOREST", bool withRanger = false)
	{
		QuestTests.OpenWorldMap();
		GameManager gm = GameManager.Instance;
		if (withRanger) gm.entryHero.Add(gm.CreateHero(gm.heroDB[(int)JOB.RANGER - 1], 1, 0, string.Empty));
		TestGame.Click(region + "/QuestSpot(Clone)");
		TestGame.Click("ExpeditionButton");
		TestGame.Click("StartExpeditionButton");
		TestGame.Click("accept");
		LeaveLoadingScreen();
		Assert.Equal("Dungeon", GameHost.Scene);
		return DungeonManager.Instance;
	}

	[Fact]
	public void TheMainQuestFromTheTownHallIsPlayedThroughItsBlockedWayAndStaminaIsSpent()
	{
		DungeonManager dm = StartQuest();
		Assert.Same(Content.MainQuest, GameManager.Instance.playingQuest);
		Assert.Equal(90, dm.staminaLeft); // 70, and 20 for Aria's Insurance
		Assert.False(GameHost.Click("MoveArrow_North"));
		TestGame.Click("Obstacle_North");
		Assert.Contains("staminaCost: Stamina cost : 3", GameHost.Show());
		Assert.True(GameHost.Press("PressButton", 1.2f));
		GameHost.Wait(2f);
		Assert.Equal(87, dm.staminaLeft);
		Assert.False(dm.playerRoom.passage.blocked[0]);
		Move("North");
		Assert.Equal(new Vector3(0f, 100f, 0f), dm.playerRoom.pos);
		Move("South");

		Move("East");
		Move("East");
		Assert.Equal(new Vector3(200f, 0f, 0f), dm.playerRoom.pos);
		Assert.Equal(81, dm.staminaLeft);
		Assert.Contains("staminaLeft: 81", GameHost.Show());
		Move("West");
		Assert.Equal(new Vector3(100f, 0f, 0f), dm.playerRoom.pos);
		Assert.Equal(81, dm.staminaLeft); // a visited room is free with Tila's Training
		Assert.Equal(5, dm.moved);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheMapWindowShowsTheVisitedRooms()
	{
		DungeonManager dm = StartQuest();
		Move("East");
		TestGame.Click("MapButton");
		Assert.True(dm.UI.zoomMap.activeSelf);
		Assert.Same(dm.UI.zoomMap.GetComponent<DungeonMap>().mapPanel.transform, dm.UI.map.transform.parent);
		Assert.Equal(new[] { true, true, false, false, false, false }, dm.rooms.Select(r => r.visited && r.revealed));
		Assert.False(dm.rooms[3].spoted);

		TestGame.Click("DungeonMap/CloseButton");
		Assert.False(dm.UI.zoomMap.activeSelf);
		Assert.Same(dm.UI.allUI[0].transform, dm.UI.map.transform.parent);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ARangersClairvoyanceSpotsEveryRoomAtTheEntrance()
	{
		DungeonManager dm = StartQuest(withRanger: true);
		Assert.Contains("exeploreSKillName: Clairvoyance", GameHost.Show());
		Assert.All(dm.rooms, r => Assert.True(r.spoted));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ARoomBattleLoadsTheBattleSceneAndTheRoomIsDoneAfterIt()
	{
		DungeonManager dm = StartQuest();
		Move("East");
		Move("South");
		GameManager gm = GameManager.Instance;
		Assert.Equal("Battle", GameHost.Scene);
		Assert.NotNull(gm.eventMonster);

		gm.FinishBattle();
		GameHost.Wait(5f);
		dm = DungeonManager.Instance;
		Assert.Equal("Dungeon", GameHost.Scene);
		Assert.Equal(DUNGEONEVENT.BATTLE, dm.playerRoom.dungeonEvent);
		Assert.True(dm.playerRoom.eventFinished);
		Move("North");
		Assert.Equal(new Vector3(100f, 0f, 0f), dm.playerRoom.pos);
		Assert.Equal("Dungeon", GameHost.Scene);
	}

	[Fact]
	public void TheExitClearsTheQuestWithItsRewardsThenTheQuestEndsInTown()
	{
		NewGameTests.StartNewGame();
		DungeonManager dm = DungeonManager.Instance;
		GameManager gm = GameManager.Instance;
		int gold = gm.ownGold;
		Move("East");
		Assert.Equal(90, dm.staminaLeft); // no stamina is spent before a first quest is done
		Assert.False(dm.UI.staminaBar.activeSelf);
		Move("East");
		GameHost.Wait(4f);
		Assert.Contains("exp: 10", GameHost.Show());
		Assert.Contains("gold: 150", GameHost.Show());
		Assert.Equal(gold + 150, gm.ownGold);
		Assert.Equal(35, gm.entryHero[1].stats.exp);

		TestGame.Click("button_questEnd");
		LeaveLoadingScreen();
		Assert.Equal("Town", GameHost.Scene);
		Assert.True(gm.CheckSwitchConditions("Quest_Main_Opening", true));
		Assert.Equal(1, gm.GetGameRecord("CompletedQuest"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void GivingUpAQuestAsksFirstThenReturnsToTown()
	{
		StartQuest();
		TestGame.Click("GiveUpButton");
		Assert.Contains("warning: Give up the quest and return to town?", GameHost.Show());
		TestGame.Click("cancel");
		GameHost.Wait(1f);
		Assert.Equal("Dungeon", GameHost.Scene);

		TestGame.Click("GiveUpButton");
		TestGame.Click("accept");
		LeaveLoadingScreen();
		Assert.Equal("Town", GameHost.Scene);
		Assert.False(GameManager.Instance.CheckSwitchConditions(Content.MainQuest.name, true));
		Assert.Empty(Engine.Errors);
	}
}
