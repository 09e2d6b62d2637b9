// The main menu windows that UIManager.mainMenus holds: party, inventory, quest, record, options (in that order), with
// their sub menus, slots and hero selections; the windows they share (item information, item functions, the party bar)
// and Aria's job selection, a prefab that UIManager loads by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Builds the shared windows before the five menus because Party and Inventory copy ui.itemInfo
	/// and Inventory writes ui.selectFunction.selectHero. Party is added first because Inventory
	/// reads ui.mainMenus[0] as the party menu.
	/// </summary>
	static void BuildMainMenus(UIManager ui)
	{
		// Shared windows (item info, functions, party bar) hang under the game interface root,
		// while the menus, tabs, arrow and close button go under the main menu window.
		Transform root = ui.gameUI.transform, window = ui.mainMenuWindow.transform;
		ui.fontDB = Build.Data<FontData>("FontData");
		ui.itemInfo = MenuBuild.ItemInformation("ItemInformation", root);
		ui.selectFunction = MenuBuild.SelectFunction(root);
		ui.party = MenuBuild.PartyBar(root);
		// The order of these Add calls fixes each menu's index. The tab loop below and Inventory's
		// mainMenus[0] lookup depend on it.
		ui.mainMenus.Add(MenuBuild.Party(ui, window));
		ui.mainMenus.Add(MenuBuild.Inventory(ui, window));
		ui.mainMenus.Add(MenuBuild.Quest(window));
		ui.mainMenus.Add(MenuBuild.Record(ui, window));
		ui.mainMenus.Add(MenuBuild.Options(window));
		string[] tabs = { "Party", "Inventory", "Quest", "Record", "Options" };
		// Pairs tabs[i] with mainMenus[i]. This assumes mainMenus held nothing before the five
		// Adds, otherwise each tab would open the wrong menu.
		for (int i = 0; i < tabs.Length; i++)
		{
			MainMenu menu = ui.mainMenus[i];
			// menu is declared inside the loop, so each tab's set callback stores its own menu
			// rather than the last one.
			MainMenuButton tab = MenuBuild.Part<MainMenuButton>("Tab_" + tabs[i], window, b => b.menu = menu);
			// The localization key is "MainMenu_" plus the tab name, for example "MainMenu_Quest".
			MenuBuild.Localize(tab.menuName, "MainMenu_" + tabs[i]);
			tab.gameObject.SetActive(true);
		}
		MenuBuild.Part<MenuArrow>("MenuArrow", window).gameObject.SetActive(true);
		MenuBuild.Btn(window, "CloseMenuButton", ui, "CloseMainMenu");
		// Part with a null parent makes a prefab. Its game object is stored in Engine.Assets under
		// the name UIManager asks for.
		Engine.Assets["SelectAriaJob"] = MenuBuild.SelectAriaJob().gameObject;
	}
}

public static class MenuBuild
{
	/// <summary>A part of a window (inactive) or, without a parent, a prefab: T on it, its fields set, then the rest wired.</summary>
	public static T Part<T>(string name, Transform parent, Action<T> set = null) where T : Component
	{
		// A null parent yields a prefab. Otherwise the object is made under the parent with the
		// false flag that leaves parts inactive.
		GameObject g = parent == null ? Build.Prefab(name) : Build.Obj(name, parent, false);
		T c = g.AddComponent<T>();
		// set runs before Build.Wire, so fields filled in the callback, including child parts
		// built there, are already in place when Wire runs.
		set?.Invoke(c);
		Build.Wire(c, g.transform);
		return c;
	}

	/// <summary>
	/// Activates the component's object and returns the same component, so activation can be
	/// chained inside a field assignment or an Add call.
	/// </summary>
	static T Live<T>(T c) where T : Component
	{
		c.gameObject.SetActive(true);
		return c;
	}

	/// <summary>
	/// Sets the text immediately and also attaches NGUI's UILocalize with the same key, so the
	/// label follows later language changes.
	/// </summary>
	public static UILabel Localize(UILabel label, string key)
	{
		label.text = Localization.Get(key);
		label.gameObject.AddComponent<UILocalize>().key = key;
		return label;
	}

	/// <summary>
	/// Makes a child object with the given name, puts a UILabel on it and localizes it by key.
	/// </summary>
	static UILabel Text(Transform parent, string name, string key) => Localize(Build.Obj(name, parent).AddComponent<UILabel>(), key);

	/// <summary>The manager of that type, built (inactive) before the interface.</summary>
	public static T Manager<T>() where T : Component => Engine.Objects.Select(g => g.GetComponent<T>()).First(c => c != null);

	/// <summary>A button captioned with its own name (a localization key) that calls target.method.</summary>
	public static GameObject Btn(Transform parent, string name, MonoBehaviour target, string method, params object[] args)
	{
		// The button's object name doubles as its caption key, so renaming a button also changes
		// which localized text it shows.
		GameObject g = Text(parent, name, name).gameObject;
		Build.Button(g, target, method, args);
		return g;
	}

