// The Town scene: TownManager with its menu buttons, the open menu's sub menus (shop, craft, tavern, church, lost
// and found, upgrade) and their tabs, slots and buttons, the world map with its quest spots and the expedition
// window; and the persistent pieces the town needs: the item sell window and the quest information's expedition
// button.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	// a town menu's sub menus: the sub menu "Menu_Sub" shows the window whose name it contains
	static readonly Dictionary<string, string[]> townSubMenus = new Dictionary<string, string[]>
	{
		{ "TownHall", new[] { "Upgrade" } },
		{ "Tavern", new[] { "HireHero", "ResurrectHero", "Talk", "Upgrade" } },
		{ "Smithy", new[] { "Shop", "Craft", "Upgrade" } },
		{ "AlchemyLab", new[] { "Shop", "Craft", "Upgrade" } },
		{ "Church", new[] { "Bless", "Upgrade" } },
		{ "Market", new[] { "Shop", "Craft", "LostAndFound", "Upgrade" } },
	};
	/// <summary>
	/// Both BuildShop and BuildCraft make one tab for each name here, in this order. BuildShop
	/// picks the item list by name, and any name other than Smithy or AlchemyLab gets
	/// marketShopItems.
	/// </summary>
	static readonly string[] shopMenus = { "Smithy", "AlchemyLab", "Market" };

	/// <summary>
	/// Builds the whole town under one root, wires the TownManager, then builds the menus and
	/// windows. menuObj, townUI and the sub windows are used only after Build.Wire has run on the
	/// manager, and the root is set active only at the end.
	/// </summary>
	static partial void BuildTown()
	{
		ItemManager im = ItemManager.Instance;
		GameObject root = Build.Obj("Town", null, false);
		LightControl light = Build.Make<LightControl>("LightControl", root.transform);
		// One white light colour is added per GameTime value, keyed "Default_Day" and
		// "Default_Night".
		foreach (GameTime time in System.Enum.GetValues(typeof(GameTime)))
			light.colors.Add(new LightControl.LightColor { key = "Default_" + time, color = Color.white });
		GameManager.Instance.lightCon = light;

		GameObject go = Build.Obj("TownManager", root.transform);
		TownManager tm = go.AddComponent<TownManager>();
		tm.craft.prefab = CraftingItemPrefab();
		tm.heroShop.heroShopSlotPrefab = Build.Prefab<HeroShopSlot>("HeroShopSlot").gameObject;
		tm.worldMap.questSpotPrefab = Build.Prefab<QuestSpot>("QuestSpot").gameObject;
		Build.Wire(tm, go.transform);
		// One background per GameTime is added in enum order, so TownBGs[0] is Day and TownBGs[1]
		// is Night.
		foreach (GameTime time in System.Enum.GetValues(typeof(GameTime))) tm.TownBGs.Add(Build.Obj("TownBG_" + time, root.transform, false));

		// the town menu: a button a menu, the world map, the party
		tm.menuObj.name = "TownMenu";
		tm.menuObj.transform.SetParent(tm.townUI.transform, false);
		// Each town menu gets a button whose click calls OpenSelectedMenu with the menu's name.
		// menuButtons keeps the order of Content.TownMenus.
		foreach (string menu in Content.TownMenus)
		{
			GameObject button = Build.Obj(menu, tm.menuObj.transform);
			button.AddComponent<BoxCollider>();
			button.AddComponent<UIKeyNavigation>();
			button.AddComponent<TownMenu>();
			MenuBuild.Localize(button.AddComponent<UILabel>(), menu);
			Build.Obj("MenuDialogEventIcon", button.transform, false);
			Build.Button(button, tm, "OpenSelectedMenu", menu);
			tm.menuButtons.Add(button);
		}
		MenuBuild.Btn(tm.townUI.transform, "WorldMapButton", tm, "OpenWorldMap");
		MenuBuild.Btn(tm.townUI.transform, "PartyButton", tm, "NGUI_OpenMainMenu");

		SelectedMenu selected = Build.Make<SelectedMenu>("SelectedMenu", tm.townUI.transform, false);
		tm.selectedMenu = selected;
		MenuBuild.Btn(selected.transform, "BackToTownButton", tm, "CloseSelectedMenu");
		// Each town menu gets a SubMenuButtons named after it, with one tab per sub menu named
		// menu_sub, such as "Smithy_Shop". Every tab first calls ActivateSubMenu with that name,
		// then one extra call chosen below.
		foreach (var pair in townSubMenus)
		{
			SubMenuButtons buttons = Build.Make<SubMenuButtons>(pair.Key, selected.transform, false);
			foreach (string sub in pair.Value)
			{
				string name = pair.Key + "_" + sub;
				TownSubTab tab = Tab(name, buttons.transform);
				Build.Button(tab.gameObject, tm, "ActivateSubMenu", name);
				// HireHero and ResurrectHero fall to the default case and pass the full tab name
				// to SetHeroShop. Upgrade passes only the menu key, such as "Church".
				switch (sub)
				{
					case "Shop": case "Craft": Build.Button(tab.gameObject, tm, "ActivateTabfromSubMenu", name); break;
					case "Upgrade": Build.Button(tab.gameObject, tm, "SetUpgradeGauge", pair.Key); break;
					case "Talk": Build.Button(tab.gameObject, tm, "RenewTavernNPCslot"); break;
					case "Bless": Build.Button(tab.gameObject, tm, "SetBlessButton"); break;
					case "LostAndFound": Build.Button(tab.gameObject, tm, "SetLostAndFoundItems"); break;
					default: Build.Button(tab.gameObject, tm, "SetHeroShop", name); break;
				}
				buttons.buttons.Add(tab);
			}
			selected.subMenuButtons.Add(buttons);
		}

		// The sub windows are built here, before the loop below moves them under SelectedMenu.
		BuildShop(tm, im);
		BuildCraft(tm);
		BuildTavern(tm);
		BuildUpgrade(tm, im);

		// The bless window's hold button calls BlessHero when it finishes. The cost is 100, and
		// the available blessings come from Content.Blessings.
		TownManager.Bless bless = tm.bless;
		bless.button = HoldButton("BlessButton", bless.window.transform);
		bless.button.finishedEvent.Set(tm, "BlessHero");
		bless.cost = 100;
		bless.buffs.AddRange(Content.Blessings);

		MenuBuild.Localize(tm.lostAndFound.label_noItems, "NoLostItems");
		// Six lost-item icons are made, each calling GetItem on itself.
		for (int i = 0; i < 6; i++)
		{
			LostItemIcon icon = Build.Make<LostItemIcon>("Lost" + i, tm.lostAndFound.grid.transform, false);
			Build.Button(icon.gameObject, icon, "GetItem");
			tm.lostAndFound.icons.Add(icon);
		}

		// Talk is a new window holding the NPC grid that BuildTavern has already filled with three
		// NPC slots.
		GameObject talk = Build.Obj("Talk", selected.transform, false);
		tm.npcTalk.grid.transform.SetParent(talk.transform, false);
		// Each window is renamed and moved under SelectedMenu. By the rule above, both
		// "Tavern_HireHero" and "Tavern_ResurrectHero" contain "Hero" and so share the hero shop
		// window.
		foreach (var window in new[] { (tm.shop.window, "Shop"), (tm.craft.window, "Craft"), (tm.heroShop.window, "Hero"), (talk, "Talk"),
			(tm.upgrade.window, "Upgrade"), (bless.window, "Bless"), (tm.lostAndFound.window, "LostAndFound") })
		{
			window.Item1.name = window.Item2;
			window.Item1.transform.SetParent(selected.transform, false);
			selected.subMenu.Add(window.Item1);
		}

		BuildWorldMap(tm);
		// This button belongs to the persistent quest information window. Clearing it first leaves
		// only this TownManager's call when the town is built again.
		UIButton expedition = UIManager.Instance.questInfo.expeditionButton.GetComponent<UIButton>();
		expedition.onClick.Clear();
		Build.Button(expedition.gameObject, tm, "OpenExpeditionParty");
		// The root becomes active only now, after every part is built and wired.
		root.SetActive(true);
	}

	/// <summary>
	/// Makes a shop tab for each shop menu, each refilling the same eight slots from its own
	/// ShopItem list, plus the slots that buy on click.
	/// </summary>
	static void BuildShop(TownManager tm, ItemManager im)
	{
		TownManager.Shop shop = tm.shop;
		shop.tabGrid.transform.SetParent(shop.tabWindow.transform, false);
		foreach (string menu in shopMenus)
		{
			TownSubTab tab = Tab(menu, shop.tabGrid.transform);
			List<ShopItem> items = menu == "Smithy" ? im.smithyShopItems : menu == "AlchemyLab" ? im.alchemyShopItems : im.marketShopItems;
			Build.Button(tab.gameObject, im, "RenewShopItem", shop.slots, items);
			shop.tabs.Add(tab);
		}
		// RenewShopItem hides slots past the item count, so a shop shows at most these eight
		// items.
		for (int i = 0; i < 8; i++)
		{
			ShopItemSlot slot = Build.Make<ShopItemSlot>("ShopSlot" + i, shop.table.transform, false);
			slot.itemIcon = Build.Make<ItemIcon>("itemIcon", slot.transform);
			Build.Button(slot.itemIcon.gameObject, slot, "CallBuyItem");
			shop.slots.Add(slot);
		}
	}

	/// <summary>
	/// Makes the item information panel, four material icons, one tab per shop menu, and one folder
	/// per item kind for the craft lists.
	/// </summary>
	static void BuildCraft(TownManager tm)
	{
		TownManager.Craft craft = tm.craft;
		craft.itemInfo = Build.Make<ItemInformation>("CraftItemInfo", craft.window.transform, false);
		craft.itemInfo.icon = Build.Make<ItemInfoIcon>("icon", craft.itemInfo.transform);
		for (int i = 0; i < 4; i++) craft.materialIcon.Add(Build.Make<MaterialIcon>("Material" + i, craft.materialGrid.transform, false));
		craft.craftButton.onClick.Add(new EventDelegate());
		MenuBuild.Localize(craft.craftButtonLabel, "CraftButton");
		// Every craft tab calls ToggleCatalogs with no argument.
		foreach (string menu in shopMenus)
		{
			TownSubTab tab = Tab(menu, craft.tabGrid.transform);
			Build.Button(tab.gameObject, tm, "ToggleCatalogs");
			craft.tabs.Add(tab);
		}
		// a folder a kind (its name), the consumables' one by type alone
		foreach (var kind in new[] { (ITEMTYPE.WEAPON, "DAGGER"), (ITEMTYPE.OFFHAND, "SHIELD"), (ITEMTYPE.CLOTHES, "Non"), (ITEMTYPE.ACCESSORY, "NONE"), (ITEMTYPE.CONSUMABLE, "CONSUMABLE") })
		{
			// The folder's object is named by the second value and its type set from the first.
			GameObject g = Build.Obj(kind.Item2, craft.table.transform);
			SubMenuFolder folder = g.AddComponent<SubMenuFolder>();
			folder.type = kind.Item1;
			folder.grid = g.AddComponent<UIGrid>();
			craft.folder.Add(folder);
		}
	}

	static GameObject CraftingItemPrefab()
	{
		// UIKeyNavigation is added before GetComponent reads it, and Build.Wire runs before
		// selectedBG and arrow are used.
		GameObject g = Build.Prefab("CraftingItem");
		g.AddComponent<UIKeyNavigation>();
		g.AddComponent<UIDragScrollView>();
		CraftingItem item = g.AddComponent<CraftingItem>();
		item.keyNav = g.GetComponent<UIKeyNavigation>();
		Build.Wire(item, g.transform);
		item.selectedBG.enabled = item.arrow.enabled = false;
		Build.Button(g, item, "SetItemInfo");
		return g;
	}

	/// <summary>
	/// Makes six hire slots, the hold-to-hire button, three trait slots and the renew button.
	/// HeroShopSlot.OnClick fills traitLabels by index, so at most three traits are shown.
	/// </summary>
	static void BuildTavern(TownManager tm)
	{
		TownManager.HeroShop shop = tm.heroShop;
		for (int i = 0; i < 6; i++) shop.hireList.Add(Build.Make<HeroShopSlot>("Hire" + i, shop.hireTable.transform, false));
		shop.button = HoldButton("HireButton", shop.heroInfoWindow.transform);
		for (int i = 0; i < 3; i++) shop.traitLabels.Add(Build.Make<TraitSlot>("Trait" + i, shop.heroInfoWindow.transform));
		// These parts move into heroInfoWindow, so they show and hide with it when HeroShopSlot
		// opens it and Pay closes it.
		foreach (Component part in new Component[] { shop.heroIcon, shop.heroName, shop.heroJob, shop.heroLevel, shop.heroEquip.transform, shop.heroEquipGrid,
			shop.jobDescription, shop.exploreSkillIcon, shop.exploreSkillName, shop.exploreDescription })
			part.transform.SetParent(shop.heroInfoWindow.transform, false);
		// The renew button's event is fixed here. The hire button's event is set by each
		// HeroShopSlot when clicked.
		shop.renewButton = HoldButton("RenewButton", shop.window.transform);
		shop.renewButton.finishedEvent.Set(tm, "NGUI_RenewHeroShop");
		MenuBuild.Localize(shop.noDeadHeroNotice, "NoDeadHero");
		for (int i = 0; i < 3; i++) tm.npcTalk.slots.Add(Build.Make<NPCSlot>("NPC" + i, tm.npcTalk.grid.transform, false));
	}

	/// <summary>
	/// Makes the hold-to-upgrade button, four cost icons and three shop and three craft reward
	/// icons, then hands over the shop and craft data for the rewards.
	/// </summary>
	static void BuildUpgrade(TownManager tm, ItemManager im)
	{
		TownManager.Upgrade upgrade = tm.upgrade;
		upgrade.button = HoldButton("UpgradeButton", upgrade.upgrade.transform);
		for (int i = 0; i < 4; i++) upgrade.costItems.Add(Build.Make<MaterialIcon>("Cost" + i, upgrade.upgrade.transform, false));
		for (int i = 0; i < 3; i++)
		{
			upgrade.rewardItems_shop.Add(Build.Make<UpgradeRewardIcon>("ShopReward" + i, upgrade.grid_shopReward.transform, false));
			upgrade.rewardItems_craft.Add(Build.Make<UpgradeRewardIcon>("CraftReward" + i, upgrade.grid_craftReward.transform, false));
		}
		upgrade.grid_shopReward.transform.SetParent(upgrade.reward_shopCraft.transform, false);
		upgrade.grid_craftReward.transform.SetParent(upgrade.reward_shopCraft.transform, false);
		// Smithy rewards read the equipment databases and AlchemyLab rewards read the item
		// databases.
		upgrade.rewardData_smithyShop = im.equipShopDB;
		upgrade.rewardData_smithyCraft = im.equipCraftDB;
		upgrade.rewardData_alchemyLabShop = im.itemShopDB;
		upgrade.rewardData_alchemyLabCraft = im.itemCraftDB;
		upgrade.upgradeCostDatas.AddRange(Content.UpgradeCosts);
		// by level (the description reads the next level's too)
		upgrade.tavern_hero.AddRange(new[] { 3, 3, 3, 4, 4 });
		upgrade.church_bless.AddRange(new[] { 1, 1, 2, 2, 2 });
		upgrade.church_discount = 0.1f;
	}

	/// <summary>
	/// Makes one UIGrid per REGION except ARENA, in enum order, so regionGrids[0] is FOREST and
	/// regionGrids[5] is ANCIENT. ANCIENT's grid sits under the ancient city and the others under
	/// the map window.
	/// </summary>
	static void BuildWorldMap(TownManager tm)
	{
		TownManager.WorldMap map = tm.worldMap;
		foreach (REGION region in System.Enum.GetValues(typeof(REGION)))
			if (region != REGION.ARENA) map.regionGrids.Add(Build.Obj(region.ToString(), (region == REGION.ANCIENT ? map.ancientCity : map.window).transform).AddComponent<UIGrid>());
		MenuBuild.Btn(map.window.transform, "CloseMapButton", tm, "CloseWorldMap");
		// The arena spot changes the scene to "Arena" with three true flags.
		Build.Button(map.arena, GameManager.Instance, "ChangeScene", "Arena", true, true, true);

		Transform expedition = map.expeditionWindow.transform;
		// The expedition window becomes a sibling of the map window rather than a child, and takes
		// the hero indicator and quest information panel.
		expedition.SetParent(map.window.transform.parent, false);
		map.heroIndicaterPosition.transform.SetParent(expedition, false);
		map.questInfo.window.transform.SetParent(expedition, false);
		MenuBuild.Btn(expedition, "ExpeditionPartyButton", tm, "NGUI_OpenMainMenu");
		MenuBuild.Btn(expedition, "StartExpeditionButton", tm, "NGUI_ConfirmStartExpedition");
		MenuBuild.Btn(expedition, "BackToMapButton", tm, "OpenWorldMap");
	}

	/// <summary>A button held down for a second to act.</summary>
	static PressButton HoldButton(string name, Transform parent)
	{
		// Completes after holding for one second. Its label uses the button name as the
		// localization key.
		PressButton button = Build.Make<PressButton>(name, parent);
		MenuBuild.Localize(button.actionName, name);
		button.completeTime = 1f;
		return button;
	}

	/// <summary>A tab or sub menu button: its own UIButton and label.</summary>
	static TownSubTab Tab(string name, Transform parent)
	{
		// The tab's name is both its object name and its label's localization key. The UIButton is
		// added before Build.Wire runs.
		GameObject g = Build.Obj(name, parent);
		TownSubTab tab = g.AddComponent<TownSubTab>();
		tab.button = g.AddComponent<UIButton>();
		Build.Wire(tab, g.transform);
		MenuBuild.Localize(tab.label, name);
		return tab;
	}

	/// <summary>
	/// Builds the item sell window under the game UI, with its quantity, craft, sell, discard and
	/// close buttons, then gives the quest information's expedition button a label and a UIButton.
	/// </summary>
	static partial void BuildInterfaceTown(UIManager ui)
	{
		ItemManager im = MenuBuild.Manager<ItemManager>();
		ItemSell sell = Build.Make<ItemSell>("ItemSell", ui.gameUI.transform, false);
		sell.itemIcon = Build.Make<SellItemIcon>("itemIcon", sell.transform);
		ui.itemSell = sell;
		Build.Button(sell.plusButton.gameObject, sell, "AdjustItemSellQuantity", true);
		Build.Button(sell.minusButton.gameObject, sell, "AdjustItemSellQuantity", false);
		Build.Button(sell.craftButton.gameObject, sell, "NGUI_CraftItem");
		foreach (var button in new[] { (sell.sellButton, true), (sell.throwAwayButton, false) })
		{
			// The first argument is read from sell.selectedItem when the click happens, so the
			// item selected at that moment is the one sold or discarded.
			var d = new EventDelegate(im, "SellItem");
			d.parameters[0].obj = sell;
			d.parameters[0].field = "selectedItem";
			d.parameters[1].value = button.Item2;
			button.Item1.onClick.Add(d);
		}
		// Closing is added after the SellItem delegates, so a sell or discard runs before the
		// window closes.
		foreach (var button in new[] { (sell.sellButton, "ItemSell"), (sell.throwAwayButton, "ItemThrowAway"), (sell.craftButton, "CraftButton") })
		{
			Build.Button(button.Item1.gameObject, ui, "CloseWindowByButton", sell.gameObject);
			MenuBuild.Localize(button.Item1.gameObject.AddComponent<UILabel>(), button.Item2);
		}
		MenuBuild.Btn(sell.transform, "CloseButton", ui, "CloseWindowByButton", sell.gameObject);

		ui.questInfo.expeditionButton.name = "ExpeditionButton";
		// Localize returns the label, and its GameObject (the expedition button) also gets the
		// UIButton.
		MenuBuild.Localize(ui.questInfo.expeditionButton.AddComponent<UILabel>(), "ExpeditionButton").gameObject.AddComponent<UIButton>();
	}
}
