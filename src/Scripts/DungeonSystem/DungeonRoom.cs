/*
 * Holds the state of one cell on the dungeon map and draws its map marker. Rooms sit on a 100-unit
 * grid, searched by position through the DungeonManager's room list, and link to up to four
 * neighbors through Passage arrays indexed by direction. SetInteractiveStuff assigns an event,
 * picks an interactive object by key and fills the room's loot through that object. SetPropIndex
 * should run first, because the object's stage position reads northWayPropID. During play,
 * SpotRoom, RevealRoom and SetRoomIcon update the marker, and SetEventBool marks the event
 * finished and advances quest progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonRoom : MonoBehaviour
{
    public int roomID;
    public TERRAIN terrain;
    public Passage passage;

    /// <summary>
    /// visited drives the green border in SetRoomIcon. revealed and spoted decide the marker's
    /// opacity and whether SpotRoom(false) hides the passage lines. hidden keeps a treasure room
    /// out of demand-item placement in InteractiveStuff.MakeDemandItem.
    /// </summary>
    public bool visited;
    public bool revealed;
    public bool spoted;
    public bool hidden;

    public UISprite eventIcon;
    public UISprite border;
    public UIWidget widget;
    public TweenScale tweenScale;

    /// <summary>
    /// Per-direction arrays indexed by casting DUNGEONDIR to int: room holds the neighbor in that
    /// direction or null, and line holds the map connector drawn toward it.
    /// </summary>
    [System.Serializable]
    public class Passage
    {
        public int way;
        public DungeonRoom connectedRoom;
        public DungeonRoom[] room = new DungeonRoom[4];
        public UISprite[] line = new UISprite[4];
        public bool[] blocked = new bool[4];
    }

    /// <summary>
    /// Steps from the start room; SetDistance treats 0 as not yet set.
    /// </summary>
    public int distance;
    /// <summary>
    /// Grid coordinates compared by FindNearbyRoom; neighbors differ by exactly 100 on x or y, with
    /// z at 0.
    /// </summary>
    public Vector3 pos;

    public DUNGEONEVENT dungeonEvent;
    public bool eventFinished;

    /// <summary>
    /// Looked up only in Awake and only when the game flow is Dungeon; every method that uses DM
    /// depends on that lookup.
    /// </summary>
    DungeonManager DM;

    public List<int> frontPropIDs;
    public List<int> centerPropIDs;
    public List<int> stagePropIDs;
    public List<int> tilePropIDs;
    public List<int> backPropIDs;
    public int northWayPropID;
    public int southWayPropID;

    public string IS_key;
    public STATE IS_state;
    /// <summary>
    /// Template found by IS_key in DM.ISList; its count rises each time a room takes it.
    /// </summary>
    public InteractiveStuff IS;
    public int IS_position; //0 = center, 1 = stage left, 2 = stage right
    public List<GainedItem> gainedItems;
    public List<ShopItem> merchantItems;
    public List<DialogData> dialogs;
    public MonsterEntryData monsterEntryData;

    private void Awake()
    {
        if (GameManager.Instance.gameFlow == GameFlow.Dungeon)
        {
            DM = GameObject.Find("DungeonManager").GetComponent<DungeonManager>();
        }
    }

    /// <summary>
    /// Clears event data so the room can be assigned again. Prop IDs, distance and the visibility
    /// flags are kept, and the gainedItems, merchantItems and dialogs lists must already exist.
    /// </summary>
    public void ResetRoom()
    {
        dungeonEvent = DUNGEONEVENT.NONE;
        IS_key = string.Empty;
        IS_state = STATE.NONE;
        IS = null;
        gainedItems.Clear();
        merchantItems.Clear();
        dialogs.Clear();
        monsterEntryData = null;
    }

    public void RevealRoom()
    {
        // Runs before revealed is set, so SpotRoom still treats the room as unrevealed and sets
        // half alpha with the icon hidden; the next lines then override both.
        SpotRoom(true);
        widget.alpha = 1;

        revealed = true;

        SetRoomIcon(true);
    }

    public void SpotRoom(bool showLine)
    {
        // true shows connectors only toward existing neighbors. false hides all four, but only for
        // a room not yet spotted or revealed, so lines already shown stay.
        if(showLine)
        {
            for (int i = 0; i < 4; i++)
            {
                if (passage.room[i] != null)
                {
                    passage.line[i].enabled = true;
                }
            }
        }
        else
        {
            if (spoted == false && revealed == false)
            {
                for (int i = 0; i < 4; i++)
                {
                    passage.line[i].enabled = false;
                }
            }
        }

        if (revealed == false)
        {
            widget.alpha = 0.5f;
            eventIcon.enabled = false;
        }
        else
        {
            widget.alpha = 1;
            eventIcon.enabled = true;
        }

        // Set after the checks above, so the first call with showLine false still hides the lines.
        spoted = true;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
    }

    public void SetDistance()
    {
        // Spreads distance one step outward: a room at distance 2 gives each neighbor still at 0
        // the value 3, and neighbors already set keep theirs.
        for (int i = 0; i < 4; i++)
        {
            if (passage.room[i] != null && passage.room[i].distance == 0)
            {
                passage.room[i].distance = distance + 1;
            }
        }
    }

    public DungeonRoom FindNearbyRoom(int direction)
    {
        // direction is a DUNGEONDIR value cast to int; any other value falls through to null. Each
        // case scans every room for the cell 100 units away, e.g. from (200, 300, 0) NORTH looks
        // for (200, 400, 0).
        switch(direction)
        {
            case (int)DUNGEONDIR.NORTH:
                for(int i=0; i<DM.rooms.Count; i++)
                {
                    // Unity's Vector3 == compares with a small tolerance, so positions that differ
                    // only by float rounding still match.
                    if(DM.rooms[i].pos == new Vector3(pos.x, pos.y + 100, 0))
                    {
                        return DM.rooms[i];
                    }
                }
                break;
            case (int)DUNGEONDIR.SOUTH:
                for (int i = 0; i < DM.rooms.Count; i++)
                {
                    if (DM.rooms[i].pos == new Vector3(pos.x, pos.y - 100, 0))
                    {
                        return DM.rooms[i];
                    }
                }
                break;
            case (int)DUNGEONDIR.WEST:
                for (int i = 0; i < DM.rooms.Count; i++)
                {
                    if (DM.rooms[i].pos == new Vector3(pos.x - 100, pos.y, 0))
                    {
                        return DM.rooms[i];
                    }
                }
                break;
            case (int)DUNGEONDIR.EAST:
                for (int i = 0; i < DM.rooms.Count; i++)
                {
                    if (DM.rooms[i].pos == new Vector3(pos.x + 100, pos.y, 0))
                    {
                        return DM.rooms[i];
                    }
                }
                break;
        }

        return null;
    }

    public bool CheckDungeonEventNearbyRoom(DUNGEONEVENT dEvent)
    {
        // Looks only at rooms linked through passages, not at grid neighbors without one.
        for (int i = 0; i < passage.room.Length; i++)
        {
            if (passage.room[i] != null && passage.room[i].dungeonEvent == dEvent)
            {
                return true;
            }
        }

        return false;
    }

    public void ShowRoomEnterLog()
    {
        // A damage room stays silent while its event is unfinished or while it is locked.
        if (dungeonEvent == DUNGEONEVENT.DAMAGE && (eventFinished == false || IS_state == STATE.LOCKED))
        { return; }

        // Integer Random.Range excludes the upper bound, so any entry hero can be picked; the list
        // must not be empty.
        int heroIndex = Random.Range(0, GameManager.Instance.entryHero.Count);
        // The fourth argument is true when the room was visited before or holds a battle already
        // won.
        UIManager.Instance.PopupDungeonSpeech
        (
            GameManager.Instance.entryHero[heroIndex].stats, 
            GameManager.Instance.entryHero[heroIndex].stats.ChaBUI.barPosition.transform, 
            dungeonEvent, 
            visited || (dungeonEvent == DUNGEONEVENT.BATTLE && eventFinished), 
            IS_key
        );
    }

    public void SetInteractiveStuff(DUNGEONEVENT dgEvent, string exclusive = "")
    {
        // Only events that yield a key below get an object. BATTLE picks a monster instead, and
        // NONE, BOSS and ENTERANCE leave the key empty.
        dungeonEvent = dgEvent;
        string key = string.Empty;

        switch(dgEvent)
        {
            case DUNGEONEVENT.NONE:
                break;
            case DUNGEONEVENT.BATTLE:
                SetMonster();
                break;
            case DUNGEONEVENT.TREASURE:
            case DUNGEONEVENT.REST:
            case DUNGEONEVENT.MERCHANT:
            case DUNGEONEVENT.DAMAGE:
                key = DM.ReturnRandomInteractiveKey(dgEvent);
                break;
            case DUNGEONEVENT.BOSS:
                break;
            case DUNGEONEVENT.EXIT:
                if (GameManager.Instance.playingQuest.IS_key != null)
                {
                    key = GameManager.Instance.playingQuest.IS_key;
                }
                break;
            case DUNGEONEVENT.ENTERANCE:
                break;
            case DUNGEONEVENT.MISC:
                key = DM.ReturnRandomInteractiveKey(dgEvent, exclusive);
                break;
            case DUNGEONEVENT.QUEST:
                // Quest rooms get a fixed object chosen by quest goal and region. A resource quest
                // in VOLCANO picks Lode or LavaLode with equal odds, because Random.Range(0, 2)
                // yields 0 or 1. ANCIENT uses MineralBox and other regions use Lode. CLEANSE uses
                // CultTotem, and other goals get no object.
                switch(GameManager.Instance.playingQuest.goal)
                {
                    case QUESTGOAL.RESOURCE:
                        switch(GameManager.Instance.playingQuest.region)
                        {
                            case REGION.VOLCANO:
                                key = Random.Range(0, 2) == 0 ? "Lode" : "LavaLode";
                                break;
                            case REGION.ANCIENT:
                                key = "MineralBox";
                                break;
                            default:
                                key = "Lode";
                                break;
                        }
                        break;
                    case QUESTGOAL.CLEANSE:
                        key = "CultTotem";
                        break;
                    default:
                        break;
                }
                break;
        }

        if (key != string.Empty)
        {
            SetISandISPosition(key);
        }

        // The object's loot goes into this room's gainedItems, and count is what CheckConditions
        // compares with maxCount.
        if (IS != null)
        {
            IS.SetRoomLootTable(this);
            IS.count++;
        }
    }

    public void SetISandISPosition(string key)
    {
        IS_key = key;
        // Find returns null when no object has that name; IS_key is kept either way.
        IS = DM.ISList.Find(x => x.name == key);

        // Placement follows the north doorway prop. SetPropIndex picks 1 to 4 when a north passage
        // exists, so 1 or 2 put the object at stage left (1) and 3 or 4 at center (0). With no
        // north passage the field keeps its earlier value.
        if (northWayPropID <= 2)
        {
            IS_position = 1;
        }
        else
        {
            IS_position = 0;
        }
    }

    public void SetMonster()
    {
        // Copies the database so removals leave it untouched. Walking backward keeps indices valid
        // while removing. At least one encounterable, non-event monster must remain for the pick
        // below.
        List<MonsterEntryData> monsters = new List<MonsterEntryData>(GameManager.Instance.monsterDB);

        for(int i=monsters.Count-1; i>=0; i--)
        {
            if(!monsters[i].CheckEncounterable() || monsters[i].isEventBattle)
            {
                monsters.Remove(monsters[i]);
            }
        }

        int index = Random.Range(0, monsters.Count);

        monsterEntryData = monsters[index];
    }

    public void SetEventBool(bool finished)
    {
        eventFinished = finished;
        SetRoomIcon(true);
        // Checks the player's current room, not this one, and never lowers the quest counter below
        // 0; e.g. 2 left becomes 1, and the goal label is refreshed.
        if (DM.playerRoom.dungeonEvent == DUNGEONEVENT.QUEST)
        {
            if(DM.questPointLeft > 0)
            {
                DM.questPointLeft--;
                DM.SetQuestGoalLabel();
            }
        }

        DM.CheckSubGoal();
    }

    public void SetRoomIcon(bool show)
    {
        eventIcon.enabled = show;
        // The sprite name is built from the enum name, so each event value needs a matching
        // DungeonEvent_ sprite. NONE hides the icon even when show is true.
        if (dungeonEvent != DUNGEONEVENT.NONE)
        {
            eventIcon.spriteName = "DungeonEvent_" + dungeonEvent.ToString();
        }
        else
        {
            eventIcon.enabled = false;
        }

        if (visited == true)
        {
            border.color = Color.green;
        }
        else
        {
            border.color = Color.white;
        }

        // A locked damage room is drawn in full color at 1.2 scale, with a red border once
        // revealed. Other rooms are grayed out after their event finishes.
        if (dungeonEvent == DUNGEONEVENT.DAMAGE && IS_state == STATE.LOCKED)
        {
            eventIcon.GrayScale(false);
            if (revealed == true)
            {
                border.color = Color.red;
            }
            eventIcon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }
        else
        {
            eventIcon.GrayScale(eventFinished);
            eventIcon.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Draws one random prop index per slot of each background layer; e.g. a front slot with 3
    /// props yields 0, 1 or 2. Results are appended, so the lists line up with BG's slots only if
    /// they start empty.
    /// </summary>
    public void SetPropIndex(DungeonBG BG)
    {
        int propID;
        for (int i = 0; i < BG.front.Count; i++)
        {
            propID = Random.Range(0, BG.front[i].props.Count);
            frontPropIDs.Add(propID);
        }

        for (int i = 0; i < BG.center.Count; i++)
        {
            propID = Random.Range(0, BG.center[i].props.Count);
            centerPropIDs.Add(propID);
        }

        for (int i = 0; i < BG.stage.Count; i++)
        {
            propID = Random.Range(0, BG.stage[i].props.Count);
            stagePropIDs.Add(propID);
        }

        for (int i = 0; i < BG.tile.Count; i++)
        {
            propID = Random.Range(0, BG.tile[i].props.Count);
            tilePropIDs.Add(propID);
        }

        for (int i = 0; i < BG.back.Count; i++)
        {
            propID = Random.Range(0, BG.back[i].props.Count);
            backPropIDs.Add(propID);
        }

        if(passage.room[(int)DUNGEONDIR.NORTH] != null)
        {
            // Integer Random.Range excludes the maximum, giving 1 to 4; SetISandISPosition reads
            // this value.
            northWayPropID = Random.Range(1, 5);
        }

        if(passage.room[(int)DUNGEONDIR.SOUTH] != null)
        {
            // Picks an index below BG.center.Count.
            southWayPropID = Random.Range(0, BG.center.Count);
        }
    }
}