	/// <summary>
	/// SetParent with false keeps the local position, rotation and scale rather than the world
	/// ones.
	/// </summary>
	static void Move(Component c, Transform parent) => c.transform.SetParent(parent, false);

	/// <summary>
	/// Calls make with 0, 1, …, count−1 in that order, so list position equals the index passed. A
	/// count of 0 gives an empty list.
	/// </summary>
	static List<T> Many<T>(int count, Func<int, T> make)
	{
		var list = new List<T>();
		for (int i = 0; i < count; i++) list.Add(make(i));
		return list;
	}

	static SubMenuFolder Folder(string name, Transform parent) => Live(Part<SubMenuFolder>(name, parent));

	/// <summary>
	/// The sub menu object serves as both the window the button shows and its navigation target.
	/// Buttons enter menu.subMenuButtons in call order.
	/// </summary>
	static void SubButton(MainMenu menu, string name, GameObject subMenu)
	{
		MainMenuSubButton b = Part<MainMenuSubButton>(name, menu.transform, s => { s.menu = menu; s.subMenu = subMenu; s.navObj = subMenu; });
		Localize(b.menuName, name);
		menu.subMenuButtons.Add(Live(b));
		// Each sub menu starts hidden, so only the one its button selects is shown.
		subMenu.SetActive(false);
	}

	#region Shared windows
	/// <summary>
	/// The icon is built inside set, so it is a live child before the information window is wired.
	/// </summary>
	public static ItemInformation ItemInformation(string name, Transform parent) =>
		Part<ItemInformation>(name, parent, info => info.icon = Live(Part<ItemInfoIcon>("Icon", info.transform)));

	public static SelectFunction SelectFunction(Transform root)
	{
		SelectFunction f = Part<SelectFunction>("SelectFunction", root);
		// Each pair is a button name, which is also its caption key, and the SelectFunction method
		// it calls. For example, "EquipItem" calls SelectHero.
		var functions = new (string name, string method)[] { ("ChangeEquip", "SelectEquipment"), ("Unequip", "UnequipItem"), ("EquipAll", "AutoEquip"),
			("UnequipAll", "TakeOffAll"), ("EquipItem", "SelectHero"), ("SellItem", "SellItem"), ("ThrowAway", "ThrowItem"), ("UseItem", "UseItem"),
			("ToggleLock", "NGUI_ToggleLock"), ("Cancel", "TurnOffFunctionWindow") };
		// Buttons are appended to f.functions in array order, so "ChangeEquip" is at index 0 and
		// "Cancel" at index 9.
		foreach (var fn in functions)
		{
			GameObject b = Btn(f.grid.transform, fn.name, f, fn.method);
			b.AddComponent<UIKeyNavigation>();
			f.functions.Add(b.GetComponent<UIButton>());
		}
		return f;
	}

	/// <summary>The heroes' bar: an indicator for each hero of the entry (the first one holds the inventory's button).</summary>
	public static PartyControl PartyBar(Transform root)
	{
		PartyControl party = Part<PartyControl>("PartyControl", root);
		// One BuffIcon prefab is built here and shared by all five indicators through
		// buffIconPrefab.
		BuffIcon buffIcon = Part<BuffIcon>("BuffIcon", null);
		// Five hero indicators, each tied back to the bar and given its own active condition icon.
		// They stay inactive as parts.
		for (int i = 0; i < 5; i++)
			party.heroIndicaters.Add(Part<HeroIndicater>("HeroIndicater" + i, party.grid.transform, h =>
			{
				h.party = party;
				h.conditionIcon = Live(Part<ConditionIcon>("ConditionIcon", h.transform));
				h.buffIconPrefab = buffIcon.gameObject;
			}));
		// Four gamepad icons sit on the bar itself, not on the indicators.
		for (int i = 0; i < 4; i++) party.gamePadIcons.Add(Part<GamePadIcon>("GamePadIcon" + i, party.transform));
		// Only the first indicator carries the inventory button.
		Btn(party.heroIndicaters[0].transform, "InventoryButton", party, "NGUI_OpenInventory");
		return Live(party);
	}
	#endregion

