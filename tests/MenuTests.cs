using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static GameManager GM => GameManager.Instance;
	static ItemManager IM => ItemManager.Instance;
	static MainMenu_Party Party => (MainMenu_Party)UIManager.Instance.mainMenus[0];

	/// <summary>Played back to town after the opening quest with Aria and Tila in the entry and four heroes of level 3
	/// beside them, the party menu opened by the town's button.</summary>
	static void PartyMenuInTown()
	{
		DungeonTests.PlayOpeningToTown();
		// Four heroes from heroDB 2 to 5 at level 3; they are owned but not in the entry.
		for (int i = 2; i < 6; i++) GM.CreateHero(GM.heroDB[i], 3, 0, "");
		TestGame.Click("PartyButton");
	}

	static string[] Entry() => GM.entryHero.Select(h => h.stats.characterName + " " + h.stats.cha_Position).ToArray();

	[Fact]
	public void TheEntryTakesHeroesInUpToFiveAndLetsOneOut()
	{
		PartyMenuInTown();
		TestGame.Click("EntryButton");
		// Party slots 2 to 4 fill the entry up to five, with Aria and Tila.
		for (int i = 2; i < 5; i++)
		{
			TestGame.Click("SelectHeroSlot_Party" + i);
			TestGame.Click("EntrySlot" + i);
		}
		Assert.Contains("label_maxEntry: ([FFFFFF]5/5)", GameHost.Show());
		TestGame.Click("SelectHeroSlot_Party5");
		// A sixth hero is refused at 5/5.
		Assert.False(GameHost.Click("EntrySlot5"));
		TestGame.Click("ConfirmEntryButton");
		TestGame.Click("accept");
		Assert.Equal(new[] { "Aria FRONTLINE", "Tila FRONTLINE", "ROGUE_Name_0 FRONTLINE", "RANGER_Name_0 BACKLINE", "PRIEST_Name_0 BACKLINE" }, Entry());

		TestGame.Click("EntryButton");
		TestGame.Click("SelectHeroSlot_Party1");
		// Party slot 1 (Tila) is taken out; the rest move up in order.
		TestGame.Click("EntrySlot1");
		TestGame.Click("ConfirmEntryButton");
		TestGame.Click("accept");
		Assert.Equal(new[] { "Aria FRONTLINE", "ROGUE_Name_0 FRONTLINE", "RANGER_Name_0 BACKLINE", "PRIEST_Name_0 BACKLINE" }, Entry());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheHeroGridSortsByJobThenByLevel()
	{
		PartyMenuInTown();
		TestGame.Click("sortButton");
		// First sort: the six heroes in their owned order.
		Assert.Equal(GM.ownHeroList, Party.heroSlots.Take(6).Select(s => s.hero));
		TestGame.Click("sortButton");
		// Second sort: the four level 3 heroes come first.
		Assert.All(Party.heroSlots.Take(4), s => Assert.Equal(3, s.stats.level));
		Assert.Equal("Sort by mental", Party.label_sort.text);
	}

	[Fact]
	public void AWeaponIsEquippedFromTheInventoryAndTakenOffInThePartyMenu()
	{
		PartyMenuInTown();
		ItemData dagger = IM.itemDB.Find(x => x.name == "Dagger");
		IM.MakeItem(dagger);
		CharacterStats aria = GM.ownHeroList[0].stats;
		// Stats are recomputed before the base damage is read, and again after each change.
		GM.AdjustStats(aria.statsDB, aria);
		int damage = aria.status.damage;

		TestGame.Click("Tab_Inventory");
		TestGame.Click("ItemSlot0/Icon");
		TestGame.Click("EquipItem");
		TestGame.Click("SelectHeroSlot_Inventory0");
		Assert.Same(dagger, aria.equippedItem[0].data);
		// An equipped item leaves the inventory.
		Assert.False(GameHost.Find("ItemSlot0/Icon"));
		GM.AdjustStats(aria.statsDB, aria);
		Assert.Equal(damage + dagger.equipment.status.damage, aria.status.damage);

		TestGame.Click("Tab_Party");
		TestGame.Click("HeroSlot0");
		Assert.Contains("label_itemName: Dagger", GameHost.Show());
		TestGame.Click("EquipSlot0");
		TestGame.Click("Unequip");
		Assert.Null(aria.equippedItem[0].data);
		// Unequipping clears both sides: the hero's slot and the weapon's wearer.
		Assert.Null(IM.weaponItem[0].equipedCha);
		GM.AdjustStats(aria.statsDB, aria);
		Assert.Equal(damage, aria.status.damage);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheBookOfVocationBoughtInTheAlchemyLabChangesAriasJob()
	{
		DungeonTests.PlayOpeningToTown();
		TestGame.Click("TownMenu/AlchemyLab");
		GameHost.Wait(1f);
		// Shop slot 2 sells the book of vocation.
		TestGame.Click("ShopSlot2/itemIcon");
		Assert.Equal(1, IM.CheckInventoryItem(Content.JobChangeBook));
		TestGame.Click("BackToTownButton");
		GameHost.Wait(1f);
		TestGame.Click("PartyButton");
		TestGame.Click("Tab_Inventory");
		TestGame.Click("Tab_CONSUMABLE");
		TestGame.Click("ItemSlot0/Icon");
		TestGame.Click("UseItem");
		Assert.Contains("jobLabel: Warrior", GameHost.Show());
		Assert.NotNull(GameHost.Find("Job_BARD"));
		Assert.Null(GameHost.Find("Job_APPARITOR")); // the jobs the tavern can't offer yet are hidden
		Assert.Null(GameHost.Find("Job_INVOKER"));
		TestGame.Click("Job_ROGUE");
		TestGame.Click("ConfirmJobButton");
		TestGame.Click("accept");

		CharacterStats aria = GM.ownHeroList[0].stats;
		Assert.Equal(JOB.ROGUE, aria.job);
		// A job change also swaps the stats base to that job's entry in heroDB.
		Assert.Same(GM.heroDB[2], aria.statsDB);
		Assert.Equal(0, IM.CheckInventoryItem(Content.JobChangeBook));
		Assert.Contains("interaction: Aria's job has changed.", GameHost.Show());
		// Compared with == so that Unity counts a destroyed window as null, which Assert.Null
		// would not.
		Assert.True(UIManager.Instance.ariaJobSelectWindow == null);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void APassiveIsPickedAndATraitPassedOnBySuccession()
	{
		PartyMenuInTown();
		HeroControl rogue = GM.ownHeroList[2], aria = GM.ownHeroList[0];
		int exp = aria.stats.exp;
		PassiveData trait = GM.passiveDB.Find(x => x.traitType == TRAITTYPE.GROWTH);
		// The rogue is given a growth trait, so succession has one to pass on.
		trait.AddPassive(rogue.stats);
		TestGame.Click("HeroSlot2");
		TestGame.Click("Sub_Skill");
		Assert.Contains("skillName: " + Localization.Get(rogue.stats.skills[0].skillName), GameHost.Show());
		TestGame.Click("Sub_Passive");
		TestGame.Click("PassiveIcon0");
		// The first passive icon adds the first passive of passiveTree[1].
		Assert.Contains(rogue.data.passiveTree[1].list[0], rogue.stats.passives);

		TestGame.Click("successionButton");
		TestGame.Click("SelectHeroSlot_Succession0");
		TestGame.Click("SelectTraitButton");
		TestGame.Click("PredecessorTrait1");
		TestGame.Click("ExecuteSuccessionButton");
		TestGame.Click("accept");
		GameHost.Wait(8f);
		// Succession uses up the predecessor.
		Assert.DoesNotContain(rogue, GM.ownHeroList);
		Assert.Contains(trait, aria.stats.passives);
		Assert.Equal(exp + 50, aria.stats.exp); // half the rogue's
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheInventoryOpensToChooseAnItemFromThePartyBarAndTheBattlesItemCommand()
	{
		DungeonTests.StartQuest("CANYON", inTown: () =>
		{
			TestGame.Click("PartyButton");
			TestGame.Click("Tab_Quest");
			Assert.False(GameHost.Click("ExpeditionButton")); // the quest menu has no quest chosen to set out on
			TestGame.Click("CloseMenuButton");
		});

		TestGame.Click("InventoryButton");
		Assert.Contains("label_selectItem: Choose an item", GameHost.Show());
		TestGame.Click("CloseMenuButton");
		TestGame.Click("MoveArrow_East");
		GameHost.Press("PressButton", 0.5f);
		TestBattle.WaitForCommand();
		Assert.Equal("Battle", GameHost.Scene);
		TestGame.Click("Item");
		Assert.True(UIManager.Instance.mainMenus[1].JudgeOptional());
		// From battle, the inventory opens on the consumable tab.
		Assert.Equal(ITEMTYPE.CONSUMABLE, UIManager.Instance.inventory.openedTab);
		TestGame.Click("CloseMenuButton");
		TestBattle.Command("Attack", TestBattle.BM.enemyList[0].name);
		// Closing the inventory leaves no target choice pending after the attack.
		Assert.DoesNotContain("selectTarget", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}
}
