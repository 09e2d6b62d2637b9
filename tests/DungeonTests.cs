using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonTests
{
	/// <summary>Points at the move arrow (its press button shows) and holds the press button.</summary>
	public static void Move(string direction, float wait = 3f)
	{
		TestGame.Click("MoveArrow_" + direction);
		// Fails, naming the direction, when no press button comes up.
		Assert.True(GameHost.Press("PressButton", 0.5f), "no press button on MoveArrow_" + direction);
		GameHost.Wait(wait);
	}

	public static void LeaveLoadingScreen(float wait = 5f)
	{
		GameHost.Wait(3f);
		TestGame.Click("loading/window");
		GameHost.Wait(wait);
	}

	/// <summary>A new game, the opening quest walked to its exit and finished: back in town.</summary>
	public static void PlayOpeningToTown()
	{
		NewGameTests.StartNewGame();
		// The opening quest's exit lies two rooms east of its start.
		WalkEastToTown(2);
	}

	/// <summary>The party walked that many rooms east to the quest's exit and the quest ended: back in town.</summary>
	public static void WalkEastToTown(int rooms)
	{
		for (int i = 0; i < rooms; i++) Move("East");
		GameHost.Wait(4f);
		TestGame.Click("button_questEnd");
		LeaveLoadingScreen();
	}

	/// <summary>The quest of that region chosen on the world map (after the town hall's dialogue, and what is done in town
	/// first) and started with Aria and Tila (and a ranger hired into the party when asked).</summary>
	public static DungeonManager StartQuest(string region = "FOREST", bool withRanger = false, System.Action inTown = null)
	{
		QuestTests.OpenWorldMap(inTown);
		GameManager gm = GameManager.Instance;
		// heroDB is indexed by the job's value less one; the ranger comes in at level 1 and is
		// added to the entry.
		if (withRanger) gm.entryHero.Add(gm.CreateHero(gm.heroDB[(int)JOB.RANGER - 1], 1, 0, string.Empty));
		SetOut(region);
		LeaveLoadingScreen();
		Assert.Equal("Dungeon", GameHost.Scene);
		return DungeonManager.Instance;
	}

	/// <summary>From the open world map: the quest of that region chosen and set out on, with the party as it is.</summary>
	public static void SetOut(string region)
	{
		// The order matters: the quest spot, the expedition menu, the start, then the
		// confirmation.
		foreach (string button in new[] { region + "/QuestSpot(Clone)", "ExpeditionButton", "StartExpeditionButton", "accept" }) TestGame.Click(button);
	}

	/// <summary>The quest given up, then the one of that region set out on again: a dungeon made anew.</summary>
	public static void GiveUpAndSetOutAgain(string region)
	{
		// Giving up asks first; accept confirms it and sends the party to town.
		foreach (string button in new[] { "GiveUpButton", "accept" }) TestGame.Click(button);
		LeaveLoadingScreen();
		TestGame.Click("WorldMapButton");
		GameHost.Wait(1.5f);
		SetOut(region);
		LeaveLoadingScreen();
	}

	[Fact]
	public void TheMainQuestFromTheTownHallIsPlayedThroughItsBlockedWayAndStaminaIsSpent()
	{
		DungeonManager dm = StartQuest();
		Assert.Same(Content.MainQuest, GameManager.Instance.playingQuest);
		Assert.Equal(90, dm.staminaLeft); // 70, and 20 for Aria's Insurance
		// North is blocked by an obstacle, so there is no move arrow to click.
		Assert.False(GameHost.Click("MoveArrow_North"));
		TestGame.Click("Obstacle_North");
		Assert.Contains("staminaCost: Stamina cost : 3", GameHost.Show());
		// Holding the press button clears the obstacle for its stamina cost: 90 less 3 is 87.
		Assert.True(GameHost.Press("PressButton", 1.2f));
		GameHost.Wait(2f);
		Assert.Equal(87, dm.staminaLeft);
		// Slot 0 of the passages is north.
		Assert.False(dm.playerRoom.passage.blocked[0]);
		Move("North");
		Assert.Equal(new Vector3(0f, 100f, 0f), dm.playerRoom.pos);
		Move("South");

		Move("East");
		Move("East");
		Assert.Equal(new Vector3(200f, 0f, 0f), dm.playerRoom.pos);
		// 87 less 2 for each new room (north, then east twice) is 81; going back south to the
		// visited start cost nothing.
		Assert.Equal(81, dm.staminaLeft);
		Assert.Contains("staminaLeft: 81", GameHost.Show());
		Move("West");
		Assert.Equal(new Vector3(100f, 0f, 0f), dm.playerRoom.pos);
		Assert.Equal(81, dm.staminaLeft); // a visited room is free with Tila's Training
		// Every move counts, visited or not: north, south, east, east, west.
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
		// While the map window is open the map sits under its panel; closing it puts the map back
		// under the first UI group.
		Assert.Same(dm.UI.zoomMap.GetComponent<DungeonMap>().mapPanel.transform, dm.UI.map.transform.parent);
		Assert.Equal(new[] { true, true, false, false, false, false }, dm.rooms.Select(r => r.visited && r.revealed));
		// Without a ranger, rooms off the walked way stay unspotted.
		Assert.False(dm.rooms[3].spoted);

		TestGame.Click("DungeonMap/CloseButton");
		Assert.False(dm.UI.zoomMap.activeSelf);
		Assert.Same(dm.UI.allUI[0].transform, dm.UI.map.transform.parent);

		// the delete-room button takes the room to the east off the map, with every way to it
		DungeonRoom east = dm.playerRoom.passage.room[(int)DUNGEONDIR.EAST];
		dm.DeleteRoomByButton("East");
		Assert.DoesNotContain(east, dm.rooms);
		Assert.Null(dm.playerRoom.passage.room[(int)DUNGEONDIR.EAST]);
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

		// The battle is ended directly, without fighting.
		gm.FinishBattle();
		GameHost.Wait(5f);
		// The dungeon is loaded anew after a battle, so the manager is fetched again.
		dm = DungeonManager.Instance;
		Assert.Equal("Dungeon", GameHost.Scene);
		Assert.Equal(DUNGEONEVENT.BATTLE, dm.playerRoom.dungeonEvent);
		Assert.True(dm.playerRoom.eventFinished);
		// The room's event is finished, so going back north starts no battle.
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
		// Gold rises by exactly the reward shown.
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
		// A quest given up is not recorded as done.
		Assert.False(GameManager.Instance.CheckSwitchConditions(Content.MainQuest.name, true));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void APotionBoughtInTownHealsInTheDungeonAndInBattle()
	{
		StartQuest("CANYON", inTown: () =>
		{
			TestGame.Click("TownMenu/AlchemyLab");
			GameHost.Wait(1f);
			// Two clicks buy two potions: one is used in the dungeon, the other in battle.
			TestGame.Click("ShopSlot0/itemIcon");
			TestGame.Click("ShopSlot0/itemIcon");
			TestGame.Click("BackToTownButton");
			GameHost.Wait(1f);
		});
		ItemData potion = ItemManager.Instance.itemDB.Find(x => x.name == "Potion");

		TestGame.Click("InventoryButton");
		TestGame.Click("ItemSlot0/Icon");
		TestGame.Click("HeroIndicater0");
		GameHost.Wait(1f);
		// A potion heals 20.
		Assert.Contains("PopupNumber(Clone): 20", GameHost.Show());
		Assert.Equal(1, ItemManager.Instance.CheckInventoryItem(potion));

		Move("East");
		TestBattle.WaitForCommand();
		CharacterStats hurt = null;
		// Defend for up to ten turns until some hero is hurt, so the potion has something to heal.
		for (int i = 0; i < 10 && (hurt = TestBattle.BM.playerList.Find(h => h.HP < h.maxHP)) == null; i++) TestBattle.Command("Defense");
		int hp = hurt.HP;
		TestGame.Click("Item");
		TestGame.Click("ItemSlot0/Icon");
		TestGame.Click(hurt.name);
		GameHost.Wait(1f);
		// Healing stops at max HP: at 45 of 50, the potion leaves 50, not 65.
		Assert.Equal(Mathf.Min(hurt.maxHP, hp + 20), hurt.HP);
		Assert.DoesNotContain("selectTarget", GameHost.Show());
		Assert.Equal(0, ItemManager.Instance.CheckInventoryItem(potion));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The opening finished (and the main quest, walked to its exit, when asked), then the canyon's hunt set out on
	/// from the world map with Tila left out of the entry.</summary>
	static DungeonManager StartCanyonHuntAlone(bool mainQuestDone = false)
	{
		if (mainQuestDone)
		{
			StartQuest();
			// The main quest's exit lies three rooms east.
			WalkEastToTown(3);
			Assert.True(GameManager.Instance.CheckSwitchConditions(Content.MainQuest.name));
			StoryTests.HearTheTownHall(); // the next step's talk first
		}
		else QuestTests.OpenWorldMap();
		// Clicked in this order, with short waits: the entry menu takes Tila (party slot 1) out of
		// entry slot 1 before the quest is started.
		foreach (string button in new[] { "CANYON/QuestSpot(Clone)", "ExpeditionButton", "ExpeditionPartyButton", "EntryButton",
			"SelectHeroSlot_Party1", "EntrySlot1", "ConfirmEntryButton", "accept", "CloseMenuButton", "StartExpeditionButton", "accept" })
		{
			TestGame.Click(button);
			GameHost.Wait(0.5f);
		}
		LeaveLoadingScreen(2f);
		Assert.Equal(Content.RepeatQuest, GameManager.Instance.playingQuest);
		return DungeonManager.Instance;
	}

	[Fact]
	public void TheInterfaceComesBackAfterADungeonDialogue()
	{
		DungeonManager dm = StartCanyonHuntAlone();
		Assert.Contains("talkLabel: Tila stays in town this time.", GameHost.Show());
		Assert.Null(GameHost.Find("GiveUpButton"));
		// The dungeon dialogue hides the interface; once it is over, every UI group must be shown
		// again.
		GameHost.Wait(10f);
		Assert.All(dm.UI.allUI, ui => Assert.True(ui.activeSelf, ui.name));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLastStaminaPointFlashesTheScreenThenATiredHeroFleesAndTheEmptiedQuestFails()
	{
		DungeonManager dm = StartCanyonHuntAlone(true);
		GameHost.Wait(10f);
		string[] ways = { "West", "East" };
		int moves = 0;
		while (dm.staminaLeft > 0) Move(ways[moves++ % 2], 2f);
		Assert.Equal(new Color(1f, 0f, 0f, 0f), UIManager.Instance.flashTween.GetComponent<UISprite>().color); // a red flash, faded out
		Move(ways[moves++ % 2]);
		// moves counts the moves made; from x 0, an odd count leaves the party one room west.
		Assert.Equal(moves % 2 == 1 ? -100f : 0f, dm.playerRoom.pos.x); // the party goes on

		// the totem quest done (by its quest end), a move at no stamina tires the heroes; a hero out of spirit may flee
		GameManager gm = GameManager.Instance;
		// Capped at 200 moves, so the test ends even if the heroes never all flee.
		for (int i = 0; i < 200 && gm.entryHero.Count > 0; i++) Move(ways[moves++ % 2], 2f);
		// The quest fails once the entry is empty.
		Assert.Empty(gm.entryHero);
		GameHost.Wait(2f);
		Assert.Contains("Quest failed", GameHost.Show());
		GameHost.Wait(2f);
		LeaveLoadingScreen();
		Assert.Equal("Town", GameHost.Scene);
		Assert.Empty(Engine.Errors);
	}
}
