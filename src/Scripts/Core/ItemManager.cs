/*
 * Keeps the item catalogue and the party's owned items in one list per type, and runs inventory,
 * shop, crafting-list, equipment, loot and save work on them. Inventory calls go through
 * ReturnItemList and the slot limits in GM.invenSlot. Shop and crafting lists are rebuilt from
 * ShopData by town level and switches. Equipping adds item stats to CharacterStats and swaps the
 * shown meshes. Loot rolls are weighted by rarity into a GainedItem list. SaveAllItems and
 * LoadAllItems write and read the owned and shop lists in one fixed order under matching tags, and
 * a single instance is kept across scenes through Instance.
 */
using System.Collections.Generic;
using UnityEngine;

// Item catalogue, owned items by type, shops, crafting lists, loot tables and equipment of the heroes.
public class ItemManager : MonoBehaviour
{
	/// <summary>
	/// The first ItemManager to wake takes this slot; any later one destroys its own GameObject in
	/// Awake.
	/// </summary>
	private static ItemManager instance = null;

	[Header("<DB>")]
	public List<ItemData> itemDB;
	public ShopData equipShopDB;
	public ShopData itemShopDB;
	public ShopData equipCraftDB;
	public ShopData itemCraftDB;
	public ShopData marketCraftDB;
	public List<ItemData> goldItem;     // small / medium / large pile of GoldCoin
	public List<float> rarityChances;   // by RARITY index

	[Header("<OwnItems>")]
	public List<OwnItem> weaponItem;
	public List<OwnItem> offhandItem;
	public List<OwnItem> clothesItem;
	public List<OwnItem> accessoryItem;
	public List<OwnItem> consumableItem;
	public List<OwnItem> materialItem;
	public List<OwnItem> questItem;
	public List<OwnItem> throwItem; // sold or thrown away, bought back at the shop
	public List<OwnItem> lostItem;  // no room in the inventory, kept at Lost and Found

	[Header("<Slots>")]
	public List<ItemSlot> itemSlots;
	public List<ItemSlot> equipmentSlot;

	[Header("<Shop/Craft>")]
	public List<ShopItem> smithyShopItems;
	public List<ShopItem> alchemyShopItems;
	public List<ShopItem> marketShopItems;
	public List<ItemData> smithyCraftItems;
	public List<ItemData> alchemyCraftItems;
	public List<ItemData> marketCraftItems;

	public static ItemManager Instance
	{
		get
		{
			return instance;
		}
	}

