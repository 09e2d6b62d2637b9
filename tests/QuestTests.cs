/*
 * Drives the game through its host by clicking objects by name, then checks the shown screen text
 * and the GameManager state around the world map's quests. OpenWorldMap chains the opening
 * play-through, an optional step in town and the town hall's dialogue, and SaveTests builds on it
 * too. The tests wait with GameHost.Wait after scene changes and popups before checking.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests
{
	static GameManager GM => GameManager.Instance;

	/// <summary>
	/// Reads the error popup's text only while its object is active and gives an empty string
	/// otherwise, so text left on a hidden popup never counts.
	/// </summary>
	static string Error => UIManager.Instance.popupText.error.gameObject.activeSelf ? UIManager.Instance.popupText.error.text : "";

	/// <summary>A new game, the opening quest walked to its exit, back in town, then the town hall's dialogue heard
	/// (it gives the main quest and opens the arena), the world map open; what is done in town first is given.</summary>
	public static void OpenWorldMap(System.Action inTown = null)
	{
		DungeonTests.PlayOpeningToTown();
		// Runs before the town hall is heard, because the town hall's step ends by opening the
		// world map.
		inTown?.Invoke();
		StoryTests.HearTheTownHall();
	}

	[Fact]
	public void AnExpeditionSetsOutWithThePartyPickedIntoTheChosenQuestsDungeon()
	{
		OpenWorldMap();
		string map = GameHost.Show();
		Assert.Contains("nameLabel: Forest Escape", map);
		Assert.Contains("nameLabel: Canyon Hunt", map);
		Assert.Contains("nameLabel: Ruins Cartography", map);
		// The town hall's dialogue appends the main quest after the repeatable quests, so it is
		// last in the list.
		Assert.Equal(Content.MainQuest, GM.quests.Last().data);
		TestGame.Click("FOREST/QuestSpot(Clone)");
		Assert.Contains("description: Goal : Find the way through the deep forest", GameHost.Show());
		TestGame.Click("ExpeditionButton");

		TestGame.Click("ExpeditionPartyButton");
		TestGame.Click("EntryButton");
		TestGame.Click("SelectHeroSlot_Party1");
		TestGame.Click("EntrySlot1");
		TestGame.Click("ConfirmEntryButton");
		TestGame.Click("accept");
		TestGame.Click("CloseMenuButton");
		TestGame.Click("StartExpeditionButton");
		TestGame.Click("accept");
		// The loading window waits for a click, so the test waits, clicks it, then waits again for
		// the dungeon scene.
		GameHost.Wait(2f);
		TestGame.Click("loading/window");
		GameHost.Wait(2f);

		Assert.Equal("Dungeon", GameHost.Scene);
		Assert.Equal(Content.MainQuest, GM.playingQuest);
		Assert.Equal(new[] { "Aria" }, GM.entryHero.Select(h => h.stats.characterName));
		int insured = GM.entryHero.Count(h => h.stats.exploreSkill == EXPLORESKILL.Insurance);
		// Each entry hero with the Insurance explore skill adds 20 to the starting stamina. With a
		// staminaMax of 100 and one such hero, staminaLeft is 120. With none, it equals
		// staminaMax.
		Assert.Equal(GM.staminaMax + 20 * insured, DungeonManager.Instance.staminaLeft);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheOpeningOpensTheTownMenusAndBringsTheRepeatableQuestsOnTheMap()
	{
		TownTests.ArriveInTown(1000);
		Assert.NotNull(GameHost.Find("TownMenu/Tavern"));
		Assert.Equal(new[] { Content.RepeatQuest, Content.BountyQuest, Content.RuinQuest }, GM.quests.Select(q => q.data));

		// the world map waits while the town hall has a dialogue
		TestGame.Click("WorldMapButton");
		GameHost.Wait(1f);
		Assert.Contains("talkLabel: Wait. Someone in town is waiting to talk to us.", GameHost.Show());

		// After the three quests' switches are turned off and the list is cleared, registering
		// again adds none of them, so registration depends on those switches.
		GM.AdjustSwitch(Content.RepeatQuest.name, false);
		GM.AdjustSwitch(Content.RuinQuest.name, false);
		GM.AdjustSwitch(Content.BountyQuest.name, false);
		GM.quests.Clear();
		TownManager.Instance.RegisterRepeatableQuest();
		Assert.Empty(GM.quests);
	}

	[Fact]
	public void SettingOutWithoutAriaIsRefused()
	{
		OpenWorldMap();
		TestGame.Click("FOREST/QuestSpot(Clone)");
		TestGame.Click("ExpeditionButton");
		// An empty entry has no Aria, so the start button answers with an error instead of setting
		// out.
		GM.entryHero.Clear();
		TestGame.Click("StartExpeditionButton");
		Assert.Equal("Aria must go on this quest.", Error);

		// ownHeroList[1] alone is a hero who will not go without Aria, so the error becomes a
		// refusal that shows that hero's line.
		GM.entryHero.Add(GM.ownHeroList[1]);
		GameHost.Wait(2f);
		TestGame.Click("StartExpeditionButton");
		Assert.Equal("Someone refuses this quest.", Error);
		Assert.Contains("I won't go anywhere without Aria!", GameHost.Show());
		// After the refusal the game stays in town.
		GameHost.Wait(1f);
		Assert.Equal("Town", GameHost.Scene);
	}
}
