using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene-level controller reached through Singleton&lt;TownManager&gt;. Each nested serializable
/// class groups the inspector references for one town window, and the methods below read and write
/// them.
/// </summary>
public class TownManager : Singleton<TownManager>
{
    public GameObject townUI;
    public GameObject menuObj;
    public TweenPosition menuTween;
    public UnityStandardAssets.ImageEffects.Blur blur;
    /// <summary>
    /// Town menu buttons. ShowMenuDialogEventIcon uses each button's GameObject name as a switch
    /// and dialog key suffix, and hides indices 2 and 4 by position, so this list's order matters.
    /// SetNavTownMenuButton falls back to element 0.
    /// </summary>
    public List<GameObject> menuButtons;

    public SelectedMenu selectedMenu;
    public Craft craft;
    public Shop shop;
    public HeroShop heroShop;
    public Upgrade upgrade;
    public WorldMap worldMap;
    public NPCtalk npcTalk;
    public Bless bless;
    public LostAndFound lostAndFound;

    /// <summary>
    /// Cached singletons set in Awake, so any method called before Awake would find them null.
    /// </summary>
    private ItemManager IM;
    private GameManager GM;
    private UIManager UM;

    [Header("<Misc>")]
    public List<GameObject> TownBGs;
    public bool falseBool = false;
    public bool trueBool = true;
    /// <summary>
    /// Name of the menu currently open, or "TownMenu" for the hub. It forms the "Dialog_" key that
    /// IE_ShowTownMenu polls and decides which catalog ToggleCatalogs shows.
    /// </summary>
    public string currentMenuName = string.Empty;
    /// <summary>
    /// Checked and cleared by IE_OpenSelectedMenu after the town menu hides; when true, the
    /// sub-menu is not opened.
    /// </summary>
    public bool isMenuWasClosedByDialog = false;
    /// <summary>
    /// Remembered hover target used to put controller focus back when the town menu returns.
    /// </summary>
    public TownMenu lastHoveredMenu = null;
    public int tavernHeroCount;

    /// <summary>
    /// Crafting window references. The three catalogs are pooled CraftingItem lists that
    /// RenewCraftItems grows as needed and never shrinks.
    /// </summary>
    [Serializable]
    public class Craft
    {
        public GameObject window;
        public UITable table;
        public List<SubMenuFolder> folder;
        public GameObject prefab;
        public UIScrollView scroll;
        public ItemInformation itemInfo;
        public List<MaterialIcon> materialIcon;
        public UIGrid materialGrid;
        public PressButton button;
        public List<CraftingItem> smithyCatalog;
        public List<CraftingItem> alchemyCatalog;
        public List<CraftingItem> marketCatalog;
        public List<TownSubTab> tabs;
        public UIGrid tabGrid;
        public UIButton craftButton;
        public UISprite craftButtonIcon;
        public UILabel craftButtonLabel;
        public UIPanel panel;
        /// <summary>
        /// Captured in Start from the panel's local position and clip offset.
        /// </summary>
        [HideInInspector] public Vector3 panelLocalPotision;
        [HideInInspector] public Vector2 panelOffset;
    }

    /// <summary>
    /// Shop window. slots is a fixed pool filled by RenewThrowItemSlots, and tabs are filtered per
    /// building by ActivateTab.
    /// </summary>
    [Serializable]
    public class Shop
    {
        public GameObject window;
        public UITable table;
        public List<ShopItemSlot> slots;
        public List<TownSubTab> tabs;
        public UIGrid tabGrid;
        public UIScrollView scroll;
        public UILabel gold;
        public GameObject tabWindow;
    }

    /// <summary>
    /// Tavern hero shop. hireList is a fixed pool filled from GM.tavernHeroes, while resurrectList
    /// is rebuilt from a prefab every time RenewDeadHeroList runs.
    /// </summary>
    [Serializable]
    public class HeroShop
    {
        public GameObject window;
        public UIScrollView scroll;
        public List<HeroShopSlot> hireList;
        public UITable hireTable;
        public List<HeroShopSlot> resurrectList;
        public UITable resurrectTable;
        public GameObject heroShopSlotPrefab;
        public UILabel listName;
        public GameObject heroInfoWindow;
        public UISprite heroIcon;
        public UILabel heroName;
        public UILabel heroJob;
        public UILabel heroLevel;
        public GameObject heroEquip;
        public List<HeroEquipmentIcon> heroEquipIcons;
        public UIGrid heroEquipGrid;
        public UILabel jobDescription;
        public List<TraitSlot> traitLabels;
        public UISprite exploreSkillIcon;
        public UILabel exploreSkillName;
        public UILabel exploreDescription;
        public UILabel noDeadHeroNotice;
        public TweenScale heroTableTween;
        public PressButton button;
        public PressButton renewButton;
        public UILabel gold;
        public UILabel ownHeroCount;
        public UIScrollBar scrollBar;
        /// <summary>
        /// Price of rerolling the tavern list, set by SetHeroShop from the tavern level and charged
        /// by NGUI_RenewHeroShop.
        /// </summary>
        public int renewCost;
    }

    /// <summary>
    /// Building upgrade screen. upgradeCostDatas holds one table per building, in the order
    /// TownHall, Tavern, Smithy, AlchemyLab, Church, Market, and each table is indexed by current
    /// level. tavern_hero and church_bless are indexed by building level.
    /// </summary>
    [Serializable]
    public class Upgrade
    {
        public GameObject window;
        public UISprite gauge;
        public UILabel level;
        /// <summary>
        /// Level of the building shown on the upgrade screen, copied from GM.level by
        /// SetUpgradeGauge.
        /// </summary>
        public int curLevel;
        public PressButton button;
        /// <summary>
        /// Menu name saved by SetUpgradeGauge so UpgradeMenu knows which building level to raise.
        /// </summary>
        public string openedMenu;
        /// <summary>
        /// Cost slots. Element 0 is always treated as gold by UpgradeMenu and the rest as inventory
        /// items.
        /// </summary>
        public List<MaterialIcon> costItems;
        public GameObject reward_shopCraft;
        public List<UpgradeRewardIcon> rewardItems_shop;
        public List<UpgradeRewardIcon> rewardItems_craft;
        public UILabel label_rewardDescription;
        public ShopData rewardData_smithyShop;
        public ShopData rewardData_smithyCraft;
        public ShopData rewardData_alchemyLabShop;
        public ShopData rewardData_alchemyLabCraft;
        public List<ShopData> upgradeCostDatas;
        public UIGrid grid_craftReward;
        public UIGrid grid_shopReward;
        public UILabel label_AriaLevelTerm;
        /// <summary>
        /// Number of heroes offered in the tavern, indexed by tavern level.
        /// </summary>
        public List<int> tavern_hero;
        /// <summary>
        /// Fractional bless discount per church level above 1, used both in the bless price and in
        /// the upgrade description.
        /// </summary>
        public float church_discount;
        /// <summary>
        /// Number of blesses granted per visit, indexed by church level; also the upper index of
        /// the bless buff pool.
        /// </summary>
        public List<int> church_bless;
        public GameObject upgrade;
        public UILabel label_upgradeFinished;
    }

    /// <summary>
    /// World map window. regionGrids are indexed by the integer value of a quest's region.
    /// </summary>
    [Serializable]
    public class WorldMap
    {
        public GameObject window;
        public List<UIGrid> regionGrids;
        /// <summary>
        /// Runtime-created quest markers; RenewWorldMapQuestSpot destroys and rebuilds them every
        /// time the map opens.
        /// </summary>
        public List<QuestSpot> questSpots;
        public GameObject questSpotPrefab;
        public TweenScale tweenScale;
        public TweenAlpha tweenAlpha;
        public GameObject expeditionWindow;
        public GameObject heroIndicaterPosition;
        public UIManager.QuestInfo questInfo;
        public GameObject arena;
        public GameObject ancientCity;
        public TweenAlpha windowTweenAlpha;
    }

    /// <summary>
    /// Tavern NPC conversation slots, a fixed pool filled by RenewTavernNPCslot.
    /// </summary>
    [Serializable]
    public class NPCtalk
    {
        public List<NPCSlot> slots;
        public UIGrid grid;
    }

    /// <summary>
    /// Church blessing. cost is the base price per church level, and finalCost is the discounted
    /// price computed by SetBlessButton and charged by BlessHero.
    /// </summary>
    [Serializable]
    public class Bless
    {
        public GameObject window;
        public PressButton button;
        public UILabel countLeft;
        public int cost;
        public int finalCost;
        /// <summary>
        /// Pool of buffs a bless may grant; IE_BlessHero picks an index from 0 up to church_bless
        /// at the current church level.
        /// </summary>
        public List<BuffDebuff> buffs;
    }

    /// <summary>
    /// Lost-and-found window showing IM.lostItem, capped at the number of icons.
    /// </summary>
    [Serializable]
    public class LostAndFound
    {
        public GameObject window;
        public UILabel label_noItems;
        public UIGrid grid;
        public List<LostItemIcon> icons;
    }

    void Awake()
    {
        // Cached in Awake so Start and later calls can use the managers.
        IM = ItemManager.Instance;
        GM = GameManager.Instance;
        UM = UIManager.Instance;
    }

