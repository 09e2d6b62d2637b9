// The dungeon's interactive stuff: one object of each kind under DungeonManager (its ISList, where a room finds the
// stuff by the name in IS_key), with what each reads; the choice menu and item offer they open in the Dungeon scene
// (and the hero pick's link to the party menu); the merchant's shop and the loot window of the persistent interface.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Counts every REGION value, ARENA included, so each array or loop sized by it has one entry
	/// per enum value, one more than the backgrounds the Dungeon scene builds.
	/// </summary>
	static readonly int RegionCount = System.Enum.GetValues(typeof(REGION)).Length;

	public static void AddObjectInterface(UIManager ui)
	{
		GameObject shop = ui.merchantShop.window;
		// Six shop slots; the icon of each is the button, so a click on the icon calls CallBuyItem
		// on the slot that holds it.
		for (int i = 0; i < 6; i++)
		{
			ShopItemSlot slot = Build.Make<ShopItemSlot>("MerchantSlot" + i, shop.transform, false);
			slot.itemIcon = Build.Make<ItemIcon>("itemIcon", slot.transform);
			Build.Button(slot.itemIcon.gameObject, slot, "CallBuyItem");
			ui.merchantShop.slots.Add(slot);
		}
		// The shop window is passed as the button's argument, so CloseWindowByButton gets the
		// window it closes.
		Build.Button(Build.Obj("CloseButton", shop.transform), ui, "CloseWindowByButton", shop);

		GameObject loot = ui.lootItem.window;
		for (int i = 0; i < 6; i++)
		{
			GainedItemIcon icon = Build.Make<GainedItemIcon>("LootIcon" + i, loot.transform, false);
			// A 3D collider: GameHost.Click withholds OnClick only from an object whose collider
			// is switched off, so these loot icons take clicks while the collider is on.
			icon.gameObject.AddComponent<BoxCollider>();
			ui.lootItem.icons.Add(icon);
		}
		Build.Button(Build.Obj("CloseButton", loot.transform), ui, "CloseWindowByButton", loot);
	}

	public static void AddInteractiveStuff(DungeonManager dm)
	{
		GameManager gm = GameManager.Instance;
		Transform windows = Build.Obj("ObjectWindows", dm.transform).transform;
		BuildChoiceMenu(dm, windows);
		// The persistent interface has to be built before this runs; the cast throws if the first
		// main menu is not a MainMenu_Party.
		dm.UI.selectHero.partyMenu = (MainMenu_Party)UIManager.Instance.mainMenus[0];

		// The plain and the epic box share one setup and differ only in gold (10 to 30 against 50
		// to 100); the epic one has no room event, so it is only placed by name.
		Stuff<IS_TreasureBox>(dm, "TreasureBox", "Open", DUNGEONEVENT.TREASURE, 0.8f, 0, s => TreasureBox(s, 10, 30));
		Stuff<IS_TreasureBox>(dm, "TreasureBox_Epic", "Open", DUNGEONEVENT.NONE, 1f, 0, s => TreasureBox(s, 50, 100));
		Stuff<IS_HealingPond>(dm, "HealingPond", "Drink", DUNGEONEVENT.REST, 0.5f, 0, s =>
		{
			s.healSkill = Content.Refresh;
			s.alternateSkill = Content.Bless;
			s.failedSkill = Content.Hurt;
			// Four pond effects, named PondEffect0 to PondEffect3.
			s.pondEffects = Children(s, "PondEffect", 4);
			// A second state after the plain NONE one that Stuff adds: locked, with Quash needed
			// and a chance of 0.3.
			s.states.Add(new IS_State { state = STATE.LOCKED, needSkill = EXPLORESKILL.Quash, chance = 0.3f });
		});
		Stuff<IS_SavePoint>(dm, "Bonfire", "Rest", DUNGEONEVENT.REST, 1f, 0, s => { s.saveSkill = Content.Refresh; s.alternateSkill = Content.Bless; });
		// No gold: the merchant's table gives three items, each at a chance of 1.
		Stuff<IS_Merchant>(dm, "Merchant", "Trade", DUNGEONEVENT.MERCHANT, 1f, 0, s => Loot(s.root, RACE.TREASURE, 0, 0, 3, 1f));
		Stuff<IS_TerrainDamage>(dm, "Thorns", "Thorns", DUNGEONEVENT.DAMAGE, 1f, 0, s =>
		{
			s.damageSKill = Content.Hurt;
			s.evadeSkill = EXPLORESKILL.SharpEye;
		});

		Stuff<IS_ResourcePoint>(dm, "Lode", "Mine", DUNGEONEVENT.MISC, 0.9f, 3, s => Loot(s.root, RACE.LODE, 0, 0, 2, 1f));
		Stuff<IS_LavaLode>(dm, "LavaLode", "Mine", DUNGEONEVENT.NONE, 0.7f, 3, s =>
		{
			Loot(s.root, RACE.LODE, 0, 0, 2, 1f);
			s.skill = Content.Hurt;
			s.entry = Content.Ogre;
			s.states.Add(new IS_State { state = STATE.LOCKED, needSkill = EXPLORESKILL.SharpEye, chance = 0.3f });
		});
		Stuff<IS_RichLode>(dm, "MineralBox", "Mine", DUNGEONEVENT.NONE, 0.5f, 3, s => Loot(s.root, RACE.LODE, 0, 0, 1, 1f));
		Stuff<IS_CultTotem>(dm, "CultTotem", "Destroy", DUNGEONEVENT.NONE, 0.75f, 2, s =>
		{
			Loot(s.root, RACE.TREASURE, 5, 10, 1, 0.5f);
			s.uncleanCurse = Content.Hurt;
			s.monster = Content.Goblins;
		});
		Stuff<IS_CultShrine>(dm, "CultShrine", "Investigate", DUNGEONEVENT.NONE, 1f, 0);
		Stuff<IS_TimeCapsule>(dm, "TimeCapsule", "Open", DUNGEONEVENT.NONE, 1f, 0, s =>
		{
			// heroDB is indexed by the JOB value minus one, so a JOB value of n reads entry n - 1.
			s.cha = Prisoner("Sleeper", s.transform, gm.heroDB[(int)JOB.TIMETRAVELER - 1]);
			s.switches.Add(new Switches { key = "Quest_Sub_TimeCapsule", isDone = true });
			// Replaces the NONE state at index 0 instead of adding one, so the capsule keeps a
			// single state, locked until the CapsuleKey is used.
			s.states[0] = new IS_State { state = STATE.LOCKED, needItem = Content.CapsuleKey };
		});

		Stuff<IS_BeeHive>(dm, "BeeHive", "Harvest", DUNGEONEVENT.MISC, 1f, 2, s =>
		{
			s.honeyDrink = Content.Refresh;
			s.monsters = new[] { Content.Slimes, Content.Ogre };
			s.states.Add(new IS_State { state = STATE.AMBUSHED, chance = 0.3f });
		});
		Stuff<IS_BendingMachine>(dm, "BendingMachine", "Insert", DUNGEONEVENT.MISC, 0.8f, 0, s =>
		{
			s.needItem = Content.Coin;
			// Unlike the capsule, the machine keeps its NONE state and only sets the coin as the
			// item that state needs.
			s.states[0].needItem = Content.Coin;
			for (int i = 0; i < 4; i++)
			{
				s.sellingItems.Add(Content.Soda);
				s.itemImages.Add(Build.Obj("ItemImage" + i, s.transform).AddComponent<SpriteRenderer>());
				s.itemBlurImages.Add(Build.Obj("ItemBlurImage" + i, s.transform).AddComponent<SpriteRenderer>());
			}
		});
		// Passing ReleaseOnOpen's controller stops Stuff from making its default one named after
		// the object.
		Stuff<IS_Cage>(dm, "Cage", "Unlock", DUNGEONEVENT.MISC, 0.6f, 2, s => Cage(s, gm), ReleaseOnOpen());
		Stuff<IS_FrozenThing>(dm, "FrozenThing", "Melt", DUNGEONEVENT.MISC, 0.8f, 0, s =>
		{
			// Cage takes an IS_Cage, so this call compiles only because IS_FrozenThing is one; the
			// frozen thing gets the same loot, prisoner and beasts, and a torch then replaces the
			// need of its first state.
			Cage(s, gm);
			s.needItem = Content.Torch;
			s.states[0].needItem = Content.Torch;
		}, ReleaseOnOpen());
		Stuff<IS_Cannon>(dm, "Cannon", "Fire", DUNGEONEVENT.MISC, 0.7f, 2, s =>
		{
			s.explosionEffect = Build.Prefab("Explosion");
			s.backDrift = Content.Hurt;
		});
		Stuff<IS_Cat>(dm, "Cat", "Pet", DUNGEONEVENT.MISC, 0.6f, 0, s =>
		{
			Loot(s.root, RACE.TREASURE, 1, 5, 1, 1f);
			s.catAni = Build.Obj("Cat_Ani", s.transform, false).AddComponent<Animator>();
			s.catSkills.AddRange(new[] { Content.Bless, Content.Hurt });
			s.states.Add(new IS_State { state = STATE.LOCKED, chance = 0.5f });
		});
		Stuff<IS_Document>(dm, "Document", "Read", DUNGEONEVENT.MISC, 0.7f, 1, s => s.needSkill = EXPLORESKILL.Lust);
		Stuff<IS_DragonStatue>(dm, "DragonStatue", "Pray", DUNGEONEVENT.MISC, 1f, 1, s =>
		{
			s.randomSkill.AddRange(new[] { Content.Bless, Content.Refresh });
			s.traitEffect = Build.Prefab("TraitEffect");
		});
		Stuff<IS_FallenDragonStatue>(dm, "FallenDragonStatue", "Pray", DUNGEONEVENT.MISC, 1f, 1, s =>
		{
			s.buffSkill = Content.Bless;
			s.mapEffect = Build.Prefab("MapEffect");
		});
		Stuff<IS_Forge>(dm, "Forge", "Forge", DUNGEONEVENT.MISC, 1f, 0, s =>
		{
			s.itemOffer = BuildItemOffer(windows);
			s.essences.AddRange(Content.Essences);
			s.offerType = ITEMTYPE.WEAPON;
		});
		Stuff<IS_Fruit>(dm, "Fruit", "Eat", DUNGEONEVENT.MISC, 0.7f, 0, s =>
		{
			s.needSkill = EXPLORESKILL.SharpEye;
			s.rottenSkill = Content.Hurt;
			// The assignment runs right to left, so both fresh skills and the alternate skill all
			// end up as Refresh; freshSkills needs at least two entries already.
			s.alternateSkill = s.freshSkills[0] = s.freshSkills[1] = Content.Refresh;
		});
		Stuff<IS_Genie>(dm, "Genie", "Rub", DUNGEONEVENT.MISC, 0.66f, 0, s => Genie(s, dm));
		Stuff<IS_Ghost>(dm, "Ghost", "Talk", DUNGEONEVENT.MISC, 1f, 0, s =>
		{
			Loot(s.root, RACE.TREASURE, 20, 40, 1, 1f);
			// One ghost per REGION value, each with its own animator, and a demand list of the
			// same length that holds the GhostOffering at every index.
			s.ghosts = Children(s, "Ghost", RegionCount);
			foreach (GameObject ghost in s.ghosts) ghost.AddComponent<Animator>();
			s.demandItems = Enumerable.Repeat(Content.GhostOffering, RegionCount).ToArray();
		});
		Stuff<IS_StasisCell>(dm, "StasisCell", "Open", DUNGEONEVENT.MISC, 0.5f, 1, s =>
		{
			Loot(s.root, RACE.TREASURE, 10, 20, 1, 1f);
			s.pitFiend = Build.Obj("PitFiend", s.transform);
			s.pitFiendAni = s.pitFiend.AddComponent<Animator>();
			// The locked controller comes first and the open one second, so index 0 is the cell
			// before it opens.
			s.aniCons.AddRange(new[] { new RuntimeAnimatorController { name = "StasisCell_Locked" }, new RuntimeAnimatorController { name = "StasisCell" } });
			s.monster = Content.Ogre;
			s.electricShock = Build.Prefab("ElectricShock");
			// Replaces the NONE state with a locked one that needs neither a skill nor an item.
			s.states[0] = new IS_State { state = STATE.LOCKED };
		});
		Stuff<IS_Well>(dm, "Well", "Draw", DUNGEONEVENT.MISC, 0.6f, 1, s =>
		{
			Loot(s.root, RACE.TREASURE, 5, 10, 1, 1f);
			// Five well contents, WellContent0 to WellContent4, added to the list the Well already
			// holds.
			s.contents.AddRange(Children(s, "WellContent", 5));
			s.clearWater = Content.Refresh;
			s.taintedWater = Content.Hurt;
			s.monster = Content.Slimes;
			s.checkRotten = EXPLORESKILL.SharpEye;
			s.states.Add(new IS_State { state = STATE.AMBUSHED, chance = 0.2f });
		});
		Stuff<IS_HeroEnhancement>(dm, "HeroEnhancement", "Train", DUNGEONEVENT.MISC, 1f, 2, s => s.skill = Content.Bless);
		Stuff<IS_Remains>(dm, "Remains", "Search", DUNGEONEVENT.MISC, 0.5f, 1, s =>
		{
			Loot(s.root, RACE.TREASURE, 5, 15, 1, 1f);
			s.diseaseSkill = Content.Hurt;
		});
		Stuff<IS_Signpost>(dm, "Signpost", "Read", DUNGEONEVENT.MISC, 0.9f, 0);
		Stuff<IS_Portal>(dm, "Portal", "Enter", DUNGEONEVENT.MISC, 1f, 1, s => Portal(s));
	}

	/// <summary>An interactive stuff of kind T, inactive until a room turns it on, with its animator and collider;
	/// the room event that draws it at random (NONE: only placed by name; a curiosity once a dungeon, the others up to
	/// ten times), and its plain NONE state.</summary>
	static T Stuff<T>(DungeonManager dm, string name, string action, DUNGEONEVENT roomEvent, float chance, int stamina,
		System.Action<T> fill = null, RuntimeAnimatorController controller = null) where T : InteractiveStuff
	{
		GameObject g = Build.Obj(name, dm.transform, false);
		g.AddComponent<BoxCollider2D>();
		Animator animator = g.AddComponent<Animator>();
		animator.runtimeAnimatorController = controller ?? new RuntimeAnimatorController { name = name };
		T s = g.AddComponent<T>();
		s.animator = animator;
		s.localizingKey = name;
		s.actionName = action;
		s.successChance = chance;
		s.staminaCost = stamina;
		// NONE counts as not MISC, so stuff that is only placed by name also gets a count of ten.
		s.maxCount = roomEvent == DUNGEONEVENT.MISC ? 1 : 10;
		if (roomEvent != DUNGEONEVENT.NONE) s.roomEvents.Add(roomEvent);
		s.states.Add(new IS_State { state = STATE.NONE });
		s.unlockEffect = Build.Prefab("UnlockEffect");
		fill?.Invoke(s);
		Build.Wire(s, g.transform);
		dm.ISList.Add(s);
		return s;
	}

	/// <summary>
	/// Writes the five fields of a loot table; with a minimum and maximum gold of 0 (Merchant,
	/// Lode, Cage) the table gives items only.
	/// </summary>
	static void Loot(RootTable root, RACE race, int minGold, int maxGold, int itemAmount, float itemChance)
	{
		root.race = race;
		root.minGold = minGold;
		root.maxGold = maxGold;
		root.itemAmount = itemAmount;
		root.itemChance = itemChance;
	}

	/// <summary>
	/// Children are named by index, for example "Ghost0" up to one less than count.
	/// </summary>
	static GameObject[] Children(Component parent, string name, int count) =>
		Enumerable.Range(0, count).Select(i => Build.Obj(name + i, parent.transform, false)).ToArray();

	static void TreasureBox(IS_TreasureBox s, int minGold, int maxGold)
	{
		Loot(s.root, RACE.TREASURE, minGold, maxGold, 1, 1f);
		s.trappedSkill = Content.Hurt;
		s.evadeSkill = EXPLORESKILL.SharpEye;
		s.monster = Content.Goblins;
		// The closed box's controller comes first and the mimic's second.
		s.aniCons.AddRange(new[] { new RuntimeAnimatorController { name = "TreasureBox" }, new RuntimeAnimatorController { name = "Mimic" } });
		s.covers = new GameObject[RegionCount];
		s.fire = Build.Prefab("Fire");
		s.states.Add(new IS_State { state = STATE.AMBUSHED, chance = 0.2f });
	}

	/// <summary>The cage's animator: opening it sends ReleasePrisoner halfway, as the cage's clip does.</summary>
	static RuntimeAnimatorController ReleaseOnOpen()
	{
		// The clip lasts one second, and its event sits at 0.5 seconds, which is halfway.
		var open = new AnimationClip { name = "Open", length = 1f };
		open.events.Add(new AnimationEvent { time = 0.5f, functionName = "ReleasePrisoner" });
		var controller = new RuntimeAnimatorController { name = "Cage" };
		controller.animationClips.Add(open);
		return controller;
	}

	static void Cage(IS_Cage s, GameManager gm)
	{
		Loot(s.root, RACE.TREASURE, 0, 0, 3, 1f);
		// The rescued prisoner is the ranger's hero data, again indexed by JOB value minus one.
		s.prisoners.Add(Prisoner("Prisoner", s.transform, gm.heroDB[(int)JOB.RANGER - 1]).gameObject);
		s.merchant = Build.Obj("Merchant", s.transform, false);
		s.merchantAnimator = s.merchant.AddComponent<Animator>();
		// One beast per REGION value; ambushedEnemy and enemyData grow together, so beast i goes
		// with the Goblins data at the same index.
		for (int i = 0; i < RegionCount; i++)
		{
			CharacterStats enemy = Prisoner("Beast" + i, s.transform, null);
			// Prisoner sets a race only for a hero, so the beast's race is set here.
			enemy.race = RACE.CRYPTID;
			s.ambushedEnemy.Add(enemy.gameObject);
			s.enemyData.Add(Content.Goblins);
		}
	}

	/// <summary>One held in a cage or capsule: a character (HUMAN when it is a hero to rescue) standing on its tile.</summary>
	static CharacterStats Prisoner(string name, Transform parent, CharacterData hero)
	{
		GameObject g = Build.Obj(name, parent, false);
		Build.Obj("Tile", g.transform);
		CharacterStats cha = g.AddComponent<CharacterStats>();
		cha.ChaBUI = Build.Make<CharacterBattleUI>("BattleUI", g.transform);
		// With no hero data the character keeps its default stats, race, job and name.
		if (hero != null)
		{
			cha.statsDB = hero;
			cha.race = RACE.HUMAN;
			cha.job = hero.job;
			cha.characterName = hero.name;
		}
		return cha;
	}

	static void Genie(IS_Genie s, DungeonManager dm)
	{
		// Five wishes are built below, each a slot with its own list of events.
		s.choiceCount = 3;
		s.quest = Content.GenieQuest;
		s.mapEffect = Build.Prefab("MapEffect");
		s.teleportEffect = Build.Prefab("TeleportEffect");
		s.traitEffect = Build.Prefab("TraitEffect");
		Wish(s, dm, "Genie_Rich", Build.Call(s, "NGUI_GiveGold"));
		Wish(s, dm, "Genie_RareItem", Build.Call(s, "NGUI_GiveItem"), Build.Call(s, "NGUI_GiveItem", Content.Soda), Build.Call(s, "NGUI_MakeRoomEvent", DUNGEONEVENT.TREASURE));
		Wish(s, dm, "Genie_Adventure", Build.Call(s, "NGUI_Teleport"), Build.Call(s, "NGUI_EraseMap"), Build.Call(s, "NGUI_MakeRoomEvent", DUNGEONEVENT.REST),
			Build.Call(s, "NGUI_StartQuest"), Build.Call(s, "NGUI_StartBattle", null, "_Adventure_Battle"));
		Wish(s, dm, "Genie_Wisdom", Build.Call(s, "NGUI_RevealMap"), Build.Call(s, "NGUI_GetTrait"), Build.Call(s, "NGUI_GetCodex"), Build.Call(s, "NGUI_RecoverMental"));
		Wish(s, dm, "Genie_Power", Build.Call(s, "NGUI_UseSkill", Content.Refresh, 20));
	}

	/// <summary>A choice of the menu: a slot that runs one of its events at random.</summary>
	static void Wish(IS_Genie genie, DungeonManager dm, string name, params EventDelegate[] events)
	{
		// The slots go into the choice menu's grid, which BuildChoiceMenu must have set up first;
		// AddInteractiveStuff builds that menu before any stuff.
		ChoiceSlot slot = Build.Make<ChoiceSlot>(name, dm.UI.choiceMenu.grid.transform, false);
		// The slot's name is also the key of its label text.
		slot.gameObject.AddComponent<UILabel>().text = Localization.Get(name);
		slot.choiceEvent.AddRange(events);
		Build.Button(slot.gameObject, slot, "NGUI_RunChoice");
		dm.UI.choiceMenu.slots.Add(slot);
		genie.choiceSlots.Add(slot);
	}

	static void Portal(IS_Portal s)
	{
		s.col = s.GetComponent<BoxCollider2D>();
		s.lockedObj = new GameObject[RegionCount];
		// Enumerable.Repeat repeats one reference, so every region shares the same PortalUnlock
		// prefab object.
		s.unlockEffects = Enumerable.Repeat(Build.Prefab("PortalUnlock"), RegionCount).ToArray();
		s.decorations.AddRange(Children(s, "PortalDecoration", RegionCount));
		// The per-region lists are filled in step, so index i of each list belongs to the same
		// region. After the NONE state from Stuff, states ends with RegionCount + 1 entries.
		for (int i = 0; i < RegionCount; i++)
		{
			s.decorations[i].AddComponent<Animator>();
			s.localKeys.Add("Portal");
			s.buttonPositions.Add(Vector3.zero);
			s.colliderOffsets.Add(Vector2.zero);
			s.colliderSizes.Add(Vector2.one);
			s.sounds.Add(new AudioClip { name = "PortalMove" });
			s.states.Add(new IS_State { state = STATE.LOCKED, needItem = Content.PortalKey });
		}
	}

	static void BuildChoiceMenu(DungeonManager dm, Transform parent)
	{
		ChoiceMenu menu = Build.Make<ChoiceMenu>("ChoiceMenu", parent, false);
		Build.Button(Build.Obj("CancelButton", menu.transform), menu, "NGUI_Cancel");
		dm.UI.choiceMenu = menu;
	}

	static ItemOffer BuildItemOffer(Transform parent)
	{
		ItemOffer offer = Build.Make<ItemOffer>("ItemOffer", parent, false);
		offer.itemOfferIconPrefab = Build.Prefab<ItemOfferIcon>("OfferItem").gameObject;
		// Four offer slots under the offer grid, and a separate prefab for icons made later.
		for (int i = 0; i < 4; i++) offer.offerIcons.Add(Build.Make<ItemOfferIcon>("OfferSlot" + i, offer.offerGrid.transform, false));
		Build.Button(offer.acceptButton.gameObject, offer, "NGUI_ConfirmOffer");
		Build.Button(Build.Obj("CloseButton", offer.transform), offer, "NGUI_CloseWindow");
		return offer;
	}
}