	#region Party
	/// <summary>
	/// Builds the party menu's hero list, the hero information window with its trait slots, and
	/// four sub menus in this order: equipment, skills, passives, records. It also builds the entry
	/// edit and succession selection windows.
	/// </summary>
	public static MainMenu_Party Party(UIManager ui, Transform window)
	{
		MainMenu_Party party = Part<MainMenu_Party>("MainMenu_Party", window, p =>
		{
			// The hero slot prefab is made inside set, with its party field pointing at the menu
			// still being built.
			p.heroSlotPrefab = HeroSlot("HeroSlot", null, p).gameObject;
			p.sortType = GRIDSORT.JOB;
			p.itemInfo = ui.itemInfo;
		});
		Transform list = party.partyWindow.transform;
		// Moves the table, scroll view, sort button and sort label into the party window, keeping
		// their local layout.
		foreach (Component c in new Component[] { party.table, party.scrollView, party.sortButton.transform, party.label_sort }) Move(c, list);
		Build.Button(party.sortButton, party, "NGUI_SortHeroGrid");
		Btn(list, "EntryButton", party, "NGUI_OpenEntryEdit");
		// Ten hero slots are built in the table besides the prefab.
		for (int i = 0; i < 10; i++) party.heroSlots.Add(HeroSlot("HeroSlot" + i, party.table.transform, party));

		// ui.heroInfo must already exist. Its window is taken over from UIManager, reparented into
		// the party list and activated here.
		Transform info = ui.heroInfo.window.transform;
		info.SetParent(list, false);
		ui.heroInfo.window.SetActive(true);
		// Three trait slots, each with an erase icon whose click calls AskDelete on its own trait.
		for (int i = 0; i < 3; i++)
		{
			TraitSlot trait = Live(Part<TraitSlot>("Trait" + i, info, t => t.eraseButton = Live(Part<GamePadIcon>("EraseButton", t.transform))));
			Build.Button(trait.eraseButton.gameObject, trait, "AskDelete");
			ui.heroInfo.traits.Add(trait);
		}
		Localize(ui.heroInfo.fireButton.gameObject.AddComponent<UILabel>(), "FireHero");
		// The fire button opens a confirm window with "ConfirmFireHero". The Parameter reads ui's
		// GM member when clicked, not now, so FireSelectedHero is called on whatever GM holds
		// then.
		ui.heroInfo.fireButton.onClick.Add(Build.Call(ui, "OpenConfirmWindow", "ConfirmFireHero", new EventDelegate.Parameter(ui, "GM"), "FireSelectedHero", null));
		Localize(ui.heroInfo.successionButton.gameObject.AddComponent<UILabel>(), "Succession");
		Build.Button(ui.heroInfo.successionButton.gameObject, party, "NGUI_OpenSuccessionHero");

		GameObject equipment = Build.Obj("Equipment", list);
		for (int i = 0; i < 5; i++)
		{
			// Copies i so each slot's slotIndex is the value of its own iteration.
			int index = i;
			EquipSlot slot = Part<EquipSlot>("EquipSlot" + i, equipment.transform, s => { s.slotIndex = index; s.icon = ItemSlotIcon(s, party, ui.itemInfo); });
			// Slots are appended in index order, so a slot's position in equipmentSlot equals its
			// slotIndex. Manager throws if no object carries an ItemManager.
			Manager<ItemManager>().equipmentSlot.Add(Live(slot));
		}
		SubButton(party, "Sub_Equipment", equipment);
		SubButton(party, "Sub_Skill", SkillWindow(list).gameObject);
		SubButton(party, "Sub_Passive", PassiveWindow(list).gameObject);
		GameObject records = Build.Obj("HeroRecords", list);
		// Each hero record slot is named by its key and linked to the party menu.
		foreach (string key in new[] { "Victory", "KilledMonster", "DealtDamage", "MaxDamage", "DealtCritical", "Healed", "MaxHeal", "ArmorBroke", "GotComa", "CompletedQuest" })
			RecordSlot(key, records.transform, party);
		SubButton(party, "Sub_Record", records);

		// The entry edit and succession windows are filled inside set, before Wire runs on them.
		Live(Part<SelectHero_Party>("SelectHero_Party", party.editWindow.transform, s => EntryEdit(s, party)));
		Live(Part<SelectHero_Succession>("SelectHero_Succession", party.successionWindow.transform, s => Succession(s, party)));
		return party;
	}

	/// <summary>
	/// Used both for the slot prefab (null parent) and for the ten slots in the table.
	/// </summary>
	static HeroSlot HeroSlot(string name, Transform parent, MainMenu_Party party) =>
		Part<HeroSlot>(name, parent, s => { s.party = party; s.conditionIcon = Live(Part<ConditionIcon>("ConditionIcon", s.transform)); });

	/// <summary>
	/// The object name is the record key. menu may be null, as the game record list passes.
	/// </summary>
	static GameRecordSlot RecordSlot(string key, Transform parent, MainMenu menu) => Live(Part<GameRecordSlot>(key, parent, r => r.menu = menu));

	/// <summary>
	/// The icon is linked to its slot, the menu acting as inventory, and the shared item
	/// information window.
	/// </summary>
	static ItemSlotIcon ItemSlotIcon(ItemSlot slot, MainMenu menu, ItemInformation info) =>
		Part<ItemSlotIcon>("Icon", slot.transform, icon => { icon.slot = slot; icon.inventory = menu; icon.itemInfo = info; });

