using System.Linq;
using UnityEngine;
using Xunit;

public class CreditTests
{
	/// <summary>
	/// The credit is open while its cloned object exists.
	/// </summary>
	static bool CreditShown => GameHost.Find("EndingCredit(Clone)") != null;

	static void StartCredit()
	{
		TestGame.StartTitle();
		TestGame.Click("CreditButton");
		GameHost.Wait(12f);
		Assert.True(CreditShown);
		Assert.Contains("Staffs: ", GameHost.Show());
	}

	[Fact]
	public void CreditFromTheTitleFastForwardsAndReturnsToTheTitleAtItsEnd()
	{
		StartCredit();
		TestGame.Click("FastForwardButton");
		// Fast forward runs the game at triple speed.
		Assert.Equal(3f, Time.timeScale);
		Assert.Contains("FastForwardButton: Cancel", GameHost.Show());

		GameHost.Wait(26f); // the 40 s left of the scroll at three times the speed, then its 12 s close
		// The wait covers 40 / 3, about 13.3 s, plus the 12 s close: about 25.3 s.
		Assert.False(CreditShown);
		// Closing the credit puts the time scale back and lets input through again.
		Assert.Equal(1f, Time.timeScale);
		Assert.False(UIManager.Instance.inputBlock.activeSelf);
		Assert.Contains("scene: Title", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CreditFinishedEarlyClosesWithoutWaiting()
	{
		StartCredit();
		TestGame.Click("FinishCreditButton");
		GameHost.Wait(7.5f);
		Assert.False(CreditShown);
		Assert.False(UIManager.Instance.inputBlock.activeSelf);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A new game in its first dungeon room, with the genie of the lamp in the room.</summary>
	static IS_Genie GenieInTheFirstRoom()
	{
		TestGame.StartTitle();
		TestGame.Click("Profile0");
		TestGame.Click("Difficulty_Normal");
		GameHost.Wait(30f);
		TestGame.Click("loading/window");
		GameHost.Wait(10f);
		DungeonRoom room = DungeonManager.Instance.playerRoom;
		// The room is made an unfinished event room before the genie is set in it and turned on,
		// so the lamp can be used.
		room.dungeonEvent = DUNGEONEVENT.MISC;
		room.eventFinished = false;
		room.SetISandISPosition("Genie");
		DungeonManager.Instance.BG.TurnOnInteractiveStuff(room);
		return (IS_Genie)room.IS;
	}

	/// <summary>The player rubs the lamp (its press button held down) and waits for the genie's offer.</summary>
	static ChoiceMenu Rub(IS_Genie genie)
	{
		TestGame.Click(genie.name);
		// Held a tenth of a second past its complete time, so that the press completes.
		Assert.True(GameHost.Press("PressButton", UIManager.Instance.pressButton.completeTime + 0.1f));
		GameHost.Wait(5f);
		ChoiceMenu menu = DungeonManager.Instance.UI.choiceMenu;
		Assert.True(menu.gameObject.activeSelf);
		Assert.Equal(genie.choiceCount, menu.slots.Count(s => s.gameObject.activeSelf));
		return menu;
	}

	[Fact]
	public void AChosenWishRunsItsEventAndCancellingClosesTheOffer()
	{
		IS_Genie genie = GenieInTheFirstRoom();
		genie.choiceCount = genie.choiceSlots.Count; // every wish on offer, so that the power one is there
		// Every hero is at 1 HP, so the power wish's effect shows as HP above 1.
		foreach (HeroControl hero in GameManager.Instance.entryHero) hero.stats.HP = 1;
		ChoiceMenu menu = Rub(genie);
		TestGame.Click("Genie_Power");
		Assert.False(menu.gameObject.activeSelf);
		GameHost.Wait(8f);
		Assert.All(GameManager.Instance.entryHero, hero => Assert.True(hero.stats.HP > 1));
		Assert.True(DungeonManager.Instance.playerRoom.eventFinished);

		// Reopened so the lamp can be rubbed again; cancelling must finish the event as well.
		DungeonManager.Instance.playerRoom.eventFinished = false;
		menu = Rub(genie);
		TestGame.Click("ChoiceMenu/CancelButton");
		Assert.False(menu.gameObject.activeSelf);
		Assert.True(DungeonManager.Instance.playerRoom.eventFinished);
		Assert.False(UIManager.Instance.inputBlock.activeSelf);
		Assert.Empty(Engine.Errors);
	}
}
