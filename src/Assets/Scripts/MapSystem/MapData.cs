/*
 * Stores a dungeon layout as an asset. SaveRuntimeMap, run from the inspector while a
 * DungeonManager exists, replaces rooms with a snapshot of each live room. It turns neighbor
 * references into indices into the same list so the layout is kept as plain data.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapData : ScriptableObject
{
    [System.Serializable]
    public class RoomData
    {
        /// <summary>
        /// One entry per passage slot, holding the neighbor's index in rooms or -1 for no neighbor;
        /// blocked uses the same slots.
        /// </summary>
        public int[] connectedRoom = new int[4];
        public bool[] blocked = new bool[4];

        public TERRAIN terrain;
        public int distance;
        public Vector3 pos;

        public DUNGEONEVENT dungeonEvent;

        public List<int> frontPropIDs;
        public List<int> centerPropIDs;
        public List<int> stagePropIDs;
        public List<int> backPropIDs;
        public List<int> tilePropIDs;

        public int northWayPropID;
        public int southWayPropID;

        public string IS_key;
        public STATE IS_state;
        public int IS_position;
        public bool isRevealed;

        public List<DialogData> dialogs;
        public MonsterEntryData monsterEntryData;
    }
    //-----------------------------------------
    public List<RoomData> rooms;
    //---------------------------------------
    [ContextMenu("SaveRuntimeMap")]
    public void SaveRuntimeMap()
    {
        DungeonManager dungeonManager = DungeonManager.Instance;

        if (dungeonManager != null)
        {
            // Old rooms are discarded only when a DungeonManager is present; otherwise the asset
            // is left as it was and a message is logged.
            rooms.Clear();

            for (int i = 0; i < dungeonManager.rooms.Count; i++)
            {
                RoomData rd = new RoomData();

                rd.terrain = dungeonManager.rooms[i].terrain;

                for (int j = 0; j < dungeonManager.rooms[i].passage.room.Length; j++)
                {
                    if (dungeonManager.rooms[i].passage.room[j] != null)
                    {
                        // A linear search finds the neighbor's index, so saving takes time
                        // proportional to the room count squared. The index is valid because rooms
                        // are added here in the manager's order.
                        for (int k = 0; k < dungeonManager.rooms.Count; k++)
                        {
                            if (dungeonManager.rooms[k] == dungeonManager.rooms[i].passage.room[j])
                            {
                                rd.connectedRoom[j] = k;
                                break;
                            }
                        }
                    }
                    else
                    {
                        rd.connectedRoom[j] = -1;
                    }

                    rd.blocked[j] = dungeonManager.rooms[i].passage.blocked[j];
                }

                rd.distance = dungeonManager.rooms[i].distance;
                rd.pos = dungeonManager.rooms[i].pos;

                rd.dungeonEvent = dungeonManager.rooms[i].dungeonEvent;

                // Prop ID lists are copied, so later runtime edits do not change the saved asset,
                // while dialogs below shares the live room's list.
                rd.frontPropIDs = new List<int>(dungeonManager.rooms[i].frontPropIDs);
                rd.centerPropIDs = new List<int>(dungeonManager.rooms[i].centerPropIDs);
                rd.stagePropIDs = new List<int>(dungeonManager.rooms[i].stagePropIDs);
                rd.backPropIDs = new List<int>(dungeonManager.rooms[i].backPropIDs);
                rd.tilePropIDs = new List<int>(dungeonManager.rooms[i].tilePropIDs);

                rd.northWayPropID = dungeonManager.rooms[i].northWayPropID;
                rd.southWayPropID = dungeonManager.rooms[i].southWayPropID;

                rd.IS_key = dungeonManager.rooms[i].IS_key;
                rd.IS_position = dungeonManager.rooms[i].IS_position;
                rd.IS_state = dungeonManager.rooms[i].IS_state;

                rd.dialogs = dungeonManager.rooms[i].dialogs;

                rd.monsterEntryData = dungeonManager.rooms[i].monsterEntryData;

                rooms.Add(rd);
            }
        }
        else
        {
            GameManager.DebugLog("You must to execute this function in Dungeon!");
        }
    }
    //--------------------
}
