/*
 * Builds one dungeon room's visuals from a DungeonRoom description. Each prop slot gets the room's
 * prop ID, and road pieces are placed over the slots where passages exist. Obstacles and move
 * arrows show blocked directions, the atmosphere follows the game time, and the room's interactive
 * object is placed last. TurnOnRoomProps resets everything it shows each time, so it can be called
 * again for each room entered.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonBG : MonoBehaviour
{
    public List<Prop> front;
    public List<Prop> center;
    public List<Prop> stage;
    public List<Prop> tile;
    public List<Prop> back;
    public List<GameObject> road;
    [System.Serializable]
    public class BlockProp
    {
        public List<Prop> props;

        public void TurnOffProps()
        {
            foreach (Prop prop in props)
            {
                prop.gameObject.SetActive(false);
            }
        }
    }

    public List<BlockProp> northBlock;
    public List<BlockProp> southBlock;
    public List<BlockProp> ISBlock;
    public List<InteractiveStuff> moveArrow;
    public List<InteractiveStuff> obstacle;

    public List<Transform> HeroPositionL;
    public List<Transform> HeroPositionR;
    public List<Transform> IS_Position;

    public GameObject[] background;
    public GameObject[] atmosphere;

    /// <summary>
    /// Each prop list must be no longer than the room's matching ID array, because slot i reads ID
    /// i.
    /// </summary>
    public void TurnOnRoomProps(DungeonRoom room)
    {
        for (int i = 0; i < front.Count; i++)
        {
            front[i].gameObject.SetActive(true);
            front[i].SetProp(room.frontPropIDs[i]);
        }
        for (int i = 0; i < center.Count; i++)
        {
            center[i].gameObject.SetActive(true);
            center[i].SetProp(room.centerPropIDs[i]);
        }
        for (int i = 0; i < stage.Count; i++)
        {
            stage[i].gameObject.SetActive(true);
            stage[i].SetProp(room.stagePropIDs[i]);
        }
        for (int i = 0; i < tile.Count; i++)
        {
            tile[i].gameObject.SetActive(true);
            tile[i].SetProp(room.tilePropIDs[i]);
        }
        for (int i = 0; i < back.Count; i++)
        {
            back[i].gameObject.SetActive(true);
            back[i].SetProp(room.backPropIDs[i]);
        }

        // Hides every road and its obstacle before passages are shown again, so obstacle needs at
        // least as many entries as road.
        for (int i = 0; i < road.Count; i++)
        {
            obstacle[i].TurnOff();
            road[i].SetActive(false);
        }
        // The north road takes the place of the chosen back prop and hides it, along with the
        // props blocking that spot. Back slots above 2 are mirrored on X.
        if (room.passage.room[(int)DUNGEONDIR.NORTH] != null)
        {
            road[0].SetActive(true);
            road[0].transform.position = back[room.northWayPropID].transform.position;
            back[room.northWayPropID].gameObject.SetActive(false);
            if (room.northWayPropID > 2)
                road[0].transform.localScale = new Vector3(-1f,1f,1f);
            else
                road[0].transform.localScale = Vector3.one;
            northBlock[room.northWayPropID].TurnOffProps();
        }
        // The south road replaces a center prop instead, and center slots above 1 are mirrored.
        if (room.passage.room[(int)DUNGEONDIR.SOUTH] != null)
        {
            road[1].SetActive(true);
            road[1].transform.position = center[room.southWayPropID].transform.position;
            center[room.southWayPropID].gameObject.SetActive(false);
            if (room.southWayPropID > 1)
                road[1].transform.localScale = new Vector3(-1f,1f,1f);
            else
                road[1].transform.localScale = Vector3.one;
            southBlock[room.southWayPropID].TurnOffProps();
        }
        if (room.passage.room[(int)DUNGEONDIR.EAST] != null)
        {
            road[2].SetActive(true);
        }
        if (room.passage.room[(int)DUNGEONDIR.WEST] != null)
        {
            road[3].SetActive(true);
        }
        // Blocked-passage flags, obstacles and move arrows share the same four direction indexes.
        for (int i = 0; i < 4; i++)
        {
            if (room.passage.blocked[i])
            {
                obstacle[i].gameObject.SetActive(true);
                moveArrow[i].gameObject.SetActive(false);
            }
        }

        foreach (GameObject atmo in atmosphere)
        {
            atmo.SetActive(false);
        }
        // The atmosphere index comes from gameTime.GetHashCode(), so the array needs an entry for
        // every value this yields.
        atmosphere[GameManager.Instance.gameTime.GetHashCode()].SetActive(true);

        TurnOnInteractiveStuff(room);
    }

    /// <summary>
    /// Turns off every interactive object the DungeonManager knows about, so only the current
    /// room's object shows. A DAMAGE event keeps the object's current transform. Any other event
    /// moves it to its slot, mirrors it at slot 0 and hides the props there.
    /// </summary>
    public void TurnOnInteractiveStuff(DungeonRoom room)
    {
        foreach (InteractiveStuff stuff in DungeonManager.Instance.ISList)
        {
            stuff.TurnOff();
        }
        if (room.IS != null)
        {
            if (room.dungeonEvent != DUNGEONEVENT.DAMAGE)
            {
                room.IS.transform.position = IS_Position[room.IS_position].transform.position;
                if (room.IS_position == 0)
                {
                    room.IS.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
                else
                {
                    room.IS.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                ISBlock[room.IS_position].TurnOffProps();
            }
            room.IS.gameObject.SetActive(true);
        }
    }
}