	static SkillWindow SkillWindow(Transform parent)
	{
		// grids[0] holds the skills and grids[1] the ultimates. Both grids exist before Wire
		// because they are built in set.
		SkillWindow w = Part<SkillWindow>("Skills", parent, s => s.grids = new[] { Build.Obj("SkillGrid", s.transform).AddComponent<UIGrid>(), Build.Obj("UltimateGrid", s.transform).AddComponent<UIGrid>() });
		// Ten skill entries and three ultimate entries, left inactive.
		w.skillList.AddRange(Many(10, i => Part<SkillList>("Skill" + i, w.grids[0].transform)));
		w.ultList.AddRange(Many(3, i => Part<SkillList>("Ultimate" + i, w.grids[1].transform)));
		return w;
	}

	static PassiveWindow PassiveWindow(Transform parent)
	{
		PassiveWindow w = Part<PassiveWindow>("Passives", parent);
		w.jobSlot = Live(Part<PassiveSlot>("JobPassive", w.transform, s => s.window = w));
		w.jobSlot.gameObject.AddComponent<BoxCollider>();
		w.icons.AddRange(Many(16, i => Part<PassiveIcon>("PassiveIcon" + i, w.grid.transform, p => p.window = w)));
		// openLevel is 2 + 2i, so the four slots open at levels 2, 4, 6 and 8.
		w.slots.AddRange(Many(4, i => Live(Part<PassiveSlot>("PassiveSlot" + i, w.transform, s => { s.window = w; s.openLevel = 2 + 2 * i; }))));
		foreach (PassiveSlot s in w.slots) s.gameObject.AddComponent<BoxCollider>();
		return w;
	}

	/// <summary>
	/// Called as the set callback of SelectHero_Party, so it runs before that window is wired.
	/// </summary>
	static void EntryEdit(SelectHero_Party s, MainMenu_Party party)
	{
		s.partyMenu = party;
		s.slotPrefab = SelectHeroSlot_Party("SelectHeroSlot_Party", null, s).gameObject;
		s.table = Build.Obj("table", s.transform).AddComponent<UITable>();
		for (int i = 0; i < 10; i++) s.slots.Add(SelectHeroSlot_Party("SelectHeroSlot_Party" + i, s.table.transform, s));
		s.entryGrid = Build.Obj("entryGrid", s.transform).AddComponent<UIGrid>();
		// Six entry slots: indices 0–2 are labelled "FRONTLINE" and 3–5 "BACKLINE".
		for (int i = 0; i < 6; i++)
		{
			// e.col keeps the BoxCollider added to the entry slot itself.
			EntrySlot entry = Part<EntrySlot>("EntrySlot" + i, s.entryGrid.transform, e => { e.selectHero = s; e.col = e.gameObject.AddComponent<BoxCollider>(); });
			entry.gameObject.AddComponent<UIKeyNavigation>();
			Localize(entry.label_position, i < 3 ? "FRONTLINE" : "BACKLINE");
			s.entrySlots.Add(Live(entry));
		}
		// The sort button is a plain object whose own UILabel becomes label_sort.
		s.sortButton = Build.Obj("SortButton", s.transform);
		Build.Button(s.sortButton, s, "NGUI_SortSelectHeroGrid");
		s.label_sort = s.sortButton.AddComponent<UILabel>();
		Btn(s.transform, "ConfirmEntryButton", s, "NGUI_ShowConfirmWindow");
		Btn(s.transform, "RemoveEntryButton", s, "NGUI_CancelSelectHero");
		Btn(s.transform, "CancelEntryButton", s, "NGUI_ButtonCancel");
	}

	static SelectHeroSlot_Party SelectHeroSlot_Party(string name, Transform parent, SelectHero_Party select)
	{
		SelectHeroSlot_Party slot = Part<SelectHeroSlot_Party>(name, parent, h =>
		{
			h.selectHero = select;
			h.col = h.gameObject.AddComponent<BoxCollider>();
			h.conditionIcon = Live(Part<ConditionIcon>("ConditionIcon", h.transform));
			h.scrollByKey = Live(Part<ScrollByKey>("ScrollByKey", h.transform));
		});
		// UIKeyNavigation is added after Part, so it is not present when the slot is wired.
		slot.gameObject.AddComponent<UIKeyNavigation>();
		return slot;
	}

