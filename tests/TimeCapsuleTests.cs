using System.Linq;
using UnityEngine;
using Xunit;

public class TimeCapsuleTests
{
	[Fact]
	public void TheTavernsQuestHidesTheCapsulesKeyInTheCaveAndTheCapsuleFreesATimeTraveler()
	{
		DungeonManager dm = DungeonTests.StartQuest("SNOWLAND"); // the tavern's dialogue heard on the way
		GameManager gm = GameManager.Instance;
		Assert.Same(Content.TimeCapsuleQuest, gm.playingQuest);
		Assert.Contains("questGoal: Goal : Find the key in the cave and open the time capsule", GameHost.Show());
		Vector3 exit = dm.rooms.Find(r => r.dungeonEvent == DUNGEONEVENT.EXIT).pos;
		DungeonWalk.To(dm.rooms.First(r => r.gainedItems.Exists(x => x.item == Content.CapsuleKey))); // a merchant's, with this seed
		ObjectTests.Use(DungeonManager.Instance.playerRoom.IS);
		Assert.Contains("itemName: Time Capsule Key", GameHost.Show());
		TestGame.Click("MerchantSlot0/itemIcon");
		Assert.Equal(1, ItemManager.Instance.CheckInventoryItem(Content.CapsuleKey));
		TestGame.Click("merchantShop/window/CloseButton");

		DungeonWalk.To(DungeonManager.Instance.rooms.Find(r => r.pos == exit));
		ObjectTests.Use(DungeonManager.Instance.playerRoom.IS, 10f);
		Assert.Equal(0, ItemManager.Instance.CheckInventoryItem(Content.CapsuleKey));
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
