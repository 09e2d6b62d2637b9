/*
 * Plays the snowland bounty from the world map. StartBounty sets out and closes the quest event's
 * help. The tests then walk the dungeon with DungeonWalk, use room objects through Use, and check
 * stamina, the boss battle, the clear screen and switches. One test clears every room and then
 * fights the boss. The other remakes the dungeon until it has a hidden room and reaches that room
 * through a portal.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BountyTests
{
	static GameManager GM => GameManager.Instance;
	static DungeonManager DM => DungeonManager.Instance;

	/// <summary>The snowland's bounty set out on from the world map, its quest event's help closed.</summary>
	static void StartBounty()
	{
		DungeonTests.StartQuest("SNOWLAND");
		Assert.Same(Content.BountyQuest, GM.playingQuest);
		TestGame.Click("Help");
		GameHost.Wait(2f);
	}

	/// <summary>The stuff in the player's room used, its loot taken.</summary>
	static void Use(InteractiveStuff stuff)
	{
		ObjectTests.Use(stuff);
		// Every loot icon still shown is clicked, so all the loot is taken before the window is
		// closed.
		foreach (GainedItemIcon icon in UIManager.Instance.lootItem.icons.Where(i => i.gameObject.activeInHierarchy)) TestGame.Click(icon.name);
		GameHost.Click("lootItem/window/CloseButton");
		GameHost.Wait(1f);
	}

	[Fact]
	public void TheBountyShowsItsQuestEventAndSubGoalThenItsBossAtTheFarEndIsFoughtForTheClearWithTheBonus()
	{
		StartBounty();
		QuestEventData questEvent = GM.questEvent;
		TestGame.Click("MapButton");
		Assert.Contains("questEventLabel: " + Localization.Get(questEvent.name), GameHost.Show());
		Assert.Contains("questEventDescription: " + questEvent.MakeDescription(), GameHost.Show());
		TestGame.Click("DungeonMap/CloseButton");
		Assert.Contains("subGoal: Sub goal : ", GameHost.Show());

		// every room but the boss's visited, every treasure box on the way opened (numb hands make it cost stamina)
		DungeonRoom boss = DM.rooms.Find(r => r.dungeonEvent == DUNGEONEVENT.BOSS);
		// Hidden rooms and the boss's room are left out; each room is found again by its position
		// at every step.
		foreach (Vector3 pos in DM.rooms.Where(r => !r.hidden && r != boss).Select(r => r.pos).ToList())
		{
			DungeonRoom room = DM.rooms.Find(r => r.pos == pos);
			if (!room.visited) DungeonWalk.To(room);
			// Only an unopened treasure box is used.
			if (room.dungeonEvent != DUNGEONEVENT.TREASURE || room.eventFinished) continue;
			int stamina = DM.staminaLeft;
			Use(room.IS);
			// When the quest event is STAMINA_INTERACTION, each box costs eventIndex stamina;
			// otherwise it costs none.
			Assert.Equal(stamina - (questEvent.eventType == QUESTEVENT.STAMINA_INTERACTION ? questEvent.eventIndex : 0), DM.staminaLeft);
		}

		// the boss, beyond the farthest room: its HP bar
		DungeonRoom last = DM.rooms.Find(r => r.pos == boss.pos).passage.room.First(r => r != null);
		DungeonWalk.To(last);
		// The direction comes from the boss room's index in passage.room, taken as North, South,
		// West, East; index 3 gives East.
		DungeonTests.Move(new[] { "North", "South", "West", "East" }[System.Array.IndexOf(last.passage.room, DM.rooms.Find(r => r.pos == boss.pos))]);
		TestBattle.WaitForCommand();
		Assert.True(TestBattle.BM.BUI.bossHPbar.gameObject.activeInHierarchy);
		Assert.Contains("nameLabel: Yeti", GameHost.Show());
		TestBattle.AttackUntilTheEnd();
		Assert.True(TestBattle.BM.BUI.bossVictoryText.activeSelf);
		TestGame.Click("ContinueButton");
		// The clear screen is given 15 s to fill in.
		GameHost.Wait(15f);
		string clear = GameHost.Show();
		Assert.Contains("(achieved)", clear);
		// The achieved sub goal adds the 50% exp bonus.
		Assert.Contains("label_expBonus: Sub goal (+50%)", clear);
		Assert.Contains("exp: 120", clear);
		Assert.Contains("gold: 900", clear);
		TestGame.Click("button_questEnd");
		DungeonTests.LeaveLoadingScreen();
		Assert.Equal("Town", GameHost.Scene);
		Assert.True(GM.CheckSwitchConditions(Content.BountyQuest.name));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AHiddenRoomIsReachedThroughAPortalPairForItsEpicTreasureBox()
	{
		StartBounty();
		while (!DM.rooms.Exists(r => r.hidden)) // half the bounties have one (the quest event's help shows only the first time)
			DungeonTests.GiveUpAndSetOutAgain("SNOWLAND");
		// The visible end of a portal pair: the room joined to a hidden portal room, itself not
		// hidden.
		DungeonRoom portal = DM.rooms.Find(r => r.hidden && r.IS_key == "Portal" && !r.passage.connectedRoom.hidden).passage.connectedRoom;
		Vector3 epic = DM.rooms.Find(r => r.IS_key == "TreasureBox_Epic").pos;
		if (portal.IS_state == STATE.LOCKED) // its key lies in a treasure box
		{
			// Goes to the room whose loot holds the portal key; its box is opened, then the key
			// unlocks the portal.
			DungeonWalk.To(DM.rooms.Find(r => r.gainedItems.Exists(g => g.item == Content.PortalKey)));
			Use(DM.playerRoom.IS);
			Assert.Equal(1, ItemManager.Instance.CheckInventoryItem(Content.PortalKey));
			DungeonWalk.To(portal);
			Use(DM.playerRoom.IS);
			Assert.Equal(STATE.NONE, DM.playerRoom.IS_state);
		}
		DungeonWalk.To(portal);
		Use(DM.playerRoom.IS);
		Assert.True(DM.playerRoom.hidden);
		int gold = GM.ownGold;
		// The epic box is found by its saved position.
		DungeonWalk.To(DM.rooms.Find(r => r.pos == epic));
		Use(DM.playerRoom.IS);
		Assert.True(DM.playerRoom.eventFinished);
		Assert.True(GM.ownGold > gold);
		Assert.Empty(Engine.Errors);
	}
}