	GameManager GM { get { return GameManager.Instance; } }
	UIManager UM { get { return UIManager.Instance; } }

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);
	}

	#region Inventory
	/// <summary>
	/// MATERIAL and any type not listed here fall to materialItem. throwItem and lostItem are never
	/// returned, so items in them take no inventory slot.
	/// </summary>
	public List<OwnItem> ReturnItemList(ITEMTYPE type)
	{
		switch (type)
		{
			case ITEMTYPE.WEAPON:
				return weaponItem;
			case ITEMTYPE.OFFHAND:
				return offhandItem;
			case ITEMTYPE.CLOTHES:
				return clothesItem;
			case ITEMTYPE.ACCESSORY:
				return accessoryItem;
			case ITEMTYPE.CONSUMABLE:
				return consumableItem;
			case ITEMTYPE.QUEST:
				return questItem;
			default:
				return materialItem;
		}
	}

	// GM.invenSlot : inven / exchange / equipment / quest
	int ReturnMaxSlot(ITEMTYPE type)
	{
		// Consumables count against invenSlot[0], the four equipment types against invenSlot[2],
		// quest items against invenSlot[3], and every other type against invenSlot[1].
		switch (type)
		{
			case ITEMTYPE.CONSUMABLE:
				return GM.invenSlot[0];
			case ITEMTYPE.WEAPON:
			case ITEMTYPE.OFFHAND:
			case ITEMTYPE.CLOTHES:
			case ITEMTYPE.ACCESSORY:
				return GM.invenSlot[2];
			case ITEMTYPE.QUEST:
				return GM.invenSlot[3];
			default:
				return GM.invenSlot[1];
		}
	}

	// Equipped items stay in their list but take no inventory slot
	int CountInventorySlot(ITEMTYPE type)
	{
		// This counts entries, not quantities: a stack of five potions takes one slot.
		return ReturnItemList(type).FindAll(x => x.equipedCha == null).Count;
	}

	/// <summary>
	/// An item first goes onto the first stack of the same data below itemMaxStack, with no slot
	/// check; a free slot is needed only for a new stack. For example, with a max stack of 3 and
	/// one stack already holding 3, a new entry is needed. When the slots are full, the item goes
	/// to lostItem only if isSendToLost is set, and the call returns false either way. The name is
	/// recorded in GM.foundItems as false the first time it is seen, even when the item is not
	/// kept.
	/// </summary>
	public bool MakeItem(ItemData data, bool isSendToLost = false)
	{
		List<OwnItem> list = ReturnItemList(data.itemType);
		OwnItem stack = list.Find(x => x.data == data && x.quantity < data.itemMaxStack);

		if (!GM.foundItems.ContainsKey(data.itemName))
		{
			GM.foundItems.Add(data.itemName, false);
		}

		if (stack != null)
		{
			stack.quantity++;
			return true;
		}

		if (CountInventorySlot(data.itemType) >= ReturnMaxSlot(data.itemType))
		{
			if (isSendToLost)
			{
				AddToItemList(lostItem, data, 1);
			}
			return false;
		}

		OwnItem item = new OwnItem();
		item.data = data;
		item.quantity = 1;
		item.gainedTime = GM.playedTime;
		item.isNew = true;
		list.Add(item);
		RenewInventoryTab();
		return true;
	}

	/// <summary>
	/// Merges into the first entry with the same data and ignores itemMaxStack, so throwItem and
	/// lostItem entries can grow past a normal stack.
	/// </summary>
	void AddToItemList(List<OwnItem> list, ItemData data, int quantity)
	{
		OwnItem item = list.Find(x => x.data == data);
		if (item == null)
		{
			item = new OwnItem();
			item.data = data;
			list.Add(item);
		}
		item.quantity += quantity;
	}

	/// <summary>
	/// Unequips first, so a hero never keeps a reference to an item that is no longer in a list.
	/// </summary>
	public void RemoveItem(OwnItem item)
	{
		if (item.equipedCha != null)
		{
			item.Unequip(item.equipedCha);
		}
		ReturnItemList(item.data.itemType).Remove(item);
		RenewInventoryTab();
	}

	/// <summary>
	/// Sums the quantities over every stack of the data's type list. A null data gives 0, and
	/// exceptEquipped leaves out stacks a hero wears.
	/// </summary>
	public int CheckInventoryItem(ItemData data, bool exceptEquipped = false)
	{
		int count = 0;
		if (data == null)
		{
			return count;
		}

		foreach (OwnItem item in ReturnItemList(data.itemType))
		{
			if (item.data == data && (!exceptEquipped || item.equipedCha == null))
			{
				count += item.quantity;
			}
		}
		return count;
	}

	/// <summary>
	/// Walks the list from the end, so removing an emptied stack does not shift the entries still
	/// to be visited. Equipped stacks are skipped. For example, with stacks of 3 and then 2 and an
	/// amount of 4, the last stack gives 2 and is removed, and the first gives 2 and keeps 1. If
	/// the party owns too few, everything it has is spent.
	/// </summary>
	public void SpendMatchedItem(ItemData data, int amount)
	{
		List<OwnItem> list = ReturnItemList(data.itemType);
		for (int i = list.Count - 1; i >= 0 && amount > 0; i--)
		{
			if (list[i].data == data && list[i].equipedCha == null)
			{
				int spend = Mathf.Min(amount, list[i].quantity);
				list[i].quantity -= spend;
				amount -= spend;
				if (list[i].quantity <= 0)
				{
					RemoveItem(list[i]);
				}
			}
		}
	}

	// A material craft may still fit when spending its materials empties a slot
	public bool CheckMaterialSlotisSecureAfterSpend(ItemData data)
	{
		// For example, a recipe needing 3 of a material the party owns exactly 3 of returns true,
		// because that stack will disappear.
		return data.materials.Exists(x => x.item.itemType == ITEMTYPE.MATERIAL && CheckInventoryItem(x.item) <= x.amount);
	}

	void RenewInventoryTab()
	{
		// Only an open inventory window is redrawn, on the tab that is already shown.
		if (UM.inventory.window.activeSelf)
		{
			UM.ActivateInventoryTab(UM.inventory.openedTab);
		}
	}

	public void SetNavigationAvailableItemSlot(ItemSlot slot)
	{
		// Walks back from the given slot to the nearest slot holding an item. If none is found,
		// navigation is left as it is.
		for (int i = itemSlots.IndexOf(slot); i >= 0; i--)
		{
			if (itemSlots[i].item.data != null)
			{
				UM.SetNavigation(itemSlots[i].icon.gameObject);
				return;
			}
		}
	}
	#endregion

	#region Shop
	/// <summary>
	/// Stock is counted down only when maxStock is above zero; a maxStock of 0 leaves stock
	/// unchanged on every purchase. The slot is redrawn after each successful purchase.
	/// </summary>
	public void BuyItem(ShopItemSlot slot)
	{
		if (PayAndMakeItem(slot.shopItem.item, slot.transform))
		{
			if (slot.shopItem.maxStock > 0)
			{
				slot.shopItem.stock--;
			}
			slot.Initialize(slot.shopItem);
		}
	}

	/// <summary>
	/// Buys back one unit of a sold or discarded entry and drops the entry from throwItem once it
	/// reaches zero.
	/// </summary>
	public void BuyItem(OwnItem item, Transform trans)
	{
		if (PayAndMakeItem(item.data, trans))
		{
			item.quantity--;
			if (item.quantity <= 0)
			{
				throwItem.Remove(item);
			}
		}
	}

	/// <summary>
	/// The item is made before any gold is taken, so a full inventory costs nothing and shows the
	/// full-slot message instead.
	/// </summary>
	bool PayAndMakeItem(ItemData data, Transform trans)
	{
		if (!MakeItem(data))
		{
			UM.ShowSlotisFulled(data);
			return false;
		}
		GM.AdjustOwnGold(-data.itemCost);
		UM.PopupNumber("-" + data.itemCost + " " + Localization.Get("Gold"), trans, TEXTCOLOR.YELLOW);
		return true;
	}

	// Sells (in town) or throws away UM.itemSell.quantity of the item; both can be bought back
	public void SellItem(OwnItem item, bool isSell)
	{
		// The quantity comes from the sell window, not from a parameter. Selling pays half the
		// cost times that quantity, truncated: cost 15 and quantity 3 give 22 gold. Discarded
		// items pay nothing but still go to throwItem, so both can be bought back.
		int quantity = UM.itemSell.quantity;
		if (isSell)
		{
			GM.AdjustOwnGold((int)(item.data.itemCost * quantity * 0.5f));
		}
		AddToItemList(throwItem, item.data, quantity);

		item.quantity -= quantity;
		if (item.quantity <= 0)
		{
			RemoveItem(item);
		}
	}

	// ShopData.list is by level: a shop of level n sells the items of list 0..n
	public void RegistShopDBToList(int level, ShopData db, List<ShopItem> list)
	{
		// Levels past the end of db.list are ignored, and a level whose switch key is set but not
		// met is skipped as a whole. For example, level 1 takes lists 0 and 1. Each entry is a new
		// ShopItem with full stock, and items are appended, so the caller must clear the list
		// first when rebuilding.
		for (int i = 0; i <= level && i < db.list.Count; i++)
		{
			Switches sw = db.list[i].switches;
			if (!string.IsNullOrEmpty(sw.key) && !GM.CheckSwitchConditions(sw.key, sw.isDone))
			{
				continue;
			}

			foreach (ShopItem origin in db.list[i].list)
			{
				ShopItem shopItem = new ShopItem();
				shopItem.item = origin.item;
				shopItem.maxStock = origin.maxStock;
				shopItem.stock = origin.maxStock;
				list.Add(shopItem);
			}
		}
	}

	public void RegisterCraftItemsByLevel()
	{
		// Each crafting list follows its building's level in GM.level, using the same level and
		// switch rules as the shops.
		RegistCraftDBToList(GM.level.smithy, equipCraftDB, smithyCraftItems);
		RegistCraftDBToList(GM.level.alchemyLab, itemCraftDB, alchemyCraftItems);
		RegistCraftDBToList(GM.level.market, marketCraftDB, marketCraftItems);
	}

	void RegistCraftDBToList(int level, ShopData db, List<ItemData> list)
	{
		// Goes through a temporary shop list so the level and switch rules are shared with the
		// shops. Only the ItemData is kept, and the target list is cleared first, so calling this
		// again does not add duplicates.
		List<ShopItem> shopItems = new List<ShopItem>();
		RegistShopDBToList(level, db, shopItems);
		list.Clear();
		list.AddRange(shopItems.ConvertAll(x => x.item));
	}

	public void RenewShopItem(List<ShopItemSlot> slots, List<ShopItem> items)
	{
		// Slots past the end of items are hidden, so a shop shows at most as many items as it has
		// slots.
		for (int i = 0; i < slots.Count; i++)
		{
			if (i < items.Count)
			{
				slots[i].Initialize(items[i]);
			}
			else
			{
				slots[i].gameObject.SetActive(false);
			}
		}
	}
	#endregion

	#region Equipment
	public void SetActiveEquipSlotItem()
	{
		CharacterStats stats = UM.selectedHero.stats;
		foreach (ItemSlot slot in equipmentSlot)
		{
			// Every slot is reset first, so a slot whose equippedItem entry has no data ends up
			// empty. Slots are matched to equippedItem by slotIndex.
			slot.Reset();
			if (stats.equippedItem[slot.slotIndex].data != null)
			{
				slot.SetItem(stats.equippedItem[slot.slotIndex]);
			}
		}
	}

	// false : no room in the inventory, the item goes to Lost and Found
	public bool ReturnToInventory(OwnItem item)
	{
		// After unequipping, the item counts toward its own slot total. With a limit of 10, a
		// count of 10 means it fits, and a count of 11 moves it whole into lostItem.
		item.Unequip(item.equipedCha);
		if (CountInventorySlot(item.data.itemType) <= ReturnMaxSlot(item.data.itemType))
		{
			RenewInventoryTab();
			return true;
		}

		ReturnItemList(item.data.itemType).Remove(item);
		AddToItemList(lostItem, item.data, item.quantity);
		return false;
	}

	public void TakeOffEquipment(HeroControl hero)
	{
		// Each equipped item is returned one at a time, so the later ones are the first to land in
		// Lost and Found when the inventory fills up.
		for (int i = 0; i < hero.stats.equippedItem.Length; i++)
		{
			if (hero.stats.equippedItem[i].data != null)
			{
				ReturnToInventory(hero.stats.equippedItem[i]);
			}
		}

		if (hero.previewCharacter != null)
		{
			ChangeItemMesh(hero.stats, hero.previewCharacter.GetComponent<CharacterStats>());
		}
	}

	// Fills each empty slot of the selected hero with the most valuable usable item
	public void AutoEquipItem()
	{
		HeroControl hero = UM.selectedHero;
		for (int i = 0; i < hero.stats.equippedItem.Length; i++)
		{
			// Skips slots that are already filled and slots whose type is NONE. Candidates must be
			// unequipped, usable and allowed as accessories, and the one with the highest itemCost
			// is equipped.
			ITEMTYPE slotType = hero.stats.statsDB.eq_slotTypes[i];
			if (hero.stats.equippedItem[i].data != null || slotType == ITEMTYPE.NONE)
			{
				continue;
			}

			List<OwnItem> usable = ReturnItemList(slotType).FindAll(x => x.equipedCha == null && hero.stats.JudgeUsable(x.data) && hero.stats.CheckCanEquipAccessory(x.data, false));
			if (usable.Count > 0)
			{
				usable.Sort((a, b) => b.data.itemCost.CompareTo(a.data.itemCost));
				usable[0].Equip(hero.stats, i);
			}
		}

		SetActiveEquipSlotItem();
		if (hero.previewCharacter != null)
		{
			ChangeItemMesh(hero.stats, hero.previewCharacter.GetComponent<CharacterStats>());
		}
	}

	// Called after ApplyCharacterDB: adds the parameters and passives of the equipped items
	public void CalculateEquippedStat(CharacterStats stats)
	{
		// Adds onto the stats' current values, so it must follow a fresh ApplyCharacterDB; calling
		// it twice counts the equipment twice.
		foreach (OwnItem item in stats.equippedItem)
		{
			if (item.data == null)
			{
				continue;
			}

			ItemData.EquipmentParameter eq = item.data.equipment;
			stats.maxActionPoint += eq.actionPoint;
			stats.maxHP += eq.HP;
			stats.maxMP += eq.MP;
			stats.maxArmor += eq.Armor;
			stats.status.Add(eq.status);
			stats.adjust.Add(eq.adjust);
			stats.resist.Add(eq.resist);

			if (item.data.itemPassive != null)
			{
				item.data.itemPassive.AddPassive(stats);
			}
		}
	}

	// EQUIPMENT members share their names with the item types and kinds (WEAPONTYPE, OFFHANDTYPE, ...)
	public bool CheckEquipmentPassive(CharacterStats cha, EQUIPMENT equipItem, bool equipped)
	{
		string kind = equipItem.ToString();
		bool has = System.Array.Exists(cha.equippedItem, x => x.data != null &&
			(x.data.itemType.ToString() == kind || x.data.weaponType.ToString() == kind || x.data.offhandType.ToString() == kind ||
			x.data.clothesType.ToString() == kind || x.data.accessoryType.ToString() == kind));
		// Returns true when worn matches equipped. With equipped false, it is true only when no
		// worn item has that kind.
		return has == equipped;
	}

	public void ChangeItemMesh(CharacterStats stats, CharacterStats meshCha)
	{
		// The first weapon found is the main hand. Any later weapon or offhand goes to offhand,
		// and the last one found wins. The main-hand weapon sets both the main-hand and bow
		// meshes, and the offhand goes to the shield mesh only when it is a shield.
		ItemData weapon = null, offhand = null;
		foreach (OwnItem item in stats.equippedItem)
		{
			if (item.data == null)
			{
				continue;
			}

			if (item.data.itemType == ITEMTYPE.WEAPON && weapon == null)
			{
				weapon = item.data;
			}
			else if (item.data.itemType == ITEMTYPE.WEAPON || item.data.itemType == ITEMTYPE.OFFHAND)
			{
				offhand = item.data;
			}
		}

		bool isShield = offhand != null && offhand.offhandType == OFFHANDTYPE.SHIELD;
		SetMesh(meshCha.ChaAni.mainhandMesh, weapon);
		SetMesh(meshCha.ChaAni.bowMesh, weapon);
		SetMesh(meshCha.ChaAni.offhandMesh, isShield ? null : offhand);
		SetMesh(meshCha.ChaAni.shieldMesh, isShield ? offhand : null);

		if (stats.job == JOB.WARRIOR)
		{
			ChangeWarriorAniController(stats, meshCha);
		}
	}

	void SetMesh(Anima2D.SpriteMeshInstance mesh, ItemData data)
	{
		// A character without a given mesh simply skips it.
		if (mesh != null)
		{
			mesh.spriteMesh = data == null ? null : data.meshData;
		}
	}

	// Warrior : animators[0] with a shield, animators[1] without
	public void ChangeWarriorAniController(CharacterStats stats, CharacterStats meshCha)
	{
		// With no separate mesh character, the hero's own animator is switched. A character with
		// fewer than two animators is left as it is.
		if (meshCha == null)
		{
			meshCha = stats;
		}
		if (meshCha.ChaAni == null || meshCha.ChaAni.animators.Length < 2)
		{
			return;
		}

		bool hasShield = System.Array.Exists(stats.equippedItem, x => x.data != null && x.data.itemType == ITEMTYPE.OFFHAND && x.data.offhandType == OFFHANDTYPE.SHIELD);
		int index = hasShield ? 0 : 1;
		// The animator is changed only when it differs, so calling this again with the same gear
		// does nothing.
		if (meshCha.ChaAni.animator.runtimeAnimatorController != meshCha.ChaAni.animators[index])
		{
			meshCha.ChaAni.ChangeAnimator(index);
		}
	}
	#endregion

	#region Loot
	public void SetLootTable(int minGold, int maxGold, int level, RACE race, int weaponAmount, float weaponChance, RARITY weaponRarity,
		int itemAmount, float itemChance, RARITY itemRarity, List<GainedItem> gainedItems, bool isShop = false, bool isFixedRarity = false, List<ItemData> exceptList = null)
	{
		// Gold drops only outside shops and when maxGold is above 0, with both bounds included.
		// The pile shown is goldItem[2] from 5000, goldItem[1] above 1000, and goldItem[0]
		// otherwise: 1000 gives the small pile and 1001 the medium one.
		if (!isShop && maxGold > 0)
		{
			GainedItem gold = new GainedItem();
			gold.quantity = Random.Range(minGold, maxGold + 1);
			gold.item = goldItem[gold.quantity >= 5000 ? 2 : gold.quantity > 1000 ? 1 : 0];
			gainedItems.Add(gold);
		}

		// Equipment is rolled first, then the other items, into the same gainedItems list.
		SetDropItem(true, race, level, weaponRarity, weaponAmount, weaponChance, gainedItems, isFixedRarity, exceptList);
		SetDropItem(false, race, level, itemRarity, itemAmount, itemChance, gainedItems, isFixedRarity, exceptList);
	}

	// amount rolls of chance each; the item is drawn as ItemData.ShowAbsoluteDropChance weighs it
	public void SetDropItem(bool isEquipment, RACE race, int level, RARITY rarity, int amount, float chance, List<GainedItem> gainedItems,
		bool isFixedRarity = false, List<ItemData> exceptList = null)
	{
		// A candidate needs a positive drop chance, the right equipment group, a rarity that
		// either matches exactly or is at least the given one, the level inside its drop range, a
		// matching race, and no place in exceptList. The region filter applies only while a quest
		// is playing and the item lists any regions.
		List<ItemData> pool = itemDB.FindAll(x => x.drop.chance > 0 && x.itemType != ITEMTYPE.QUEST && CheckEquipmentType(x.itemType) == isEquipment &&
			(isFixedRarity ? x.itemRarity == rarity : x.itemRarity >= rarity) && level >= x.drop.minLevel && level <= x.drop.maxLevel &&
			CheckDropRace(x.drop, race) && (exceptList == null || !exceptList.Contains(x)) &&
			(x.drop.region.Count == 0 || GM.playingQuest == null || x.drop.region.Contains(GM.playingQuest.region)));

		// Each weight is the item's chance times rarityChances for its rarity, divided by the
		// summed chances of that rarity in the pool, so each rarity present takes exactly its
		// rarityChances share. For example, two commons with chances 1 and 3 and a common share of
		// 0.6 get weights 0.15 and 0.45.
		float[] rarityTotal = new float[rarityChances.Count];
		foreach (ItemData data in pool)
		{
			rarityTotal[data.itemRarity.GetHashCode()] += data.drop.chance;
		}

		float total = 0;
		List<float> weights = pool.ConvertAll(x => x.drop.chance * rarityChances[x.itemRarity.GetHashCode()] / rarityTotal[x.itemRarity.GetHashCode()]);
		foreach (float weight in weights)
		{
			total += weight;
		}

		for (int n = 0; n < amount; n++)
		{
			// Each of the amount rolls succeeds when a random value in 0 to 1 is not above chance;
			// a chance of 1 always succeeds and an empty pool never does.
			if (pool.Count == 0 || Random.Range(0f, 1f) > chance)
			{
				continue;
			}

			float pick = Random.Range(0f, total);
			int i = 0;
			// Subtracts weights until the pick falls inside one. The bound stops at the last item,
			// so float rounding never runs past the pool. The quantity is 1 to drop.max,
			// inclusive, with at least 1.
			for (; i < pool.Count - 1 && pick > weights[i]; i++)
			{
				pick -= weights[i];
			}
			AddItemToGainedItem(pool[i], Random.Range(1, Mathf.Max(pool[i].drop.max, 1) + 1), gainedItems);
		}
	}

	bool CheckEquipmentType(ITEMTYPE type)
	{
		return type == ITEMTYPE.WEAPON || type == ITEMTYPE.OFFHAND || type == ITEMTYPE.CLOTHES || type == ITEMTYPE.ACCESSORY;
	}

	bool CheckDropRace(ItemData.Drop drop, RACE race)
	{
		// HUMAN reads the humanoid flag, and UNDEAD, CRYPTID and LODE read their own flags. Every
		// other shown race, including TREASURE, ELEMENTAL, SUMMON and NONE, falls to
		// drop.treasure.
		switch (race.ToString())
		{
			case "HUMAN":
				return drop.humanoid;
			case "BEAST":
				return drop.beast;
			case "UNDEAD":
				return drop.undead;
			case "CRYPTID":
				return drop.cryptid;
			case "DRAGON":
				return drop.dragon;
			case "DEMON":
				return drop.demon;
			case "LODE":
				return drop.lode;
			default:
				return drop.treasure;
		}
	}

	public void AddItemToGainedItem(ItemData data, int quantity, List<GainedItem> gainedItems)
	{
		// Rolls of the same item merge into one GainedItem with the quantities added together.
		GainedItem gained = gainedItems.Find(x => x.item == data);
		if (gained == null)
		{
			gained = new GainedItem();
			gained.item = data;
			gainedItems.Add(gained);
		}
		gained.quantity += quantity;
	}
	#endregion

	#region Save
	List<OwnItem>[] SavedItemLists
	{
		// The array index becomes the save tag "itemList_" + i, so reordering these lists makes
		// old saves load into the wrong lists.
		get { return new List<OwnItem>[] { weaponItem, offhandItem, clothesItem, accessoryItem, consumableItem, materialItem, questItem, throwItem, lostItem }; }
	}

	// Lists keep their order: heroes save their equipment as an index in ReturnItemList
	public void SaveAllItems(string fileName, bool isBattle, ES2Writer writer)
	{
		List<OwnItem>[] lists = SavedItemLists;
		// Each list is saved as four parallel lists of names, quantities, lock flags and gain
		// times, which LoadAllItems reads back by position.
		for (int i = 0; i < lists.Length; i++)
		{
			string tag = "itemList_" + i;
			writer.Write(lists[i].ConvertAll(x => x.data.itemName), tag + "_names");
			writer.Write(lists[i].ConvertAll(x => x.quantity), tag + "_quantity");
			writer.Write(lists[i].ConvertAll(x => x.isLocked), tag + "_locked");
			writer.Write(lists[i].ConvertAll(x => x.gainedTime), tag + "_gainedTime");
		}

		WriteShopList(writer, smithyShopItems, "smithyShop");
		WriteShopList(writer, alchemyShopItems, "alchemyShop");
		WriteShopList(writer, marketShopItems, "marketShop");
	}

	void WriteShopList(ES2Writer writer, List<ShopItem> list, string tag)
	{
		writer.Write(list.ConvertAll(x => x.item.itemName), tag + "_names");
		writer.Write(list.ConvertAll(x => x.maxStock), tag + "_maxStock");
		writer.Write(list.ConvertAll(x => x.stock), tag + "_stock");
	}

	public void LoadAllItems(string fileName)
	{
		using (ES2Reader reader = ES2Reader.Create(fileName))
		{
			List<OwnItem>[] lists = SavedItemLists;
			for (int i = 0; i < lists.Length; i++)
			{
				string tag = "itemList_" + i;
				List<string> names = reader.ReadList<string>(tag + "_names");
				List<int> quantities = reader.ReadList<int>(tag + "_quantity");
				List<bool> locks = reader.ReadList<bool>(tag + "_locked");
				List<float> times = reader.ReadList<float>(tag + "_gainedTime");

				// Each list is cleared before filling. Entries whose name is no longer in itemDB
				// are dropped, while their other values are still read, so the positions stay
				// aligned.
				lists[i].Clear();
				for (int j = 0; j < names.Count; j++)
				{
					OwnItem item = new OwnItem();
					item.data = itemDB.Find(x => x.itemName == names[j]);
					item.quantity = quantities[j];
					item.isLocked = locks[j];
					item.gainedTime = times[j];
					if (item.data != null)
					{
						lists[i].Add(item);
					}
				}
			}

			ReadShopList(reader, smithyShopItems, "smithyShop");
			ReadShopList(reader, alchemyShopItems, "alchemyShop");
			ReadShopList(reader, marketShopItems, "marketShop");
		}
	}

	void ReadShopList(ES2Reader reader, List<ShopItem> list, string tag)
	{
		List<string> names = reader.ReadList<string>(tag + "_names");
		List<int> maxStocks = reader.ReadList<int>(tag + "_maxStock");
		List<int> stocks = reader.ReadList<int>(tag + "_stock");

		// Shop lists are rebuilt the same way: cleared, matched by name against itemDB, with
		// unknown names dropped and saved stock kept.
		list.Clear();
		for (int i = 0; i < names.Count; i++)
		{
			ShopItem shopItem = new ShopItem();
			shopItem.item = itemDB.Find(x => x.itemName == names[i]);
			shopItem.maxStock = maxStocks[i];
			shopItem.stock = stocks[i];
			if (shopItem.item != null)
			{
				list.Add(shopItem);
			}
		}
	}
	#endregion
}