	static void Succession(SelectHero_Succession s, MainMenu_Party party)
	{
		s.partyMenu = party;
		s.sound_succession = "Succession";
		s.sound_expUp = "ExpUp";
		s.heroWindow = Build.Obj("heroWindow", s.transform);
		// The trait window is made with the same false flag Part uses for inactive parts, so it
		// starts hidden while the hero window shows.
		s.traitWindow = Build.Obj("traitWindow", s.transform, false);
		s.table = Build.Obj("table", s.heroWindow.transform).AddComponent<UITable>();
		// The predecessor slot is activated but the successor slot is left inactive.
		s.predecessorSlot = Live(SuccessionSlot("Predecessor", s.heroWindow.transform, s));
		s.successorSlot = SuccessionSlot("Successor", s.heroWindow.transform, s);
		for (int i = 0; i < 10; i++) s.slots.Add(SuccessionSlot("SelectHeroSlot_Succession" + i, s.table.transform, s));
		s.button_selectTrait = Btn(s.heroWindow.transform, "SelectTraitButton", s, "NGUI_OpenTraitSelectionMode").GetComponent<UIButton>();

		// Stores the new object in s.traitTrade and keeps its transform for the slots below.
		Transform trade = (s.traitTrade = Build.Obj("traitTrade", s.traitWindow.transform)).transform;
		s.predecessorSlot_trait = Live(SuccessionSlot("PredecessorTrait", trade, s));
		s.successorSlot_trait = Live(SuccessionSlot("SuccessorTrait", trade, s));
		s.successionTrait = Live(Part<TraitSlot>("SuccessionTrait", trade));
		s.replacedTrait = Live(Part<TraitSlot>("ReplacedTrait", trade));
		// Starts at 1, skipping TRAITTYPE's first value. With n values, n−1 pairs are made.
		for (int t = 1; t < Enum.GetValues(typeof(TRAITTYPE)).Length; t++)
		{
			// Predecessor trait slots target successionTrait and successor trait slots target
			// replacedTrait. Each pair is linked both ways below.
			TraitSlot_Succession pre = TraitSlot_Succession("PredecessorTrait" + t, trade, s, s.successionTrait);
			TraitSlot_Succession suc = TraitSlot_Succession("SuccessorTrait" + t, trade, s, s.replacedTrait);
			pre.linkedSlot = suc;
			suc.linkedSlot = pre;
			s.predecessorTraits.Add(pre);
			s.successorTraits.Add(suc);
		}
		Btn(s.traitWindow.transform, "ExecuteSuccessionButton", s, "NGUI_ExecuteSuccession");
	}

	static SelectHeroSlot_Succession SuccessionSlot(string name, Transform parent, SelectHero_Succession select) =>
		Part<SelectHeroSlot_Succession>(name, parent, h =>
		{
			h.selectHero = select;
			h.col = h.gameObject.AddComponent<BoxCollider>();
			h.conditionIcon = Live(Part<ConditionIcon>("ConditionIcon", h.transform));
			// TweenScale is present but disabled, so it does not play until something enables it.
			h.gameObject.AddComponent<TweenScale>().enabled = false;
		});

	static TraitSlot_Succession TraitSlot_Succession(string name, Transform parent, SelectHero_Succession select, TraitSlot target)
	{
		TraitSlot_Succession slot = Part<TraitSlot_Succession>(name, parent, t => { t.selectHero = select; t.targetSlot = target; });
		slot.gameObject.AddComponent<BoxCollider>();
		return Live(slot);
	}
	#endregion

	#region Inventory
	public static MainMenu_Inventory Inventory(UIManager ui, Transform window)
	{
		MainMenu_Inventory inv = Part<MainMenu_Inventory>("MainMenu_Inventory", window, m =>
		{
			m.itemInfo = ui.itemInfo;
			// The changing icon is built in set under the menu and then moved under changingItem,
			// together with changingLabel.
			m.changingIcon = Live(Part<ItemInfoIcon>("ChangingIcon", m.transform));
		});
		inv.changingIcon.transform.SetParent(inv.changingItem.transform, false);
		inv.changingLabel.transform.SetParent(inv.changingItem.transform, false);
		Localize(inv.label_selectItem, "SelectItem");
		Localize(inv.label_selectHero, "SelectHero");
		Localize(inv.sellItemGuide.AddComponent<UILabel>(), "SellItemGuide");
		inv.selectItemCancelButton = Btn(inv.transform, "CancelSelectItemButton", inv, "NGUI_CancelSelectItem");

		Transform tabs = Build.Obj("Tabs", inv.transform).transform;
		inv.defaults.Add(tabs.gameObject);
		// WEAPON through QUEST inclusive gives seven tabs, in enum order.
		for (ITEMTYPE type = ITEMTYPE.WEAPON; type <= ITEMTYPE.QUEST; type++)
		{
			// Copies the loop variable so each tab's itemType stays its own type.
			ITEMTYPE t = type;
			MainMenuSubButton_Inventory tab = Part<MainMenuSubButton_Inventory>("Tab_" + type, tabs, b => { b.menu = inv; b.itemType = t; b.gameObject.AddComponent<UISprite>(); });
			Localize(tab.menuName, type.ToString());
			inv.subMenuButtons.Add(Live(tab));
		}

		// ui.inventory's window is taken over, reparented into the inventory menu, activated and
		// set to open on the weapon tab.
		Transform slots = ui.inventory.window.transform;
		slots.SetParent(inv.transform, false);
		ui.inventory.window.SetActive(true);
		ui.inventory.openedTab = ITEMTYPE.WEAPON;
		// 42 item slots are appended in index order, so itemSlots position equals slotIndex.
		for (int i = 0; i < 42; i++)
		{
			int index = i;
			Manager<ItemManager>().itemSlots.Add(Live(Part<ItemSlot>("ItemSlot" + i, slots, s => { s.slotIndex = index; s.icon = ItemSlotIcon(s, inv, ui.itemInfo); })));
		}

		// The as cast gives null for partyMenu if mainMenus[0] is not the party menu.
		SelectHero_Inventory select = Part<SelectHero_Inventory>("SelectHero_Inventory", inv.transform, s => s.partyMenu = ui.mainMenus[0] as MainMenu_Party);
		for (int i = 0; i < 5; i++)
			select.slots.Add(Part<SelectHeroSlot_Inventory>("SelectHeroSlot_Inventory" + i, select.transform, h =>
			{
				h.selectHero = select;
				h.inventory = inv;
				h.col = h.gameObject.AddComponent<BoxCollider>();
			}));
		// The same hero selection serves both the inventory menu and the item functions window.
		inv.selectHero = select;
		ui.selectFunction.selectHero = select;
		return inv;
	}
	#endregion

