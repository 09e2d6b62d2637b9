/*
 * Uses each interactive room object the way a player would and checks its effect on the party, the
 * inventory, the rooms or the scene. Most tests start with NewGameInDungeon, plant an object with
 * PutInRoom, which rewrites the room's event, loot and state, and trigger it with Use. The genie
 * tests add AwakeGenie and Wish to run one of its choices directly. The manager properties are
 * read on each access, so they follow whichever game is current after a restart. The last test
 * sweeps every object kind and only requires that each one visibly does something without errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ObjectTests
{
	/// <summary>
	/// Read on each access, so each call sees whatever instance is current.
	/// </summary>
	static GameManager GM => GameManager.Instance;
	static DungeonManager DM => DungeonManager.Instance;
	static UIManager UM => UIManager.Instance;
	static ItemManager IM => ItemManager.Instance;

	/// <summary>A new game in its first dungeon room, as the player reaches it from the title.</summary>
	static void NewGameInDungeon()
	{
		NewGameTests.StartNewGame();
		// StartNewGame already waits five seconds after the loading key. This extra wait comes
		// before the scene is checked.
		GameHost.Wait(5f);
		Assert.Equal("Dungeon", GameHost.Scene);
	}

	/// <summary>The room gets the stuff of that name (the player's room by default), as the dungeon's generation
	/// places a stuff by name, with its loot; the player's room turns it on.</summary>
	public static InteractiveStuff PutInRoom(string key, STATE state = STATE.NONE, DUNGEONEVENT roomEvent = DUNGEONEVENT.MISC, DungeonRoom room = null)
	{
		// A null room means the player's room. For any other room, the turn-on step below is
		// skipped and the stuff is only set up as room data.
		room = room ?? DM.playerRoom;
		room.dungeonEvent = roomEvent;
		// Clearing the finished flag and the gained items lets one room be planted several times
		// in a row, as the tests below do. Without this, a later Use could see a finished event or
		// leftover loot from the previous plant.
		room.eventFinished = false;
		room.gainedItems.Clear();
		// The key picks the stuff and its position first. The loot table is then filled from that
		// stuff for this room, so these two calls must stay in this order.
		room.SetISandISPosition(key);
		room.IS.SetRoomLootTable(room);
		// The given state replaces whatever state the room held. The default, STATE.NONE, plants
		// the stuff plain.
		room.IS_state = state;
		if (room == DM.playerRoom) DM.BG.TurnOnInteractiveStuff(room);
		return room.IS;
	}

	/// <summary>A click on the stuff (its press button shows), then the press button held until it acts, then some time.</summary>
	public static void Use(InteractiveStuff stuff, float wait = 8f)
	{
		TestGame.Click(stuff.name);
		// The button is held for its own completeTime plus 0.1 seconds, so the hold passes the
		// threshold. A false return means no press button appeared, and the assertion names the
		// stuff.
		Assert.True(GameHost.Press("PressButton", UM.pressButton.completeTime + 0.1f), "no press button on " + stuff.name);
		GameHost.Wait(wait);
	}

	/// <summary>
	/// Total current HP of the party. It detects damage or healing without knowing the exact
	/// amounts.
	/// </summary>
	static int PartyHP => GM.entryHero.Sum(h => h.stats.HP);

	static int Owned(ItemData item) => IM.CheckInventoryItem(item);

	/// <summary>
	/// Gold plus the quantity of every stack in all seven inventory lists, so any gain in gold or
	/// items raises it. For example, 100 gold and one stack of 3 items gives 103.
	/// </summary>
	static int Wealth => GM.ownGold + new[] { IM.weaponItem, IM.offhandItem, IM.clothesItem, IM.accessoryItem, IM.consumableItem, IM.materialItem, IM.questItem }
		.Sum(list => list.Sum(x => x.quantity));

	static string Shown => GameHost.Show();

	[Fact]
	public void TheRuinsQuestMakesARandomDungeonAndPlacesTheStuffByItsRoomsEvents()
	{
		// The ruins quest builds a random dungeon, so the checks run over whatever rooms were made
		// rather than over fixed positions.
		DungeonTests.StartQuest("RUIN");
		Assert.Same(Content.RuinQuest, GM.playingQuest);
		foreach (DungeonRoom room in DM.rooms.Where(r => r.IS != null))
		{
			// Each placed stuff must be the instance in ISList under the room's key. Its event
			// must be one the stuff allows, and its state one the stuff lists.
			Assert.Same(room.IS, DM.ISList.Find(x => x.name == room.IS_key));
			Assert.Contains(room.dungeonEvent, room.IS.roomEvents);
			Assert.Contains(room.IS.states, s => s.state == room.IS_state);
		}
		// The number of misc rooms holding stuff must equal the quest's misc setting exactly.
		Assert.Equal(Content.RuinQuest.misc, DM.rooms.Count(r => r.dungeonEvent == DUNGEONEVENT.MISC && r.IS != null));
		foreach (DUNGEONEVENT e in new[] { DUNGEONEVENT.BATTLE, DUNGEONEVENT.TREASURE, DUNGEONEVENT.REST, DUNGEONEVENT.MERCHANT })
			Assert.True(DM.rooms.Exists(r => r.dungeonEvent == e), e.ToString());
		Assert.NotEmpty(DM.rooms.First(r => r.dungeonEvent == DUNGEONEVENT.TREASURE).gainedItems);
		InteractiveStuff lode = DM.ISList.Find(x => x.name == "Lode");
		lode.states.Clear(); // no state rolled: the stuff stays plain
		Assert.Equal(STATE.NONE, lode.RunPostProcess(DM.playerRoom));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TreasureGoesFromTheLootWindowToThePartyAndATrappedBoxHurts()
	{
		NewGameInDungeon();
		InteractiveStuff box = PutInRoom("TreasureBox", STATE.NONE, DUNGEONEVENT.TREASURE);
		// A success chance of 1 forces a clean opening. The second round sets 0 to force the
		// trapped outcome.
		box.successChance = 1f;
		int hp = PartyHP, wealth = Wealth;
		Use(box);
		Assert.True(UM.lootItem.window.activeSelf);
		Assert.True(DM.playerRoom.eventFinished);
		// Every visible loot icon is clicked, so all of the loot moves to the party before wealth
		// is compared.
		foreach (GainedItemIcon icon in UM.lootItem.icons.Where(i => i.gameObject.activeSelf)) TestGame.Click(icon.name);
		Assert.True(Wealth > wealth);
		Assert.Equal(hp, PartyHP);
		TestGame.Click("lootItem/window/CloseButton");

		box = PutInRoom("TreasureBox", STATE.NONE, DUNGEONEVENT.TREASURE);
		box.successChance = 0f;
		Use(box);
		// A failed box still leaves the loot window open. Only the drop in HP tells the two
		// outcomes apart.
		Assert.True(PartyHP < hp);
		Assert.True(UM.lootItem.window.activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ThornsHurtThePartyWalkingInAndAHealingPondHeals()
	{
		NewGameInDungeon();
		int hp = PartyHP;
		// The thorns go into the east neighbour, so the damage comes from walking in. The move
		// arrows are stuff themselves, so Use presses them the same way.
		DungeonRoom east = DM.playerRoom.passage.room[(int)DUNGEONDIR.EAST];
		PutInRoom("Thorns", STATE.NONE, DUNGEONEVENT.DAMAGE, east);
		Use(DM.BG.moveArrow[(int)DUNGEONDIR.EAST], 10f);
		Assert.Equal(east, DM.playerRoom);
		Assert.True(PartyHP < hp);

		hp = PartyHP;
		GM.GMstats.level = 11; // the stuff of a quest ten levels above the party: its heal is always a critical
		// The pond is planted in the room the party just entered.
		Use(PutInRoom("HealingPond", STATE.NONE, DUNGEONEVENT.REST));
		Assert.True(PartyHP > hp);
		Assert.True(DM.playerRoom.eventFinished);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void MiningCostsStaminaAndAnExhaustedPartyIsRefused()
	{
		NewGameInDungeon();
		GM.SetGameRecord("CompletedQuest", 1); // stamina counts from the first completed quest on
		InteractiveStuff lode = PutInRoom("Lode");
		lode.successChance = 1f;
		int stamina = DM.staminaLeft;
		Use(lode);
		// One successful mining lowers stamina by exactly the lode's cost.
		Assert.Equal(stamina - lode.staminaCost, DM.staminaLeft);
		Assert.True(UM.lootItem.window.activeSelf);
		TestGame.Click("lootItem/window/CloseButton");

		PutInRoom("Lode");
		// Stamina is zeroed after the new plant so the refusal path runs. A refusal must neither
		// open the loot window nor finish the room's event.
		DM.staminaLeft = 0;
		Use(lode, 1f);
		Assert.Contains("interaction: The party is too exhausted to mine.", Shown);
		Assert.False(UM.lootItem.window.activeSelf);
		Assert.False(DM.playerRoom.eventFinished);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StuffThatNeedsAnItemRefusesWithoutItAndSpendsIt()
	{
		NewGameInDungeon();
		InteractiveStuff machine = PutInRoom("BendingMachine");
		machine.successChance = 1f;
		// Without a coin the machine only asks for one and gives nothing, so a short wait is
		// enough.
		Use(machine, 1f);
		Assert.Contains("label: Insert a coin.", Shown);
		Assert.Equal(0, Owned(Content.Soda));

		IM.MakeItem(Content.Coin);
		Use(machine);
		// The coin is spent on use. The soda counts as owned only after its loot icon is clicked.
		Assert.Equal(0, Owned(Content.Coin));
		TestGame.Click("LootIcon0");
		Assert.Equal(1, Owned(Content.Soda));

		// Planted LOCKED in an exit room. Without a key it only shows the sealed message; with the
		// key it consumes the key and a third hero joins.
		InteractiveStuff capsule = PutInRoom("TimeCapsule", STATE.LOCKED, DUNGEONEVENT.EXIT);
		Use(capsule, 1f);
		Assert.Contains("interaction: The capsule is sealed. It needs a key.", Shown);
		Assert.Equal(2, GM.entryHero.Count);
		IM.MakeItem(Content.CapsuleKey);
		Use(capsule, 10f);
		Assert.Equal(0, Owned(Content.CapsuleKey));
		Assert.Equal(3, GM.entryHero.Count);
		Assert.Equal(JOB.TIMETRAVELER, GM.entryHero.Last().stats.job);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATorchAndACoinFoundInTheDungeonMeltTheFrozenThingAndBuyASoda()
	{
		DungeonTests.StartQuest("RUIN");
		// Finds the merchant or treasure room whose goods include the given item, or null when
		// there is none.
		System.Func<ItemData, DungeonRoom> holder = item => DM.rooms.Find(r => (r.dungeonEvent == DUNGEONEVENT.MERCHANT || r.dungeonEvent == DUNGEONEVENT.TREASURE) && r.gainedItems.Exists(x => x.item == item));
		// The dungeon is random, so the quest is restarted up to 20 times until both a coin and a
		// torch are on offer somewhere.
		for (int i = 0; i < 20 && (holder(Content.Coin) == null || holder(Content.Torch) == null); i++)
			DungeonTests.GiveUpAndSetOutAgain("RUIN");
		var holders = new[] { Content.Coin, Content.Torch }.ToDictionary(item => item, holder);
		foreach (ItemData found in holders.Keys) // bought from the merchant or taken from a treasure box
		{
			if (DM.playerRoom.pos != holders[found].pos)
			{
				// GameHost.Click's result is ignored here, so clicking a close button for a window
				// that is not open does not stop the test.
				GameHost.Click("merchantShop/window/CloseButton");
				GameHost.Click("lootItem/window/CloseButton");
				DungeonWalk.To(holders[found]);
				Use(DM.playerRoom.IS);
			}
			// A merchant item is bought by clicking its slot's icon, and a treasure item is taken
			// by clicking its loot icon. Both indices come from finding the item among the shown
			// entries.
			TestGame.Click(DM.playerRoom.dungeonEvent == DUNGEONEVENT.MERCHANT ? "MerchantSlot" + UM.merchantShop.slots.FindIndex(x => x.shopItem.item == found) + "/itemIcon"
				: "LootIcon" + UM.lootItem.icons.FindIndex(i => i.data == found));
			Assert.Equal(1, Owned(found));
		}
		GameHost.Click("merchantShop/window/CloseButton");
		GameHost.Click("lootItem/window/CloseButton");

		// The frozen thing is planted wherever the walk ended, and using it spends the torch.
		InteractiveStuff frozen = PutInRoom("FrozenThing");
		frozen.successChance = 1f;
		Use(frozen);
		Assert.Equal(0, Owned(Content.Torch));
		Assert.Equal(3, GM.entryHero.Count); // the one in the ice joins
		Use(PutInRoom("BendingMachine"));
		TestGame.Click("LootIcon0");
		Assert.Equal(0, Owned(Content.Coin));
		Assert.Equal(1, Owned(Content.Soda));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HeroEnhancementAsksForAHeroAndWorksOnThatOne()
	{
		NewGameInDungeon();
		// Every hero starts at 50 percent condition, so only the chosen hero can rise above it.
		foreach (HeroControl hero in GM.entryHero) hero.stats.condition.percent = 50;
		Use(PutInRoom("HeroEnhancement"), 1f);
		Assert.True(DM.UI.selectHero.gameObject.activeSelf);
		// Slot1 picks the second hero. Hero 1 must improve while hero 0 stays at 50.
		TestGame.Click("SelectHero/table/Slot1");
		GameHost.Wait(5f);
		Assert.False(DM.UI.selectHero.gameObject.activeSelf);
		Assert.True(GM.entryHero[1].stats.condition.percent > 50);
		Assert.Equal(50, GM.entryHero[0].stats.condition.percent);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void MerchantOpensItsShopAndSells()
	{
		NewGameInDungeon();
		// A fixed 1000 gold makes the price check exact: after one purchase, gold is 1000 minus
		// the item's cost.
		GM.ownGold = 1000;
		Use(PutInRoom("Merchant", STATE.NONE, DUNGEONEVENT.MERCHANT));
		Assert.True(UM.merchantShop.window.activeSelf);
		ShopItemSlot slot = UM.merchantShop.slots[0];
		Assert.True(slot.gameObject.activeSelf);
		int owned = Owned(slot.shopItem.item);
		TestGame.Click("MerchantSlot0/itemIcon");
		Assert.Equal(owned + 1, Owned(slot.shopItem.item));
		Assert.Equal(1000 - slot.shopItem.item.itemCost, GM.ownGold);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void BonfireRestoresStaminaAndSaves()
	{
		NewGameInDungeon();
		GM.SetGameRecord("CompletedQuest", 1); // stamina counts from the first completed quest on
		// Stamina starts at 10 and the save file is deleted first, so the file existing afterwards
		// shows that the bonfire saved.
		DM.staminaLeft = 10;
		string save = System.IO.Path.Combine(Application.persistentDataPath, "Profile" + GM.profileIndex);
		System.IO.File.Delete(save);
		Use(PutInRoom("Bonfire", STATE.NONE, DUNGEONEVENT.REST));
		// The bonfire adds half the default stamina, rounded. With a default of 40, the result is
		// 10 + 20 = 30.
		Assert.Equal(10 + Mathf.RoundToInt(DM.staminaDefault * 0.5f), DM.staminaLeft);
		Assert.True(System.IO.File.Exists(save));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PortalMovesThePartyToItsOtherEnd()
	{
		NewGameInDungeon();
		DungeonRoom start = DM.playerRoom, far = DM.rooms[2];
		InteractiveStuff portal = PutInRoom("Portal");
		PutInRoom("Portal", STATE.NONE, DUNGEONEVENT.MISC, far);
		// The two portals' rooms are linked to each other by hand, so the test does not depend on
		// generation pairing them.
		start.passage.connectedRoom = far;
		far.passage.connectedRoom = start;
		Use(portal, 10f);
		Assert.Equal(far, DM.playerRoom);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ObstacleBlocksTheWayUntilCleared()
	{
		NewGameInDungeon();
		DungeonRoom room = DM.playerRoom;
		// Both sides of the passage are blocked: this room's east side and its neighbour's west
		// side. The props are then turned on again, so the obstacle shows in place of the east
		// arrow.
		room.passage.blocked[(int)DUNGEONDIR.EAST] = true;
		room.passage.room[(int)DUNGEONDIR.EAST].passage.blocked[(int)DUNGEONDIR.WEST] = true;
		DM.BG.TurnOnRoomProps(room);
		InteractiveStuff obstacle = DM.BG.obstacle[(int)DUNGEONDIR.EAST];
		Assert.True(obstacle.gameObject.activeSelf);
		Assert.False(DM.BG.moveArrow[(int)DUNGEONDIR.EAST].gameObject.activeSelf);

		// Clearing the obstacle must unblock the east side and bring its move arrow back. The
		// arrow is then used to walk through.
		Use(obstacle);
		Assert.False(room.passage.blocked[(int)DUNGEONDIR.EAST]);
		Assert.True(DM.BG.moveArrow[(int)DUNGEONDIR.EAST].gameObject.activeSelf);
		Use(DM.BG.moveArrow[(int)DUNGEONDIR.EAST], 10f);
		Assert.Equal(room.passage.room[(int)DUNGEONDIR.EAST], DM.playerRoom);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AmbushedStuffStartsABattle()
	{
		NewGameInDungeon();
		// The AMBUSHED state turns the use into a battle against the expected monsters.
		Use(PutInRoom("BeeHive", STATE.AMBUSHED));
		Assert.Equal("Battle", GameHost.Scene);
		Assert.Equal(Content.Slimes, GM.eventMonster);
	}

	/// <summary>The genie in the player's room, awake and offering its choices.</summary>
	static IS_Genie AwakeGenie()
	{
		var genie = (IS_Genie)PutInRoom("Genie");
		Use(genie, 5f);
		Assert.True(DM.UI.choiceMenu.gameObject.activeSelf);
		return genie;
	}

	/// <summary>A wish of the genie, run as its choice slot runs it.</summary>
	static void Wish(IS_Genie genie, string method, object argument = null)
	{
		// The wish is searched among the events of every slot, not only the shown ones. It matches
		// by method name and, when an argument is given, by the first parameter. First throws if
		// nothing matches.
		EventDelegate wish = genie.choiceSlots.SelectMany(slot => slot.choiceEvent)
			.First(e => e.methodName == method && (argument == null || Equals(e.parameters[0].value, argument)));
		wish.Execute();
		GameHost.Wait(15f);
		// Running a wish directly skips the menu click, yet the choice menu must still be closed
		// afterwards.
		Assert.False(DM.UI.choiceMenu.gameObject.activeSelf);
	}

	[Fact]
	public void GenieOffersThreeOfItsChoicesAndGrantsItemsGoldRoomsAndPower()
	{
		NewGameInDungeon();
		GM.SetGameRecord("CompletedQuest", 1);
		IS_Genie genie = AwakeGenie();
		// Exactly three choice slots are active. Cancelling still counts as finishing the room's
		// event.
		Assert.Equal(3, genie.choiceSlots.Count(slot => slot.gameObject.activeSelf));
		TestGame.Click("ChoiceMenu/CancelButton");
		Assert.False(DM.UI.choiceMenu.gameObject.activeSelf);
		Assert.True(DM.playerRoom.eventFinished);

		Wish(AwakeGenie(), "NGUI_GiveItem", Content.Soda);
		Assert.True(UM.lootItem.window.activeSelf);
		TestGame.Click("LootIcon0");
		Assert.Equal(1, Owned(Content.Soda));
		TestGame.Click("lootItem/window/CloseButton");
		GameHost.Wait(3f);
		Assert.True(DM.playerRoom.eventFinished);

		// Without an argument, the first GiveItem choice is used, whatever item it carries.
		Wish(AwakeGenie(), "NGUI_GiveItem");
		Assert.True(UM.lootItem.window.activeSelf);
		TestGame.Click("lootItem/window/CloseButton");

		int gold = GM.ownGold;
		Wish(AwakeGenie(), "NGUI_GiveGold");
		// The gold wish either opens loot or takes half the gold, rounded. For example, 100 gold
		// leaves 50.
		Assert.True(UM.lootItem.window.activeSelf || GM.ownGold == gold - Mathf.RoundToInt(gold * 0.5f));
		UM.CloseAllWindow();

		// The first room with no event is tracked. The wish should make it a treasure room and
		// mark it spotted; after ResetRoom, the rest wish is expected to pick the same room again.
		DungeonRoom free = DM.rooms.First(r => r.dungeonEvent == DUNGEONEVENT.NONE);
		Wish(AwakeGenie(), "NGUI_MakeRoomEvent", DUNGEONEVENT.TREASURE);
		Assert.Equal(DUNGEONEVENT.TREASURE, free.dungeonEvent);
		Assert.True(free.spoted);
		free.ResetRoom();
		Wish(AwakeGenie(), "NGUI_MakeRoomEvent", DUNGEONEVENT.REST);
		Assert.Equal(DUNGEONEVENT.REST, free.dungeonEvent);

		// All heroes at 1 HP and stamina at 10 show that the skill wish both heals the party and
		// leaves stamina at 30.
		foreach (HeroControl hero in GM.entryHero) hero.stats.HP = 1;
		DM.staminaLeft = 10;
		Wish(AwakeGenie(), "NGUI_UseSkill");
		Assert.True(GM.entryHero.All(h => h.stats.HP > 1));
		Assert.Equal(30, DM.staminaLeft);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void GenieGrantsMapWisdomQuestTeleportAndBattle()
	{
		NewGameInDungeon();
		Wish(AwakeGenie(), "NGUI_RevealMap");
		Assert.True(DM.isMapRevealed);
		Assert.True(DM.rooms.All(r => r.revealed));
		Wish(AwakeGenie(), "NGUI_EraseMap");
		// After the erase, a room away from the start is expected to be unrevealed again.
		Assert.False(DM.rooms[2].revealed);

		foreach (HeroControl hero in GM.entryHero) hero.stats.condition.percent = 10;
		Wish(AwakeGenie(), "NGUI_RecoverMental");
		Assert.True(GM.entryHero.All(h => h.stats.condition.percent > 10));
		CharacterStats aria = GM.entryHero[0].stats;
		int passives = aria.passives.Count;
		// Level 3 is set before the trait wish, which must add exactly one passive.
		aria.level = 3;
		Wish(AwakeGenie(), "NGUI_GetTrait");
		Assert.Equal(passives + 1, aria.passives.Count);
		Wish(AwakeGenie(), "NGUI_GetCodex");
		TestGame.Click("codexGet/window"); // the wish ends when the codex window is closed
		GameHost.Wait(0.5f);
		Assert.Contains("Farewell!", Shown);
		GameHost.Wait(3f);
		Assert.True(DM.playerRoom.eventFinished);
		// The codex is read back from the saved profile. Exactly one entry across the four lists
		// must be marked found.
		Codex saved = ES2.Load<Codex>("Profile0?tag=codex");
		Assert.Equal(1, new[] { saved.history, saved.geography, saved.trivia, saved.rumor }.Sum(kind => kind.Count(found => found)));

		Wish(AwakeGenie(), "NGUI_StartQuest");
		Assert.Contains(GM.quests, q => q.data == Content.GenieQuest);

		Wish(AwakeGenie(), "NGUI_Teleport");
		Assert.Equal(DUNGEONEVENT.EXIT, DM.playerRoom.dungeonEvent);
		Assert.Empty(Engine.Errors);

		// The battle wish runs in a fresh game, because the teleport has moved the party to the
		// exit.
		NewGameInDungeon();
		Wish(AwakeGenie(), "NGUI_StartBattle");
		Assert.Equal("Battle", GameHost.Scene);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ForgeTakesTheOfferedItemsAndGivesWhatItMakes()
	{
		NewGameInDungeon();
		IM.MakeItem(Content.OldSword);
		Use(PutInRoom("Forge"), 1f);
		// The offer window belongs to the IS_Forge in ISList. The old sword is the single item
		// offered.
		ItemOffer offer = DM.ISList.OfType<IS_Forge>().First().itemOffer;
		Assert.True(offer.gameObject.activeSelf);
		Assert.Single(offer.itemIcons);
		// The icon is clicked by sending OnClick to it directly, which moves it into the first
		// offer slot.
		offer.itemIcons[0].SendMessage("OnClick");
		Assert.True(offer.offerIcons[0].gameObject.activeSelf);
		TestGame.Click("ItemOffer/acceptButton");
		// The accept button opens a confirmation, and this click confirms it.
		TestGame.Click("accept");
		GameHost.Wait(5f);
		Assert.False(offer.gameObject.activeSelf);
		Assert.Equal(0, Owned(Content.OldSword));
		Assert.True(UM.lootItem.window.activeSelf);
		// The forge's product must be either the sword back or the first essence.
		Assert.Contains(UM.lootItem.icons, i => i.gameObject.activeSelf && (i.data == Content.OldSword || i.data == Content.Essences[0]));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StatuesAndTheCannonChangeTheMap()
	{
		NewGameInDungeon();
		// Every room is revealed first, so the statue's effect shows as a room hidden again.
		DM.RevealAllRoom();
		Use(PutInRoom("FallenDragonStatue"));
		Assert.False(DM.rooms[2].revealed);

		// The first battle room is tracked. The cannon, with success forced, must finish that
		// room's event from a distance.
		DungeonRoom battle = DM.rooms.First(r => r.dungeonEvent == DUNGEONEVENT.BATTLE);
		InteractiveStuff cannon = PutInRoom("Cannon");
		cannon.successChance = 1f;
		Use(cannon, 10f);
		Assert.True(battle.eventFinished);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheQuestsShrineEndsTheQuestAfterItsDialogue()
	{
		NewGameInDungeon();
		// Points the quest's goal dialogue at the opening dialogue. The 60-second wait lets the
		// shrine play it through.
		GM.playingQuest.goal_Dialog = GM.dialogDB.Find(d => d.name == "Dialog_Dungeon_Opening");
		Use(PutInRoom("CultShrine", STATE.NONE, DUNGEONEVENT.EXIT), 60f);
		Assert.True(DM.UI.questClear.window.activeSelf);
		Assert.True(DM.playerRoom.eventFinished);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EveryKindIsUsedInARoomAndShowsItsResult()
	{
		// Rerun whenever a use leaves the dungeon, for example after a battle, so each key is
		// tried in a dungeon room.
		void Start()
		{
			NewGameInDungeon();
			GM.playingQuest.goal_Dialog = GM.dialogDB.Find(d => d.name == "Dialog_Dungeon_Opening");
		}
		Start();
		// ToList takes the names up front, so the loop does not enumerate ISList while new games
		// are started.
		foreach (string key in DM.ISList.Select(x => x.name).ToList())
		{
			if (GameHost.Scene != "Dungeon") Start();
			InteractiveStuff stuff = PutInRoom(key);
			// The interaction text is blanked and the speech bubbles counted first, so any new
			// message or bubble after the use counts as a result.
			UM.popupText.interaction.text = "";
			int bubbles = UM.speechBubble.Count;
			Use(stuff, 1f);
			bool spoke = UM.speechBubble.Count > bubbles;
			GameHost.Wait(19f);
			GameObject[] windows = { UM.lootItem.window, UM.merchantShop.window, DM.UI.choiceMenu.gameObject, DM.UI.selectHero.gameObject,
				DM.UI.questClear.window, (stuff as IS_Forge)?.itemOffer.gameObject };
			// Any one of these counts as a result: a battle, a finished event, a message, a new
			// bubble or an open window. The forge entry is null for other kinds and is skipped.
			bool shown = GameHost.Scene == "Battle" || DM.playerRoom.eventFinished || UM.popupText.interaction.text != "" || spoke
				|| windows.Any(w => w != null && w.activeSelf);
			Assert.True(shown, key);
			Assert.Empty(Engine.Errors);
			// Outside the dungeon the next key restarts the game. Inside, every window is closed
			// and input is enabled again so the next stuff can be clicked.
			if (GameHost.Scene != "Dungeon") continue;
			foreach (GameObject window in windows.Where(w => w != null)) window.SetActive(false);
			UM.PreventInput(false);
		}
	}
}
