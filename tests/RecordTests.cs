/*
 * Checks the record menus (game records, monster guide, item guide, codex and help) after a
 * battle, and checks the exported stats file when Steam is absent. The first test fills records by
 * fighting slimes, making a Dagger and drawing one random codex entry. It then opens main menu
 * index 3 and visits each sub tab. The second test sets records directly and reads the XML written
 * to the persistent data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RecordTests
{
	static GameManager GM => GameManager.Instance;
	static ItemManager IM => ItemManager.Instance;

	/// <summary>
	/// The key is used both as the slot object's name and as the record's name, and the displayed
	/// value text is returned.
	/// </summary>
	static string RecordValue(string key) => GameHost.Find(key).GetComponent<GameRecordSlot>().value.text;

	[Fact]
	public void AfterABattleTheRecordsAndGuidesListWhatWasFound()
	{
		TestBattle.Start("Entry_Slimes");
		TestBattle.AttackUntilTheEnd();
		ItemData dagger = IM.itemDB.Find(x => x.name == "Dagger");
		IM.MakeItem(dagger);
		GM.GetRandomCodex();
		UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[3]);
		Assert.Equal("1", RecordValue("Victory"));
		// Compared against GetGameRecord rather than a fixed number, so the check holds whatever
		// the battle killed.
		Assert.Equal(GM.GetGameRecord("KilledMonster").ToString(), RecordValue("KilledMonster"));

		TestGame.Click("Sub_MonsterGuide");
		List<MonsterGuideSlot> monsters = Object.FindObjectsOfType<MonsterGuideSlot>().ToList();
		MonsterGuideSlot slime = monsters.Single(x => x.nameLabel.text == "Slime");
		Assert.Equal(GM.GetGameRecord("Killed_Slime").ToString(), slime.killedLabel.text);
		// Every monster not yet met stays masked as ???.
		Assert.All(monsters.Where(x => x != slime), x => Assert.Equal("???", x.nameLabel.text));
		TestGame.Click("ELEMENTAL/grid/MonsterGuideSlot(Clone)");
		Assert.Contains("skillName: Bite", GameHost.Show());
		Assert.Contains("percent: Immune", GameHost.Show());

		TestGame.Click("Sub_ItemGuide");
		List<ItemGuideIcon> items = Object.FindObjectsOfType<ItemGuideIcon>().ToList();
		// There is one icon per item in the database. Found items are white and the rest black, so
		// only the made Dagger is white.
		Assert.Equal(IM.itemDB.Count, items.Count);
		Assert.Equal(Color.white, items.Single(x => x.data == dagger).icon.color);
		Assert.All(items.Where(x => x.data != dagger), x => Assert.Equal(Color.black, x.icon.color));

		TestGame.Click("Sub_Codex");
		// GetRandomCodex unlocks one entry, which is the only white label.
		Assert.Single(Object.FindObjectsOfType<CodexSlot>(), x => x.label.color == Color.white);
		TestGame.Click("CodexSlot(Clone)");
		// The expected text depends on whether history entry 0 was the one drawn, because the draw
		// is random.
		Assert.Contains("codexContent: " + (GM.codex.history[0] ? Localization.Get("Codex_HISTORY_0") : "Not found yet."), GameHost.Show());

		TestGame.Click("Sub_Help");
		Assert.Equal(GM.helps.Count, Object.FindObjectsOfType<HelpSlot>().Length);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WithoutSteamAchievementsStayLockedWhileTheStatsCountAndExport()
	{
		TestGame.StartTitle();
		GM.SetGameRecord("Victory", 1);
		// Every item is marked found, yet the collect-all achievement is exported as False while
		// the victory stat still counts 1.
		foreach (ItemData item in IM.itemDB) GM.foundItems[item.itemName] = true;
		UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[3]);
		TestGame.Click("Sub_ItemGuide");
		TestGame.Click("Sub_GameRecord");
		TestGame.Click("ExportStatsButton");

		string xml = File.ReadAllText(Path.Combine(Application.persistentDataPath, "SteamUserStats.xml"));
		Assert.Contains("<Achievement ID=\"TOWN_CollectAllItem\" Name=\"\" Value=\"False\" />", xml);
		Assert.Contains("<Stat ID=\"SUM_Victory\" Value=\"1\" />", xml);
		Assert.False(RecordManager.Instance.CheckDLCInstalled());
		Assert.Empty(Engine.Errors);
	}
}
