// The town's content: the items of the shops and the crafts with their materials, the shop and craft lists by
// level, the upgrade costs, the blessings and traits of the tavern, and three quests (a main one in the forest that the
// town hall's dialogue gives, a repeatable one in the canyon and one made at random in the ruins) with the switches that
// make them known and open the town menus and the arena, the dialogue of a dungeon entered without Tila,
// and a traveller's talk in the tavern.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public static readonly string[] TownMenus = { "TownHall", "Tavern", "Smithy", "AlchemyLab", "Church", "Market" };
	public static List<ShopData> UpgradeCosts;
	public static List<BuffDebuff> Blessings;
	public static QuestData MainQuest, RepeatQuest, RuinQuest;

	static partial void FillTown(GameManager gm, ItemManager im)
	{
		foreach (string pile in new[] { "GoldCoin_S", "GoldCoin_M", "GoldCoin_L" }) im.goldItem.Add(TownItem(pile, ITEMTYPE.NONE, RARITY.NORMAL, 1, 9999, i => i.itemName = "GoldCoin"));
		im.rarityChances.AddRange(new[] { 1f, 0.5f, 0.25f, 0.1f, 0.05f, 0.01f });

		ItemData ironOre = TownItem("IronOre", ITEMTYPE.MATERIAL, RARITY.NORMAL, 20, 99);
		ItemData herb = TownItem("Herb", ITEMTYPE.MATERIAL, RARITY.NORMAL, 10, 99);
		ItemData dagger = TownItem("Dagger", ITEMTYPE.WEAPON, RARITY.NORMAL, 100, 1, i => { i.weaponType = WEAPONTYPE.DAGGER; i.equipment.status.damage = 2; });
		ItemData buckler = TownItem("Buckler", ITEMTYPE.OFFHAND, RARITY.NORMAL, 80, 1, i => { i.offhandType = OFFHANDTYPE.SHIELD; i.equipment.Armor = 2; });
		ItemData tunic = TownItem("Tunic", ITEMTYPE.CLOTHES, RARITY.NORMAL, 150, 1, i => i.equipment.HP = 10);
		ItemData potion = TownItem("Potion", ITEMTYPE.CONSUMABLE, RARITY.NORMAL, 30, 5, i => i.itemSkill = Skill("Potion_Heal", TARGETRANGE.FRIENDLY, ATTACKTYPE.HEAL,
			s => { s.absoluteHP = 20; s.element = ELEMENT.HEAL; s.isDungeonSkill = true; s.aniTrigger = "Cast"; }));
		ItemData steelDagger = TownItem("SteelDagger", ITEMTYPE.WEAPON, RARITY.FINE, 300, 1, i => { i.weaponType = WEAPONTYPE.DAGGER; i.equipment.status.damage = 4; }, TownNeed(ironOre, 3));
		ItemData towerShield = TownItem("TowerShield", ITEMTYPE.OFFHAND, RARITY.FINE, 260, 1, i => { i.offhandType = OFFHANDTYPE.SHIELD; i.equipment.Armor = 4; }, TownNeed(ironOre, 2), TownNeed(buckler, 1));
		ItemData hiPotion = TownItem("HiPotion", ITEMTYPE.CONSUMABLE, RARITY.FINE, 80, 5, null, TownNeed(herb, 2), TownNeed(potion, 1));
		ItemData bandage = TownItem("Bandage", ITEMTYPE.CONSUMABLE, RARITY.NORMAL, 20, 5, null, TownNeed(herb, 1));
		im.itemDB.AddRange(new[] { ironOre, herb, dagger, buckler, tunic, potion, steelDagger, towerShield, hiPotion, bandage });

		// list n: what a shop (or craft) of level n adds
		im.equipShopDB = TownShop("EquipShop", new[] { TownStock(dagger, 0), TownStock(ironOre, 5) }, new[] { TownStock(buckler, 0) }, new[] { TownStock(tunic, 2) });
		im.itemShopDB = TownShop("ItemShop", new[] { TownStock(potion, 0), TownStock(herb, 10) }, new ShopItem[0]);
		im.equipCraftDB = TownShop("EquipCraft", new ShopItem[0], new[] { TownStock(steelDagger, 0) }, new[] { TownStock(towerShield, 0) });
		im.itemCraftDB = TownShop("ItemCraft", new ShopItem[0], new[] { TownStock(hiPotion, 0) });
		im.marketCraftDB = TownShop("MarketCraft", new ShopItem[0], new[] { TownStock(bandage, 0) });

		// TownHall, Tavern, Smithy, AlchemyLab, Church, Market: list n is the cost from level n, gold first
		UpgradeCosts = new List<ShopData>();
		foreach (string menu in TownMenus)
			UpgradeCosts.Add(TownShop("Upgrade_" + menu, new ShopItem[0], new[] { TownStock(im.goldItem[0], 500), TownStock(ironOre, 2) }, new[] { TownStock(im.goldItem[0], 1000), TownStock(ironOre, 4) }));

		Blessings = new List<BuffDebuff> { TownBlessing("Bless_Strength", b => b.status.damage = 2),
			TownBlessing("Bless_Protection", b => b.addtionalArmor = 2), TownBlessing("Bless_Swiftness", b => b.status.speed = 2) };
		gm.passiveDB.Add(Build.Data<PassiveData>("Trait_Sturdy", p => { p.passiveType = PASSIVETYPE.HUNTER; p.traitType = TRAITTYPE.GROWTH; p.adjHPper = 0.1f; }));
		gm.passiveDB.Add(Build.Data<PassiveData>("Trait_Keen", p => { p.passiveType = PASSIVETYPE.HUNTER; p.traitType = TRAITTYPE.GROWTH; p.status.critical = 0.05f; }));

		// the main quest's: entrance (its north blocked), three rooms east to the exit (a treasure box in the second), a battle
		// south of the first; the canyon's: a battle east of the entrance, a treasure box to the west (the dungeon's Map)
		MainQuest = Quest("Quest_Main_SearchTotem", QUESTTYPE.MAIN, QUESTGOAL.ESCAPE, REGION.FOREST, 1, Map("Map_ForestPath",
			new[] { (0, 0, DUNGEONEVENT.ENTERANCE), (1, 0, DUNGEONEVENT.NONE), (2, 0, DUNGEONEVENT.TREASURE), (3, 0, DUNGEONEVENT.EXIT), (1, -1, DUNGEONEVENT.BATTLE), (0, 1, DUNGEONEVENT.NONE) },
			new[] { (0, 1, false), (1, 2, false), (2, 3, false), (1, 4, false), (0, 5, true) }));
		MainQuest.mapData.rooms[2].IS_key = "TreasureBox";
		MainQuest.goalKey = "Quest_Main_SearchTotem_Goal";
		RepeatQuest = Quest("Quest_Repeat_CanyonHunt", QUESTTYPE.REPEAT, QUESTGOAL.HUNT, REGION.CANYON, 2,
			Map("Map_CanyonHunt", new[] { (0, 0, DUNGEONEVENT.ENTERANCE), (1, 0, DUNGEONEVENT.BATTLE), (-1, 0, DUNGEONEVENT.TREASURE) }, new[] { (0, 1, false), (0, 2, false) }));
		RepeatQuest.mapData.rooms[2].IS_key = "TreasureBox";
		// a repeatable quest in the ruins, its rooms made at random: how many of each room event
		RuinQuest = Build.Data<QuestData>("Quest_Repeat_RUIN_CARTOGRAPH", q =>
		{
			q.type = QUESTTYPE.REPEAT;
			q.goal = QUESTGOAL.CARTOGRAPH;
			q.region = REGION.RUIN;
			q.level = 2;
			q.mapSize = 10;
			q.encounter = q.treasure = q.rest = q.merchant = 1;
			q.misc = 3;
		});
		gm.questDB.AddRange(new[] { MainQuest, RepeatQuest, RuinQuest });
		Dialog(gm, "Dialog_Dungeon_MainQuestWithoutTila");
		Dialog(gm, "Dialog_NPC_Tavern_Traveler");

		// the town hall's dialogue gives the main quest and opens the arena
		DialogData townHall = Dialog(gm, "Dialog_TownHall_SearchTotem");
		townHall.endEvents.Add(new Talk { dialogEvent = DialogEvent.StartQuest, text = MainQuest.name });
		townHall.endSwitches.Add(new Switches { key = "Event_ArenaOpen", isDone = true });
		Dialog(gm, "Dialog_Event_RemainedConversation"); // the world map refused while a town menu has a dialogue: the first time,
		Dialog(gm, "Dialog_Event_RemainedConversation2"); // then each time after

		// the opening dialogue makes the repeatable quests known (the first return registers them); once the opening
		// quest is done the town menus open
		DialogData opening = gm.dialogDB.Find(x => x.name == "Dialog_Dungeon_Opening");
		foreach (QuestData quest in new[] { RepeatQuest, RuinQuest })
			opening.endSwitches.Add(new Switches { key = quest.name, isDone = true });
		var opened = new GameManager.EventSwitchCheck { needSwitches = new List<Switches> { new Switches { key = "Quest_Main_Opening", isDone = true } }, adjustSwitches = new List<Switches>() };
		foreach (string menu in TownMenus) opened.adjustSwitches.Add(new Switches { key = "TownMenuActivate_" + menu, isDone = true });
		gm.eventSwitches.Add(opened);
	}

	static ItemData TownItem(string name, ITEMTYPE type, RARITY rarity, int cost, int stack = 1, System.Action<ItemData> fill = null, params ItemData.Materials[] materials) =>
		Build.Data<ItemData>(name, i =>
		{
			i.itemName = name;
			i.itemIconName = "Icon_" + name;
			i.itemType = type;
			i.itemRarity = rarity;
			i.itemCost = cost;
			i.itemMaxStack = stack;
			i.materials.AddRange(materials);
			fill?.Invoke(i);
		});

	static ItemData.Materials TownNeed(ItemData item, int amount) => new ItemData.Materials { item = item, amount = amount };

	static ShopItem TownStock(ItemData item, int stock) => new ShopItem { item = item, maxStock = stock, stock = stock };

	static ShopData TownShop(string name, params ShopItem[][] levels) => Build.Data<ShopData>(name, s =>
	{
		foreach (ShopItem[] level in levels) s.list.Add(new ShopData.NestedList { list = new List<ShopItem>(level) });
	});

	static BuffDebuff TownBlessing(string name, System.Action<BuffDebuff> fill)
	{
		GameObject g = Build.Prefab(name);
		g.AddComponent<BoxCollider>();
		BuffDebuff buff = g.AddComponent<BuffDebuff>();
		buff.icon = g.AddComponent<UISprite>();
		buff.icon.spriteName = name;
		buff.buffName = name;
		buff.category = CATEGORY.BUFF;
		buff.buffType = BUFFTYPE.INCREASE;
		buff.duration = 3;
		buff.durationReduceType = DURATIONTYPE.BATTLE;
		buff.overlapType = OVERLAPTYPE.UNIQUE;
		fill(buff);
		return buff;
	}

	static QuestData Quest(string name, QUESTTYPE type, QUESTGOAL goal, REGION region, int level, MapData map) => Build.Data<QuestData>(name, q =>
	{
		q.type = type;
		q.goal = goal;
		q.region = region;
		q.level = level;
		q.mapSize = map.rooms.Count;
		q.mapData = map;
	});
}
