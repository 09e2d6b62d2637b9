/*
 * Plays the tavern's time capsule quest in the forest. The key is taken from whichever room holds
 * it and carried to the exit. Using the exit's object spends the key and adds a time traveler to
 * the entry. PlayStory(2) sets the story state under which the tavern gives this quest.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TimeCapsuleTests
{
	[Fact]
	public void TheTavernsQuestHidesTheCapsulesKeyInTheCaveAndTheCapsuleFreesATimeTraveler()
	{
		StoryTests.PlayStory(2); // the story gone from the forest, the tavern's dialogue gives the quest
		StoryTests.HearTheTownHall();
		DungeonTests.SetOut("FOREST");
		DungeonTests.LeaveLoadingScreen();
		DungeonManager dm = DungeonManager.Instance;
		GameManager gm = GameManager.Instance;
		Assert.Same(Content.TimeCapsuleQuest, gm.playingQuest);
		Assert.Contains("questGoal: Goal : Find the key in the cave and open the time capsule", GameHost.Show());
		// The exit is kept by position, and its room is looked up again later from the current
		// DungeonManager.Instance.
		Vector3 exit = dm.rooms.Find(r => r.dungeonEvent == DUNGEONEVENT.EXIT).pos;
		DungeonWalk.To(dm.rooms.First(r => r.gainedItems.Exists(x => x.item == Content.CapsuleKey))); // a merchant's or a treasure's
		ObjectTests.Use(DungeonManager.Instance.playerRoom.IS);
		// A merchant's key is bought from its first slot, and a treasure's key is taken from the
		// first loot icon.
		TestGame.Click(DungeonManager.Instance.playerRoom.dungeonEvent == DUNGEONEVENT.MERCHANT ? "MerchantSlot0/itemIcon" : "LootIcon0");
		Assert.Equal(1, ItemManager.Instance.CheckInventoryItem(Content.CapsuleKey));
		// Only one of the two windows is open, so both closes use GameHost.Click, which returns
		// false instead of failing the test.
		GameHost.Click("merchantShop/window/CloseButton");
		GameHost.Click("lootItem/window/CloseButton");

		DungeonWalk.To(DungeonManager.Instance.rooms.Find(r => r.pos == exit));
		ObjectTests.Use(DungeonManager.Instance.playerRoom.IS, 10f);
		Assert.Equal(0, ItemManager.Instance.CheckInventoryItem(Content.CapsuleKey));
		// The newest entry hero is the one the capsule freed.
		Assert.Equal(JOB.TIMETRAVELER, gm.entryHero.Last().stats.job);
		Assert.Contains("label_name: " + Localization.Get(gm.entryHero.Last().stats.characterName), GameHost.Show());
		Assert.Contains("exp: 10", GameHost.Show()); // the quest clear
		TestGame.Click("button_questEnd");
		DungeonTests.LeaveLoadingScreen();
		Assert.Equal("Town", GameHost.Scene);
		Assert.True(gm.CheckSwitchConditions(Content.TimeCapsuleQuest.name));
		Assert.Contains(gm.ownHeroList, h => h.stats.job == JOB.TIMETRAVELER);
		Assert.Empty(Engine.Errors);
	}
}