	#region Quest
	public static MainMenu_Quest Quest(Transform window)
	{
		MainMenu_Quest quest = Part<MainMenu_Quest>("MainMenu_Quest", window, q => q.questSlotPrefab = Part<QuestSlot>("QuestSlot", null).gameObject);
		// Three folders are added to quest.folder in the order Playing, Accepted, Completed.
		foreach (string name in new[] { "Playing", "Accepted", "Completed" }) quest.folder.Add(Folder(name, quest.table.transform));
		return quest;
	}
	#endregion

	#region Record
	public static MainMenu_Record Record(UIManager ui, Transform window)
	{
		MainMenu_Record record = Part<MainMenu_Record>("MainMenu_Record", window, r => r.playedTime = Live(Part<GameRecordSlot>("PlayedTime", r.transform)));
		GameObject records = Build.Obj("GameRecords", record.transform);
		// Game records pass a null menu, unlike the hero records, which pass the party menu.
		foreach (string key in new[] { "Victory", "KilledMonster", "BossKilled", "HeroDead", "DealtDamage", "DealtCritical", "GotDamage", "GotCritical", "Healed",
			"WeakPointHitted", "ArmorBroke", "GotComa", "CompletedQuest", "HiredHero", "EarnedGold", "Mined", "TreasureBoxOpened", "Moved", "SpendStamina", "Blessed",
			"BonfireRit", "MaxDamage", "MaxHeal" })
			RecordSlot(key, records.transform, null);
		RecordManager rm = Manager<RecordManager>();
		// These three buttons call RecordManager directly and are captioned by their own names.
		Btn(records.transform, "ExportStatsButton", rm, "NGUI_WriteStatsToXML");
		Btn(records.transform, "ShowSteamStatsButton", rm, "NGUI_ShowCurrentSteamUserStats");
		Btn(records.transform, "ResetSteamStatsButton", rm, "NGUI_Reset");
		// Six sub menus, with buttons in the order they are added here.
		SubButton(record, "Sub_GameRecord", records);
		SubButton(record, "Sub_Album", Album(record.transform).gameObject);
		SubButton(record, "Sub_Codex", Codex(record.transform).gameObject);
		SubButton(record, "Sub_Help", Helps(ui, record.transform).gameObject);
		SubButton(record, "Sub_MonsterGuide", MonsterGuide(record.transform).gameObject);
		SubButton(record, "Sub_ItemGuide", ItemGuide(record.transform).gameObject);
		return record;
	}

	static Album Album(Transform parent)
	{
		// The picture slot prefab gets a "New" label as a child.
		Album album = Part<Album>("Album", parent, a => a.pictureSlotPrefab = Part<PictureSlot>("PictureSlot", null, p => Localize(p.newLabel = Build.Obj("newLabel", p.transform).AddComponent<UILabel>(), "New")).gameObject);
		album.bigPicture.gameObject.AddComponent<TweenScale>().enabled = false;
		Build.Button(album.bigPicture.gameObject, album, "ClosePicture");
		// Moves the album's table into its panel, keeping the local layout.
		Move(album.table, album.panel.transform);
		return album;
	}

