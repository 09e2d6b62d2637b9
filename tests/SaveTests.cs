using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
	static GameManager GM => GameManager.Instance;

	/// <summary>A new game on profile 1 played to town, the town hall heard (a main quest accepted) and the world map
	/// closed. Returns the data folder.</summary>
	static string NewGameInTown()
	{
		QuestTests.OpenWorldMap();
		TestGame.Click("CloseMapButton");
		GameHost.Wait(1f);
		// Returned so that a later title start reads the same saves.
		return Application.persistentDataPath;
	}

	/// <summary>Runs a scene change with its loading window to its end: the player presses a key when asked.</summary>
	static void ChangeScene(System.Action change)
	{
		change();
		GameHost.Wait(2f);
		TestGame.Click("loading/window");
		GameHost.Wait(2f);
	}

	static string ProfileLabel => TitleManager.Instance.profiles[0].profileName.text;

	[Fact]
	public void SaveAndQuitThenContinueFromTheTitleRestoresTheGame()
	{
		string data = NewGameInTown();
		int gold = GM.ownGold, exp = GM.ownHeroList[0].stats.exp;
		ChangeScene(() =>
		{
			TestGame.Click("PartyButton");
			TestGame.Click("Tab_Options");
			TestGame.Click("GoTitleButton");
			TestGame.Click("accept");
		});
		Assert.Equal("Title", GameHost.Scene);
		// GameHost.Click returns false when the button is absent.
		Assert.False(GameHost.Click("InventoryButton")); // no party bar on the title

		TestGame.StartTitle(data);
		// A saved profile's label starts with its name line and no longer offers a new game.
		Assert.StartsWith("Profile 1\n", ProfileLabel);
		Assert.DoesNotContain("New Game", ProfileLabel);
		TestGame.Click("Profile0");
		ChangeScene(() => TestGame.Click("ContinueButton"));

		Assert.Equal("Town", GameHost.Scene);
		Assert.Equal(gold, GM.ownGold);
		Assert.Equal(new[] { "Aria", "Tila" }, GM.entryHero.ConvertAll(h => h.stats.characterName));
		Assert.Equal(exp, GM.ownHeroList[0].stats.exp);
		Assert.Equal(Content.TilaShield, GM.ownHeroList[1].stats.equippedItem[1].data);
		Assert.Contains(GM.quests, q => q.data == Content.MainQuest);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void FinishingTheOpeningQuestSavesACheckPointThatTheTitleListsAndLoads()
	{
		string data = TestGame.NewDataFolder();
		TestGame.StartTitle(data);
		TestGame.Click("Profile0");
		TestGame.Click("Difficulty_Normal");
		GameHost.Wait(30f);
		TestGame.Click("loading/window");
		GameHost.Wait(10f);
		// Two moves east reach the exit. Each move is held through its press button.
		for (int i = 0; i < 2; i++) // to the exit, east of the entrance
		{
			TestGame.Click("MoveArrow_East");
			Assert.True(GameHost.Press("PressButton", 0.5f));
			GameHost.Wait(3f);
		}
		GameHost.Wait(4f);
		ChangeScene(() => TestGame.Click("button_questEnd"));
		Assert.Equal("Town", GameHost.Scene);
		int gold = GM.ownGold;
		// Spent after the check point and saved in the profile. Loading the check point must bring
		// back the gold held at that time.
		GM.AdjustOwnGold(-100); // spent after the check point, and saved in the profile
		GM.SaveGame();
		GameHost.Wait(0.5f);

		TestGame.StartTitle(data);
		TestGame.Click("Profile0");
		TestGame.Click("CheckPointButton");
		Assert.Contains("questComplete: <", GameHost.Show());
		// Only one GameManager object remains.
		Assert.Single(Engine.Objects, g => g.GetComponent<GameManager>() != null); // the slot's loaded copy is let go
		TestGame.Click("CheckPoint0");
		ChangeScene(() => TestGame.Click("accept"));

		Assert.Equal("Town", GameHost.Scene);
		Assert.Equal(gold, GM.ownGold);
		// Loading a check point turns this switch on.
		Assert.True(GM.CheckSwitchConditions("Event_CheckPointLoaded"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void DeletingAProfileAfterItsConfirmEmptiesTheSlot()
	{
		string data = NewGameInTown();
		TestGame.StartTitle(data);
		TestGame.Click("Profile0");
		TestGame.Click("DeleteButton");
		Assert.Contains("Delete this profile?", GameHost.Show());
		TestGame.Click("cancel");
		// Cancelling keeps the profile file.
		Assert.True(File.Exists(Path.Combine(data, "Profile0")));

		TestGame.Click("DeleteButton");
		TestGame.Click("accept");
		Assert.False(File.Exists(Path.Combine(data, "Profile0")));
		Assert.Equal("Profile 1\nNew Game", ProfileLabel);
		TestGame.Click("Profile0");
		// An emptied slot leads to the difficulty choice, as a new game does.
		Assert.True(TitleManager.Instance.difficultyTween.gameObject.activeSelf);
	}
}
