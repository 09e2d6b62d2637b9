/*
 * Tests the town's menus after the opening: tavern hiring and renewal, smithy buying, selling,
 * crafting and upgrades, market curiosities and lost-and-found, church blessing, and tavern talk
 * with the album. ArriveInTown sets a known gold amount so each test can work out the expected
 * balance. Open clicks a town menu and, if given, a sub tab. Hold presses a button for 1.2
 * seconds. Error, Item and Owned read the error popup, find an item by name and count it in the
 * inventory.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TownTests
{
	static GameManager GM => GameManager.Instance;
	static ItemManager IM => ItemManager.Instance;
	static TownManager TM => TownManager.Instance;

	/// <summary>A new game played back to town from the opening quest, with that much gold.</summary>
	public static void ArriveInTown(int gold)
	{
		DungeonTests.PlayOpeningToTown();
		GM.ownGold = gold;
	}

	/// <summary>
	/// Sub tab objects are named by joining the menu and the sub name with an underscore, as in
	/// Smithy_Craft.
	/// </summary>
	static void Open(string menu, string sub = null)
	{
		TestGame.Click("TownMenu/" + menu);
		GameHost.Wait(1f);
		if (sub != null) TestGame.Click(menu + "_" + sub);
	}

	static void Hold(string button) => Assert.True(GameHost.Press(button, 1.2f), "no active object named " + button);

	static string Error => UIManager.Instance.popupText.error.gameObject.activeSelf ? UIManager.Instance.popupText.error.text : "";

	static ItemData Item(string name) => IM.itemDB.Find(x => x.name == name);

	static int Owned(string name) => IM.CheckInventoryItem(Item(name));

	[Fact]
	public void HiringAHeroPaysTheTavernAndBringsHimIntoTheParty()
	{
		ArriveInTown(1000);
		Open("Tavern");
		HeroShopSlot slot = TM.heroShop.hireList[0];
		CharacterData hired = slot.data;
		int cost = slot.hireCost;

		TestGame.Click("Hire0");
		Hold("HireButton");
		Assert.Equal(1000 - cost, GM.ownGold);
		// The hired hero becomes the third owned hero, at index 2, and also joins the entry.
		Assert.Equal(3, GM.ownHeroList.Count);
		Assert.Equal(hired, GM.ownHeroList[2].data);
		Assert.Contains(GM.ownHeroList[2], GM.entryHero);
		Assert.Equal(2, GM.tavernHeroes.Count);
		Assert.DoesNotContain("jobDescription", GameHost.Show()); // the hero's information hides whole
		Assert.DoesNotContain("_Name_", GameHost.Show()); // the hired hero's name is text, not its key
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void RenewingTheTavernDrawsNewHeroesForGold()
	{
		ArriveInTown(1000);
		Open("Tavern");
		var before = GM.tavernHeroes;
		Hold("RenewButton");
		Assert.Equal(1000 - TM.heroShop.renewCost, GM.ownGold);
		// Renewing replaces the tavern list object rather than editing it. Its size comes from the
		// upgrade table at the tavern's level.
		Assert.NotSame(before, GM.tavernHeroes);
		Assert.Equal(TM.upgrade.tavern_hero[GM.level.tavern], GM.tavernHeroes.Count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheTavernOffersTheApparitorAfterChapterThreeAndTheInvokerOnlyWithItsDLC()
	{
		ArriveInTown(1000);
		Open("Tavern");
		Assert.False(GM.hasInvokerDLC);
		// Jobs 1 to 12 in enum order are the regular jobs, and the apparitor is appended once
		// Event_Chapter3 is on.
		Assert.Equal(Enumerable.Range(1, 12).Select(i => (JOB)i), GM.MakeHireableHeroList().Select(x => x.job)); // the regular jobs

		GM.AdjustSwitch("Event_Chapter3", true);
		Assert.Equal(JOB.APPARITOR, GM.MakeHireableHeroList().Last().job);
		GM.hasInvokerDLC = true; // the DLC check answering yes
		Hold("RenewButton");
		Assert.Contains(GM.tavernHeroes, h => h.data.job == JOB.INVOKER);
	}

	[Fact]
	public void TheTavernRefusesWithTooLittleGoldOrAFullRoster()
	{
		ArriveInTown(50);
		Open("Tavern");
		TestGame.Click("Hire0");
		Hold("HireButton");
		Assert.Equal("Not enough gold.", Error);
		Hold("RenewButton");
		Assert.Equal("Not enough gold.", Error);
		Assert.Equal(50, GM.ownGold);

		GM.ownGold = 1000;
		// A cap of 2 equals the current roster, so the hire is refused and no gold is spent.
		GM.ownHeroMax = 2;
		Hold("HireButton");
		Assert.Equal("You have as many heroes as you can keep.", Error);
		Assert.Equal(1000, GM.ownGold);
		Assert.Equal(2, GM.ownHeroList.Count);
	}

	[Fact]
	public void BuyingTwoItemsAndSellingOneMovesGoldAndItems()
	{
		ArriveInTown(1000);
		Open("Smithy");
		TestGame.Click("ShopSlot0/itemIcon");
		TestGame.Click("ShopSlot1/itemIcon");
		// The first two slots cost 100 (Dagger) and 20 (IronOre), leaving 880.
		Assert.Equal(1000 - 100 - 20, GM.ownGold);
		Assert.Equal(1, Owned("Dagger"));
		Assert.Equal(1, Owned("IronOre"));
		Assert.Equal(4, IM.smithyShopItems[1].stock);

		TestGame.Click("BackToTownButton");
		GameHost.Wait(1f);
		TestGame.Click("PartyButton");
		TestGame.Click("Tab_Inventory");
		TestGame.Click("Tab_WEAPON");
		TestGame.Click("ItemSlot0/Icon");
		TestGame.Click("SellItem");
		TestGame.Click("ItemSell/sellButton");
		// Selling the Dagger gives back 50, so 880 + 50 = 930, and the sold item moves into
		// throwItem.
		Assert.Equal(880 + 50, GM.ownGold);
		Assert.Equal(0, Owned("Dagger"));
		Assert.Equal(Item("Dagger"), IM.throwItem[0].data);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CraftingSpendsTheMaterialsAndMakesTheItem()
	{
		ArriveInTown(1000);
		Open("Smithy");
		// Three IronOre are bought, and crafting the steel dagger uses all three.
		for (int i = 0; i < 3; i++) TestGame.Click("ShopSlot1/itemIcon");
		TestGame.Click("Smithy_Craft");
		TestGame.Click("DAGGER/CraftingItem(Clone)");
		TestGame.Click("Craft/craftButton");
		TestGame.Click("ItemSell/craftButton");
		Assert.Equal(1, Owned("SteelDagger"));
		Assert.Equal(0, Owned("IronOre"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CraftingWithoutTheMaterialsIsRefused()
	{
		ArriveInTown(1000);
		Open("Smithy", "Craft");
		TestGame.Click("DAGGER/CraftingItem(Clone)");
		TestGame.Click("Craft/craftButton");
		// Without the materials, the confirm window never opens.
		Assert.False(UIManager.Instance.itemSell.gameObject.activeSelf);
		Assert.Equal(0, Owned("SteelDagger"));
	}

	[Fact]
	public void TheMarketSellsTheCuriositiesDrawnOnReturn()
	{
		ArriveInTown(1000);
		// The curiosity is read before the market opens, to check that the market shows the one
		// drawn on the return to town.
		ShopItem curiosity = IM.marketShopItems[0];
		Open("Market");
		Assert.Equal(curiosity, TM.shop.slots[0].shopItem);
		TestGame.Click("ShopSlot0/itemIcon");
		Assert.Equal(1000 - curiosity.item.itemCost, GM.ownGold);
		Assert.Equal(curiosity.maxStock - 1, curiosity.stock);
		Assert.Equal(1, IM.CheckInventoryItem(curiosity.item));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void LostAndFoundGivesBackWhatHadNoRoomOnceThereIsRoom()
	{
		ArriveInTown(1000);
		// The loop makes invenSlot[2] + 1 daggers. With 20 weapon slots, 21 are made and the 21st
		// lands in lostItem.
		for (int i = 0; i <= GM.invenSlot[2]; i++) IM.MakeItem(Item("Dagger"), true);
		Assert.Equal(Item("Dagger"), IM.lostItem[0].data);
		Open("Market", "LostAndFound");
		TestGame.Click("Lost0");
		Assert.Equal("No room for more weapons.", Error);
		Assert.Single(IM.lostItem);

		// Throwing one weapon away frees a slot, so the lost dagger comes back and the weapons
		// fill back up to invenSlot[2].
		UIManager.Instance.itemSell.OpenItemSellWindow(IM.weaponItem[0]);
		TestGame.Click("ItemSell/throwAwayButton");
		TestGame.Click("Lost0");
		Assert.Empty(IM.lostItem);
		Assert.Equal(GM.invenSlot[2], Owned("Dagger"));
	}

	[Fact]
	public void BlessingGivesAPartyHeroABuffForGold()
	{
		ArriveInTown(1000);
		Open("Church");
		Hold("BlessButton");
		GameHost.Wait(1f);
		Assert.Equal(1000 - TM.bless.cost, GM.ownGold);
		Assert.Equal(0, GM.blessCount);
		// One blessing puts exactly one buff on the whole entry, not one buff per hero.
		Assert.Single(GM.entryHero.SelectMany(h => h.stats.buffs));
		Assert.Null(GameHost.Find("BlessButton"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void UpgradingTheSmithyPaysItsCostAndWidensItsWares()
	{
		ArriveInTown(1000);
		Open("Smithy");
		for (int i = 0; i < 2; i++) TestGame.Click("ShopSlot1/itemIcon");
		TestGame.Click("Smithy_Upgrade");
		Hold("UpgradeButton");
		Assert.Equal(2, GM.level.smithy);
		// Two IronOre cost 40 and the upgrade costs 500, and the upgrade takes both ores.
		Assert.Equal(1000 - 40 - 500, GM.ownGold);
		Assert.Equal(0, Owned("IronOre"));
		Assert.Contains(IM.smithyShopItems, x => x.item == Item("Tunic"));
		Assert.Contains(Item("TowerShield"), IM.smithyCraftItems);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnUpgradeIsRefusedWithoutItsMaterialsOrBelowAriasLevel()
	{
		ArriveInTown(5000);
		Open("Smithy", "Upgrade");
		Hold("UpgradeButton");
		Assert.Equal("Not enough materials.", Error);
		Assert.Equal(1, GM.level.smithy);

		// With the level set to 2, the next attempt is refused for Aria's level, and neither the
		// gold nor the level changes.
		GM.level.smithy = 2;
		// Clicking the tab again shows the upgrade for the new level.
		TestGame.Click("Smithy_Upgrade");
		Hold("UpgradeButton");
		Assert.Equal("Aria's level is too low.", Error);
		Assert.Equal(2, GM.level.smithy);
		Assert.Equal(5000, GM.ownGold);
	}

	[Fact]
	public void ATavernGuestTalksAndTheAlbumKeepsAPictureOfEachDialoguePlayed()
	{
		DungeonTests.PlayOpeningToTown();
		Open("Tavern", "Talk");
		Assert.Contains("npcName: Traveler", GameHost.Show());
		TestGame.Click("NPC0");
		GameHost.Wait(1f);
		Assert.Contains("talkLabel: I came over the canyon road. Mind the slimes there.", GameHost.Show());
		// Once the talk ends, the guest list shows again.
		GameHost.Wait(6f);
		Assert.Contains("npcName: Traveler", GameHost.Show());

		TestGame.Click("PartyButton");
		TestGame.Click("Tab_Record");
		TestGame.Click("Sub_Album");
		// The titles are sorted because FindObjectsOfType gives no set order. The opening and the
		// traveler's talk each add one picture.
		Assert.Equal(new[] { "Lost in the Forest", "The Traveler" }, Object.FindObjectsOfType<PictureSlot>().Select(x => x.title.text).OrderBy(x => x));
		TestGame.Click("PictureSlot(Clone)");
		Assert.Contains("bigLabel: Lost in the Forest", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}
}