    void Start()
    {
        // Opens in the plain town state: sub-menu, world map and quest info are hidden and the
        // main menu object is shown.
        selectedMenu.gameObject.SetActive(false);
        worldMap.window.SetActive(false);
        UM.questInfo.window.SetActive(false);
        menuObj.SetActive(true);

        // Runs only on the first town load after a finished quest; the flag is cleared further
        // down, so this block runs once per completed quest.
        if (GM.hasQuestCompleted)
        {
            // Craft lists and shop stock are rebuilt from the current building levels. Each shop
            // list is cleared first because the register calls add to the given list.
            IM.RegisterCraftItemsByLevel();

            IM.smithyShopItems.Clear();
            IM.alchemyShopItems.Clear();
            IM.marketShopItems.Clear();
            IM.RegistShopDBToList(GM.level.smithy, IM.equipShopDB, IM.smithyShopItems);
            IM.RegistShopDBToList(GM.level.alchemyLab, IM.itemShopDB, IM.alchemyShopItems);
            RegisterMarketItems();

            // Rolls a new set of tavern heroes, with the count taken from the tavern-hero table at
            // the current tavern level.
            RegisterTavernHeroes(upgrade.tavern_hero[GM.level.tavern]);

            // Completing a main quest marks every switch whose key contains "NPC_Tavern" as done.
            if (GM.playingQuest.type == QUESTTYPE.MAIN)
            {
                for (int i = 0; i < GM.switches.Count; i++)
                {
                    if (GM.switches[i].key.Contains("NPC_Tavern"))
                    {
                        GM.switches[i].isDone = true;
                    }
                }
            }

            // Drops the finished quest from the accepted-quest list by comparing each entry's data
            // with the quest just played.
            for (int i = 0; i < GM.quests.Count; i++)
            {
                if (GM.quests[i].data == GM.playingQuest)
                {
                    GM.quests.Remove(GM.quests[i]);
                }
            }
            GM.hasQuestCompleted = false;

            // Bless uses are refilled to the church level's allowance after each quest.
            GM.blessCount = upgrade.church_bless[GM.level.church];

            // After more than two completed quests, every quest return flips day and night. The
            // record reaching exactly 3 also fires the event switch once.
            if (GM.GetGameRecord("CompletedQuest") > 2)
            {
                if (GM.gameTime == GameTime.Day)
                    GM.gameTime = GameTime.Night;
                else
                    GM.gameTime = GameTime.Day;

                if (GM.GetGameRecord("CompletedQuest") == 3)
                {
                    GM.AdjustSwitch("Event_GameTimeChanged", true);
                }
            }

            RegisterRepeatableQuest();

            //  Rest ownheros
            for (int i = 0; i < GM.ownHeroList.Count; i++)
            {
                for (int n = GM.ownHeroList[i].stats.buffs.Count - 1; n >= 0; n--)
                {
                    GM.ownHeroList[i].stats.buffs[n].DestroyBuff();
                }
            }
        }

        // The reinforcement dialog switch is set false until the chapter-3 event switch holds.
        if (!GM.CheckSwitchConditions("Event_Chapter3"))
        {
            GM.AdjustSwitch("Dialog_TownMenu_WaitForReinforcement", false);
        }
        // The menu is shown before playingQuest is cleared; ShowTownMenu only starts a coroutine,
        // whose first frame runs before the next lines.
        ShowTownMenu(true);

        GM.playingQuest = null;
        GM.questEvent = null;

        ChangeTownBG();

        // After a wipe where nobody in the party is already dead, one random party member without
        // the first aria passive dies. If all members have that passive, nobody dies. The flag is
        // cleared either way.
        if (GM.wasAnnihilated)
        {
            if (GM.entryHero.Find(x => x.stats.cha_State == CHA_STATE.DEAD) == null)
            {
                var mortalHeroes = GM.entryHero.FindAll(x => !x.stats.passives.Contains(GM.ariaPassives[0]));
                if (mortalHeroes.Count > 0)
                {
                    var deadHero = mortalHeroes[UnityEngine.Random.Range(0, mortalHeroes.Count)];
                    deadHero.stats.cha_State = CHA_STATE.DEAD;
                    GM.RemoveHeroFromEntry(deadHero);
                    GM.SetGameRecord("HeroDead", 1, false);
                    UM.OpenDeadHeroWindow(deadHero);
                }
            }
            GM.wasAnnihilated = false;
        }

        // Once dead or fled heroes are removed, an empty party gets the first owned hero placed in
        // the front line, so an expedition always has someone.
        GM.RemoveDeadorFleeHero();
        if (GM.entryHero.Count == 0)
        {
            GM.entryHero.Add(GM.ownHeroList[0]);
            GM.entryHero[0].stats.cha_Position = CHA_POSITION.FRONTLINE;
        }
        UM.party.InitializeHeroIndicaters();

        // Rebuilds the three craft catalogs on every town load, not just after a quest.
        RenewCraftItems(IM.smithyCraftItems, craft.smithyCatalog);
        RenewCraftItems(IM.alchemyCraftItems, craft.alchemyCatalog);
        RenewCraftItems(IM.marketCraftItems, craft.marketCatalog);

        RenewTavernHeroSlot();
        RenewDeadHeroList();

        // Resets expedition settings to their town defaults.
        GM.maxEntry = 5;
        GM.startingHeroCount = 0;
        // The craft scroll panel's resting position and clip offset are captured once here, after
        // the catalogs are laid out.
        craft.panelLocalPotision = craft.panel.gameObject.transform.localPosition;
        craft.panelOffset = craft.panel.clipOffset;

        // Lighting preset name is built from the time of day, for example "Default_Night".
        GM.lightCon.ChangeLightColor("Default_" + GM.gameTime.ToString());

        // A condition at or below 50 percent sets a low-condition event switch; index 0 and index
        // 1 of the owned list are checked separately.
        if (GM.ownHeroList[0].stats.condition.percent <= 50) 
        {
            GM.AdjustSwitch("Event_ConditionLowAria", true);
        }

        if (GM.ownHeroList[1].stats.condition.percent <= 50)
        {
            GM.AdjustSwitch("Event_ConditionLowTila", true);
        }

        // Starts the idle speech loop; calling it again restarts the loop.
        PopupRandomIdleSpeech(true);
    }

    /// <summary>
    /// Passing true returns to the town menu; passing false hides it so a sub-menu or the map can
    /// take over.
    /// </summary>
    public void ShowTownMenu(bool forward)
    {
        StartCoroutine(IE_ShowTownMenu(forward));
    }

    /// <summary>
    /// Shared by ShowTownMenu and IE_OpenSelectedMenu. It blocks input while tweens run, then plays
    /// any queued dialog for currentMenuName, one after another, before restoring focus and
    /// autosaving.
    /// </summary>
    private IEnumerator IE_ShowTownMenu(bool forward)
    {
        UM.PreventInput(true);

        townUI.SetActive(true);

        menuTween.Play(forward);
        UM.party.gameObject.SetActive(true);
        UM.party.tween.Play(forward);
        // Blur goes on when the menu slides away and off when it returns.
        UM.TurnOnOffBGBlur(!forward);

        foreach (GameObject menu in menuButtons)
        {
            // Menu buttons can be clicked and navigated only while the menu is shown.
            menu.GetComponent<BoxCollider>().enabled = forward;
            menu.GetComponent<UIKeyNavigation>().enabled = forward;
        }

        if (forward)
        {
            currentMenuName = "TownMenu";
        }

        // Waits a frame so the tweens and activations above take effect before switches are
        // re-evaluated.
        yield return null;

        GM.CheckEventSwitches();
        ShowMenuDialogEventIcon();

        // After the half-second tween window, input is unblocked before dialogs start.
        yield return new WaitForSeconds(0.5f);
        UM.PreventInput(false);

        // Fewer than three hires sets the not-hired dialog switch to false.
        if (GM.GetGameRecord("HiredHero") < 3)
        {
            GM.AdjustSwitch("Dialog_TownMenu_NotHiredHero", false);
        }

        // Keeps starting the next startable "Dialog_<menu>" dialog until none remains. The town UI
        // is hidden while a dialog or the help window is up, and input is blocked for half a
        // second between back-to-back dialogs.
        DialogData dialog = GM.GetDialog("Dialog_" + currentMenuName, false);
        while (dialog != null)
        {
            townUI.SetActive(false);

            UM.StartDialog(dialog);
            while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
            {
                yield return null;
            }

            dialog = GM.GetDialog("Dialog_" + currentMenuName, false);

            if (dialog != null)
            {
                UM.PreventInput(true);

                yield return new WaitForSeconds(0.5f);
            }
        }

        // Focus is restored only after every dialog has finished.
        SetNavTownMenuButton();

        // Autosaves whenever the hub is shown, except on the first show right after loading a
        // save; the loaded flag is then cleared.
        if (forward && !GM.wasLoaded)
        {
            GM.SaveGame(string.Empty);
        }

        GM.wasLoaded = false;
    }

    /// <summary>
    /// Restores the town UI after an external dialog ends. When a building menu was open it brings
    /// back that NPC's portrait without voice, its tabs, and the tavern NPC list.
    /// </summary>
    public void TurnOnTownUIWhenDialogisFinished()
    {
        townUI.SetActive(true);
        ShowMenuDialogEventIcon();

        if (currentMenuName != "TownMenu")
        {
            ShowNPCPortrait(currentMenuName, false);
            ActivateTabfromSubMenu(currentMenuName);

            if (currentMenuName == "Tavern")
            {
                RenewTavernNPCslot();
            }

            UM.TurnOnOffBGBlur(true);
        }

        SetNavTownMenuButton();
    }

    /// <summary>
    /// Gives controller focus back to the town menu, unless a building menu, the main menu or help
    /// is open.
    /// </summary>
    public void SetNavTownMenuButton()
    {
        if (selectedMenu.gameObject.activeInHierarchy)
            return;

        if (UIManager.Instance.mainMenuWindow.activeInHierarchy || UIManager.Instance.help.isActiveAndEnabled)
            return;

        if (lastHoveredMenu != null)
        {
            UM.SetNavigation(lastHoveredMenu.gameObject, false);
            UM.lastHoveredObj = lastHoveredMenu.gameObject;
        }
        else
        {
            UM.SetNavigation(menuButtons[0], false);
            UM.lastHoveredObj = menuButtons[0];
        }
    }