	static CodexCheck Codex(Transform parent)
	{
		CodexCheck codex = Part<CodexCheck>("Codex", parent, c => c.prefab = Part<CodexSlot>("CodexSlot", null).gameObject);
		// The prefab's button calls SetCodex on the prefab's own CodexSlot.
		Build.Button(codex.prefab, codex.prefab.GetComponent<CodexSlot>(), "SetCodex");
		// One folder per CodexType value, in enum order.
		foreach (CodexType type in Enum.GetValues(typeof(CodexType))) codex.folder.Add(Folder(type.ToString(), codex.table.transform));
		return codex;
	}

	static HelpRecord Helps(UIManager ui, Transform parent)
	{
		HelpRecord helps = Part<HelpRecord>("Helps", parent, h =>
		{
			h.prefab = Part<HelpSlot>("HelpSlot", null, s => s.button = Build.Button(s.gameObject, s, "SetHelp")).gameObject;
			h.help = Part<Help>("HelpView", h.transform);
		});
		foreach (string name in new[] { "MainMenu", "Dungeon", "Battle", "Town", "ETC" }) helps.folder.Add(Folder(name, helps.table.transform));
		// Clicking the help view passes its own object to ui.CloseWindowByButton.
		Build.Button(helps.help.gameObject, ui, "CloseWindowByButton", helps.help.gameObject);
		return helps;
	}

	static MonsterGuide MonsterGuide(Transform parent)
	{
		MonsterGuide guide = Part<MonsterGuide>("MonsterGuide", parent, g =>
		{
			g.slotPrefab = Part<MonsterGuideSlot>("MonsterGuideSlot", null, s => s.button = Build.Button(s.gameObject, s, "SetGuide", false, true)).gameObject;
			g.skillPrefab = Part<MonsterSkillSLot>("MonsterSkillSlot", null).gameObject;
			g.stickIcon = Part<GamePadIcon>("StickIcon", g.transform);
		});
		// DestroyImmediate removes the preview at once rather than at the end of the frame.
		UnityEngine.Object.DestroyImmediate(guide.preview);
		// One folder per RACE value, placed under the guide itself rather than under a table.
		foreach (RACE race in Enum.GetValues(typeof(RACE))) guide.folders.Add(Folder(race.ToString(), guide.transform));
		Transform view = guide.guideScrollView.transform;
		foreach (Component c in new Component[] { guide.icon, guide.nameLabel, guide.skillTable, guide.regionGrid, guide.resGrid }) Move(c, view);
		// One region sprite per REGION value, named after it.
		foreach (REGION region in Enum.GetValues(typeof(REGION))) guide.regionIcons.Add(Build.Obj(region.ToString(), guide.regionGrid.transform).AddComponent<UISprite>());
		// Seventeen active resistance icons in the resistance grid.
		guide.resIcons.AddRange(Many(17, i => Live(Part<ResistanceIcon>("Resistance" + i, guide.resGrid.transform))));
		return guide;
	}

	static ItemGuide ItemGuide(Transform parent)
	{
		ItemGuide guide = Part<ItemGuide>("ItemGuide", parent, g => g.iconPrefab = Part<ItemGuideIcon>("ItemGuideIcon", null, i => Localize(i.newText = Build.Obj("newText", i.transform).AddComponent<UILabel>(), "New")).gameObject);
		// One grid per item category from WEAPON to QUEST, seven in enum order, matching the
		// inventory tabs.
		for (ITEMTYPE type = ITEMTYPE.WEAPON; type <= ITEMTYPE.QUEST; type++) guide.grids.Add(Build.Obj(type.ToString(), guide.table.transform).AddComponent<UIGrid>());
		return guide;
	}
	#endregion

