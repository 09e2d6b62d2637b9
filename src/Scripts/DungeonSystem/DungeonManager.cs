/*
 * Runs a grid dungeon from one MonoBehaviour. It builds the room graph by random growth from an
 * entrance, from an authored map or from a save, then drives room-to-room moves, stamina costs,
 * room events, quest clearing and rewards. Rooms live in the rooms list with index 0 as the
 * entrance, sit 100 units apart, and link through four-slot passage arrays indexed by direction.
 * Start chooses between loading and fresh generation; MovePlayer hands off to IE_MovePlayerRoom,
 * which ends in IE_RunRoomEvent, which may start a battle scene or IE_ShowQuestClear. SaveDungeon
 * and LoadDungeon keep room identity by using each room's list index as its ID, and a test panel
 * regenerates maps and random-walks them to measure move costs.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic; //리스트를 사용하려면 이걸 포함시켜야 함.

/// <summary>
/// Scene singleton that owns all dungeon state; other scripts reach it through Instance once Awake
/// has run. SaveDungeon writes the whole component, and LoadDungeon copies a chosen set of its
/// fields back from that saved copy.
/// </summary>
[System.Serializable]
public class DungeonManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; it stays null until then.
    /// </summary>
    private static DungeonManager instance = null;
    /// <summary>
    /// The setter body is empty, so assigning through Instance has no effect; only Awake writes the
    /// backing field.
    /// </summary>
    public static DungeonManager Instance // 반드시 Awake가 있는 컴포넌트에서 우선 호출되어야 한다.
    {
        get
        {
            return instance;
        }
        private set { }
    }

    /// <summary>
    /// Groups the scene's NGUI references assigned in the Inspector; the manager toggles and fills
    /// them but never creates them.
    /// </summary>
    [Serializable]
    public class DungeonUI
    {
        /// <summary>
        /// TurnOnOffDungeonUI switches every entry together, and CastRevealEffect uses the first
        /// entry's position, so the array needs at least one item when a reveal effect plays.
        /// </summary>
        public GameObject[] allUI;
        /// <summary>
        /// Parent of every room object: moving it pans the map and scaling it zooms it in
        /// ZoonINOUTMap.
        /// </summary>
        public GameObject map;
        public GameObject zoomMap;

        [Header("Stamina")]
        public UILabel staminaLeft;
        public TweenScale staminaTweenScale;
        public UISlider staminaSlider;
        public TweenScale staminaIconTween;
        /// <summary>
        /// SetStaminaBar shows this only while stamina is at or under 30% of staminaDefault.
        /// </summary>
        public GameObject staminaWarning;
        /// <summary>
        /// Hidden until the profile has completed at least one quest, matching AdjustStamina, which
        /// ignores changes before then.
        /// </summary>
        public GameObject staminaBar;

        [Header("QuestGoal")]
        public UILabel questGoal;
        public UILabel subGoal;
        public QuestClear questClear;
        /// <summary>
        /// Shown after a clear that is not a forced finish, and again at Start when a loaded
        /// dungeon was already cleared.
        /// </summary>
        public GameObject button_finishQuest;

        [Header("ExploreSkill")]
        public GameObject revealEffect;
        public UISprite exploreSkillIcon;
        public TweenAlpha exploreSkillIcon_TweenAlpha;
        public TweenScale exploreSkillIcon_TweenScale;
        public UILabel exeploreSKillName;

        [Header("Give up")]
        public GameObject button_giveUp;

        [Header("Gamepad")]
        public SelectHero_Dungeon selectHero;
        /// <summary>
        /// SetGamePadIcons uses entries 0 to 3 for the four directions and entry 4 for the room's
        /// interactive object, so the list needs at least five items.
        /// </summary>
        public List<GamePadIcon> gamePadIcons;

        // Misc
        public ChoiceMenu choiceMenu;
    }

    /// <summary>
    /// IE_ShowQuestClear hides every label and button here first, then reveals them one by one
    /// through their TweenScale, so each label object needs a TweenScale component.
    /// </summary>
    [Serializable]
    public class QuestClear
    {
        public GameObject window;
        public UILabel clearTime;
        public UILabel exp;
        public UILabel clearTimeLabel;
        public UILabel expLabel;
        public UILabel goldLabel;
        public UILabel gold;
        public GameObject button_questEnd;
        public GameObject button_stayInDungeon;
        public UILabel label_expBonus;
        public UILabel label_goldBonus;
    }

    /// <summary>
    /// State for the debug panel that measures how far a random walk travels through a generated
    /// map; the Test Window methods near the end fill it.
    /// </summary>
    [Serializable]
    public class Test
    {
        public GameObject window;

        /// <summary>
        /// Totals for the current walk: entering an unvisited room adds 2 cost and 1 time, stepping
        /// back adds 1 cost and 1 time.
        /// </summary>
        public int moveCost;
        public int moveTime;

        /// <summary>
        /// Number of finished walks; the totals below are divided by it to give the averages.
        /// </summary>
        public int runTime;
        public int totalMoveCost;
        public int totalMoveTime;

        public float averageMoveCost;
        public float averageMoveTime;

        /// <summary>
        /// The same figures, counting only walks that visited every room except the last one in the
        /// list.
        /// </summary>
        public int completeRunTime;
        public int totalCompleteMoveCost;
        public int totalCompleteMoveTime;

        public float averageCompleteMoveCost;
        public float averageCompleteMoveTime;

        public UILabel moveCostLabel;
        public UILabel moveTimeLabel;
        public UILabel completeMoveCostLabel;
        public UILabel completeMoveTimeLabel;

        /// <summary>
        /// Rooms left behind, in walk order; TestRunToExit backtracks through them newest first.
        /// </summary>
        public List<DungeonRoom> movedRooms = new List<DungeonRoom>();
        /// <summary>
        /// Number of RandomGenerateDungeon calls made by the last TestRandomGenerate.
        /// </summary>
        public int generatedTime;
    }

    /// <summary>
    /// Filled in Awake from the GameManager, UIManager and ItemManager Instance properties.
    /// </summary>
    private GameManager GM;
    private UIManager UM;
    private ItemManager IM;

    /// <summary>
    /// All room objects. Index 0 is always the entrance made by MakeFirstRoom and later rooms are
    /// appended, so a room's index doubles as its save ID.
    /// </summary>
    public List<DungeonRoom> rooms;
    /// <summary>
    /// CreateRoom instantiates this under UI.map for every room.
    /// </summary>
    public GameObject prefabRoom;
    
    /// <summary>
    /// Room count passed to RandomGenerateDungeon; it also caps the inward search there and decides
    /// the long-map achievement in CheckSubGoal.
    /// </summary>
    public int mapSize;

    /// <summary>
    /// How many rooms SetRoomEvent tries to give each event type during random generation; copied
    /// from the quest or from a save.
    /// </summary>
    public int encounter;
    public int treasure;
    public int merchant;
    public int rest;
    public int misc;
    public int questPoint;
    public int damage;
    /// <summary>
    /// Chance from 0 to 1, rolled once per new CreateRoom link, that the passage is blocked from
    /// both sides.
    /// </summary>
    public float blockedChance;
    /// <summary>
    /// Largest distance from the entrance. CreateRoom raises it as rooms are added, and
    /// RandomGenerateDungeon recomputes it after AttachDeadEnd.
    /// </summary>
    private int maxDistance;

    /// <summary>
    /// Marker that is reparented to the current room and zeroed to show the player's spot on the
    /// map.
    /// </summary>
    public GameObject playerAnchor;
    public DungeonRoom playerRoom;
    /// <summary>
    /// Room the player came from; SaveDungeon writes the current room in its place when this is
    /// null.
    /// </summary>
    public DungeonRoom beforeRoom;
    /// <summary>
    /// Chooses between HeroPositionL and HeroPositionR, and feeds the turn-around test in
    /// CalculateMoveDirection.
    /// </summary>
    public bool playerDirection; // True = Left, False = Right
    /// <summary>
    /// Gate for MovePlayer; SwitchMovable keeps it in step with the move arrows.
    /// </summary>
    public bool isMovable;
    /// <summary>
    /// Seconds used for the map pan, the screen fade and the hero walk tweens of a single move.
    /// </summary>
    public float moveSpeed = 0.7f;

    /// <summary>
    /// Stamina cap set in ResetMap from the GameManager's staminaMax and town upgrades, plus 20 for
    /// each party hero with the Insurance explore skill.
    /// </summary>
    public int staminaDefault;
    public int staminaLeft;
    /// <summary>
    /// Count of room moves; IE_MovePlayerRoom adds one per move.
    /// </summary>
    public int moved;

    /// <summary>
    /// Set at the end of IE_ShowQuestClear. It stops a second clear, and at Start of a loaded
    /// dungeon it brings back the finish button.
    /// </summary>
    public bool isQuestCleared;
    public bool isMapRevealed;

    /// <summary>
    /// Quest points still needed; a QUEST room clears the quest only when this is 0, and the goal
    /// label shows it while it is above 0.
    /// </summary>
    public int questPointLeft;

    /// <summary>
    /// Chance per new room that RandomGenerateDungeon grows from the farthest rooms instead of from
    /// any room; higher values favour extending the outermost branches.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float lengthAdjust = 0.5f; // 드문드문 퍼져 있게 되는 정도

    /// <summary>
    /// Chance per dead-end room that AttachDeadEnd links it to one more neighbour.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float attachAdjust = 0.5f;

    /// <summary>
    /// 0, 1 or 2: how many 0.625 zoom-out steps are currently applied to the map.
    /// </summary>
    private int zoomOutLevel;
    /// <summary>
    /// True while IE_ShowQuestClear runs, so that IE_MovePlayerRoom skips its save.
    /// </summary>
    private bool questClearing;

    public DungeonUI UI;
    /// <summary>
    /// Active background taken from BGlist by quest region; it supplies prop anchors, move arrows,
    /// obstacles and hero positions.
    /// </summary>
    public DungeonBG BG;
    /// <summary>
    /// Indexed by the region enum's integer value, so its order must follow that enum.
    /// </summary>
    public List<DungeonBG> BGlist;
    public Camera mainCamera;

    /// <summary>
    /// Every interactive object template; a room refers to one by name through IS_key.
    /// </summary>
    public List<InteractiveStuff> ISList;

    public Test test;
    public List<DungeonRoom> testRooms;

    /// <summary>
    /// Keeps the first instance. A later copy destroys its own game object, but Destroy only takes
    /// effect at the end of the frame, so the rest of this Awake still runs.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }

        GM = GameManager.Instance;
        UM = UIManager.Instance;
        IM = ItemManager.Instance;
    }

    /// <summary>
    /// Runs once when the scene opens and yields across frames. It hides all templates and
    /// backgrounds, shows the background for the region and time of day, then either loads the
    /// saved dungeon or builds a new one from the quest. Input stays blocked until the entrance
    /// sequence ends, and only a fresh dungeon gets the enter log and the initial room action.
    /// </summary>
    IEnumerator Start()
    {
        test.window.SetActive(false);
        UM.PreventInput(true);

        // Initialize Dungeon Manager
        foreach (InteractiveStuff IS in ISList)
        {
            // All interactive templates start hidden.
            IS.gameObject.SetActive(false);
        }

        foreach (DungeonBG background in BGlist)
        {
            background.gameObject.SetActive(false);
        }

        // The region enum's integer value selects the background, and its name, joined by an
        // underscore with the game time name, forms the light colour key.
        BG = BGlist[(int)(GM.playingQuest.region)];
        BG.gameObject.SetActive(true);

        GM.lightCon.ChangeLightColor(GM.playingQuest.region.ToString() + "_" + GM.gameTime.ToString());
                    
        foreach (GameObject back in BG.background)
        {
            back.SetActive(false);
        }
        // The game time enum's integer value indexes the background's per-time variants.
        BG.background[(int)GM.gameTime].SetActive(true);

        bool isSpeakable = false;
        bool isStartDungeon = false;

        // The tag matches SaveDungeon's manager key, so its presence means this profile saved
        // while inside a dungeon.
        if (GM.wasLoaded && ES2.Exists("Profile" + GM.profileIndex + "?tag=dungeon_manager"))
        {
            LoadDungeon("Profile" + GM.profileIndex);         
            SwitchMovable(true);
            // Cleared so that the next dungeon entry builds a fresh map unless something sets the
            // flag again.
            GM.wasLoaded = false;
        }
        else
        {
            LoadDungeonByQuest(GM.playingQuest);
            // IE_ShowQuestClear measures the clear time from here.
            GM.questStartTime = GM.playedTime;
            GM.ultimate = 0;
            isSpeakable = true;
            isStartDungeon = true;
            // Saves at once, so a reload reaches the map just generated instead of rolling a new
            // one.
            GM.SaveGame();
        }       
        
        SetQuestGoalLabel();
        CheckSubGoal();
        SetStaminaBar();

        GM.GMstats.level = GM.playingQuest.level;
        GM.GMstats.ApplyCharacterDB(GM.GMstats.statsDB);

        if (GM.GetGameRecord("CompletedQuest") >= 1)
        {
            UI.staminaBar.SetActive(true);
        }
        else
        {
            UI.staminaBar.SetActive(false);
        }       

        // Follows the quest's canGiveUp, but after one frame it is hidden again if the loaded
        // dungeon was already cleared.
        UI.button_giveUp.SetActive(GM.playingQuest.canGiveUp);      
        // Centres the map on playerRoom, which both branches above have set.
        SetAnchorAfterLoading();
        BG.TurnOnRoomProps(playerRoom);
        SetPreviewCharactersToDungeon(playerDirection);       

        // Waits one frame before revealing the current room and running the entrance actions.
        yield return null;

        if (isQuestCleared)
        {
            UI.button_finishQuest.SetActive(true);
            UI.button_giveUp.SetActive(false);
        }

        playerRoom.RevealRoom();

        // Only the first entrance in the list runs the explore skills and the quest-event popup,
        // and only while it is unvisited, so a loaded save skips both.
        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].dungeonEvent == DUNGEONEVENT.ENTERANCE && !rooms[i].visited)
            {
                yield return StartCoroutine(IE_UseExploreSkills());

                if (GM.questEvent != null)
                {
                    // The popup appears after 1 s and stays 3 s; input then opens for the help
                    // window and the loop waits until that window closes.
                    yield return new WaitForSeconds(1.0f);                    
                    UM.ShowQuestEvent(GM.questEvent);
                    yield return new WaitForSeconds(3.0f);
                    UM.traitGet.window.SetActive(false);
                                        
                    UM.PreventInput(false);
                    UM.OpenHelpWindow("Help_Dungeon_QuestEvent");

                    while (UM.help.gameObject.activeInHierarchy) { yield return null; }
                }

                break;
            }
        }

        // Hero indicators are set up after the entrance sequence and before input reopens.
        UM.party.InitializeHeroIndicaters();
        UM.PreventInput(false);

        // Random Dialog while player's party contains heroA only ==============

        if (!GM.CheckSwitchConditions("Dialog_Dungeon_MainQuestWithoutTila", true) && GM.entryHero.Contains(GM.ownHeroList[0]) && !GM.entryHero.Contains(GM.ownHeroList[1]))
        {
            // Runs when the named switch condition is unmet and the party holds the first owned
            // hero but not the second. The dialog plays with the dungeon UI hidden, and the
            // coroutine waits for it to end.
            TurnOnOffDungeonUI(false);
            UM.CloseMainMenu();
            UM.StartDialog(GM.GetDialog("Dialog_Dungeon_MainQuestWithoutTila", true));

            while (UM.dialog.isDialogPlaying) { yield return null; }
        }

        // ==========================================================

        yield return StartCoroutine(IE_RunRoomEvent(isSpeakable, isStartDungeon));

        // The room event ran with isSpeakable and isStartDungeon true only for a fresh map; the
        // entrance icon is turned back on afterwards.
        if (playerRoom.dungeonEvent == DUNGEONEVENT.ENTERANCE)
        {
            playerRoom.SetRoomIcon(true);
        }
    }

    // Random Dungeon Components ==========================================
    
    public void RandomGenerateDungeon(int size)
    {
        // Reset Everything ============================================

        ResetMap();
        // Builds a random tree of size rooms, then adds extra links, a goal room, an optional
        // hidden wing and room events. ResetMap leaves a fresh entrance at rooms[0]. Each step
        // picks an origin room that still has a free side and creates a room on one of those
        // sides, so no two rooms share a grid cell.
        ResetTest();

        //==============================================================

        List<DungeonRoom> availableRooms = new List<DungeonRoom>();
        DungeonRoom randomRoom = null;
        List<int> randomDirectionRoom = new List<int>();

        for (int i = 0; i < size; ++i)
        {
            if (i == 0)
            {
                randomRoom = rooms[0];
            }
            else
            {
                // With chance lengthAdjust the origin comes from the outer rim. The search starts
                // at maxDistance and steps one distance inward until some room there has a free
                // side; for example, if maxDistance is 6 and every distance-6 room is enclosed,
                // distance-5 rooms are tried next.
                float chance = UnityEngine.Random.Range(0.0f, 1.0f);

                if (chance <= lengthAdjust)
                {
                    int index = 0;

                    availableRooms.Clear();
                    while(availableRooms.Count == 0)
                    {
                        availableRooms = MakeAvailableRoomList(rooms.FindAll(x => x.distance == maxDistance - index));
                        index++;

                        // Stops after mapSize + 1 distances so an empty search cannot loop
                        // forever; the empty check below then ends generation.
                        if(index > mapSize)
                        {
                            GameManager.DebugLog("Infinity Loop!");
                            break;
                        }
                    }                  
                }
                else
                {
                    // A copy is passed because MakeAvailableRoomList removes items from the list
                    // it receives.
                    availableRooms = MakeAvailableRoomList(new List<DungeonRoom>(rooms));
                }

                // No room has a free side, so generation ends early with fewer than size rooms.
                if (availableRooms.Count == 0)
                {
                    GameManager.DebugLog("room space Count is zero!");
                    break;
                }

                randomRoom = availableRooms[UnityEngine.Random.Range(0, availableRooms.Count)];
            }

            // Fine space around random select room
            randomDirectionRoom = CheckAvailableSpaceNearRoom(randomRoom);
            
            // The origin always has a free side here: either the lone entrance when i is 0, or a
            // room kept by MakeAvailableRoomList.
            CreateRoom(randomDirectionRoom[UnityEngine.Random.Range(0, randomDirectionRoom.Count)], randomRoom);
        }

        AttachDeadEnd();
      
        // After AttachDeadEnd has added links, every distance is zeroed and SetDistance is called
        // on each room; the entrance is then forced back to 0 and maxDistance is recomputed from
        // the results.
        foreach (DungeonRoom room in rooms)
        {
            room.distance = 0;
        }

        for (int i = 0; i < rooms.Count; ++i)
        {
            rooms[i].SetDistance();
        }

        rooms[0].distance = 0;

        maxDistance = 0;
        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].distance >= maxDistance)
            {
                maxDistance = rooms[i].distance;
            }
        }

        // The goal room grows from the farthest room that still has a free side.
        MakeLastRoom();

        int hiddenRoomNumber = 0;

        // A hidden wing needs a quest mapSize of 25 or more and a level of 4 or more, then passes
        // a coin flip.
        if (GM.playingQuest.mapSize >= 25 && GM.playingQuest.level >= 4 && UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
        {
            hiddenRoomNumber = MakeHiddenRoom();
        }

        // The hidden rooms are appended last and already received prop indexes inside
        // MakeHiddenRoom, so this loop stops short of them.
        for (int i = 0; i < rooms.Count - hiddenRoomNumber; ++i)
        {
            rooms[i].SetPropIndex(BG);
        }

        // An event defined on the quest always wins; otherwise level 4 and up draws a weighted
        // random event and lower levels get none.
        if (GM.playingQuest.questEvent == null)
        {
            if (GM.playingQuest.level >= 4)
            {
                GM.questEvent = GetQuestEvent();
            }
            else
            {
                GM.questEvent = null;
            }
        }
        else
        {
            GM.questEvent = GM.playingQuest.questEvent;
        }
        
        // Order matters because each call only takes rooms still without an event, so quest points
        // pick first and damage rooms last. Rest rooms must be at least half of maxDistance from
        // the entrance (maxDistance 9 gives (int)4.5 = 4), and rest and damage rooms skip
        // neighbours that already have the same event.
        SetRoomEvent(questPoint, DUNGEONEVENT.QUEST, 0);
        SetRoomEvent(encounter, DUNGEONEVENT.BATTLE, 0);
        SetRoomEvent(treasure, DUNGEONEVENT.TREASURE, 0);
        SetRoomEvent(rest, DUNGEONEVENT.REST, (int)(maxDistance * 0.5f), true);
        SetRoomEvent(merchant, DUNGEONEVENT.MERCHANT, 0);
        SetRoomEvent(misc, DUNGEONEVENT.MISC, 0);
        SetRoomEvent(damage, DUNGEONEVENT.DAMAGE, 0, true);
        
        // Runs after the regular events so it can alter, add or remove those rooms.
        SetQuestEvent();

        // Final step: each room with an interactive object stores the state returned by that
        // object's RunPostProcess.
        for(int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].IS != null) rooms[i].IS_state = rooms[i].IS.RunPostProcess(rooms[i]);
        }
    }

    /// <summary>
    /// Filters the given list in place to rooms that can still grow. It drops the entrance and
    /// every room with no free side, then returns the same list, so callers pass a copy they no
    /// longer need.
    /// </summary>
    public List<DungeonRoom> MakeAvailableRoomList(List<DungeonRoom> inputList)
    {
        inputList.Remove(rooms[0]); // 맨처음 방 제외

        // 방 사이드에 노드될 수 없는 경우 제외
        for (int r = inputList.Count - 1; r >= 0; --r)
        {
            if (CheckAvailableSpaceNearRoom(inputList[r]).Count == 0)
            {
                inputList.Remove(inputList[r]);
            }
        }

        return inputList;
    }

    /// <summary>
    /// Draws a quest event weighted by CheckAvailable: an entry returning 3 is added three times
    /// and one returning 0 not at all. If A returns 2 and B returns 1, A is picked with chance 2/3.
    /// </summary>
    QuestEventData GetQuestEvent()
    {
        List<QuestEventData> candidates = new List<QuestEventData>();

        for (int i = 0; i < GM.questEventDB.Count; ++i)
        {
            int number = GM.questEventDB[i].CheckAvailable(GM.playingQuest, GM.playingQuest.region);

            for (int j = 0; j < number; ++j)
            {
                candidates.Add(GM.questEventDB[i]);
            }
        }

        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Applies the chosen quest event when its type is DUNGEONEVENT. An eventIndex of 0 rewrites
    /// rooms that already have the event, a positive value adds that many more such rooms, and a
    /// negative value resets up to that many of them.
    /// </summary>
    void SetQuestEvent()
    {
        if (GM.questEvent != null && GM.questEvent.eventType == QUESTEVENT.DUNGEONEVENT)
        {
            int number = GM.questEvent.eventIndex;

            if (number == 0)
            {
                foreach (DungeonRoom room in rooms)
                {
                    switch (GM.questEvent.dungeonEvent)
                    {
                        case DUNGEONEVENT.BATTLE:
                            if (room.dungeonEvent == DUNGEONEVENT.BATTLE)
                            {
                                // Only monsters with an empty region list, or one containing the
                                // quest region, are eligible.
                                List<MonsterEntryData> monsterList = new List<MonsterEntryData>();

                                for (int i = 0; i < GM.questEvent.monList.Count; ++i)
                                {
                                    if (GM.questEvent.monList[i].region.Count == 0 || GM.questEvent.monList[i].region.Contains(GM.playingQuest.region))
                                    {
                                        monsterList.Add(GM.questEvent.monList[i]);
                                    }
                                }

                                // Each battle room draws its own pick, so rooms can end up with
                                // different monsters.
                                room.monsterEntryData = monsterList[UnityEngine.Random.Range(0, monsterList.Count)];
                            }

                            break;

                        case DUNGEONEVENT.MISC:
                            // A two-item list means a swap: rooms whose object is the first item
                            // get the second, and their loot is cleared and rebuilt.
                            if (room.IS != null && GM.questEvent.ISlist.Count == 2 && room.IS.name == GM.questEvent.ISlist[0].name)
                            {
                                room.SetISandISPosition(GM.questEvent.ISlist[1].name);
                                room.gainedItems.Clear();
                                room.IS.SetRoomLootTable(room);
                            }

                            break;
                    }
                }
            }
            else if(number > 0)
            {
                // Rest and damage rooms are kept away from neighbours with the same event, as in
                // RandomGenerateDungeon.
                bool seperate = false;

                if(GM.questEvent.dungeonEvent == DUNGEONEVENT.REST || GM.questEvent.dungeonEvent == DUNGEONEVENT.DAMAGE)
                {
                    seperate = true;
                }

                // Holds only the rooms that actually received the event.
                List<DungeonRoom> result = SetRoomEvent(number, GM.questEvent.dungeonEvent, 0, seperate);
                List<InteractiveStuff> candidates = new List<InteractiveStuff>();

                for(int i = 0; i < GM.questEvent.ISlist.Count; ++i)
                {
                    if(GM.questEvent.ISlist[i].regions.Count == 0 || GM.questEvent.ISlist[i].regions.Contains(GM.playingQuest.region))
                    {
                        candidates.Add(GM.questEvent.ISlist[i]);
                    }
                }

                // Each new room draws its own object from the region-filtered list; with no
                // candidates, the rooms keep whatever SetRoomEvent gave them.
                if (candidates.Count > 0)
                {
                    for (int i = 0; i < result.Count; ++i)
                    {
                        result[i].SetISandISPosition(candidates[UnityEngine.Random.Range(0, candidates.Count)].name);
                        result[i].gainedItems.Clear();
                        result[i].IS.SetRoomLootTable(result[i]);
                    }
                }
            }
            else
            {
                // Each pass calls ResetRoom on the first room in list order whose event equals the
                // quest event's; an eventIndex of -2 makes two passes.
                for(int i = 0; i < Mathf.Abs(number); ++i)
                {
                    DungeonRoom room = rooms.Find(x => x.dungeonEvent == GM.questEvent.dungeonEvent);

                    if (room != null)
                    {
                        room.ResetRoom();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prepares the first view of a freshly built map. It enables every room icon, puts the party
    /// in the entrance and faces them left when the entrance has a north or west neighbour. If
    /// several rooms are ENTERANCE, the last one in the list is used.
    /// </summary>
    public void InitializeBeginState()
    {
        DungeonRoom entranceRoom = null;

        for (int i = 0; i < rooms.Count; ++i)
        {
            rooms[i].SetRoomIcon(true);

            if (rooms[i].dungeonEvent == DUNGEONEVENT.ENTERANCE)
            {
                entranceRoom = rooms[i];
            }
        }

        if (entranceRoom.passage.room[(int)DUNGEONDIR.NORTH] != null || entranceRoom.passage.room[(int)DUNGEONDIR.WEST] != null)
        {
            playerDirection = true; // Face Left
        }
        else
        {
            playerDirection = false; // Face Right
        }       

        playerRoom = entranceRoom;

        BG.TurnOnRoomProps(entranceRoom);

        playerAnchor.transform.parent = entranceRoom.transform;
        playerAnchor.transform.localPosition = Vector3.zero;
        playerAnchor.transform.position = Vector3.zero;
        UI.map.transform.localPosition = Vector3.zero;

        // The current room is marked with a green border; IE_MovePlayerRoom colours each new room
        // the same way.
        playerRoom.border.color = Color.green;
    }

    /// <summary>
    /// Runs the party's reveal skills in a fixed order (Clairvoyance, Dowsing, Revelation), each
    /// with 0.5 s pauses around its effect. Clairvoyance spots every room, Dowsing marks treasure
    /// and rest rooms, and Revelation marks battle rooms. Movement stays off until the last skill
    /// ends.
    /// </summary>
    private IEnumerator IE_UseExploreSkills()
    {
        SwitchMovable(false);

        HeroControl hero = GM.CheckExploreSkill(EXPLORESKILL.Clairvoyance);
        
        if (hero != null)
        {
            yield return new WaitForSeconds(0.5f);
            CastRevealEffect("Explore_Clairvoyance");

            for (int i = 0; i < rooms.Count; ++i)
            {
                rooms[i].SpotRoom(false);
            }
                          
            yield return new WaitForSeconds(0.5f);
        }

        hero = GM.CheckExploreSkill(EXPLORESKILL.Dowsing);

        if (hero != null)
        {
            yield return new WaitForSeconds(0.5f);
            CastRevealEffect("Explore_Dowsing");

            ShowSpotRoom(GM.entryHero, EXPLORESKILL.Dowsing, DUNGEONEVENT.TREASURE);
            ShowSpotRoom(GM.entryHero, EXPLORESKILL.Dowsing, DUNGEONEVENT.REST);

            yield return new WaitForSeconds(0.5f);
        }

        hero = GM.CheckExploreSkill(EXPLORESKILL.Revelation);

        if (hero != null)
        {
            yield return new WaitForSeconds(0.5f);
            CastRevealEffect("Explore_Revelation");

            ShowSpotRoom(GM.entryHero, EXPLORESKILL.Revelation, DUNGEONEVENT.BATTLE);

            yield return new WaitForSeconds(0.5f);
        }

        SwitchMovable(true);
    }

    /// <summary>
    /// Shuffles the rooms that have no event and lie at least minDistance from the entrance, then
    /// gives eventType to the first eventNumber of them. With seperate, a room next to one that
    /// already has eventType is skipped but still uses one of the eventNumber slots, so fewer rooms
    /// can receive the event. Returns the rooms that received it.
    /// </summary>
    public List<DungeonRoom> SetRoomEvent(int eventNumber, DUNGEONEVENT eventType, int minDistance = 0, bool seperate = false)
    {
        List<DungeonRoom> roomList = new List<DungeonRoom>(rooms);
        List<DungeonRoom> result = new List<DungeonRoom>();

        for (int i = roomList.Count-1; i >= 0; --i)
        {
            // Rooms with any event, including the entrance and goal room, are never given a second
            // one.
            if (roomList[i].dungeonEvent != DUNGEONEVENT.NONE)
            {
                roomList.Remove(roomList[i]);
                continue;
            }

            if (roomList[i].distance < minDistance)
            {
                roomList.Remove(roomList[i]);
                continue;
            }
        }

        int random = 0;

        // Draws rooms at random without replacement, which also empties roomList so it can be
        // reused as the return list.
        while (roomList.Count > 0)
        {
            random = UnityEngine.Random.Range(0, roomList.Count);

            result.Add(roomList[random]);
            roomList.Remove(roomList[random]);
        }

        for (int i = 0; i < result.Count; ++i)
        {
            if (i >= eventNumber) // for문 반복 횟수를 이용해서 나중에 3개의 이벤트 이상 방 만들 수도 있음.
            {
                break;
            }

            if (seperate && result[i].CheckDungeonEventNearbyRoom(eventType))
            {
                continue;
            }

            if (result[i] != null)
            {
                result[i].SetInteractiveStuff(eventType, "");
                roomList.Add(result[i]);
            }
        }

        return roomList;
    }

    /// <summary>
    /// Picks a random template name whose CheckConditions accepts the quest level, region and
    /// event, skipping the one named exclusive; returns an empty string when nothing qualifies.
    /// </summary>
    public string ReturnRandomInteractiveKey(DUNGEONEVENT dEvent, string exclusive = "")
    {
        List<InteractiveStuff> candidates = new List<InteractiveStuff>();

        for (int j = 0; j < ISList.Count; ++j)
        {
            if (ISList[j].CheckConditions(GM.playingQuest.level, GM.playingQuest.region, dEvent) && ISList[j].name != exclusive)
            {
                candidates.Add(ISList[j]);
            }
        }

        if (candidates.Count > 0)
        {
            return candidates[UnityEngine.Random.Range(0, candidates.Count)].name;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Creates the entrance with no origin, as the first room in the list, at the grid origin.
    /// </summary>
    public void MakeFirstRoom() 
    {
        CreateRoom(0, null);
        rooms[0].dungeonEvent = DUNGEONEVENT.ENTERANCE;
        rooms[0].pos = Vector3.zero;
    }

    /// <summary>
    /// Instantiates a room under UI.map, starts it invisible, links it to origin on the given side
    /// and places it one grid step (100 units) away. Links are two-way: origin's slot and the new
    /// room's opposite slot point at each other and show their lines. Both rooms' way counts rise,
    /// the distance becomes origin's plus one, and maxDistance may grow. With a null origin, the
    /// caller sets the position.
    /// </summary>
    public DungeonRoom CreateRoom(int direction, DungeonRoom origin)
    {
        GameObject instanceRoom = Instantiate(prefabRoom, UI.map.transform);        
        DungeonRoom room = instanceRoom.GetComponent<DungeonRoom>();
        room.widget.alpha = 0.0f;

        // Connect rooms ==========================

        if (origin != null)
        {
            origin.passage.room[direction] = room;
            origin.passage.line[direction].enabled = true;
            int opposite = 0;

            switch (direction)
            {
                case (int)DUNGEONDIR.NORTH:
                    opposite = (int)DUNGEONDIR.SOUTH;
                    room.pos = new Vector3(origin.pos.x, origin.pos.y + 100, 0.0f);
                    break;
                case (int)DUNGEONDIR.SOUTH:
                    opposite = (int)DUNGEONDIR.NORTH;
                    room.pos = new Vector3(origin.pos.x, origin.pos.y - 100, 0.0f);
                    break;
                case (int)DUNGEONDIR.WEST:
                    opposite = (int)DUNGEONDIR.EAST;
                    room.pos = new Vector3(origin.pos.x - 100, origin.pos.y, 0.0f);
                    break;
                case (int)DUNGEONDIR.EAST:
                    opposite = (int)DUNGEONDIR.WEST;
                    room.pos = new Vector3(origin.pos.x + 100, origin.pos.y, 0.0f);
                    break;
            }
           
            room.passage.room[opposite] = origin;
            room.passage.line[opposite].enabled = true;

            float prob = UnityEngine.Random.Range(0.0f, 1.0f);

            // One roll covers both sides, so a passage is either blocked from both ends or from
            // neither.
            if (prob <= blockedChance)
            {
                room.passage.blocked[opposite] = true;
                origin.passage.blocked[direction] = true;
            }
        }

        instanceRoom.transform.localPosition = room.pos;

        // ========================================

        if (origin != null)
        {
            origin.passage.way++;
        }

        room.passage.way++;

        if (origin != null)
        {
            room.distance = origin.distance + 1;
        }

        if (room.distance > maxDistance)
        {
            maxDistance = room.distance;
        }

        // The object name carries the position's ToString text.
        instanceRoom.name = "Room" + room.pos.ToString();

        // Appending keeps the list in creation order, which save IDs and the hidden-room skip in
        // RandomGenerateDungeon rely on.
        rooms.Add(room);

        return room;
    }

    /// <summary>
    /// Adds the goal room. Scanning distances from maxDistance down to 0, and rooms in list order,
    /// it attaches one room on the first free side found (sides tried from index 3 down to 0) and
    /// stops. BOSS goals make it a BOSS room; ESCAPE and CARTOGRAPH make it an EXIT with its exit
    /// object; other goals leave it without an event.
    /// </summary>
    private void MakeLastRoom()
    {
        for (int i = maxDistance; i >= 0; --i)
        {
            for (int j = 0; j < rooms.Count; ++j)
            {
                if (rooms[j].distance == i)
                {
                    for (int r = 3; r >= 0; --r)
                    {
                        if (!CheckRoomExist(rooms[j].pos, r))
                        {
                            DungeonRoom newRoom = CreateRoom(r, rooms[j]);

                            switch(GM.playingQuest.goal)
                            {
                                case QUESTGOAL.BOSS:
                                    newRoom.dungeonEvent = DUNGEONEVENT.BOSS;
                                    break;

                                case QUESTGOAL.ESCAPE:
                                case QUESTGOAL.CARTOGRAPH:

                                    newRoom.dungeonEvent = DUNGEONEVENT.EXIT;
                                    newRoom.SetInteractiveStuff(DUNGEONEVENT.EXIT, string.Empty);

                                    // Adjust Interactive Stuff Object's Position
                                    if(newRoom.passage.room[(int)DUNGEONDIR.EAST] != null || (newRoom.passage.room[(int)DUNGEONDIR.SOUTH] != null && newRoom.southWayPropID >= 2))
                                    {
                                        newRoom.IS_position = 0;
                                    }

                                    break;
                            }

                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a hidden wing and returns how many rooms it added, or 0 if none. A visible Portal room
    /// grows off a room one to three steps short of maxDistance. A hidden room placed one cell
    /// beyond the map's bounding box is joined to it only through passage.connectedRoom, and a
    /// straight corridor of 2 to 4 rooms runs outward from the hidden room.
    /// </summary>
    private int MakeHiddenRoom()
    {      
        List<DungeonRoom> distributeRooms = new List<DungeonRoom>();
        List<DungeonRoom> candidateRooms = new List<DungeonRoom>();

        foreach (DungeonRoom room in rooms)
        {
            // Candidates lie one, two or three steps short of maxDistance; on a small map this can
            // include the entrance.
            if (room.distance == maxDistance - 1 || room.distance == maxDistance - 2 || room.distance == maxDistance - 3)
            {
                candidateRooms.Add(room);
            }
        }


        int random = 0;

        // Random draw without replacement, so candidates are tried in random order.
        while (candidateRooms.Count > 0)
        {
            random = UnityEngine.Random.Range(0, candidateRooms.Count);

            distributeRooms.Add(candidateRooms[random]);
            candidateRooms.Remove(candidateRooms[random]);
        }

        DungeonRoom hiddenEntrance = null;

        for (int i = 0; i < distributeRooms.Count; ++i)
        {
            if (hiddenEntrance != null)
            {
                break;
            }

            // Sides are tried from index 3 down to 0, and the first free side gets the portal
            // room.
            for (int j = 3; j >= 0; --j)
            {
                if (!CheckRoomExist(distributeRooms[i].pos, j))
                {
                    hiddenEntrance = CreateRoom(j, distributeRooms[i]);
                    hiddenEntrance.dungeonEvent = DUNGEONEVENT.MISC;
                    // The portal room is a MISC room holding the Portal object.
                    hiddenEntrance.SetISandISPosition("Portal");

                    // Adjust Interactive Stuff Object's Position
                    if (hiddenEntrance.passage.room[(int)DUNGEONDIR.EAST] != null || (hiddenEntrance.passage.room[(int)DUNGEONDIR.SOUTH] != null && hiddenEntrance.southWayPropID >= 2))
                    {
                        hiddenEntrance.IS_position = 0;
                    }

                    break;
                }
            }
        }

        // No candidate had a free side, so no hidden wing is built.
        if (hiddenEntrance == null)
        {
            GameManager.DebugLog("Hidden Entrance has not made");
            return 0;
        }

        // 랜덤 위치
        int posXmin = 0;
        // Bounding box of every room position. The limits start at 0, so the box always includes
        // the entrance at the origin.
        int posXMax = 0;
        int posYmin = 0;
        int posYMax = 0;

        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].transform.localPosition.x < posXmin)
            {
                posXmin = (int)rooms[i].transform.localPosition.x;
            }
            if (rooms[i].transform.localPosition.x > posXMax)
            {
                posXMax = (int)rooms[i].transform.localPosition.x;
            }

            if (rooms[i].transform.localPosition.y < posYmin)
            {
                posYmin = (int)rooms[i].transform.localPosition.y;
            }
            if (rooms[i].transform.localPosition.y > posYMax)
            {
                posYMax = (int)rooms[i].transform.localPosition.y;
            }
        }

        // Converts units to grid cells at 100 units per room, so -300 becomes -3.
        posXmin = Mathf.RoundToInt(posXmin * 0.01f);
        posXMax = Mathf.RoundToInt(posXMax * 0.01f);
        posYmin = Mathf.RoundToInt(posYmin * 0.01f);
        posYMax = Mathf.RoundToInt(posYMax * 0.01f);

        int direction = UnityEngine.Random.Range(0, 4);
        Vector3 spawnPos = new Vector3();

        // The hidden room goes one cell past the chosen edge, at a random cell along it. With
        // cells x from -3 to 2, y from -1 to 4 and WEST chosen, x becomes -4 and y is drawn from
        // -1 to 4; the result is then multiplied by 100 to get units.
        switch(direction)
        {
            case (int)DUNGEONDIR.NORTH:
                posYMax += 1;
                spawnPos = new Vector3(UnityEngine.Random.Range(posXmin, posXMax+1), posYMax, 0.0f);
                break;
            case (int)DUNGEONDIR.SOUTH:
                posYmin -= 1;
                spawnPos = new Vector3(UnityEngine.Random.Range(posXmin, posXMax+1), posYmin, 0.0f);
                break;
            case (int)DUNGEONDIR.WEST:
                posXmin -= 1;
                spawnPos = new Vector3(posXmin, UnityEngine.Random.Range(posYmin, posYMax+1), 0.0f);
                break;
            case (int)DUNGEONDIR.EAST:
                posXMax += 1;
                spawnPos = new Vector3(posXMax, UnityEngine.Random.Range(posYmin, posYMax+1), 0.0f);
                break;
        }

        spawnPos *= 100.0f;

        // Created without an origin and then moved. Because it sits outside the box and the
        // corridor keeps heading the same way, none of these rooms can land on an occupied cell.
        DungeonRoom hiddenRoom = CreateRoom(0, null);
        hiddenRoom.transform.localPosition = spawnPos;
        hiddenRoom.pos = hiddenRoom.transform.localPosition;
        hiddenRoom.name = "Room" + hiddenRoom.pos.ToString();

        hiddenRoom.dungeonEvent = DUNGEONEVENT.MISC;
        hiddenRoom.SetPropIndex(BG);
        hiddenRoom.SetISandISPosition("Portal");

        // The two portals point at each other instead of using a direction slot.
        hiddenRoom.passage.connectedRoom = hiddenEntrance;
        hiddenEntrance.passage.connectedRoom = hiddenRoom;
        
        // Hidden rooms are ignored by the Explore and Greed sub goals, and entering one unlocks an
        // achievement.
        hiddenRoom.hidden = true;

        // 보물을 수납할 보물실
        int roomlength = UnityEngine.Random.Range(2, 5);
        // Random.Range(2, 5) gives 2, 3 or 4 corridor rooms. Indexes up to roomlength-3 are portal
        // rooms, roomlength-2 is a battle (a portal on HUNT quests), and the last holds an epic
        // treasure box; with roomlength 4 the corridor is portal, portal, battle, treasure.
        DungeonRoom hiddenPath = null;

        for (int i = 0; i < roomlength; i++)
        {
            if(i == 0)
            {
                // Each corridor room is created from the previous one in the same direction.
                hiddenPath = CreateRoom(direction, hiddenRoom);
            }
            else
            {
                hiddenPath = CreateRoom(direction, hiddenPath);
            }

            hiddenPath.hidden = true;
            hiddenPath.SetPropIndex(BG);
            

            if (i <= roomlength - 3)
            {
                hiddenPath.SetInteractiveStuff(DUNGEONEVENT.MISC, "Portal");
            }
            else if (i == roomlength - 2)
            {
                if(GM.playingQuest.goal != QUESTGOAL.HUNT)
                {
                    hiddenPath.SetInteractiveStuff(DUNGEONEVENT.BATTLE, string.Empty);
                }

                else
                {
                    hiddenPath.SetInteractiveStuff(DUNGEONEVENT.MISC, "Portal");
                }               
            }
            else if (i == roomlength - 1)
            {
                hiddenPath.dungeonEvent = DUNGEONEVENT.TREASURE;
                hiddenPath.SetISandISPosition("TreasureBox_Epic");
                // The treasure box's loot table is built right away.
                hiddenPath.IS.SetRoomLootTable(hiddenPath);
            }
        }
        
        // Counts the corridor plus the hidden room. The visible portal room is not counted, so it
        // still receives prop indexes in RandomGenerateDungeon.
        return roomlength + 1;
    }

    /// <summary>
    /// Reports whether any room sits one grid step from pos in the given direction. Positions are
    /// compared with Vector3 ==, which Unity evaluates with a small tolerance, so positions built
    /// from 100-unit steps match.
    /// </summary>
    public bool CheckRoomExist(Vector3 pos, int direction)
    {
        Vector3 checkPos = Vector3.zero;

        switch (direction)
        {
            case (int)DUNGEONDIR.NORTH:
                checkPos = new Vector3(pos.x, pos.y + 100, 0.0f);
                break;
            case (int)DUNGEONDIR.SOUTH:
                checkPos = new Vector3(pos.x, pos.y - 100, 0.0f);
                break;
            case (int)DUNGEONDIR.WEST:
                checkPos = new Vector3(pos.x - 100, pos.y, 0.0f);
                break;
            case (int)DUNGEONDIR.EAST:
                checkPos = new Vector3(pos.x + 100, pos.y, 0.0f);
                break;
        }

        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].pos == checkPos)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the direction indexes 0 to 3, in ascending order, whose neighbouring cell is empty;
    /// an enclosed room gives an empty list.
    /// </summary>
    public List<int> CheckAvailableSpaceNearRoom(DungeonRoom room)
    {
        List<int> result = new List<int>();

        for(int i = 0; i < 4; ++i)
        {
            if(!CheckRoomExist(room.pos, i))
            {
                result.Add(i);
            }
        }

        return result;
    }

    /// <summary>
    /// Turns some dead ends into loops. Each non-entrance room with exactly one passage has chance
    /// attachAdjust to link to the first occupied neighbouring cell (sides 0 to 3) that is neither
    /// the entrance nor already linked. The link is two-way and shows both lines, but it gets no
    /// blocked roll and leaves the way counts unchanged.
    /// </summary>
    public void AttachDeadEnd()
    {
        for (int i = 1; i < rooms.Count; ++i)
        {
            // A way count of 1 marks a room with exactly one passage.
            if (rooms[i].passage.way == 1)
            {
                float prob = UnityEngine.Random.Range(0.0f, 1.0f);

                if (prob <= attachAdjust)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        if (CheckRoomExist(rooms[i].pos, j))
                        {
                            // The entrance never receives an extra link.
                            if (rooms[i].FindNearbyRoom(j) == rooms[0])
                            {
                                continue;
                            }

                            if (rooms[i].passage.room[j] != null)
                            {
                                continue;
                            }

                            rooms[i].passage.room[j] = rooms[i].FindNearbyRoom(j);
                            rooms[i].passage.line[j].enabled = true;

                            switch (j)
                            {
                                case (int)DUNGEONDIR.NORTH:
                                    rooms[i].passage.room[(int)DUNGEONDIR.NORTH].passage.room[(int)DUNGEONDIR.SOUTH] = rooms[i];
                                    rooms[i].passage.room[(int)DUNGEONDIR.NORTH].passage.line[(int)DUNGEONDIR.SOUTH].enabled = true;
                                    break;

                                case (int)DUNGEONDIR.SOUTH:
                                    rooms[i].passage.room[(int)DUNGEONDIR.SOUTH].passage.room[(int)DUNGEONDIR.NORTH] = rooms[i];
                                    rooms[i].passage.room[(int)DUNGEONDIR.SOUTH].passage.line[(int)DUNGEONDIR.NORTH].enabled = true;
                                    break;

                                case (int)DUNGEONDIR.WEST:
                                    rooms[i].passage.room[(int)DUNGEONDIR.WEST].passage.room[(int)DUNGEONDIR.EAST] = rooms[i];
                                    rooms[i].passage.room[(int)DUNGEONDIR.WEST].passage.line[(int)DUNGEONDIR.EAST].enabled = true;
                                    break;

                                case (int)DUNGEONDIR.EAST:
                                    rooms[i].passage.room[(int)DUNGEONDIR.EAST].passage.room[(int)DUNGEONDIR.WEST] = rooms[i];
                                    rooms[i].passage.room[(int)DUNGEONDIR.EAST].passage.line[(int)DUNGEONDIR.WEST].enabled = true;
                                    break;
                            }

                            // At most one new link is added per room.
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the map down to one fresh entrance and resets stamina, the move count and every
    /// template's count. With staminaMax 100, town level 3 and staminaUpgrade 10 the cap is 120,
    /// and one Insurance hero raises it to 140.
    /// </summary>
    public void ResetMap()
    {
        // The anchor is moved off the rooms first; otherwise destroying its parent room would
        // destroy it too.
        playerAnchor.transform.parent = UI.map.transform;

        for (int i = rooms.Count - 1; i >= 0; --i)
        {
            // Destroy takes effect at the end of the frame, while the list is cleared right away.
            Destroy(rooms[i].gameObject);
        }

        rooms.Clear();

        MakeFirstRoom();

        playerRoom = rooms[0];

        for (int i = 0; i < 4; ++i)
        {
            rooms[0].passage.room[i] = null;
            rooms[0].passage.line[i].enabled = false;
        }

        // CreateRoom counted one passage for the entrance; with no links yet it is set back to 0.
        rooms[0].passage.way = 0;

        maxDistance = 0;
        staminaDefault = GM.staminaMax + (GM.level.town - 1) * GM.staminaUpgrade;

        for(int i= 0; i < GM.entryHero.Count; ++i)
        {
            if(GM.entryHero[i].stats.exploreSkill == EXPLORESKILL.Insurance)
            {
                staminaDefault += 20;
            }
        }

        staminaLeft = staminaDefault;
        moved = 0;

        foreach(InteractiveStuff IS in ISList)
        {
            // Template counts restart with each map.
            IS.count = 0;
        }
    }

    /// <summary>
    /// Moves the party one room when movement is allowed. A null room means walking through the
    /// passage on direction; a given room means a portal jump. It starts the fade and the walk-out,
    /// sets which side the party faces in the new room, and hands off to IE_MovePlayerRoom. West
    /// always faces left and east right; north and south depend on the target's way props, or for a
    /// portal on its object slot.
    /// </summary>
    public void MovePlayer(int direction, Vector3 start, Vector3 goal, DungeonRoom room = null, bool playAni = true)
    {
        DungeonRoom targetRoom = null;

        // Nothing happens while movement is off, such as during another move or a room event.
        if (isMovable)
        {
            UM.FadeInOut(false, moveSpeed);

            if (playAni)
            {
                PlayWalkAnimation(true, CalculateMoveDirection(start, goal));
            }

            if (room == null)
            {
                targetRoom = playerRoom.passage.room[direction];
            }
            else
            {
                targetRoom = room;
            }

            switch (direction)
            {
                // ① 북방향 이동
                // 현재 방 노드 계산 : 현재 방의 북쪽 블록 상태에 따라 정해짐 (해당 방향에 Props 위치한 노드가 0이면서 3번 노드가 1일 때)
                // 변경하는 방 노드 계산 : 이동할 방의 남쪽 블록 상태에 따라 정해짐 (2번 노드가 1일 때)

                case (int)DUNGEONDIR.NORTH:
                    if (targetRoom != null)
                    {
                        if (targetRoom.southWayPropID >= 2)
                        {
                            playerDirection = true; // Left
                        }
                        else
                        {
                            playerDirection = false; // Right
                        }
                    }                    

                    break;

                // ② 남방향 이동
                // 현재 방 노드 계산 : 현재 방의 남쪽 블록 상태에 따라 정해짐 (2번 노드가 1일 때)
                // 변경하는 방 노드 계산 : 이동할 방의 북쪽 블록 상태에 따라 정해짐 (이동할 방의 북쪽 Props 위치한 노드가 0이면서 3번 노드가 1일 때)

                case (int)DUNGEONDIR.SOUTH:
                    if (targetRoom != null)
                    {
                        if (room == null)
                        {
                            if (targetRoom.northWayPropID >= 3)
                            {
                                playerDirection = true; // Left
                            }
                            else
                            {
                                playerDirection = false; // Right
                            }
                        }
                        else
                        {
                            if (targetRoom.IS_position == 0) // if Index of Node is FSC, MIS
                            {
                                playerDirection = false;
                            }
                            else
                            {
                                playerDirection = true;
                            }
                        }
                    }
                    break;

                // ③ 서방향 이동
                // 현재 방 노드 계산 : 현재 방의 서쪽 블록 상태에 따라 정해짐 (3번 노드가 1일 때)
                // 변경하는 방 노드 계산 : 이동할 방의 동쪽 블록 상태에 따라 정해짐 (3번 노드가 1일 때)

                case (int)DUNGEONDIR.WEST:
                    playerDirection = true;
                    break;

                // ③ 동방향 이동
                // 현재 방 노드 계산 : 현재 방의 동쪽 블록 상태에 따라 정해짐 (2번 노드가 1일 때)
                // 변경하는 방 노드 계산 : 이동할 방의 서쪽 블록 상태에 따라 정해짐 (2번 노드가 1일 때)

                case (int)DUNGEONDIR.EAST:
                    playerDirection = false;
                    break;
            }

            if (targetRoom != null)
            {
                StartCoroutine(IE_MovePlayerRoom(targetRoom, direction, (room != null), playAni));
            }
        }
    }

    /// <summary>
    /// Completes a move. It pans the map over moveSpeed seconds, swaps playerRoom and beforeRoom,
    /// reveals the room, rebuilds props and hero positions, plays the walk-in, charges stamina,
    /// applies move buffs and party checks, then runs the room's events and saves. Input stays
    /// blocked throughout.
    /// </summary>
    public IEnumerator IE_MovePlayerRoom(DungeonRoom room, int direction, bool isPortal = false, bool playAni = true)
    {
        UM.PreventInput(true);

        moved++;
        SwitchMovable(false);
        // The map shifts by minus half the room's local position, the same offset
        // SetAnchorAfterLoading uses.
        iTween.MoveTo(UI.map, iTween.Hash("x", -room.transform.localPosition.x * 0.5f, "y", -room.transform.localPosition.y * 0.5f, "islocal", true, "time", moveSpeed));
        yield return new WaitForSeconds(moveSpeed);

        // The anchor moves only after the pan has finished.
        playerAnchor.transform.parent = room.transform;
        playerAnchor.transform.localPosition = Vector3.zero;

        beforeRoom = playerRoom;
        playerRoom = room;

        room.RevealRoom();
        UM.CloseAllWindow();
        UM.TurnOnOffBGBlur(false);

        BG.TurnOnRoomProps(playerRoom);

        // Stops hero tweens left over from the walk-out before repositioning.
        for(int i = 0; i < GM.entryHero.Count; ++i)
        {
            iTween.Stop(GM.entryHero[i].previewCharacter);
        }

        SetPreviewCharactersToDungeon(playerDirection);

        // Calculate Character's Parent ---------------------

        Vector3 start = Vector3.zero;
        // The walk-in starts at the prop the party enters from (the south prop for a north move,
        // the north prop or object slot for a south move or portal, a road point for sideways
        // moves) and ends at hero slot 7 on the facing side.
        Vector3 goal = Vector3.zero;

        switch(direction)
        {
            case (int)DUNGEONDIR.NORTH:
                start = BG.center[playerRoom.southWayPropID].transform.position;
                break;

            case (int)DUNGEONDIR.SOUTH:
                start = BG.back[playerRoom.northWayPropID].transform.position;

                if (isPortal)
                {
                    start = BG.IS_Position[playerRoom.IS_position].transform.position;
                }
                break;

            case (int)DUNGEONDIR.WEST:
                start = BG.road[3].transform.position;
                break;

            case (int)DUNGEONDIR.EAST:
                start = BG.road[2].transform.position;
                break;
        }

        if (playerDirection)
        {
            goal = BG.HeroPositionL[7].transform.position;
        }
        else
        {
            goal = BG.HeroPositionR[7].transform.position;
        }
        // -------------------------------------------------------

        if (isPortal)
        {
            // Portal arrivals wait one extra second before walking in.
            yield return new WaitForSeconds(1.0f);
        }

        if (playAni)
        {
            PlayWalkAnimation(false, CalculateMoveDirection(start, goal));
        }

        // Fades back in over 0.5 s and waits for it before charging stamina.
        UM.FadeInOut(true, 0.5f);

        yield return new WaitForSeconds(0.5f);

        // Stamina cost is eventIndex under a STAMINA_MOVE quest event, plus 1 for a visited room
        // (waived when CheckExploreSkill finds Training) or 2 for a new one. With eventIndex 1, an
        // unvisited room costs 3.
        int moveCost = 0;

        if (GM.questEvent != null && GM.questEvent.eventType == QUESTEVENT.STAMINA_MOVE)
        {
            moveCost += GM.questEvent.eventIndex;
        }

        if (room.visited)
        {
            moveCost += 1;

            if(GM.CheckExploreSkill(EXPLORESKILL.Training) == null)
            {
                AdjustStamina(-moveCost);
            }
        }
        else
        {
            moveCost += 2;
            AdjustStamina(-moveCost);
        }     

        GM.SetGameRecord("Moved", 1);
        playerRoom.border.color = Color.green;

        GM.CalculateBuffWhenMove();

        // Heroes are checked from last to first, and each one whose condition is 0 and who fails
        // JudgeOvercome adds a 1.6 s pause. On the final pass, a party holding the second owned
        // hero without the first plays that hero's flee animation.
        for (int i = GM.entryHero.Count - 1; i >= 0; --i)
        {
            if (GM.entryHero[i].stats.condition.percent == 0 && !GM.entryHero[i].stats.condition.JudgeOvercome(GM.entryHero[i].stats))
            {
                yield return new WaitForSeconds(1.6f);
            }

            if (i == 0 && GM.entryHero.Contains(GM.ownHeroList[1]) && !GM.entryHero.Contains(GM.ownHeroList[0]))
            {
                GM.ownHeroList[1].stats.PlayFleeAni(false);
                yield return new WaitForSeconds(1.6f);
            }
        }

        // After these checks the party may no longer meet the quest's entry rules, which fails the
        // quest.
        if (!CheckHeroEntryFitsQuest())
        {
            // The fail coroutine runs on its own, and it is the one that reopens input at its end.
            StartCoroutine(IE_FailQuest());
            yield break;
        }

        yield return IE_RunRoomEvent(true, true);

        // No save while the clear sequence runs or after a battle scene has been requested.
        if (!questClearing && GM.gameFlow != GameFlow.Battle)
        {
            GM.SaveGame();
        }

        UM.PreventInput(false);
    }

    public void TurnOnOffDungeonUI(bool isON)
    {
        foreach (GameObject ob in UI.allUI)
        {
            ob.gameObject.SetActive(isON);
        }
    }

    /// <summary>
    /// Handles arrival in playerRoom. A room dialog plays first if one resolves; otherwise, when
    /// isSpeakable, the room's enter log shows. Movement is then enabled and the clear conditions
    /// are checked. Only if none is met is the room marked visited, the sub goal refreshed and the
    /// room's pending event started, and with isInitialStep a damage room also runs its object at
    /// once.
    /// </summary>
    private IEnumerator IE_RunRoomEvent(bool isSpeakable, bool isInitialStep)
    {
        // speech + dialog Event ----
        // 가능한 Event Node에 닿았을 경우 체크
        
        if (playerRoom.dialogs.Count > 0) // 대화문이 존재한다.
        { 
            // Takes the first listed dialog for which GetDialog returns a value.
            DialogData roomDialog = null;

            for (int i = 0; i < playerRoom.dialogs.Count; ++i)
            {
                if (GM.GetDialog(playerRoom.dialogs[i].name) != null)
                {
                    roomDialog = GM.GetDialog(playerRoom.dialogs[i].name);
                    break;
                }
            }

            if (roomDialog != null)
            {
                TurnOnOffDungeonUI(false);
                UM.StartDialog(roomDialog);

                // Waits until the dialog ends, the help window closes and the job select window
                // reference is null.
                while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy || UM.ariaJobSelectWindow != null)
                {
                    yield return null;
                }
            }
            else
            {
                if (isSpeakable)
                {
                    playerRoom.ShowRoomEnterLog();
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
        else // 대화문이 없다
        {
            if (isSpeakable)
            {
                playerRoom.ShowRoomEnterLog();
                yield return new WaitForSeconds(0.5f);
            }
        }        

        // Arrows come on before any clear or battle, so they are already set if the coroutine
        // stops early.
        SwitchMovable(true);

        if (playerRoom.eventFinished)
        {
            // Three ways to clear: a finished BOSS or EXIT room, no unfinished battle rooms on a
            // HUNT quest, or standing in a QUEST room with no quest points left.
            if (playerRoom.dungeonEvent == DUNGEONEVENT.BOSS || playerRoom.dungeonEvent == DUNGEONEVENT.EXIT)
            {
                ShowQuestClear();
                yield break;
            }
        }

        if (GM.playingQuest.goal == QUESTGOAL.HUNT && CalculateLeftBattle() == 0)
        {
            ShowQuestClear();
            yield break;
        }

        if (playerRoom.dungeonEvent == DUNGEONEVENT.QUEST && questPointLeft == 0)
        {
            ShowQuestClear();
            yield break;
        }

        // Show speech if room contains IS. But, if the IS is done or Repeatable, don't show at start.
        // A message will be created when player turn on the IS

        playerRoom.visited = true;

        // Visited is set only after the clear checks, so a room that clears the quest on arrival
        // is not marked visited here.
        if (playerRoom.hidden)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_EnterHiddenRoom);
        }

        // Refreshes the sub goal label now that this room counts as visited.
        CheckSubGoal();

        if (!playerRoom.eventFinished)
        {
            // Unfinished events: MISC opens a help window, BATTLE and BOSS start the battle scene,
            // and an EXIT with no object finishes itself, then fights the quest boss if there is
            // one or clears the quest.
            switch (playerRoom.dungeonEvent)
            {
                case DUNGEONEVENT.MISC:
                    UM.OpenHelpWindow("Help_Dungeon_Object");
                    break;

                case DUNGEONEVENT.BATTLE:
                    StartBattle(playerRoom.monsterEntryData, true);
                    break;

                case DUNGEONEVENT.BOSS:
                    StartBattle(GM.playingQuest.boss, true);
                    break;

                case DUNGEONEVENT.EXIT:
                    if(playerRoom.IS_key == string.Empty) // ESCAPE 퀘스트의 IS가 아무 것도 없을 경우
                    {
                        // Marked finished first, so the exit counts as done even when a boss
                        // battle follows.
                        playerRoom.eventFinished = true;
                        
                        if(GM.playingQuest.boss != null)
                        {
                            StartBattle(GM.playingQuest.boss, true);
                        }
                        else
                        {
                            ShowQuestClear();
                            yield break;
                        }                      
                    }
                    break;
            }
        }

        // 시작 시 Interactive Stuff, Dialog 진행
        // Room Damage, Quest 제외.

        if (isInitialStep)
        {
            // Only DAMAGE rooms act on arrival, and only when their template is active in the
            // scene.
            switch (playerRoom.dungeonEvent)
            {
                case DUNGEONEVENT.DAMAGE:
                    InteractiveStuff interObj = ISList.Find(x => x.name == playerRoom.IS_key);

                    if (interObj != null && interObj.gameObject.activeInHierarchy)
                    {
                        yield return ISList.Find(x => x.name == playerRoom.IS_key).IE_Execute();
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Enabling shows an arrow for each linked, unblocked side but never hides one, so it relies on
    /// an earlier SwitchMovable(false) to clear arrows from the previous room. Disabling hides
    /// every arrow in the list.
    /// </summary>
    public void SwitchMovable(bool move)
    {
        if (move)
        {
            isMovable = true;

            for (int i = 0; i < 4; ++i)
            {
                if (playerRoom.passage.room[i] != null && playerRoom.passage.blocked[i] == false)
                {
                    BG.moveArrow[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            isMovable = false;

            for (int i = 0; i < BG.moveArrow.Count; ++i)
            {
                BG.moveArrow[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Adds amount to stamina, clamped to the range 0 to staminaDefault, and refreshes the bar; it
    /// does nothing until the profile has completed a quest. A cost is recorded as SpendStamina at
    /// its full size even when clamping shortens it. Each call that leaves stamina at 0 flashes red
    /// and costs every party hero 3 condition, so 2 left and a cost of 3 gives 0 and the penalty.
    /// </summary>
    public void AdjustStamina(int amount)
    {
        if (GM.GetGameRecord("CompletedQuest") == 0)
        {
            return;
        }

        if (amount < 0)
        {
            GM.SetGameRecord("SpendStamina", Mathf.Abs(amount));
        }

        staminaLeft += amount;
        staminaLeft = Mathf.Clamp(staminaLeft, 0, staminaDefault);

        SetStaminaBar();

        if (staminaLeft == 0) // When 0, condition lost
        {
            UM.FlashScreen(Color.red, 0.5f);
            
            foreach (HeroControl hero in GM.entryHero)
            {
                hero.stats.condition.AdjustCondition(-3, hero.stats, false, true);
            }
        }

        // The stamina number pulses on every accepted change.
        UI.staminaTweenScale.ResetToBeginning();
        UI.staminaTweenScale.PlayForward();
    }

    /// <summary>
    /// Writes the number and the slider ratio, then picks the icon pulse: at 0.3 or less the
    /// warning shows with the strongest, fastest pulse, up to 0.6 a medium pulse, and above that a
    /// mild one. 25 of 100 gives 0.25, so the warning shows.
    /// </summary>
    public void SetStaminaBar()
    {
        UI.staminaLeft.text = staminaLeft.ToString();

        float ratio = (float)staminaLeft / staminaDefault;

        UI.staminaSlider.value = ratio;

        UI.staminaWarning.SetActive(false);

        if (ratio <= 0.3f)
        {
            UI.staminaIconTween.to = new Vector3(1.25f, 1.25f, 1f);
            UI.staminaIconTween.duration = 0.3f;
            UI.staminaWarning.SetActive(true);
        }
        else if (ratio <= 0.6f)
        {
            UI.staminaIconTween.to = new Vector3(1.1f, 1.1f, 1f);
            UI.staminaIconTween.duration = 0.4f;
        }
        else
        {
            UI.staminaIconTween.to = new Vector3(1.05f, 1.05f, 1f);
            UI.staminaIconTween.duration = 0.5f;
        }
    }

    /// <summary>
    /// Numbers the party first, because each hero's positionNumber picks its slot in HeroPositionL
    /// or HeroPositionR.
    /// </summary>
    public void SetPreviewCharactersToDungeon(bool isFaceLeft)
    {
        GM.SetHeroControlPositionNumber();

        for (int i = 0; i < GM.entryHero.Count; ++i)
        {
            if (isFaceLeft)
            {
                GM.entryHero[i].SetPreviewCharacterToDungeon(BG.HeroPositionL[GM.entryHero[i].stats.positionNumber]);
            }
            else
            {
                GM.entryHero[i].SetPreviewCharacterToDungeon(BG.HeroPositionR[GM.entryHero[i].stats.positionNumber]);
            }
        }
    }

    public void PlayWalkAnimation(bool play, Vector3 direction)
    {
        StartCoroutine(IE_PlayWalkAnimation(play, direction));
    }

    /// <summary>
    /// Starts or ends the walk. Starting offsets each hero by direction over moveSpeed, one hero
    /// every 0.1 s. When direction.z is not 0, each sprite is turned around first (negating the y
    /// scale and rotating 180° about z together mirror it left to right) and heroes go in reverse
    /// order. Ending tweens each hero in from its place minus direction, then clears WalkBool after
    /// moveSpeed.
    /// </summary>
    public IEnumerator IE_PlayWalkAnimation(bool play, Vector3 direction)
    {
        if (play)
        {
            // x축 이동
            if (direction.z == 0)
            {
                for (int i = 0; i < GM.entryHero.Count; ++i)
                {
                    GM.entryHero[i].stats.ChaAni.animator.SetBool("WalkBool", play);
                    iTween.MoveTo(GM.entryHero[i].previewCharacter, iTween.Hash("x", GM.entryHero[i].previewCharacter.transform.position.x + direction.x, "y", GM.entryHero[i].previewCharacter.transform.position.y + direction.y, "time", moveSpeed, "easeType", "Linear"));
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // y축 이동
            else
            {
                for (int i = GM.entryHero.Count - 1; i >= 0; --i)
                {
                    GM.entryHero[i].previewCharacter.transform.localScale = new Vector3(GM.entryHero[i].previewCharacter.transform.localScale.x, -GM.entryHero[i].previewCharacter.transform.localScale.y, GM.entryHero[i].previewCharacter.transform.localScale.z);
                    GM.entryHero[i].previewCharacter.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    GM.entryHero[i].stats.ChaAni.animator.SetBool("WalkBool", play);
                    iTween.MoveTo(GM.entryHero[i].previewCharacter, iTween.Hash("x", GM.entryHero[i].previewCharacter.transform.position.x + direction.x, "y", GM.entryHero[i].previewCharacter.transform.position.y + direction.y, "time", moveSpeed, "easeType", "Linear"));
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        else
        {
            for (int i = 0; i < GM.entryHero.Count; ++i)
            {
                iTween.MoveFrom(GM.entryHero[i].previewCharacter, iTween.Hash("x", GM.entryHero[i].previewCharacter.transform.position.x - direction.x, "y", GM.entryHero[i].previewCharacter.transform.position.y - direction.y, "time", moveSpeed, "easeType", "Linear"));
            }
                
            yield return new WaitForSeconds(moveSpeed);

            for (int i = 0; i < GM.entryHero.Count; ++i)
            {
                GM.entryHero[i].stats.ChaAni.animator.SetBool("WalkBool", play);                
            }
        }       
    }

    /// <summary>
    /// Returns a short step toward the goal: one fifth of goal minus start, with a y part under 0.1
    /// either way flattened to 0. z is a flag set to 1 when the x step points away from the facing
    /// side. From (0, 0) to (3, 0.3) while facing left this gives (0.6, 0, 1).
    /// </summary>
    public Vector3 CalculateMoveDirection(Vector3 start, Vector3 goal)
    {
        Vector3 result = goal - start;
        result *= 0.2f;

        if(result.y < 0.1f && result.y > -0.1f)
        {
            result.y = 0;
        }

        result.z = 0;

        if (playerDirection)
        {
            if (result.x > 0)
            {
                result.z = 1.0f;
            }
        }
        else
        {
            if (result.x < 0)
            {
                result.z = 1.0f;
            }
        }

        return result;
    }

    /// <summary>
    /// Cycles three zoom levels: two steps of ×0.625, then ×2.56 back, and 0.625 × 0.625 × 2.56 = 1
    /// restores the starting scale. The map is then moved to minus the player room's local
    /// position.
    /// </summary>
    public void ZoonINOUTMap()
    {
        SoundManager.Instance.PlaySound("ButtonClick");

        if (zoomOutLevel < 2)
        {
            UI.map.transform.localScale = UI.map.transform.localScale * 0.625f;
            zoomOutLevel++;
        }
        else
        {
            UI.map.transform.localScale = UI.map.transform.localScale * 1.6f * 1.6f;
            zoomOutLevel = 0;
        }

        UI.map.transform.localPosition = new Vector3(-playerRoom.transform.localPosition.x, -playerRoom.transform.localPosition.y, 0.0f);
    }

    /// <summary>
    /// Stores entry as the GameManager's eventMonster, sets the room's event flag, detaches the
    /// hero previews, hides speech bubbles and switches to the Battle scene.
    /// </summary>
    public void StartBattle(MonsterEntryData entry, bool roomFinished = true)
    {
        GM.eventMonster = entry;
        playerRoom.SetEventBool(roomFinished);
                      
        for (int i = 0; i < GM.entryHero.Count; ++i)
        {
            GM.entryHero[i].ResetPreviewCharacterParent();
        }

        foreach(SpeechBubble bubble in UM.speechBubble)
        {
            if(bubble != null)
            {
                bubble.gameObject.SetActive(false);
            }
        }

        GM.ChangeScene("Battle");
    }

    /// <summary>
    /// key serves both as the icon's sprite name and as the localisation key for its label. The
    /// effect comes from the object pool and is placed at the first allUI object, at z -20.
    /// </summary>
    public void CastRevealEffect(string key = null)
    {
        UI.exploreSkillIcon.gameObject.SetActive(true);
                
        UI.exploreSkillIcon.spriteName = key;
        UI.exeploreSKillName.text = Localization.Get(key);

        UI.exploreSkillIcon_TweenAlpha.ResetToBeginning();
        UI.exploreSkillIcon_TweenScale.ResetToBeginning();

        UI.exploreSkillIcon_TweenAlpha.PlayForward();
        UI.exploreSkillIcon_TweenScale.PlayForward();

        GameObject effect = Singleton<ObjectPool>.Instance.PopFromPool(UI.revealEffect);
        effect.transform.position = new Vector3(UI.allUI[0].transform.position.x, UI.allUI[0].transform.position.y, -20.0f);
    }

    /// <summary>
    /// Also sets isMapRevealed, which is saved and restored with the dungeon.
    /// </summary>
    public void RevealAllRoom()
    {
        for (int i = 0; i < rooms.Count; ++i)
        {
            rooms[i].RevealRoom();
        }

        isMapRevealed = true;
    }

    /// <summary>
    /// Acts once if any hero in list has exSkill: every room with roomEvent is spotted and shows
    /// its icon, and further heroes with the same skill add nothing.
    /// </summary>
    public void ShowSpotRoom(List<HeroControl> list, EXPLORESKILL exSkill, DUNGEONEVENT roomEvent)
    {
        for(int i = 0; i < list.Count; ++i)
        {
            if(list[i].stats.exploreSkill == exSkill)
            {
                for(int j = 0; j < rooms.Count; ++j)
                {
                    if(rooms[j].dungeonEvent == roomEvent)
                    {
                        rooms[j].SpotRoom(false);
                        rooms[j].SetRoomIcon(true);
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// The last argument matches the name of ConfirmGiveUp below.
    /// </summary>
    public void GiveUpMission()
    {      
        UM.OpenConfirmWindow("AskGiveUpMission", this, "ConfirmGiveUp");
    }
    
    public void ConfirmGiveUp()
    {
        RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_GiveUpQuest);
        GM.ReturnToTown(true);
    }

    /// <summary>
    /// Starts the clear sequence unless the quest is already marked cleared.
    /// </summary>
    public void ShowQuestClear()
    {
        if (!isQuestCleared)
        {
            StartCoroutine(IE_ShowQuestClear());
        }
    }

    /// <summary>
    /// Shows the results and pays rewards in timed steps. Base exp is 2^(level-1) × 10 and gold is
    /// 150 × level, both ×1.5 when the quest mapSize is 50 or more, so level 3 on a 50-room map
    /// gives 60 exp and 675 gold. Input opens briefly so a loot window can be closed first.
    /// </summary>
    private IEnumerator IE_ShowQuestClear()
    {
        questClearing = true;
        // The loop waits for the loot window to go away, then input is blocked again.
        UM.PreventInput(false);

        while (UM.lootItem.window.activeInHierarchy) { yield return null; }

        UM.PreventInput(true);
        UM.CloseAllWindow();

        UI.questClear.expLabel.gameObject.SetActive(false);
        UI.questClear.clearTimeLabel.gameObject.SetActive(false);
        UI.questClear.goldLabel.gameObject.SetActive(false);

        UI.questClear.exp.gameObject.SetActive(false);
        UI.questClear.clearTime.gameObject.SetActive(false);
        UI.questClear.gold.gameObject.SetActive(false);

        UI.questClear.button_questEnd.SetActive(false);
        UI.questClear.button_stayInDungeon.SetActive(false);

        UI.questClear.label_expBonus.gameObject.SetActive(false);
        UI.questClear.label_goldBonus.gameObject.SetActive(false);

        GM.UnlockAchievementWhenQuestClear();

        int exp = Mathf.RoundToInt(Mathf.Pow(2, GM.playingQuest.level-1) * 10);
        int gold = GM.playingQuest.level * 150;

        if (GM.playingQuest.mapSize >= 50)
        {
            exp = Mathf.RoundToInt(exp * 1.5f);
            gold = Mathf.RoundToInt(gold * 1.5f);
        }

        yield return new WaitForSeconds(0.5f);
        SoundManager.Instance.PlaySound("Fanfare");
        UM.OpenWindow(UI.questClear.window, false);

        // A random party member reacts to the clear.
        int rand = UnityEngine.Random.Range(0, GM.entryHero.Count);
        UM.PopupReactionSpeech(GM.entryHero[rand].stats, GM.entryHero[rand].stats.ChaBUI.barPosition, "QuestClear", true);
        yield return new WaitForSeconds(0.2f);

        // Elapsed seconds split into hours, minutes and seconds; 3725 s shows 01:02:05.
        int clearSecond = (int)(GM.playedTime - GM.questStartTime);
        int clearMinute = clearSecond / 60;
        int clearHour = clearMinute / 60;

        clearSecond %= 60;
        clearMinute %= 60;

        UI.questClear.clearTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", clearHour, clearMinute, clearSecond);
        UI.questClear.clearTimeLabel.gameObject.SetActive(true);
        UI.questClear.clearTimeLabel.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.clearTimeLabel.GetComponent<TweenScale>().PlayForward();
        yield return new WaitForSeconds(0.2f);

        UI.questClear.clearTime.gameObject.SetActive(true);
        UI.questClear.clearTime.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.clearTime.GetComponent<TweenScale>().PlayForward();
        yield return new WaitForSeconds(0.2f);

        UI.questClear.expLabel.gameObject.SetActive(true);        
        UI.questClear.expLabel.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.expLabel.GetComponent<TweenScale>().PlayForward();
        yield return new WaitForSeconds(0.2f);

        UI.questClear.exp.text = exp.ToString();
        UI.questClear.exp.gameObject.SetActive(true);
        UI.questClear.exp.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.exp.GetComponent<TweenScale>().PlayForward();
        yield return new WaitForSeconds(0.2f);

        // A met sub goal adds 50% exp before the per-hero bonus, so 60 becomes 90.
        float subGoalBonus = 0.5f;

        if (CheckSubGoal())
        {            
            exp += Mathf.RoundToInt(exp * subGoalBonus);

            // The bonus is shown as a percentage, which is 50% here.
            UI.questClear.label_expBonus.text = Localization.Get("SubGoal") + " (+" + subGoalBonus.ToString("0%") + ")";
            UI.questClear.label_expBonus.gameObject.SetActive(true);
            UI.questClear.label_expBonus.GetComponent<TweenScale>().ResetToBeginning();
            UI.questClear.label_expBonus.GetComponent<TweenScale>().PlayForward();
            yield return new WaitForSeconds(0.2f);

            UI.questClear.exp.text = exp.ToString();
            UI.questClear.exp.gameObject.SetActive(true);
            UI.questClear.exp.GetComponent<TweenScale>().ResetToBeginning();
            UI.questClear.exp.GetComponent<TweenScale>().PlayForward();
            yield return new WaitForSeconds(0.2f);

            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_AdditionalGoal);
        }

        float goldBonus = 0.0f;

        // Only heroes with HP above 0 gain exp (the shared amount plus their own expBonus share)
        // and add their findGold to goldBonus; DestroyBuff is called on every buff of every party
        // hero.
        for (int i = 0; i < GM.entryHero.Count; ++i)
        {
            if (GM.entryHero[i].stats.HP > 0)
            {
                GM.entryHero[i].stats.exp += exp + Mathf.RoundToInt(exp * GM.entryHero[i].stats.adjust.expBonus);

                goldBonus += GM.entryHero[i].stats.adjust.findGold;

                // A level-up plays an effect and speech, waits 1.5 s, and may add a random trait
                // that stays on screen for 3 s.
                if (GM.entryHero[i].stats.CheckLevelUp())
                {
                    GM.levelUpEffect.InstantBuff(GM.entryHero[i].stats, GM.entryHero[i].stats, 0.0f, GM.entryHero[i].stats.ChaBUI.barPosition.transform, false, 1);
                    UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.WHITE, UM.ReturnSpeechKey(REACTION.LevelUp, GM.entryHero[i].stats), GM.entryHero[i].stats.ChaBUI.barPosition, 0.0f, 0.3f);

                    yield return new WaitForSeconds(1.5f);

                    if (GM.entryHero[i].stats.CheckTraitLearnable())
                    {
                        UM.ShowGainedTrait(GM.entryHero[i].stats.AddRandomTrait(), GM.entryHero[i].stats);
                        yield return new WaitForSeconds(3.0f);
                        UM.traitGet.window.SetActive(false);
                    }
                }
            }

            for (int j = GM.entryHero[i].stats.buffs.Count - 1; j >= 0; --j)
            {
                GM.entryHero[i].stats.buffs[j].DestroyBuff();
            }
        }

        // Every hero gains 8 condition when the sub goal is met and 5 otherwise, and a second call
        // with 100 follows when the result exceeds 100.
        bool subGoalCleared = CheckSubGoal();

        foreach (HeroControl hero in GM.entryHero)
        {
            hero.stats.condition.AdjustCondition((subGoalCleared ? 8 : 5), hero.stats, false, true);

            if (hero.stats.condition.percent > 100)
            {
                hero.stats.condition.AdjustCondition(100, hero.stats, true, true);
            }
        }

        UI.questClear.goldLabel.gameObject.SetActive(true);
        UI.questClear.goldLabel.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.goldLabel.GetComponent<TweenScale>().PlayForward();
        yield return new WaitForSeconds(0.2f);

        // goldBonus can push gold below 0, so it is floored at 0, and the sub goal bonus comes
        // after it. 675 with goldBonus 0.2 becomes 810, and a met sub goal raises that to 1215.
        gold += Mathf.RoundToInt(gold * goldBonus);

        if (gold < 0)
        {
            gold = 0;
        }

        UI.questClear.gold.text = gold.ToString();
        UI.questClear.gold.gameObject.SetActive(true);
        UI.questClear.gold.GetComponent<TweenScale>().ResetToBeginning();
        UI.questClear.gold.GetComponent<TweenScale>().PlayForward();

        if (subGoalCleared)
        {
            yield return new WaitForSeconds(0.2f);

            gold += Mathf.RoundToInt(gold * subGoalBonus);

            UI.questClear.label_goldBonus.text = Localization.Get("SubGoal") + " (+" + subGoalBonus.ToString("0%") + ")";
            UI.questClear.label_goldBonus.gameObject.SetActive(true);
            UI.questClear.label_goldBonus.GetComponent<TweenScale>().ResetToBeginning();
            UI.questClear.label_goldBonus.GetComponent<TweenScale>().PlayForward();
            yield return new WaitForSeconds(0.2f);

            UI.questClear.gold.text = gold.ToString();
            UI.questClear.gold.GetComponent<TweenScale>().ResetToBeginning();
            UI.questClear.gold.GetComponent<TweenScale>().PlayForward();
        }

        // Only the final amount is paid, once.
        GM.AdjustOwnGold(gold);
        yield return new WaitForSeconds(0.2f);

        // Marked cleared only after gold is paid. A forcedFinish quest leaves at once; otherwise
        // the player may stay, and the game saves.
        isQuestCleared = true;
        UM.PreventInput(false);
        questClearing = false;
        
        if (GM.playingQuest.forcedFinish)
        {
            UI.questClear.window.SetActive(false);
            FinishQuest();
        }
        else
        {
            UI.questClear.button_questEnd.SetActive(true);
            UI.questClear.button_stayInDungeon.SetActive(true);

            UI.button_finishQuest.SetActive(true);
            UI.button_giveUp.SetActive(false);

            GM.SaveGame();
        }
    }

    public void FinishQuest()
    {
        StartCoroutine(IE_FinishQuest());
    }

    /// <summary>
    /// Fades out over 0.3 s, sets the switch named after the quest, adjusts condition, records the
    /// completion on each party hero and globally, then returns to town.
    /// </summary>
    private IEnumerator IE_FinishQuest()
    {
        UM.PreventInput(true);
        UM.FadeInOut(false, 0.3f);
        yield return new WaitForSeconds(0.3f);
        UM.PreventInput(false);

        GM.AdjustSwitch(GM.playingQuest.name, true);
        GM.AdjustConditionWhenFinishQuest();

        GM.hasQuestCompleted = true;

        foreach (HeroControl hero in GM.entryHero)
        {
            hero.stats.SetRecord("CompletedQuest", 1);
        }

        GM.SetGameRecord("CompletedQuest", 1);
        GM.ReturnToTown(false);
    }

    /// <summary>
    /// Only closes the result window; the finish button shown by IE_ShowQuestClear stays available.
    /// </summary>
    public void StayInDungeon()
    {
        UI.questClear.window.SetActive(false);
    }

    /// <summary>
    /// Appends the remaining quest points while above 0 and, for HUNT quests, the number of
    /// unfinished battle rooms.
    /// </summary>
    public void SetQuestGoalLabel()
    {
        UI.questGoal.text = GM.playingQuest.ReturnGoalLabel();

        if (questPointLeft > 0)
        {
            UI.questGoal.text += "(" + questPointLeft + " " + Localization.Get("GoalLeft") + ")";
        }

        if (GM.playingQuest.goal == QUESTGOAL.HUNT)
        {
            UI.questGoal.text += "(" + CalculateLeftBattle() + " " + Localization.Get("GoalLeft") + ")";
        }
    }

    /// <summary>
    /// Finds this quest's bonus in the GameManager's quests, rewrites the sub goal label and
    /// returns whether the bonus is met. Hero needs a party member with the bonus job; Explore
    /// needs every non-hidden room visited; Greed needs every non-hidden treasure room finished.
    /// None, or no matching quest, gives false, and every call rewrites the label.
    /// </summary>
    public bool CheckSubGoal()
    {
        bool result = false;

        QUESTBONUS questBonus = QUESTBONUS.None;
        JOB bonusJob = JOB.NONE;

        for (int i = 0; i < GM.quests.Count; ++i)
        {
            if (GM.quests[i].data == GM.playingQuest)
            {
                // The first entry whose data is the playing quest supplies the bonus and the job.
                questBonus = GM.quests[i].bonus;
                bonusJob = GM.quests[i].job;
                break;
            }
        }

        switch (questBonus)
        {
            case QUESTBONUS.None:
                UI.subGoal.text = string.Empty;
                break;

            case QUESTBONUS.Hero:
                UI.subGoal.text = Localization.Get("SubGoal") + " : " + Localization.Get("JobIncludeClear");
                // The (job) placeholder in the localised text becomes the job's localised name.
                UI.subGoal.text = UI.subGoal.text.Replace("(job)", Localization.Get(bonusJob.ToString()));

                for (int j = 0; j < GM.entryHero.Count; ++j)
                {
                    if (GM.entryHero[j].data.job == bonusJob)
                    {
                        UI.subGoal.text += Localization.Get("ObjectAchieved");
                        result = true;
                        break;
                    }
                }
                break;

            case QUESTBONUS.Explore:
                UI.subGoal.text = Localization.Get("SubGoal") + " : " + Localization.Get("RevealEveryZone");

                // True only when the loop reaches the last room without a break, so an empty rooms
                // list leaves false; on a map with mapSize 50 or more it also unlocks an
                // achievement.
                for (int j = 0; j < rooms.Count; ++j)
                {
                    if (!rooms[j].visited && !rooms[j].hidden)
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        if (j == rooms.Count - 1)
                        {
                            result = true;
                            UI.subGoal.text += Localization.Get("ObjectAchieved");

                            if (mapSize >= 50)
                            {
                                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_VisitAllRoomLongDungeon);
                            }
                        }
                    }
                }

                break;

            case QUESTBONUS.Greed:
                UI.subGoal.text = Localization.Get("SubGoal") + " : " + Localization.Get("OpenEveryChest");

                for (int j = 0; j < rooms.Count; ++j)
                {
                    if (rooms[j].dungeonEvent == DUNGEONEVENT.TREASURE && !rooms[j].eventFinished && !rooms[j].hidden)
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        if (j == rooms.Count - 1)
                        {
                            result = true;
                            UI.subGoal.text += Localization.Get("ObjectAchieved");
                        }
                    }
                }
                break;
        }

        return result;
    }

    /// <summary>
    /// Counts unfinished battle rooms; a HUNT quest clears when this reaches 0.
    /// </summary>
    private int CalculateLeftBattle()
    {
        int result = 0;
                
        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].dungeonEvent == DUNGEONEVENT.BATTLE && !rooms[i].eventFinished)
            {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// The party fails the quest when it is empty, when a MAIN quest lacks the first owned hero, or
    /// when needHero is set and no party member has that characterName.
    /// </summary>
    bool CheckHeroEntryFitsQuest()
    {
        if (GM.entryHero.Count == 0)
        {
            return false;
        }

        if (GM.playingQuest.type == QUESTTYPE.MAIN && !GM.entryHero.Contains(GM.ownHeroList[0]))
        {
            return false;
        }

        if (GM.playingQuest.needHero != string.Empty)
        {
            for (int i = 0; i < GM.entryHero.Count; ++i)
            {
                if (GM.entryHero[i].stats.characterName == GM.playingQuest.needHero)
                {
                    break;
                }

                // Reaching the last hero without a match fails the check.
                if (i == GM.entryHero.Count - 1)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Before a clear it plays the failure, waits 3 s and gives up the quest; after a clear it
    /// finishes normally.
    /// </summary>
    private IEnumerator IE_FailQuest()
    {
        UM.PreventInput(true);

        if (!isQuestCleared)
        {            
            SoundManager.Instance.music.Stop();
            SoundManager.Instance.PlaySound("BattleLost");

            UM.ShowInteractionMessage(Localization.Get("QuestFailed"));

            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_FailQuestByFlee);

            yield return new WaitForSeconds(3.0f);

            ConfirmGiveUp();
        }
        else
        {
            FinishQuest();
        }

        UM.PreventInput(false);
    }

    /// <summary>
    /// Snaps the map and anchor to playerRoom over 0.1 s, using the same half offset as a move.
    /// </summary>
    public void SetAnchorAfterLoading()
    {
        iTween.MoveTo(UI.map, iTween.Hash("x", -playerRoom.transform.localPosition.x * 0.5f, "y", -playerRoom.transform.localPosition.y * 0.5f, "islocal", true, "time", 0.1f));
        playerAnchor.transform.parent = playerRoom.transform;
        playerAnchor.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Writes the dungeon under keys prefixed with dungeon_. Room IDs are reset to list indexes
    /// first, and every reference (current room, previous room, passages, portal partner) is
    /// written as an ID. Per-room lists are written as a count followed by items keyed by item
    /// index and room index.
    /// </summary>
    public void SaveDungeon(string fileName, ES2Writer writer)
    {
        string subTag = "dungeon_";        
        // The manager is written whole; LoadDungeon reads it back and copies selected fields.
        writer.Write(this, subTag + "manager");

        // For Saving Room's Connection

        writer.Write(rooms.Count, subTag + "roomCount");

        for (int i = 0; i < rooms.Count; ++i)
        {
            // IDs are refreshed on every save, so they match the list even after rooms have been
            // added or removed.
            rooms[i].roomID = i;
        }

        writer.Write(playerRoom.roomID, subTag + "playerRoomID");

        // With no previous room the current room's ID is written, so loading always finds one.
        if(beforeRoom != null)
        {
            writer.Write(beforeRoom.roomID, subTag + "beforeRoomID");
        }
        else
        {
            writer.Write(playerRoom.roomID, subTag + "beforeRoomID");
        }
        
        // ==================================

        for (int i = 0; i < rooms.Count; ++i)
        {
            // Passage slots hold neighbour IDs, with -1 for an empty slot; the portal partner is
            // written as 0 when there is none.
            writer.Write(rooms[i], subTag + "room_" + i);
            int[] passages = new int[4];

            for (int j = 0; j < rooms[i].passage.room.Length; ++j)
            {
                if (rooms[i].passage.room[j] != null)
                {
                    passages[j] = rooms[i].passage.room[j].roomID;
                }
                else
                {
                    passages[j] = -1;
                }
            }

            writer.Write(passages, subTag + "roomPassage_" + i);
            writer.Write(rooms[i].passage.blocked, subTag + "roomBlocked_" + i);
            writer.Write(rooms[i].passage.way, subTag + "roomWay_" + i);
            writer.Write((rooms[i].passage.connectedRoom == null) ? 0 : rooms[i].passage.connectedRoom.roomID, subTag + "roomConnected_" + i);

            // IS_key, position, state
            writer.Write(rooms[i].IS_key, subTag + "IS_key_" + i);
            writer.Write(rooms[i].IS_position, subTag + "IS_position_" + i);
            writer.Write(rooms[i].IS_state, subTag + "IS_state_" + i);

            // The icon flag is saved separately and reapplied after the rooms are revealed on
            // load.
            writer.Write(rooms[i].eventIcon.enabled, subTag + "iconEnabled_" + i);

            writer.Write(rooms[i].gainedItems.Count, subTag + "gainedItemsCount_" + i);
            for (int j = 0; j < rooms[i].gainedItems.Count; ++j)
            {
                writer.Write(rooms[i].gainedItems[j].item.itemName, subTag + "gainedItem_" + j + "_" + i);
                writer.Write(rooms[i].gainedItems[j].quantity, subTag + "gainedQuantity_" + j + "_" + i);
            }

            writer.Write(rooms[i].merchantItems.Count, subTag + "merchantItemsCount_" + i);
            for (int j = 0; j < rooms[i].merchantItems.Count; ++j)
            {
                writer.Write(rooms[i].merchantItems[j].item.itemName, subTag + "merchantItem_" + j + "_" + i);
                writer.Write(rooms[i].merchantItems[j].maxStock, subTag + "merchantMaxStock_" + j + "_" + i);
                writer.Write(rooms[i].merchantItems[j].stock, subTag + "merchantStock_" + j + "_" + i);
            }

            writer.Write(rooms[i].dialogs.Count, subTag + "dialogDataCount_" + i);
            for (int j = 0; j < rooms[i].dialogs.Count; ++j)
            {
                writer.Write(rooms[i].dialogs[j].name, subTag + "dialogDataName_" + j + "_" + i);
            }

            // An empty name means the room has no monster.
            writer.Write((rooms[i].monsterEntryData == null) ? string.Empty : rooms[i].monsterEntryData.name, subTag + "monsterEntryName_" + i);
        }
    }

    /// <summary>
    /// Rebuilds a saved dungeon. Settings are copied from the saved manager, rooms are recreated in
    /// saved order so list index equals ID, then links are restored in a second pass and visibility
    /// in a third. ResetMap runs first so that rooms[0] can be reused as room 0.
    /// </summary>
    public void LoadDungeon(string fileName)
    {
        ResetMap();

        string subTag = "dungeon_";

        using (ES2Reader reader = ES2Reader.Create(fileName))
        {
            // A full saved copy of the manager; only the fields copied below are restored.
            DungeonManager manager = reader.Read<DungeonManager>(subTag + "manager");

            mapSize = manager.mapSize;
                        
            encounter = manager.encounter;
            treasure = manager.treasure;
            rest = manager.rest;
            misc = manager.misc;
            questPoint = manager.questPoint;
            damage = manager.damage;
            merchant = manager.merchant;
            blockedChance = manager.blockedChance;

            isMovable = manager.isMovable;

            staminaDefault = manager.staminaDefault;
            staminaLeft = manager.staminaLeft;

            moved = manager.moved;

            isQuestCleared = manager.isQuestCleared;
            isMapRevealed = manager.isMapRevealed;

            questPointLeft = manager.questPointLeft;

            playerDirection = manager.playerDirection;

            lengthAdjust = manager.lengthAdjust;
            attachAdjust = manager.attachAdjust;
            
            int playerRoomID = reader.Read<int>(subTag + "playerRoomID");
            int beforeRoomID = reader.Read<int>(subTag + "beforeRoomID");

            int count = reader.Read<int>(subTag + "roomCount");
            DungeonRoom read = null;
            DungeonRoom room = null;

            // ==========================================================

            for (int i =0; i < count; ++i)
            {                
                // Each read room is a temporary object: its fields are copied to the live room and
                // it is destroyed at the end of the pass.
                read = null;
                room = null;
                read = reader.Read<DungeonRoom>(subTag + "room_" + i);

                if (i != 0)
                {
                    room = CreateRoom(0, null);
                }
                else
                {
                    room = rooms[0];
                }

                room.roomID = i;

                if(room.roomID == playerRoomID)
                {
                    playerRoom = room;
                }

                if(room.roomID == beforeRoomID)
                {
                    beforeRoom = room;
                }

                room.terrain = read.terrain;
                room.visited = read.visited;
                room.revealed = read.revealed;
                room.spoted = read.spoted;
                room.hidden = read.hidden;

                room.distance = read.distance;

                room.pos = read.pos;
                room.name = "Room" + room.pos.ToString();
                room.transform.localPosition = room.pos;

                room.dungeonEvent = read.dungeonEvent;
                room.eventFinished = read.eventFinished;

                room.frontPropIDs = read.frontPropIDs;
                room.centerPropIDs = read.centerPropIDs;
                room.stagePropIDs = read.stagePropIDs;
                room.tilePropIDs = read.tilePropIDs;
                room.backPropIDs = read.backPropIDs;

                room.northWayPropID = read.northWayPropID;
                room.southWayPropID = read.southWayPropID;

                room.IS_key = reader.Read<string>(subTag + "IS_key_" + i);
                room.IS_position = reader.Read<int>(subTag + "IS_position_" + i);
                // The template is found by name, so a renamed template leaves the room's object
                // null.
                room.IS = ISList.Find(x => x.name == room.IS_key);
                room.IS_state = reader.Read<STATE>(subTag + "IS_state_" + i);

                // gained items for IS =========

                int gainedItemCount = reader.Read<int>(subTag + "gainedItemsCount_" + i);

                // Gold entries are rebuilt from their quantity: 5000 or more uses goldItem[2],
                // more than 1000 uses goldItem[1], and anything else goldItem[0]; 1000 gives [0]
                // and 1001 gives [1].
                for(int j = 0; j < gainedItemCount; ++j)
                {
                    string item = reader.Read<string>(subTag + "gainedItem_" + j + "_" + i);                    

                    if (item.Contains("GoldCoin"))
                    {
                        GainedItem gainedItem = new GainedItem();
                        gainedItem.quantity = reader.Read<int>(subTag + "gainedQuantity_" + j + "_" + i);

                        if(gainedItem.quantity >= 5000)
                        {
                            gainedItem.item = IM.goldItem[2];
                        }
                        else if(gainedItem.quantity > 1000)
                        {
                            gainedItem.item = IM.goldItem[1];
                        }
                        else
                        {
                            gainedItem.item = IM.goldItem[0];
                        }

                        room.gainedItems.Add(gainedItem);

                        continue;
                    }

                    GainedItem originItem = new GainedItem();
                    originItem.item = IM.itemDB.Find(x => x.itemName == item);

                    // Names missing from the item database are dropped.
                    if(originItem.item != null)
                    {
                        originItem.quantity = reader.Read<int>(subTag + "gainedQuantity_" + j + "_" + i);
                        room.gainedItems.Add(originItem);
                    }
                }

                // merchant items =============

                int merchantItemCount = reader.Read<int>(subTag + "merchantItemsCount_" + i);

                for (int j = 0; j < merchantItemCount; ++j)
                {
                    string item = reader.Read<string>(subTag + "merchantItem_" + j + "_" + i);
                    ShopItem originItem = new ShopItem();
                    originItem.item = IM.itemDB.Find(x => x.itemName == item);

                    if (originItem.item != null)
                    {
                        originItem.maxStock = reader.Read<int>(subTag + "merchantMaxStock_" + j + "_" + i);
                        originItem.stock = reader.Read<int>(subTag + "merchantStock_" + j + "_" + i);
                        room.merchantItems.Add(originItem);
                    }
                }

                // dialog event datas

                int dialogCount = reader.Read<int>(subTag + "dialogDataCount_" + i);
                string dialogName = string.Empty;

                for (int j = 0; j < dialogCount; ++j)
                {
                    dialogName = reader.Read<string>(subTag + "dialogDataName_" + j + "_" + i);

                    // Dialog names missing from the database are dropped.
                    for(int k = 0; k < GM.dialogDB.Count; ++k)
                    {
                        if(GM.dialogDB[k].name == dialogName)
                        {
                            room.dialogs.Add(GM.dialogDB[k]);
                            break;
                        }
                    }
                }

                // monster data

                string monsterDataName = reader.Read<string>(subTag + "monsterEntryName_" + i);

                if (monsterDataName != string.Empty)
                {
                    room.monsterEntryData = GM.monsterDB.Find(x => x.name == monsterDataName);

                    // A monster name that no longer matches gets a fresh roll from SetMonster.
                    if (room.monsterEntryData == null)
                    {
                        room.SetMonster();
                        GameManager.DebugLog("MonsterDB is Missing! Maybe name has changed.");
                    }
                }

                Destroy(read.gameObject);
            }

            // ======================================================

            for (int i = 0; i < rooms.Count; ++i)
            {
                // Links need every room to exist, hence this separate pass; slots holding -1 stay
                // empty.
                int[] connectedRooms = reader.ReadArray<int>(subTag + "roomPassage_" + i);

                for (int j = 0; j < connectedRooms.Length; ++j)
                {
                    if(connectedRooms[j] >= 0)
                    {
                        rooms[i].passage.room[j] = rooms[connectedRooms[j]];
                    }
                }

                rooms[i].passage.blocked = reader.ReadArray<bool>(subTag + "roomBlocked_" + i);
                rooms[i].passage.way = reader.Read<int>(subTag + "roomWay_" + i);
                rooms[i].passage.connectedRoom = rooms[reader.Read<int>(subTag + "roomConnected_" + i)];
            }

            // We reveal before rooms at the Connection, because it will be easier to calculate Blocked Line's color !!!

            for (int i = 0; i < rooms.Count; ++i)
            {
                // Runs after the links are restored, and reapplies the saved icon flag through
                // SetRoomIcon.
                if (rooms[i].revealed)
                {
                    rooms[i].RevealRoom();
                }
                else if (rooms[i].spoted)
                {
                    rooms[i].SpotRoom(false);
                }

                rooms[i].eventIcon.enabled = reader.Read<bool>(subTag + "iconEnabled_" + i);
                
                rooms[i].SetRoomIcon(rooms[i].eventIcon.enabled);
            }
        }
    }

    /// <summary>
    /// Builds a new dungeon for questData. It copies the event counts, then either rebuilds the
    /// authored map or generates a random one, then adds the start and goal dialogs and places the
    /// party.
    /// </summary>
    private void LoadDungeonByQuest(QuestData questData)
    {
        ResetMap();

        mapSize = questData.mapSize;

        encounter = questData.encounter;
        treasure = questData.treasure;
        merchant = questData.merchant;
        rest = questData.rest;
        misc = questData.misc;
        questPoint = questData.questPoint;
        // questPointLeft starts at the full questPoint count.
        questPointLeft = questData.questPoint;
        damage = questData.damage;

        // Adjust Map

        if (questData.mapData != null)
        {
            // Authored rooms are created in mapData order, so connectedRoom indexes address rooms
            // directly. Prop and dialog lists are copied into new lists, so later edits to a
            // room's lists leave mapData's own lists unchanged.
            MapData mapData = questData.mapData;

            // Create Rooms -----------------------------

            for (int i = 0; i < mapData.rooms.Count; ++i)
            {
                DungeonRoom room = null;
                
                if (i == 0)
                {
                    room = rooms[0];
                }
                else
                {
                    room = CreateRoom(0, null);
                }

                room.terrain = mapData.rooms[i].terrain;
                room.passage.blocked = mapData.rooms[i].blocked;
                room.distance = mapData.rooms[i].distance;

                room.pos = mapData.rooms[i].pos;
                room.name = "Room" + room.pos.ToString();

                room.dungeonEvent = mapData.rooms[i].dungeonEvent;

                room.frontPropIDs = new List<int>(mapData.rooms[i].frontPropIDs);
                room.centerPropIDs = new List<int>(mapData.rooms[i].centerPropIDs);
                room.stagePropIDs = new List<int>(mapData.rooms[i].stagePropIDs);
                room.tilePropIDs = new List<int>(mapData.rooms[i].tilePropIDs);
                room.backPropIDs = new List<int>(mapData.rooms[i].backPropIDs);

                room.northWayPropID = mapData.rooms[i].northWayPropID;
                room.southWayPropID = mapData.rooms[i].southWayPropID;

                room.IS_key = mapData.rooms[i].IS_key;
                room.IS = ISList.Find(x => x.name == room.IS_key);
                room.IS_state = mapData.rooms[i].IS_state;
                room.IS_position = mapData.rooms[i].IS_position;

                room.transform.localPosition = room.pos;

                room.dialogs = new List<DialogData>(mapData.rooms[i].dialogs);
                room.monsterEntryData = mapData.rooms[i].monsterEntryData;

                // Authored battle rooms without a monster get one from SetMonster.
                if (mapData.rooms[i].dungeonEvent == DUNGEONEVENT.BATTLE && mapData.rooms[i].monsterEntryData == null)
                {
                    room.SetMonster();
                }

                // Revealed rooms are shown only after the links are built below.
                room.revealed = mapData.rooms[i].isRevealed;
            }

            // Create Connection between Rooms -----------

            for (int i = 0; i < rooms.Count; ++i)
            {
                // Links come from mapData indexes, with -1 meaning none, and each link adds to the
                // room's way count.
                for (int j = 0; j < rooms[i].passage.room.Length; ++j)
                {
                    if (mapData.rooms[i].connectedRoom[j] != -1)
                    {
                        rooms[i].passage.room[j] = rooms[mapData.rooms[i].connectedRoom[j]];
                        rooms[i].passage.way++;
                    }
                }              

                // Rooms with an object key get their loot table from the matching template.
                if(rooms[i].IS_key != string.Empty)
                {
                    InteractiveStuff IS = ISList.Find(x => x.name == rooms[i].IS_key);

                    if(IS != null)
                    {
                        IS.SetRoomLootTable(rooms[i]);
                    }
                }
            }

            for (int i = 0; i < rooms.Count; ++i)
            {
                if (rooms[i].revealed)
                {
                    rooms[i].RevealRoom();
                }
            }

        }
        else
        {
            lengthAdjust = questData.lengthAdjust;
            attachAdjust = questData.attachAdjust;

            RandomGenerateDungeon(mapSize);
        }

        SetDialogStartAndLastRoom(questData);
        // Runs last, once every room and dialog exists.
        InitializeBeginState();
    }

    /// <summary>
    /// Adds the quest's start dialog to the entrance and, when the quest has no final object key,
    /// its goal dialogs to the first BOSS or EXIT room. IE_RunRoomEvent plays the first listed
    /// dialog that resolves, so the order here matters.
    /// </summary>
    public void SetDialogStartAndLastRoom(QuestData questData)
    {
        if (questData.startDialog != null)
        {
            rooms[0].dialogs.Add(questData.startDialog);
        }           

        if (questData.IS_key == string.Empty) // 마지막 방에 상호작용 할 레버나 디바이스가 없을 경우
        {
            DungeonRoom lastRoom = rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.BOSS || x.dungeonEvent == DUNGEONEVENT.EXIT);

            if (lastRoom != null)
            {
                if (questData.goal_Dialog != null)
                {
                    lastRoom.dialogs.Add(questData.goal_Dialog);
                }

                if (questData.goal_FinishDialog != null)
                {
                    lastRoom.dialogs.Add(questData.goal_FinishDialog);
                }
            }
        }
    }

    // Gmaepad ==================================

    public void SetGamePadIcons(bool showIcon = true)
    {
        // Shows gamepad hints for the current room. Icons 0 to 3 cover linked sides, showing the
        // obstacle when blocked and the move arrow otherwise; icon 4 covers the room's object,
        // except in DAMAGE rooms, while the event is unfinished or the object repeats. Passing
        // false, or having no player room, hides them all.
        if(showIcon && playerRoom != null)
        {
            for(int i = 0; i < 4; ++i)
            {
                // Each direction icon is hidden first and set again only when that side has a
                // link.
                UI.gamePadIcons[i].gameObject.SetActive(false);

                if(playerRoom.passage.room[i] != null)
                {
                    if(playerRoom.passage.blocked[i])
                    {
                        UI.gamePadIcons[i].SetIS(BG.obstacle[i]);
                    }
                    else
                    {                     
                        UI.gamePadIcons[i].SetIS(BG.moveArrow[i]);
                    }
                }
            }

            UI.gamePadIcons[4].gameObject.SetActive(false);

            if(playerRoom.IS != null && playerRoom.dungeonEvent != DUNGEONEVENT.DAMAGE)
            {
                if(!playerRoom.eventFinished || playerRoom.IS.isRepeat)
                {
                    UI.gamePadIcons[4].SetIS(playerRoom.IS);
                }                
            }
        }
        else
        {
            foreach (GamePadIcon icon in UI.gamePadIcons)
            {
                icon.gameObject.SetActive(false);
            }
        }
    }

    // Test Window ==============================

    public void TestRandomGenerate() // 현재 의뢰 기준으로 던전을 랜덤 생성하고 생성된 횟수 표시
    {
        // Regenerates up to 100 times, stopping at the first map whose last room is not EXIT, and
        // counts the attempts in test.generatedTime.
        test.generatedTime = 0;

        for (int i = 0; i < 100; ++i)
        {           
            RandomGenerateDungeon(mapSize);
            test.generatedTime++;

            if(rooms[rooms.Count-1].dungeonEvent != DUNGEONEVENT.EXIT)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Zeroes all test totals, averages and labels, then resets the walk.
    /// </summary>
    public void ResetTest()
    {
        test.runTime = 0;
        test.completeRunTime = 0;

        test.totalMoveCost = 0;
        test.totalMoveTime = 0;
        test.totalCompleteMoveCost = 0;
        test.totalCompleteMoveTime = 0;

        test.averageCompleteMoveCost = 0;
        test.averageCompleteMoveTime = 0;
        test.averageMoveCost = 0;
        test.averageMoveTime = 0;

        test.moveCostLabel.text = null;
        test.moveTimeLabel.text = null;
        test.completeMoveCostLabel.text = null;
        test.completeMoveTimeLabel.text = null;

        ResetTestRun();
    }

    /// <summary>
    /// Started by name so that ResetTestRun's StopCoroutine with the same name can stop it.
    /// </summary>
    public void TestRun()
    {
        ResetTestRun();
        StartCoroutine("TestRunToExit");
    }

    /// <summary>
    /// Puts the walker back in the entrance with every room unvisited and bordered white.
    /// </summary>
    public void ResetTestRun()
    {
        StopCoroutine("TestRunToExit");

        for (int i = 0; i < rooms.Count; ++i)
        {
            rooms[i].visited = false;
            rooms[i].border.color = Color.white;
        }

        test.movedRooms.Clear();

        playerAnchor.transform.parent = rooms[0].transform;
        playerAnchor.transform.localPosition = Vector3.zero;
        playerRoom = rooms[0];
        rooms[0].border.color = Color.green;

        test.moveCost = 0;
        test.moveTime = 0;
    }

    /// <summary>
    /// Random walk until an EXIT room. It moves to a random unvisited neighbour; when there is
    /// none, it steps back through movedRooms from newest to oldest, each step costing 1 move and 1
    /// time, until a room with an unvisited neighbour turns up.
    /// </summary>
    private IEnumerator TestRunToExit()
    {
        yield return null;

        while (playerRoom.dungeonEvent != DUNGEONEVENT.EXIT)
        {
            if (!MoveToUnvisitedRoom())
            {
                for (int i = test.movedRooms.Count - 1; i >= 0; --i)
                {                    
                    playerAnchor.transform.parent = test.movedRooms[i].transform;
                    playerAnchor.transform.localPosition = Vector3.zero;
                    playerRoom = test.movedRooms[i];

                    test.moveCost++;
                    test.moveTime++;

                    if (MoveToUnvisitedRoom())
                    {
                        break;
                    }

                    // A 0.03 s pause between steps lets the walk be watched.
                    yield return new WaitForSeconds(0.03f);
                }
            }

            yield return new WaitForSeconds(0.03f);
        }

        SetTestRunStatsText();
    }

    /// <summary>
    /// Adds this walk to the totals and averages; it counts as complete only if every room except
    /// the last in the list was visited. Costs of 30, 40 and 50 over three walks average 40.
    /// </summary>
    public void SetTestRunStatsText()
    {
        test.runTime++;

        test.totalMoveCost += test.moveCost;
        test.totalMoveTime += test.moveTime;

        test.averageMoveCost = (float)test.totalMoveCost / test.runTime;
        test.averageMoveTime = (float)test.totalMoveTime / test.runTime;

        test.moveCostLabel.text = test.averageMoveCost.ToString();
        test.moveTimeLabel.text = test.averageMoveTime.ToString();

        for(int i = 0; i < rooms.Count-1; ++i)
        {
            if (!rooms[i].visited)
            {
                return;
            }
        }

        test.completeRunTime++;

        test.totalCompleteMoveCost += test.moveCost;
        test.totalCompleteMoveTime += test.moveTime;

        test.averageCompleteMoveCost = (float)test.totalCompleteMoveCost / test.completeRunTime;
        test.averageCompleteMoveTime = (float)test.totalCompleteMoveTime / test.completeRunTime;

        test.completeMoveCostLabel.text = test.averageCompleteMoveCost.ToString();
        test.completeMoveTimeLabel.text = test.averageCompleteMoveTime.ToString();
    }

    /// <summary>
    /// Tries the four sides in random order, moving the anchor one grid step and the walker into
    /// the first unvisited neighbour; returns false when there is none.
    /// </summary>
    public bool MoveToUnvisitedRoom()
    {
        List<int> checkDirection = new List<int>();

        checkDirection.Add((int)DUNGEONDIR.NORTH);
        checkDirection.Add((int)DUNGEONDIR.SOUTH);
        checkDirection.Add((int)DUNGEONDIR.WEST);
        checkDirection.Add((int)DUNGEONDIR.EAST);

        for (int i = checkDirection.Count - 1; i >= 0; --i)
        {
            // A random remaining side is tried and then removed, so each side is tried at most
            // once.
            int pick = UnityEngine.Random.Range(0, checkDirection.Count);

            switch (checkDirection[pick])
            {
                case (int)DUNGEONDIR.NORTH:
                    if(playerRoom.passage.room[(int)DUNGEONDIR.NORTH] != null && playerRoom.passage.room[(int)DUNGEONDIR.NORTH].visited == false)
                    {
                        playerAnchor.transform.localPosition = new Vector3(playerAnchor.transform.localPosition.x, playerAnchor.transform.localPosition.y + 100.0f, 0.0f);                    
                        ChangePlayerRoom(playerRoom.passage.room[(int)DUNGEONDIR.NORTH]);                       
                        return true;
                    }
                    break;
                case (int)DUNGEONDIR.SOUTH:
                    if (playerRoom.passage.room[(int)DUNGEONDIR.SOUTH] != null && playerRoom.passage.room[(int)DUNGEONDIR.SOUTH].visited == false)
                    {
                        playerAnchor.transform.localPosition = new Vector3(playerAnchor.transform.localPosition.x, playerAnchor.transform.localPosition.y - 100.0f, 0.0f);
                        ChangePlayerRoom(playerRoom.passage.room[(int)DUNGEONDIR.SOUTH]);                       
                        return true;
                    }
                    break;
                case (int)DUNGEONDIR.WEST:
                    if (playerRoom.passage.room[(int)DUNGEONDIR.WEST] != null && playerRoom.passage.room[(int)DUNGEONDIR.WEST].visited == false)
                    {
                        playerAnchor.transform.localPosition = new Vector3(playerAnchor.transform.localPosition.x - 100.0f, playerAnchor.transform.localPosition.y, 0.0f);
                        ChangePlayerRoom(playerRoom.passage.room[(int)DUNGEONDIR.WEST]);                     
                        return true;
                    }
                    break;
                case (int)DUNGEONDIR.EAST:
                    if (playerRoom.passage.room[(int)DUNGEONDIR.EAST] != null && playerRoom.passage.room[(int)DUNGEONDIR.EAST].visited == false)
                    {
                        playerAnchor.transform.localPosition = new Vector3(playerAnchor.transform.localPosition.x + 100.0f, playerAnchor.transform.localPosition.y, 0.0f);
                        ChangePlayerRoom(playerRoom.passage.room[(int)DUNGEONDIR.EAST]);                       
                        return true;
                    }
                    break;
            }

            checkDirection.Remove(checkDirection[pick]);
        }

        return false;
    }

    /// <summary>
    /// Records the room being left, for backtracking, and charges 2 cost and 1 time.
    /// </summary>
    public void ChangePlayerRoom(DungeonRoom room)
    {
        test.movedRooms.Add(playerRoom);

        playerRoom = room;
        playerRoom.visited = true;
        playerRoom.border.color = Color.green;

        test.moveCost += 2;
        test.moveTime += 1;
    }

    // Test Dungeon Creator =====================
    public void CreateRoomByButton(string direction)
    {
        // Debug editor: any text other than North, South or West means East. It adds a room on
        // that side of the player room if the cell is free.
        int d = 0;

        if (direction == "North")
        {
            d = (int)DUNGEONDIR.NORTH;
        }
        else if (direction == "South")
        {
            d = (int)DUNGEONDIR.SOUTH;
        }
        else if (direction == "West")
        {
            d = (int)DUNGEONDIR.WEST;
        }
        else
        {
            d = (int)DUNGEONDIR.EAST;
        }

        if (!CheckRoomExist(playerRoom.pos, d))
        {      
            CreateRoom(d, playerRoom);
            // The new room gets prop indexes from the active background.
            playerRoom.passage.room[d].SetPropIndex(BG);

            if (d == (int)DUNGEONDIR.NORTH)
            {
                // Random.Range with int bounds excludes the upper one, so a back count of 5 gives
                // 1, 2 or 3.
                playerRoom.northWayPropID = UnityEngine.Random.Range(1, BG.back.Count - 1);
            }
          
            BG.TurnOnRoomProps(playerRoom);
            SwitchMovable(true);
        }
    }

    /// <summary>
    /// Clears every passage slot that points at the neighbour on that side, removes it from the
    /// list and destroys it.
    /// </summary>
    public void DeleteRoomByButton(string direction)
    {
        int d = 0;

        if (direction == "North")
        {
            d = (int)DUNGEONDIR.NORTH;
        }
        else if (direction == "South")
        {
            d = (int)DUNGEONDIR.SOUTH;
        }
        else if (direction == "West")
        {
            d = (int)DUNGEONDIR.WEST;
        }
        else
        {
            d = (int)DUNGEONDIR.EAST;
        }

        DungeonRoom deletedRoom = playerRoom.passage.room[d];
        if (deletedRoom != null)
        {
            for(int i =0; i < rooms.Count; ++i)
            {
                for (int j = 0; j < rooms[i].passage.room.Length; ++j)
                {
                    if (rooms[i].passage.room[j] == deletedRoom)
                    {
                        rooms[i].passage.room[j] = null;
                    }
                }
            }
           
            rooms.Remove(deletedRoom);
            Destroy(deletedRoom.gameObject);
            // Props and arrows are then refreshed for the player room.
            BG.TurnOnRoomProps(playerRoom);
            SwitchMovable(true);
        }
    }

    // NGUI Link ===============================

    public void NGUI_MovePlayerToLastRoom()
    {
        // Debug jump straight to the first BOSS or EXIT room, passing north as the arrival side;
        // the isMovable check in MovePlayer does not apply.
        DungeonRoom room = rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.BOSS || x.dungeonEvent == DUNGEONEVENT.EXIT);
        StartCoroutine(IE_MovePlayerRoom(room, (int)DUNGEONDIR.NORTH));
    }

    /// <summary>
    /// Regenerates the dungeon for the current quest in place.
    /// </summary>
    public void NGUI_LoadDungeonByQuest()
    {
        LoadDungeonByQuest(GM.playingQuest);
    }
}