    /// <summary>
    /// Refreshes which menu buttons exist and which show the pending-dialog marker, and returns
    /// true if any marker is shown. IE_OpenWorldMap uses that result to hold the player in town
    /// until queued talks are heard.
    /// </summary>
    public bool ShowMenuDialogEventIcon()
    {
        bool appeared = false;
        for (int i = 0; i < menuButtons.Count; i++)
        {
            GameObject icon = menuButtons[i].transform.Find("MenuDialogEventIcon").gameObject;
            icon.SetActive(false);

            // A button is visible only while its "TownMenuActivate_<button name>" switch holds.
            if (GM.CheckSwitchConditions("TownMenuActivate_" + menuButtons[i].name))
            {
                menuButtons[i].SetActive(true);
            }
            else
            {
                menuButtons[i].SetActive(false);
            }

            // These story-state overrides hide buttons 2 and 4 by list position; they sit inside
            // the loop, so they run again on each pass after the per-button rule.
            if (GM.CheckSwitchConditions("Quest_Main_RescueEmma") && !GM.CheckSwitchConditions("Dialog_TownHall_PastRevealed"))
            {
                menuButtons[2].SetActive(false);
            }

            if (GM.CheckSwitchConditions("Quest_Main_ChaseAcsam") && !GM.CheckSwitchConditions("Quest_Main_ChaseEnyalius"))
            {
                menuButtons[4].SetActive(false);
            }

            if (GM.CheckSwitchConditions("Dialog_Church_OpeningShrineGate", false) && !GM.CheckSwitchConditions("Dialog_Dungeon_IntoTheGate"))
            {
                menuButtons[4].SetActive(false);
            }

            // The marker shows only for visible buttons that have a startable "Dialog_<button
            // name>" dialog.
            if (GM.GetDialog("Dialog_" + menuButtons[i].name, false) && menuButtons[i].gameObject.activeInHierarchy)
            {
                icon.SetActive(true);
                appeared = true;
            }
        }

        return appeared;
    }

    public void OpenSelectedMenu(string menuName)
    {
        StartCoroutine(IE_OpenSelectedMenu(menuName));
    }

    /// <summary>
    /// Hides the town menu through the shared coroutine, which also plays that building's queued
    /// dialogs. It then fills the header, shows only the sub-menu button group named after the
    /// menu, and presses its first button by running its onClick delegates.
    /// </summary>
    private IEnumerator IE_OpenSelectedMenu(string menuName)
    {
        SoundManager.Instance.PlaySound("ItemPickUp");

        currentMenuName = menuName;

        // Waits for the whole hide sequence, dialogs included, before building the sub-menu.
        yield return StartCoroutine(IE_ShowTownMenu(false));

        // A dialog can cancel the open; the flag is consumed here so the next open proceeds.
        if (isMenuWasClosedByDialog)
        {
            isMenuWasClosedByDialog = false;
            yield break;
        }

        if (UM != null)
        {
            PopupRandomIdleSpeech(false);
        }

        selectedMenu.gameObject.SetActive(true);

        selectedMenu.menuName.text = Localization.Get(menuName);
        selectedMenu.description.text = Localization.Get(menuName + "_Description");
        selectedMenu.icon.spriteName = "Town_" + menuName;

        for (int i = 0; i < selectedMenu.subMenuButtons.Count; i++)
        {
            selectedMenu.subMenuButtons[i].gameObject.SetActive(false);

            if (selectedMenu.subMenuButtons[i].name == menuName)
            {
                selectedMenu.subMenuButtons[i].gameObject.SetActive(true);
                // Runs every onClick delegate of the group's first button, which opens that menu's
                // default sub-page.
                for (int x = 0; x < selectedMenu.subMenuButtons[i].buttons[0].button.onClick.Count; x++)
                {
                    selectedMenu.subMenuButtons[i].buttons[0].button.onClick[x].Execute();
                }
            }
        }

        UM.itemInfo.gameObject.SetActive(false);

        ShowNPCPortrait(menuName);
    }

    /// <summary>
    /// Shows the NPC for a building and a random greeting. playVoice is false when the portrait is
    /// restored after a dialog, so the greeting does not replay.
    /// </summary>
    public void ShowNPCPortrait(string menuName, bool playVoice = true)
    {
        // Clears every portrait before one is shown.
        for (int i = 0; i < UM.dialog.illusts.Count; i++)
        {
            UM.dialog.illusts[i].SetDeactive();
        }

        string characterID = string.Empty;
        switch (menuName)
        {
            case "TownHall":
                {
                    characterID = "Stephen";
                    break;
                }
            case "Tavern":
                {
                    characterID = "Mark";
                    break;
                }
            case "Smithy":
                {
                    characterID = "Emma";
                    // The Smithy NPC is replaced while the invasion quest switch holds and the
                    // rescue switch does not.
                    if(GM.CheckSwitchConditions("Quest_Main_LatebraInvasion") && !GM.CheckSwitchConditions("Quest_Main_RescueEmma"))
                    {
                        characterID = "Ivan";
                    }
                    break;
                }
            case "AlchemyLab":
                {
                    characterID = "Chris";
                    break;
                }
            case "Church":
                {
                    characterID = "Lucas";
                    break;
                }
            case "Market":
                {
                    characterID = "Nadiya";
                    break;
                }
        }
        UM.LoadIllust(characterID);
        UM.ShowCharacterIllust(characterID, Emotion.Normal, PortraitPosition.LEFT);
        selectedMenu.NPCname.text = Localization.Get(characterID);

        // Random.Range with ints excludes the maximum, so rand is 0, 1 or 2 and the key ends in
        // "_Greeting_0" to "_Greeting_2".
        int rand = UnityEngine.Random.Range(0, 3);
        string key = "Dialog_" + menuName + "_Greeting_" + rand;

        // Uses the same story condition as the portrait swap, so the alternate NPC gets its own
        // greeting keys.
        if (menuName == "Smithy" && GM.CheckSwitchConditions("Quest_Main_LatebraInvasion") && !GM.CheckSwitchConditions("Quest_Main_RescueEmma"))
        {
            key = "Dialog_" + menuName + "_Greeting_Ivan_" + rand;
        }

        selectedMenu.speech.text = Localization.Get(key);
        if (playVoice)
        {
            SoundManager.Instance.PlayDialogVoice(key);
            SoundManager.Instance.isFadingOut = false;
        }
    }

    /// <summary>
    /// Switches the visible page inside a building menu. It closes the detail popups, shows each
    /// page whose GameObject name is contained in subMenuName, and replays the header tween.
    /// </summary>
    public void ActivateSubMenu(string subMenuName)
    {
        selectedMenu.currentSubMenuName = subMenuName;

        craft.itemInfo.gameObject.SetActive(false);
        UM.questInfo.window.SetActive(false);
        heroShop.heroInfoWindow.SetActive(false);

        for (int i = 0; i < selectedMenu.subMenu.Count; i++)
        {
            selectedMenu.subMenu[i].SetActive(false);

            // Matching is by substring, so a page named "Craft" would be shown for any sub-menu
            // name containing "Craft", and more than one page can match.
            if (subMenuName.Contains(selectedMenu.subMenu[i].name))
            {
                selectedMenu.subMenu[i].SetActive(true);
            }
        }

        selectedMenu.subName.text = Localization.Get(subMenuName);
        selectedMenu.subDescription.text = Localization.Get(subMenuName + "_Description");
        selectedMenu.subIcon.spriteName = "Town_" + subMenuName;
        selectedMenu.subMenuTween.ResetToBeginning();
        selectedMenu.subMenuTween.PlayForward();

        SoundManager.Instance.PlaySound("ItemPickUp");

        SetSubMenuButtonColor(subMenuName);
    }

    /// <summary>
    /// Turns every sub-menu button off, then lights the one named subMenuName and records it as
    /// currentButton. Hidden buttons with the same name are skipped.
    /// </summary>
    public void SetSubMenuButtonColor(string subMenuName)
    {
        for (int i = 0; i < selectedMenu.subMenuButtons.Count; i++)
        {
            for (int j = 0; j < selectedMenu.subMenuButtons[i].buttons.Count; j++)
            {
                selectedMenu.subMenuButtons[i].buttons[j].TurnOnOff(false);
                if (selectedMenu.subMenuButtons[i].buttons[j].name == subMenuName && selectedMenu.subMenuButtons[i].buttons[j].gameObject.activeInHierarchy)
                {
                    selectedMenu.currentButton = selectedMenu.subMenuButtons[i].buttons[j];
                    selectedMenu.subMenuButtons[i].buttons[j].TurnOnOff(true);
                }
            }
        }
    }

    /// <summary>
    /// Shows only the craft catalog of the open building (Smithy, AlchemyLab or Market) and
    /// refreshes the item panel from the first visible entry that is marked selected.
    /// </summary>
    public void ToggleCatalogs()
    {
        List<CraftingItem> catalog = null;

        foreach (CraftingItem cat in craft.smithyCatalog)
        {
            cat.gameObject.SetActive(false);
        }
        foreach (CraftingItem cat in craft.alchemyCatalog)
        {
            cat.gameObject.SetActive(false);
        }
        foreach (CraftingItem cat in craft.marketCatalog)
        {
            cat.gameObject.SetActive(false);
        }

        // The switch covers only the three craft buildings, so currentMenuName must be one of them
        // here.
        switch (currentMenuName)
        {
            case "Smithy":
                catalog = craft.smithyCatalog;
                break;
            case "AlchemyLab":
                catalog = craft.alchemyCatalog;
                break;
            case "Market":
                catalog = craft.marketCatalog;
                break;

        }

        foreach (CraftingItem cat in catalog)
        {
            cat.gameObject.SetActive(true);
        }

        // Stops at the first selected, visible entry; if none is selected, the info panel is left
        // as is.
        for (int i = 0; i < catalog.Count; i++)
        {
            if (catalog[i].selectedBG.enabled && catalog[i].gameObject.activeInHierarchy)
            {
                catalog[i].SetItemInfo();
                return;
            }
        }
    }