	#region Options
	/// <summary>
	/// Builds three sub menus: game play, sound and display. Each control is moved in and captioned
	/// by Option and wired to its handler.
	/// </summary>
	public static MainMenu_Options Options(Transform window)
	{
		MainMenu_Options o = Part<MainMenu_Options>("MainMenu_Options", window);
		SoundManager sound = Manager<SoundManager>();
		Transform gamePlay = Build.Obj("GamePlay", o.transform).transform, soundMenu = Build.Obj("Sound", o.transform).transform, display = Build.Obj("Display", o.transform).transform;

		Option(o.languageList, gamePlay, "Language", o, "ChangeLanguage");
		o.languageList.gameObject.AddComponent<BoxCollider>();
		Localize(o.languageWarning, "LanguageWarning");
		Move(o.languageWarning, gamePlay);
		Move(o.difficulty.transform, gamePlay);
		// The difficulty list goes under o.difficulty, which was already moved into the game play
		// menu.
		Option(o.difficultyList, o.difficulty.transform, "Difficulty", o, "ChangeDifficultyList");
		o.difficultyList.gameObject.AddComponent<BoxCollider>();
		o.difficultyList.isLocalized = true;
		o.difficultySlot = Live(Part<DifficultySlot>("DifficultySlot", o.difficulty.transform));
		Localize(o.difficultyWarning, "DifficultyWarning");
		Move(o.difficultyWarning, o.difficulty.transform);
		// The speed label is created before Option moves the slider, and it moves with it as a
		// child. SetSpeedLabel receives that label and the slider's value as read when the event
		// runs.
		Option(o.battleSpeedSlider, gamePlay, "BattleSpeed", o, "SetSpeedLabel", Text(o.battleSpeedSlider.transform, "SpeedLabel", "Speed_Normal"), Value(o.battleSpeedSlider));
		// A null target leaves the check box captioned but with no onChange handler.
		Option(o.helpCheckBox, gamePlay, "HelpOpen", null, null);
		Option(o.autoDialogBox, gamePlay, "AutoDialog", null, null);
		Option(o.joypadVibSlider, gamePlay, "JoypadVibration", o, "SetJoypadVib", Value(o.joypadVibSlider));
		// The same default method resets a section named by its string argument: "GamePlay" here
		// and "Sound" below.
		Btn(gamePlay, "DefaultGamePlay", o, "NGUI_ReturnToDefalut", "GamePlay");
		o.goTitleButton = Btn(gamePlay, "GoTitleButton", o, "NGUI_ConfirmSaveAndQuit");

		Option(o.soundSlider, soundMenu, "Volume_Sound", sound, "SetVolumeSound", Value(o.soundSlider));
		Option(o.musicSlider, soundMenu, "Volume_Music", sound, "SetVolumeMusic", Value(o.musicSlider));
		Option(o.voiceSlider, soundMenu, "Volume_Voice", sound, "SetVolumeVoice", Value(o.voiceSlider));
		Option(o.dialogSpeedSlider, soundMenu, "DialogSpeed", o, "SetSpeedLabel", Text(o.dialogSpeedSlider.transform, "SpeedLabel", "Speed_Normal"), Value(o.dialogSpeedSlider));
		Btn(soundMenu, "DefaultSound", o, "NGUI_ReturnToDefalut", "Sound");

		// The resolution list and the full screen toggle both call ChangeResolution.
		Option(o.resolutionList, display, "Resolution", o, "ChangeResolution");
		Option(o.fullScreenBox, display, "FullScreen", o, "ChangeResolution");
		// The toggle starts in the screen's current full screen state.
		o.fullScreenBox.startsActive = Screen.fullScreen;

		SubButton(o, "Sub_GamePlay", gamePlay.gameObject);
		SubButton(o, "Sub_Sound", soundMenu.gameObject);
		SubButton(o, "Sub_Display", display.gameObject);
		Btn(o.transform, "ApplyButton", o, "NGUI_ApplyOptionWindow");
		return o;
	}

	/// <summary>
	/// Names the slider and its "value" member, so the value is read when the delegate runs rather
	/// than now.
	/// </summary>
	static EventDelegate.Parameter Value(UISlider slider) => new EventDelegate.Parameter(slider, "value");

	/// <summary>An option's control, captioned, in its sub menu; its onChange calls target.method (a Parameter argument is read when it runs).</summary>
	static void Option(Component control, Transform parent, string key, MonoBehaviour target, string method, params object[] args)
	{
		Move(control, parent);
		Text(control.transform, "Caption", key);
		if (target == null) return;
		// Picks the control's onChange list by type. Anything that is neither a slider nor a
		// toggle is cast to UIPopupList, and any other type throws here.
		List<EventDelegate> onChange = control is UISlider s ? s.onChange : control is UIToggle t ? t.onChange : ((UIPopupList)control).onChange;
		onChange.Add(Build.Call(target, method, args));
		// Popup lists also get a "Value" label. Its SetCurrentSelection runs after the target's
		// method because it is added second.
		if (control is UIPopupList) onChange.Add(new EventDelegate(Build.Obj("Value", control.transform).AddComponent<UILabel>(), "SetCurrentSelection"));
	}
	#endregion

	#region Aria's job
	public static SelectAriaJob SelectAriaJob()
	{
		SelectAriaJob select = Part<SelectAriaJob>("SelectAriaJob", null);
		Transform grid = Build.Obj("JobGrid", select.transform).transform;
		select.grids.Add(grid.gameObject.AddComponent<UIGrid>());
		// Every JOB value except NONE and FAMILIAR gets an active icon, in enum order.
		foreach (JOB job in Enum.GetValues(typeof(JOB)))
			if (job != JOB.NONE && job != JOB.FAMILIAR)
				select.icons.Add(Live(Part<SelectAriaJobIcon>("Job_" + job, grid, i => { i.selectJob = select; i.job = job; })));
		Btn(select.transform, "ConfirmJobButton", select, "Confirm");
		select.cancelButton = Btn(select.transform, "CancelJobButton", select, "NGUI_CancelChangeJob");
		return select;
	}
	#endregion
}