    /// <summary>
    /// Shows the subset of category tabs that a building sells or crafts, chosen by substring of
    /// menuName, then clicks the first visible tab to load its list. Menus matching neither Smithy
    /// nor AlchemyLab get the Market set.
    /// </summary>
    public void ActivateTab(string menuName, List<TownSubTab> tabs, UIGrid grid)
    {
        shop.tabWindow.SetActive(true);
        if (menuName.Contains("Smithy"))
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].gameObject.SetActive(false);

                if (tabs[i].name == "Smithy" || tabs[i].name == "WEAPON" || tabs[i].name == "OFFHAND" || tabs[i].name == "CLOTHES" || tabs[i].name == "ACCESSORY" || tabs[i].name == "MATERIAL")
                {
                    tabs[i].gameObject.SetActive(true);
                }
            }
        }
        else if (menuName.Contains("AlchemyLab"))
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].gameObject.SetActive(false);

                if (tabs[i].name == "AlchemyLab" || tabs[i].name == "CONSUMABLE" || tabs[i].name == "MATERIAL")
                {
                    tabs[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].gameObject.SetActive(false);

                if (tabs[i].name == "Market" || tabs[i].name == "CONSUMABLE" || tabs[i].name == "WEAPON" || tabs[i].name == "OFFHAND" || tabs[i].name == "CLOTHES" || tabs[i].name == "ACCESSORY" || tabs[i].name == "MATERIAL")
                {
                    tabs[i].gameObject.SetActive(true);
                }
            }
        }

        // The first tab that is active in the hierarchy, in list order, becomes the default by
        // running its onClick delegates.
        for (int i = 0; i < tabs.Count; i++)
        {
            if (tabs[i].gameObject.activeInHierarchy)
            {
                for (int j = 0; j < tabs[i].button.onClick.Count; j++)
                {
                    tabs[i].button.onClick[j].Execute();
                }
                break;
            }
        }

        shop.scroll.ResetPosition();
        grid.Reposition();
    }

    /// <summary>
    /// A sub-menu name containing "Craft" uses the craft tab row; any other name uses the shop tab
    /// row.
    /// </summary>
    public void ActivateTabfromSubMenu(string menuName)
    {
        if (menuName.Contains("Craft"))
        {
            ActivateTab(menuName, craft.tabs, craft.tabGrid);
        }
        else
        {
            ActivateTab(menuName, shop.tabs, shop.tabGrid);
        }
    }

    /// <summary>
    /// Returns from a building to the hub: restarts idle speech, fades the NPC voice and replays
    /// the town menu forward.
    /// </summary>
    public void CloseSelectedMenu()
    {
        PopupRandomIdleSpeech(true);
        SoundManager.Instance.FadeOutDialogVoice();

        selectedMenu.gameObject.SetActive(false);
        UM.questInfo.window.SetActive(false);
        ShowTownMenu(true);

        SoundManager.Instance.PlaySound("ItemReturn");
    }

    /// <summary>
    /// Fills the shop slot pool from IM.throwItem and hides the category tabs. The pool must hold
    /// at least as many slots as items, since slot i is used for item i.
    /// </summary>
    public void RenewThrowItemSlots()
    {
        foreach (var slot in shop.slots)
        {
            slot.gameObject.SetActive(false);
        }
        shop.tabWindow.SetActive(false);

        for (int i = 0; i < IM.throwItem.Count; i++)
        {
            shop.slots[i].Initialize(IM.throwItem[i]);
        }
        shop.table.Reposition();
    }

    /// <summary>
    /// Sorts craftList by ComparerRank and lays it out in folders. It reuses pooled catalog entries
    /// by index and instantiates new ones only when the list outgrows the pool. Every entry is
    /// first moved back under the craft window and hidden, so leftover entries stay hidden outside
    /// the folder grids.
    /// </summary>
    public void RenewCraftItems(List<ItemData> craftList, List<CraftingItem> catalog)
    {
        craftList.Sort(ComparerRank);
        foreach (CraftingItem cat in catalog)
        {
            cat.transform.SetParent(craft.window.transform);
            cat.gameObject.SetActive(false);
        }

        for (int i = 0; i < craftList.Count; i++)
        {
            UIGrid folder = FindFolderGrid(craftList[i]);
            CraftingItem item = null;

            // Example: with 4 pooled entries and 6 items, items 0 to 3 reuse entries 0 to 3 and
            // items 4 and 5 each instantiate an entry that is appended to the catalog.
            if (i + 1 > catalog.Count)
            {
                item = Instantiate(craft.prefab, folder.transform).GetComponent<CraftingItem>();
                catalog.Add(item);
            }
            else
            {
                item = catalog[i];
                item.transform.SetParent(folder.transform);
            }
            item.gameObject.SetActive(true);

            item.data = craftList[i];
            item.icon.spriteName = craftList[i].itemIconName;
            item.itemName.text = Localization.Get(craftList[i].itemName);
        }

        // Every folder grid and then the outer table are repositioned so the new child counts are
        // laid out.
        craft.folder.ForEach(folder => folder.grid.Reposition());
        craft.table.Reposition();

        craft.itemInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sort key for craft lists: higher rarity first, then higher cost, then item name in reverse
    /// order. The arguments are swapped on purpose to give descending order.
    /// </summary>
    int ComparerRank(ItemData lhs, ItemData rhs)
    {
        int result = rhs.itemRarity.CompareTo(lhs.itemRarity);

        if (result == 0)
        {
            result = rhs.itemCost.CompareTo(lhs.itemCost);
        }
        if (result == 0)
        {
            result = rhs.itemName.CompareTo(lhs.itemName);
        }

        return result;
    }

    /// <summary>
    /// Returns the grid of the folder whose type matches the item and, for typed categories, whose
    /// GameObject name equals the subtype enum text. Other item types go to the first folder of
    /// their type, and the result is null when no folder matches.
    /// </summary>
    public UIGrid FindFolderGrid(ItemData data)
    {
        for (int i = 0; i < craft.folder.Count; i++)
        {
            if (craft.folder[i].type == data.itemType)
            {
                switch (data.itemType)
                {
                    case ITEMTYPE.WEAPON:
                        {
                            if (craft.folder[i].name == data.weaponType.ToString())
                            {
                                return craft.folder[i].grid;
                            }
                            break;
                        }
                    case ITEMTYPE.OFFHAND:
                        {
                            if (craft.folder[i].name == data.offhandType.ToString())
                            {
                                return craft.folder[i].grid;
                            }
                            break;
                        }
                    case ITEMTYPE.CLOTHES:
                        {
                            if (craft.folder[i].name == data.clothesType.ToString())
                            {
                                return craft.folder[i].grid;
                            }
                            break;
                        }
                    case ITEMTYPE.ACCESSORY:
                        {
                            if (craft.folder[i].name == data.accessoryType.ToString())
                            {
                                return craft.folder[i].grid;
                            }
                            break;
                        }
                    case ITEMTYPE.MATERIAL:
                        {
                            if (craft.folder[i].name == data.materialType.ToString())
                            {
                                return craft.folder[i].grid;
                            }
                            break;
                        }
                    default:
                        return craft.folder[i].grid;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Copies each rolled tavern hero into hire slot i and hides the unused slots; hireList must be
    /// at least as long as GM.tavernHeroes.
    /// </summary>
    public void RenewTavernHeroSlot()
    {
        for (int i = 0; i < heroShop.hireList.Count; i++)
        {
            heroShop.hireList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < GM.tavernHeroes.Count; i++)
        {
            heroShop.hireList[i].gameObject.SetActive(true);

            heroShop.hireList[i].data = GM.tavernHeroes[i].data;
            heroShop.hireList[i].heroNameIndex = GM.tavernHeroes[i].heroNameIndex;
            // The name localization key is built as "<job>_Name_<index>", using the name index
            // rolled for that hero.
            UM.ChangeLocalizeKey(heroShop.hireList[i].heroName, heroShop.hireList[i].data.job + "_Name_" + GM.tavernHeroes[i].heroNameIndex);
            UM.ChangeLocalizeKey(heroShop.hireList[i].job, heroShop.hireList[i].data.job.ToString());

            heroShop.hireList[i].portrait.spriteName = heroShop.hireList[i].data.portraitImg;

            heroShop.hireList[i].level = GM.tavernHeroes[i].level;
            heroShop.hireList[i].levelLabel.text = heroShop.hireList[i].level.ToString();
            heroShop.hireList[i].hireCost = GM.tavernHeroes[i].hireCost;

            heroShop.hireList[i].SetBorderColor();

            // The trait list is cleared before copying because slots are reused across rerolls.
            heroShop.hireList[i].trait.Clear();
            for (int j = 0; j < GM.tavernHeroes[i].trait.Count; j++)
            {
                heroShop.hireList[i].trait.Add(GM.tavernHeroes[i].trait[j]); 
            }

            heroShop.hireList[i].tavernHero = GM.tavernHeroes[i];
        }
        heroShop.hireTable.Reposition();
    }

    /// <summary>
    /// Rerolls GM.tavernHeroes with heroCount unique picks from the hireable list. Each pick is
    /// removed from the pool so nobody repeats, and each hero gets a level near the tavern level, a
    /// hire cost and up to three random traits. The result is sorted by job.
    /// </summary>
    public void RegisterTavernHeroes(int heroCount)
    {
        GM.tavernHeroes = new List<TavernHeroes>();

        List<CharacterData> eligibleHero = GM.MakeHireableHeroList();

        for (int i = 0; i < heroCount; i++)
        {
            TavernHeroes tavernHero = new TavernHeroes();
            // While the DLC is owned and the market event switch is unset, the first pass sets the
            // switch and offers that DLC hero. If the first owned hero already has that job, i is
            // stepped back so the slot is refilled randomly.
            if (GM.hasInvokerDLC && !GM.CheckSwitchConditions("Event_InvokerMarket"))
            {
                GM.AdjustSwitch("Event_InvokerMarket", true);
                tavernHero.data = eligibleHero.Find(x => x.name == "Invoker");
                eligibleHero.Remove(tavernHero.data);

                if(GM.ownHeroList[0].stats.job == JOB.INVOKER)
                {
                    i--;
                    continue;
                }
            }
            else
            {
                int rand = UnityEngine.Random.Range(0, eligibleHero.Count);
                tavernHero.data = eligibleHero[rand];
                eligibleHero.Remove(eligibleHero[rand]);
            }

            tavernHero.heroNameIndex = GM.ReturnHeroNameIndex(tavernHero.data.job);

            // Level range comes from the tavern level, and Random.Range excludes the maximum.
            // Example: tavern level 3 gives min 1, clamped to 2, so the level is 2 to 4; tavern 6
            // gives 4 to 7.
            int min = GM.level.tavern - 2;
            if (min < 2) min = 2;
            tavernHero.level = UnityEngine.Random.Range(min, GM.level.tavern + 2);

            // Hire cost is round((level minus 1) squared times 100); level 2 costs 100 and level 4
            // costs 900.
            tavernHero.hireCost = Mathf.RoundToInt(Mathf.Pow(tavernHero.level - 1, 2) * 100);

            if (tavernHero.level >= 2)
            {
                // Traits are rolled through GMstats and the loop stops once level minus 2 equals
                // j. Level 2 gets one trait, level 3 two, level 4 and above three.
                for (int j = 0; j < 3; j++)
                {
                    PassiveData pas = GM.GMstats.AddRandomTrait();
                    tavernHero.trait.Add(pas);

                    if (tavernHero.level - 2 == j) break;
                }
            }

            // GMstats passives are cleared because the trait rolls go through that shared stats
            // object.
            GM.GMstats.passives.Clear();
            tavernHero.trait.Sort((PassiveData o1, PassiveData o2) => { return o1.traitType.CompareTo(o2.traitType); });
            GM.tavernHeroes.Add(tavernHero);
        }

        GM.tavernHeroes.Sort((TavernHeroes o1, TavernHeroes o2) => { return o1.data.job.CompareTo(o2.data.job); });
    }

    /// <summary>
    /// Switches the hero shop between hire mode (name contains "Hire") and resurrect mode. In hire
    /// mode the reroll price is the tavern level squared times 100, so tavern 3 costs 900 gold.
    /// Resurrect mode hides the reroll button and shows a notice when there is nobody to revive.
    /// </summary>
    public void SetHeroShop(string menuName)
    {
        heroShop.noDeadHeroNotice.gameObject.SetActive(false);

        if (menuName.Contains("Hire"))
        {
            heroShop.listName.text = Localization.Get("HireHeroList");
            heroShop.hireTable.gameObject.SetActive(true);
            heroShop.scrollBar.gameObject.SetActive(true);
            heroShop.resurrectTable.gameObject.SetActive(false);

            foreach (var ui in heroShop.hireList)
            {
                ui.selectedLight.enabled = false;
            }
            heroShop.ownHeroCount.enabled = true;
            heroShop.renewButton.gameObject.SetActive(true);
            heroShop.renewCost = Mathf.RoundToInt(Mathf.Pow(GM.level.tavern, 2) * 100);

            heroShop.renewButton.staminaCost.text = heroShop.renewCost + " " + Localization.Get("Gold");
        }
        else
        {
            heroShop.listName.text = Localization.Get("DeadHeroList");
            heroShop.hireTable.gameObject.SetActive(false);
            heroShop.resurrectTable.gameObject.SetActive(true);
            heroShop.heroInfoWindow.SetActive(false);

            if (heroShop.resurrectList.Count > 0)
            {
                foreach (var ui in heroShop.resurrectList)
                {
                    ui.selectedLight.enabled = false;
                }
            }
            else
            {
                heroShop.noDeadHeroNotice.gameObject.SetActive(true);
                heroShop.scrollBar.gameObject.SetActive(false);
            }

            heroShop.ownHeroCount.enabled = false;
            heroShop.renewButton.gameObject.SetActive(false);
        }

        heroShop.hireTable.Reposition();
        heroShop.scroll.ResetPosition();
    }

    /// <summary>
    /// Rebuilds the resurrect list from scratch. Old slots are destroyed, dead owned heroes are
    /// sorted by level from highest, their zero-cost equipment goes back to the inventory, and all
    /// but the ten highest are fired before one slot is created per remaining hero.
    /// </summary>
    public void RenewDeadHeroList()
    {
        for (int i = heroShop.resurrectList.Count - 1; i >= 0; i--)
        {
            Destroy(heroShop.resurrectList[i].gameObject);
            heroShop.resurrectList.Remove(heroShop.resurrectList[i]);
        }
        var deadHeroes = GM.ownHeroList.FindAll(x => x.stats.cha_State == CHA_STATE.DEAD);

        deadHeroes.Sort((HeroControl o1, HeroControl o2) => { return o2.stats.level.CompareTo(o1.stats.level); });
        for (int i = 0; i < deadHeroes.Count; i++)
        {
            // Only equipped items whose data has itemCost 0 are returned to the inventory here.
            for (int j = 0; j < deadHeroes[i].stats.equippedItem.Length; j++)
            {
                if (deadHeroes[i].stats.equippedItem[j].data != null && deadHeroes[i].stats.equippedItem[j].data.itemCost == 0)
                {
                    IM.ReturnToInventory(deadHeroes[i].stats.equippedItem[j]);
                }
            }
        }

        #region MyRegion
        if (deadHeroes.Count > 10)
        {
            // The list is sorted by level from highest, so removing from the end fires the
            // lowest-level dead heroes beyond the tenth.
            for (int i = deadHeroes.Count - 1; i >= 10; i--)
            {
                GM.FireHero(deadHeroes[i]);
                deadHeroes.Remove(deadHeroes[i]);
            }
        }
        #endregion

        for (int i = 0; i < deadHeroes.Count; i++)
        {
            // The dead hero object is hidden; the new slot keeps a reference to it through
            // heroCon.
            deadHeroes[i].gameObject.SetActive(false);
            HeroShopSlot slot = Instantiate(heroShop.heroShopSlotPrefab, heroShop.resurrectTable.transform).GetComponent<HeroShopSlot>();

            slot.heroCon = deadHeroes[i];
            slot.data = slot.heroCon.data;
            UM.ChangeLocalizeKey(slot.heroName, slot.heroCon.heroName.GetComponent<UILocalize>().key);
            UM.ChangeLocalizeKey(slot.job, slot.data.job.ToString());
            slot.portrait.spriteName = slot.data.portraitImg;

            slot.level = slot.heroCon.stats.level;
            slot.levelLabel.text = slot.level.ToString();
            // Revival cost is round(level cubed times 50); a level 4 hero costs 3200 gold.
            slot.hireCost = Mathf.RoundToInt(Mathf.Pow(slot.level, 3) * 50);

            heroShop.resurrectList.Add(slot);
        }
        heroShop.resurrectTable.Reposition();
        heroShop.scroll.ResetPosition();
    }

    /// <summary>
    /// Charges renewCost from SetHeroShop, rerolls and redraws the tavern list, then saves
    /// immediately.
    /// </summary>
    public void NGUI_RenewHeroShop()
    {
        if (GM.ownGold >= heroShop.renewCost)
        {
            GM.AdjustOwnGold(-heroShop.renewCost);
            UM.PopupNumber((-heroShop.renewCost) + " " + Localization.Get("Gold"), heroShop.renewButton.transform, TEXTCOLOR.WHITE, 4);

            heroShop.heroTableTween.ResetToBeginning();
            heroShop.heroTableTween.PlayForward();
            RegisterTavernHeroes(upgrade.tavern_hero[GM.level.tavern]);
            RenewTavernHeroSlot();
            heroShop.heroInfoWindow.SetActive(false);
            GM.SaveGame(string.Empty);
        }
        else
        {
            UM.ShowErrorMessage("NotEnoughGold");
        }
    }

    /// <summary>
    /// Fills the tavern NPC slots from startable dialogs whose name contains "NPC_Tavern", one slot
    /// per speaking character. Names stay as raw keys while the slots fill so FindExistNPCIndex can
    /// match them, and are localized only in the last loop.
    /// </summary>
    public void RenewTavernNPCslot()
    {
        for (int i = 0; i < npcTalk.slots.Count; i++)
        {
            npcTalk.slots[i].gameObject.SetActive(false);
            npcTalk.slots[i].npcIcon.enabled = true;
            npcTalk.slots[i].npcName.text = string.Empty;
        }

        int nextSlot = 0;
        for (int i = 0; i < GM.dialogDB.Count; i++)
        {
            if (GM.dialogDB[i].name.Contains("NPC_Tavern") && GM.dialogDB[i].CheckStartable())
            {
                // A character already in a slot gets a newer dialog only when the slot's current
                // dialog switch holds; otherwise the candidate is skipped.
                int existIndex = FindExistNPCIndex(GM.dialogDB[i].talk[0].chaName);
                if (existIndex >= 0)
                {
                    if (GM.CheckSwitchConditions(npcTalk.slots[existIndex].log.name, false))
                    {
                        npcTalk.slots[existIndex].log = GM.dialogDB[i];
                        npcTalk.slots[existIndex].npcName.text = GM.dialogDB[i].talk[0].chaName;
                        npcTalk.slots[existIndex].gameObject.SetActive(true);

                        // The NPC icon is turned off when the dialog's switch exists and is not
                        // yet done, and on otherwise.
                        if (GM.ReturnSwitch(GM.dialogDB[i].name) != null && GM.ReturnSwitch(GM.dialogDB[i].name).isDone == false)
                        {
                            npcTalk.slots[existIndex].npcIcon.enabled = false;
                        }
                        else
                        {
                            npcTalk.slots[existIndex].npcIcon.enabled = true;
                        }
                    }
                    else continue;
                }
                else
                {
                    npcTalk.slots[nextSlot].log = GM.dialogDB[i];
                    npcTalk.slots[nextSlot].npcName.text = GM.dialogDB[i].talk[0].chaName;
                    npcTalk.slots[nextSlot].gameObject.SetActive(true);

                    if (GM.ReturnSwitch(GM.dialogDB[i].name) != null && GM.ReturnSwitch(GM.dialogDB[i].name).isDone == false)
                    {
                        npcTalk.slots[nextSlot].npcIcon.enabled = false;
                    }
                    // Stops scanning once every slot is filled; later dialogs are ignored.
                    nextSlot++;
                    if (nextSlot >= npcTalk.slots.Count)
                        break;
                }
            }
        }

        // Localization runs after matching, because FindExistNPCIndex compares the raw names.
        for (int i = 0; i < npcTalk.slots.Count; i++)
        {
            if (npcTalk.slots[i].gameObject.activeInHierarchy)
            {
                npcTalk.slots[i].npcName.text = Localization.Get(npcTalk.slots[i].npcName.text);
            }
        }

        npcTalk.grid.Reposition();
    }

    /// <summary>
    /// Returns the first slot whose label text equals npcName, or -1; it relies on labels still
    /// holding raw keys during RenewTavernNPCslot.
    /// </summary>
    public int FindExistNPCIndex(string npcName)
    {
        for (int i = 0; i < npcTalk.slots.Count; i++)
        {
            if (npcTalk.slots[i].npcName.text == npcName)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Shows the remaining bless count and the discounted price, or hides the button when none are
    /// left.
    /// </summary>
    public void SetBlessButton()
    {
        bless.countLeft.text = GM.blessCount.ToString();
        bless.button.gameObject.SetActive(true);

        if (GM.blessCount > 0)
        {
            // Price is church level times base cost minus the rounded discount for each level
            // above 1. Example: church 3, cost 100, discount 0.1 gives 300 minus 20, so 280 gold.
            bless.finalCost = GM.level.church * bless.cost - Mathf.RoundToInt(bless.cost * (GM.level.church - 1) * upgrade.church_discount);
            bless.button.staminaCost.text = bless.finalCost + " " + Localization.Get("Gold");
        }
        else
        {
            bless.button.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Charges finalCost and starts the blessing; the game record is bumped at once, while the buff
    /// lands inside the coroutine.
    /// </summary>
    public void BlessHero()
    {
        if (GM.ownGold >= bless.finalCost)
        {
            GM.AdjustOwnGold(-(bless.finalCost));
            UM.PopupNumber((-bless.finalCost) + " " + Localization.Get("Gold"), bless.button.transform, TEXTCOLOR.WHITE, 4);

            StartCoroutine(IE_BlessHero());

            GM.SetGameRecord("Blessed", 1, false);
        }
        else
        {
            UM.ShowErrorMessage("NotEnoughGold");
        }
    }

    /// <summary>
    /// Spends one bless, applies a random buff from the pool to a random party member, then after
    /// one second refreshes the button and unlocks input.
    /// </summary>
    private IEnumerator IE_BlessHero()
    {
        UM.PreventInput(true);

        GM.blessCount--;

        SoundManager.Instance.PlaySound("Fanfare");

        // Random.Range excludes the maximum, so with church_bless at 2 the index is 0, 1 or 2; the
        // buff pool must have at least church_bless plus one entries.
        int rand = UnityEngine.Random.Range(0, upgrade.church_bless[GM.level.church] + 1); //  To try all buffs in list
        int randHero = UnityEngine.Random.Range(0, GM.entryHero.Count);

        UIManager.Instance.PopupNumber(Localization.Get("HeroBlessed").Replace("(heroName)", Localization.Get(GM.entryHero[randHero].stats.characterName)), bless.button.transform, TEXTCOLOR.YELLOW, 3);
        bless.buffs[rand].InstantBuff(GM.entryHero[randHero].stats, GM.GMstats, 0, bless.button.transform, false);

        yield return new WaitForSeconds(1f);

        SetBlessButton();
        UM.PreventInput(false);
    }

    /// <summary>
    /// Fills the upgrade screen for one building: level text and gauge, cost for the next level,
    /// the Aria level requirement, and either the next level's shop and craft rewards (Smithy and
    /// AlchemyLab) or a description with placeholders filled in. It then wires the button to
    /// UpgradeMenu and unlocks the full-upgrade achievement once every building is at max.
    /// </summary>
    public void SetUpgradeGauge(string menuName)
    {
        ShopData costData = null;
        ShopData rewardData_shop = null;
        ShopData rewardData_craft = null;

        switch (menuName)
        {
            case "TownHall":
                upgrade.curLevel = GM.level.town;
                
                costData = upgrade.upgradeCostDatas[0];
                break;
            case "Tavern":
                upgrade.curLevel = GM.level.tavern;

                costData = upgrade.upgradeCostDatas[1];
                break;
            case "Smithy":
                upgrade.curLevel = GM.level.smithy;

                costData = upgrade.upgradeCostDatas[2];
                rewardData_shop = upgrade.rewardData_smithyShop;
                rewardData_craft = upgrade.rewardData_smithyCraft;
                break;
            case "AlchemyLab":
                upgrade.curLevel = GM.level.alchemyLab;

                costData = upgrade.upgradeCostDatas[3];
                rewardData_shop = upgrade.rewardData_alchemyLabShop;
                rewardData_craft = upgrade.rewardData_alchemyLabCraft;
                break;
            case "Church":
                upgrade.curLevel = GM.level.church;

                costData = upgrade.upgradeCostDatas[4];
                break;
            case "Market":
                upgrade.curLevel = GM.level.market;

                costData = upgrade.upgradeCostDatas[5];
                break;
        }

        upgrade.level.text = Localization.Get(menuName) + " " + Localization.Get("Level") + " " + upgrade.curLevel;

        // The gauge spans levels 1 to 7 in sixths; level 4 fills (4 minus 1) / 6 = 0.5.
        upgrade.gauge.fillAmount = (upgrade.curLevel - 1) / 6f;

        //Set upgrade cost label
        for (int i = 0; i < upgrade.costItems.Count; i++)
        {
            upgrade.costItems[i].gameObject.SetActive(false);
            upgrade.costItems[i].data = null;
        }

        //Set Reward label
        for (int i = 0; i < upgrade.rewardItems_shop.Count; i++)
        {
            upgrade.rewardItems_shop[i].gameObject.SetActive(false);
            upgrade.rewardItems_shop[i].data = null;
        }
        for (int i = 0; i < upgrade.rewardItems_craft.Count; i++)
        {
            upgrade.rewardItems_craft[i].gameObject.SetActive(false);
            upgrade.rewardItems_craft[i].data = null;
        }

        // The cost table is indexed by current level, and upgrading is possible while a row exists
        // for it; at or beyond the row count the screen shows the finished label.
        if (upgrade.curLevel < costData.list.Count)
        {
            upgrade.upgrade.SetActive(true);
            upgrade.label_upgradeFinished.enabled = false;

            //costItems
            for (int i = 0; i < costData.list[upgrade.curLevel].list.Count; i++)
            {
                upgrade.costItems[i].data = costData.list[upgrade.curLevel].list[i].item;
                upgrade.costItems[i].amount = costData.list[upgrade.curLevel].list[i].maxStock;
                upgrade.costItems[i].icon.spriteName = upgrade.costItems[i].data.itemIconName;
                upgrade.costItems[i].SetIconColor();
                upgrade.costItems[i].gameObject.SetActive(true);
            }

            // Above level 1 the requirement is Aria level equal to current level plus 2, so level
            // 3 needs Aria level 5. It is green when met or when there is no requirement, and red
            // otherwise.
            if (upgrade.curLevel > 1)
            {
                upgrade.label_AriaLevelTerm.text = Localization.Get("Aria") + " " + Localization.Get("Level") + " " + (upgrade.curLevel + 2);
            }
            else
            {
                upgrade.label_AriaLevelTerm.text = Localization.Get("NoTerms");
            }

            if (upgrade.curLevel == 1 || GM.ownHeroList[0].stats.level >= upgrade.curLevel + 2)
            {
                upgrade.label_AriaLevelTerm.color = Color.green;
            }
            else
            {
                upgrade.label_AriaLevelTerm.color = Color.red;
            }
        }
        else
        {
            upgrade.upgrade.SetActive(false);
            upgrade.label_upgradeFinished.enabled = true;
        }

        if (rewardData_shop != null)
        {
            upgrade.label_rewardDescription.gameObject.SetActive(false);
            upgrade.reward_shopCraft.SetActive(true);
            // Rewards show what the next level unlocks, so index curLevel plus 1 must exist; the
            // craft table is read at the same index as the shop table. Items beyond the icon pool
            // are cut off.
            if (upgrade.curLevel < rewardData_shop.list.Count - 1)
            {
                for (int i = 0; i < rewardData_shop.list[upgrade.curLevel + 1].list.Count; i++)
                {
                    if (i >= upgrade.rewardItems_shop.Count) break;

                    upgrade.rewardItems_shop[i].SetItem(rewardData_shop.list[upgrade.curLevel + 1].list[i].item, rewardData_shop.list[upgrade.curLevel + 1].list[i].maxStock);
                    upgrade.rewardItems_shop[i].gameObject.SetActive(true);
                }
                for (int i = 0; i < rewardData_craft.list[upgrade.curLevel + 1].list.Count; i++)
                {
                    if (i >= upgrade.rewardItems_craft.Count) break;

                    upgrade.rewardItems_craft[i].SetItem(rewardData_craft.list[upgrade.curLevel + 1].list[i].item);
                    upgrade.rewardItems_craft[i].gameObject.SetActive(true);
                }
                upgrade.grid_shopReward.Reposition();
                upgrade.grid_craftReward.Reposition();
            }
            else
            {
                upgrade.reward_shopCraft.SetActive(false);
            }
        }
        else
        {
            upgrade.reward_shopCraft.SetActive(false);
            // Non-shop buildings below level 7 get a localized description with placeholders
            // filled from live values.
            if (upgrade.curLevel < 7)
            {
                upgrade.label_rewardDescription.gameObject.SetActive(true);
                var label = upgrade.label_rewardDescription;
                label.text = Localization.Get("Upgrade_" + menuName + "_Description");
                if (label.text.Contains("(stamina)"))
                {
                    // The stamina and hero-cap placeholders use town level times the upgrade step,
                    // while Update's hero cap uses town level minus 1, so the text shows the cap
                    // one level ahead.
                    label.text = label.text.Replace("(stamina)", (GM.staminaMax + GM.level.town * GM.staminaUpgrade).ToString());
                }
                if (label.text.Contains("(ownHeroMax)"))
                {
                    label.text = label.text.Replace("(ownHeroMax)", (GM.ownHeroMax + GM.level.town * GM.ownHeroUpgrade).ToString());
                }
                if (label.text.Contains("(shopHeroMaxLevel)"))
                {
                    label.text = label.text.Replace("(shopHeroMaxLevel)", (GM.level.tavern + 2).ToString());
                }
                if (menuName == "Tavern")
                {
                    // The tavern adds a note only when the next level offers a different hero
                    // count.
                    if (upgrade.tavern_hero[GM.level.tavern] != upgrade.tavern_hero[GM.level.tavern + 1])
                    {
                        label.text += "\n" + Localization.Get("Upgrade_Tavern_Description_Additional");
                        label.text = label.text.Replace("(shopHeroCount)", upgrade.tavern_hero[GM.level.tavern + 1].ToString());
                    }
                }
                if (label.text.Contains("(discount)"))
                {
                    // Shows the discount as a percentage. Example: a discount of 0.05 rounds to
                    // 50, times 0.1 gives 5, and at church level 2 the text reads "10%".
                    label.text = label.text.Replace("(discount)", (Mathf.Round(upgrade.church_discount * 1000) * 0.1f * GM.level.church) + "%");
                }
                if (menuName == "Church")
                {
                    // When the next church level grants more blesses, the description also names
                    // and describes the newly added buff at index church_bless plus one.
                    if (upgrade.church_bless[GM.level.church] != upgrade.church_bless[GM.level.church + 1])
                    {
                        label.text += "\n" + Localization.Get("Upgrade_Church_Description_Additional");
                        label.text += "\n\n[FFFF00]" + Localization.Get(bless.buffs[upgrade.church_bless[GM.level.church] + 1].buffName);
                        label.text += "\n[FFFFFF]" + bless.buffs[upgrade.church_bless[GM.level.church] + 1].MakeDescription();
                        label.text = label.text.Replace("(blessCount)", upgrade.church_bless[GM.level.church + 1].ToString());
                    }
                }
            }
            else
            {
                upgrade.label_rewardDescription.gameObject.SetActive(false);
            }
        }

        // The upgrade button's finish event calls UpgradeMenu on this object, which uses
        // openedMenu to know what to raise.
        upgrade.button.finishedEvent.Set(this, "UpgradeMenu");
        upgrade.openedMenu = menuName;

        // Counts a building as maxed once its level reaches its cost table's row count, the same
        // test that shows the finished label.
        if (GM.level.town >= upgrade.upgradeCostDatas[0].list.Count &&
            GM.level.tavern >= upgrade.upgradeCostDatas[1].list.Count &&
            GM.level.smithy >= upgrade.upgradeCostDatas[2].list.Count &&
            GM.level.alchemyLab >= upgrade.upgradeCostDatas[3].list.Count &&
            GM.level.church >= upgrade.upgradeCostDatas[4].list.Count &&
            GM.level.market >= upgrade.upgradeCostDatas[5].list.Count)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_FullyUpgrade);
        }
    }

    /// <summary>
    /// Checks the Aria level requirement and every shown cost, raises the opened building's level,
    /// refreshes the stock that depends on it, deducts the costs, then redraws the screen at the
    /// new level.
    /// </summary>
    public void UpgradeMenu()
    {
        int possess = 0;

        if (upgrade.curLevel > 1)
        {
            if (GM.ownHeroList[0].stats.level < upgrade.curLevel + 2)
            {
                UM.ShowErrorMessage("AriaIsLowLevel");
                return;
            }
        }

        for (int i = 0; i < upgrade.costItems.Count; i++)
        {
            if (upgrade.costItems[i].data != null)
            {
                // Slot 0 is checked against gold and the other slots against inventory counts;
                // slots with no data are skipped.
                if (i == 0)
                {
                    possess = GameManager.Instance.ownGold;
                }
                else
                {
                    possess = ItemManager.Instance.CheckInventoryItem(upgrade.costItems[i].data);
                }

                if (possess < upgrade.costItems[i].amount)
                {
                    UM.ShowErrorMessage("NoMaterials");
                    return;
                }
            }
        }

        switch (upgrade.openedMenu)
        {
            case "TownHall":
                {
                    GM.level.town++;

                    break;
                }
            case "Tavern":
                {
                    GM.level.tavern++;

                    break;
                }
            case "Smithy":
                {
                    GM.level.smithy++;

                    // Smithy and AlchemyLab upgrades rebuild their craft catalog and shop stock at
                    // once, so the new level applies without leaving town.
                    IM.RegisterCraftItemsByLevel();
                    RenewCraftItems(IM.smithyCraftItems, craft.smithyCatalog);
                    IM.smithyShopItems.Clear();
                    IM.RegistShopDBToList(GM.level.smithy, IM.equipShopDB, IM.smithyShopItems);

                    break;
                }
            case "AlchemyLab":
                {
                    GM.level.alchemyLab++;

                    IM.RegisterCraftItemsByLevel();
                    RenewCraftItems(IM.alchemyCraftItems, craft.alchemyCatalog);
                    IM.alchemyShopItems.Clear();
                    IM.RegistShopDBToList(GM.level.alchemyLab, IM.itemShopDB, IM.alchemyShopItems);

                    break;
                }
            case "Church":
                {
                    GM.level.church++;
                    // A church upgrade refills blesses to the new level's allowance.
                    GM.blessCount = upgrade.church_bless[GM.level.church];

                    break;
                }
            case "Market":
                {
                    GM.level.market++;

                    break;
                }
        }

        // Gold is charged from slot 0 without a data check, and the later loop spends inventory
        // items only from filled slots.
        GM.AdjustOwnGold(-(upgrade.costItems[0].amount));
        UM.PopupNumber((upgrade.costItems[0].amount).ToString(), upgrade.costItems[0].transform, TEXTCOLOR.WHITE, 4);

        for (int i = 1; i < upgrade.costItems.Count; i++)
        {
            if (upgrade.costItems[i].data != null)
            {
                IM.SpendMatchedItem(upgrade.costItems[i].data, upgrade.costItems[i].amount);
                UM.PopupNumber((upgrade.costItems[i].amount).ToString(), upgrade.costItems[i].transform, TEXTCOLOR.WHITE, 4);
            }
        }

        // Redraws at the new level, which also runs the achievement check.
        SetUpgradeGauge(upgrade.openedMenu);
    }

    /// <summary>
    /// Adds loot-table results to the market stock, each at full stock. rarityBoost grows 10
    /// percent per market level; at market level 2 it is 1.2, so the two chance arguments become
    /// 0.36 and 0.6. Items are appended, so callers clear the list first.
    /// </summary>
    public void RegisterMarketItems()
    {
        var rarityBoost = 1 + (GM.level.market * 0.1f);
        List<GainedItem> items = new List<GainedItem>();
        IM.SetLootTable(0, 0, GM.level.market + 1, RACE.TREASURE, 2, 0.3f * rarityBoost, RARITY.FINE, 5, 0.5f * rarityBoost, RARITY.NORMAL, items, true);
        for (int i = 0; i < items.Count; i++)
        {
            ShopItem shopItem = new ShopItem();
            shopItem.item = items[i].item;
            shopItem.maxStock = items[i].quantity;
            shopItem.stock = shopItem.maxStock;

            IM.marketShopItems.Add(shopItem);
        }
    }

    /// <summary>
    /// Shows up to one icon per lost item and the empty label when there are none; items beyond the
    /// icon pool are not shown.
    /// </summary>
    public void SetLostAndFoundItems()
    {
        foreach (var slot in lostAndFound.icons)
        {
            slot.lostItem = null;
            slot.gameObject.SetActive(false);
        }
        lostAndFound.label_noItems.enabled = IM.lostItem.Count == 0;

        for (int i = 0; i < IM.lostItem.Count; i++)
        {
            if(i == lostAndFound.icons.Count)
            {
                break;
            }

            lostAndFound.icons[i].SetItem(IM.lostItem[i].data, IM.lostItem[i].quantity);
            lostAndFound.icons[i].lostItem = IM.lostItem[i];
        }

        lostAndFound.grid.Reposition();
    }

    public void OpenWorldMap()
    {
        StartCoroutine(IE_OpenWorldMap());
    }

    /// <summary>
    /// Opening the map is blocked while any menu button shows a pending dialog. Instead a reminder
    /// conversation plays, the first reminder on the first block and the second afterwards, and the
    /// town menu returns. Otherwise the map fades in, quest spots are rebuilt and the optional
    /// areas are shown by switch.
    /// </summary>
    private IEnumerator IE_OpenWorldMap()
    {
        PopupRandomIdleSpeech(false);

        if (ShowMenuDialogEventIcon())
        {
            townUI.SetActive(false);

            if (!GM.CheckSwitchConditions("Dialog_Event_RemainedConversation"))
            {
                UM.StartDialog(GM.GetDialog("Dialog_Event_RemainedConversation", true));
            }
            else
            {
                GM.AdjustSwitch("Dialog_Event_RemainedConversation2", false);
                UM.StartDialog(GM.GetDialog("Dialog_Event_RemainedConversation2", true));
            }

            while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
            {
                yield return null;
            }

            ShowTownMenu(true);
            yield break;
        }

        ShowTownMenu(false);
        worldMap.expeditionWindow.SetActive(false);

        SoundManager.Instance.PlaySound("ItemPickUp");
        worldMap.window.SetActive(true);
        worldMap.windowTweenAlpha.ResetToBeginning();
        worldMap.windowTweenAlpha.PlayForward();
        worldMap.tweenScale.ResetToBeginning();
        worldMap.tweenAlpha.ResetToBeginning();
        // Spots are rebuilt before the map tween so each open reflects the current quest list.
        RenewWorldMapQuestSpot();
        worldMap.arena.SetActive(false);

        yield return new WaitForSeconds(0.5f);
        UM.PreventInput(true);
        worldMap.tweenScale.PlayForward();
        worldMap.tweenAlpha.PlayForward();
        worldMap.arena.SetActive(GM.CheckSwitchConditions("Event_ArenaOpen")); //  Opens with switch
        worldMap.ancientCity.SetActive(GM.CheckSwitchConditions("Quest_Main_IntoTheGate", false));

        yield return new WaitForSeconds(0.5f);
        // After the half-second grow tween, focus goes to the first quest spot, so the map needs
        // at least one spot here.
        UM.SetNavigation(worldMap.questSpots[0].gameObject, false);
        UM.PreventInput(false);
    }

    /// <summary>
    /// Leaves the map back to the hub and closes the expedition and quest info windows.
    /// </summary>
    public void CloseWorldMap()
    {
        PopupRandomIdleSpeech(true);
        ShowTownMenu(true);
        worldMap.window.SetActive(false);
        worldMap.expeditionWindow.SetActive(false);
        UM.questInfo.window.SetActive(false);
    }

    /// <summary>
    /// Swaps the map for the party setup window, moves the hero indicators there, and shows the
    /// info for GM.playingQuest in the map's own quest-info panel.
    /// </summary>
    public void OpenExpeditionParty()
    {
        PopupRandomIdleSpeech(true);
        SoundManager.Instance.PlaySound("ItemPickUp");
        worldMap.window.SetActive(false);
        worldMap.expeditionWindow.SetActive(true);

        UIManager.Instance.party.gameObject.transform.position = worldMap.heroIndicaterPosition.transform.position;
        UM.questInfo.window.SetActive(false);
        UM.OpenQuestInfo(GM.playingQuest, Vector3.zero, worldMap.questInfo);
    }

    public void NGUI_ConfirmStartExpedition()
    {
        GameManager.Instance.ConfirmStartExpedition();
    }

    /// <summary>
    /// Throws away and re-instantiates one marker per accepted quest, placing each under the grid
    /// for its region.
    /// </summary>
    public void RenewWorldMapQuestSpot()
    {
        foreach (QuestSpot spot in worldMap.questSpots)
        {
            // Destroy only takes effect at the end of the frame, so old markers are first
            // reparented out of the region grids so the Reposition calls below do not count them.
            spot.transform.parent = worldMap.window.transform;
            Destroy(spot.gameObject);
        }
        worldMap.questSpots.Clear();

        for (int i = 0; i < GM.quests.Count; i++)
        {
            GameObject go_spot = Instantiate(worldMap.questSpotPrefab, worldMap.window.transform);
            QuestSpot spot = go_spot.GetComponent<QuestSpot>();

            spot.questData = GM.quests[i].data;
            spot.nameLabel.text = spot.questData.ReturnQuestName();
            spot.nameLabel.color = spot.questData.ReturnLabelColor();
            spot.icon.spriteName = spot.questData.GetQuestIconName(true);
            spot.icon.MakePixelPerfect();
            spot.regionProp.spriteName = spot.questData.GetQuestIconName(false);
            spot.regionProp.MakePixelPerfect();

            go_spot.transform.parent = worldMap.regionGrids[(int)spot.questData.region].transform;
            worldMap.regionGrids[(int)spot.questData.region].Reposition();

            worldMap.questSpots.Add(spot);
            // Toggling the object off and on re-runs its disable and enable callbacks now that its
            // fields are filled.
            spot.gameObject.SetActive(false);
            spot.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Refreshes repeatable quests: removes accepted repeat quests whose switch conditions hold,
    /// then for each region index 0 to 5 adds one random repeat quest from the database whose
    /// conditions hold. A region with none available gets nothing.
    /// </summary>
    public void RegisterRepeatableQuest()
    {
        List<QuestData> available = new List<QuestData>();

        for (int i = GM.quests.Count - 1; i >= 0; i--)
        {
            if (GM.quests[i].data.type == QUESTTYPE.REPEAT && GM.CheckSwitchConditions(GM.quests[i].data.name))
            {
                GM.quests.Remove(GM.quests[i]);
            }
        }

        for (int i = 0; i < GM.questDB.Count; i++)
        {
            if (GM.questDB[i].type == QUESTTYPE.REPEAT && GM.CheckSwitchConditions(GM.questDB[i].name))
            {
                available.Add(GM.questDB[i]);
            }
        }

        List<QuestData> selected = new List<QuestData>();

        for (int i = 0; i < 6; i++)
        {
            selected.Clear();
            for (int j = 0; j < available.Count; j++)
            {
                if ((int)available[j].region == i)
                    selected.Add(available[j]);
            }

            if (selected.Count > 0)
            {
                var questIndex = UnityEngine.Random.Range(0, selected.Count);
                AcceptedQuest quest = new AcceptedQuest(selected[questIndex]);
                GM.quests.Add(quest);
            }
        }
    }

    public void NGUI_OpenMainMenu()
    {
        UM.OpenMainMenu(UM.mainMenus[0]);
    }

    /// <summary>
    /// Idle chatter loop that runs while the game flow stays in town. The first popup waits 5
    /// seconds; later gaps are 10 to 20 seconds with two or fewer party members and 5 to 10 seconds
    /// otherwise. Popups are skipped while a dialog or the main menu is open.
    /// </summary>
    private IEnumerator IE_PopupRandomIdleSpeech()
    {
        float time = 5;
        while (GM.gameFlow == GameFlow.Town)
        {
            yield return new WaitForSeconds(time);

            if (GM.entryHero.Count <= 2)
            {
                time = UnityEngine.Random.Range(10f, 20f);
            }
            else
            {
                time = UnityEngine.Random.Range(5f, 10f);
            }
            if (GM.gameFlow == GameFlow.Town && UM != null)
            {
                if (!UM.dialog.window.activeSelf && !UM.mainMenuWindow.activeInHierarchy)
                {
                    UM.PopupIdleSpeeches();
                }
            }
        }
    }

    Coroutine speechCoroutine;
    /// <summary>
    /// Passing true restarts the idle loop after stopping any running copy, so there is only one
    /// loop; passing false stops the stored coroutine.
    /// </summary>
    public void PopupRandomIdleSpeech(bool isStart)
    {
        if (isStart)
        {
            if(speechCoroutine != null)
            {
                StopCoroutine(speechCoroutine);
            }
            speechCoroutine = StartCoroutine(IE_PopupRandomIdleSpeech());
        }
        else
        {
            StopCoroutine(speechCoroutine);
        }
    }

    /// <summary>
    /// Shows only the background whose index equals the GameTime value.
    /// </summary>
    public void ChangeTownBG()
    {
        TownBGs.ForEach(bg => bg.SetActive(false));
        TownBGs[(int)GM.gameTime].SetActive(true);
    }

    /// <summary>
    /// Per-frame working values for the hero-count label in Update.
    /// </summary>
    int heroMax;
    int liveHero;

    /// <summary>
    /// Updates the labels every frame while their windows are open, since gold and hero counts can
    /// change from other screens.
    /// </summary>
    void Update()
    {
        if (shop.window.activeInHierarchy)
        {
            shop.gold.text = GM.ownGold.ToString();
        }
        if (heroShop.window.activeInHierarchy)
        {
            heroShop.gold.text = GM.ownGold.ToString();

            // The current cap is base max plus (town level minus 1) times the step; the count
            // turns red once living heroes reach it.
            heroMax = GM.ownHeroMax + (GM.level.town - 1) * GM.ownHeroUpgrade;
            liveHero = GM.GetLiveHeroCount();
            if (liveHero >= heroMax)
            {
                heroShop.ownHeroCount.text = "([FF0000]" + liveHero + "[FFFFFF]/" + heroMax + ")";
            }
            else
            {
                heroShop.ownHeroCount.text = "([FFFFFF]" + liveHero + "/" + heroMax + ")";
            }
        }
    }
}
