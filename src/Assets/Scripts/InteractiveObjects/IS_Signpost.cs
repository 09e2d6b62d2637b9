/*
 * A signpost that may reveal part of the map. It gathers which categories of unrevealed rooms
 * still exist: random rooms, bonfires, the exit or boss, and quest rooms. If the roll passes and
 * the map is not already revealed, it picks one category at random and reveals those rooms with a
 * message. Every outcome ends in FinishEvent.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class IS_Signpost : InteractiveStuff
{
    /// <summary>
    /// The list is reused between executions and cleared at the start of each one.
    /// </summary>
    private List<string> eventKeys = new List<string>();
    public override IEnumerator IE_Execute()
    {
        if (animator != null)
        {
            animator.SetTrigger("Open");
            yield return new WaitForSeconds(2f);
        }
        eventKeys.Clear();
        // An unlit event icon is treated as not yet revealed. The "Random" category needs at least
        // three such rooms, not counting boss and exit.
        List<DungeonRoom> randomRooms = DM.rooms.FindAll(x => !x.eventIcon.enabled && x.dungeonEvent != DUNGEONEVENT.BOSS && x.dungeonEvent != DUNGEONEVENT.EXIT);
        if (randomRooms.Count >=3)
            eventKeys.Add("Random");
        List<DungeonRoom> bonfireRooms = DM.rooms.FindAll(x => x.dungeonEvent == DUNGEONEVENT.REST && !x.eventIcon.enabled);
        if (bonfireRooms.Count > 0)
            eventKeys.Add("Bonfire");
        // Only the first boss or exit room found is considered.
        DungeonRoom exitRoom = DM.rooms.Find(x => x.dungeonEvent == DUNGEONEVENT.BOSS || x.dungeonEvent == DUNGEONEVENT.EXIT);
        if (exitRoom != null && !exitRoom.eventIcon.enabled)
            eventKeys.Add("Exit");           
        List<DungeonRoom> questRooms = DM.rooms.FindAll(x => x.dungeonEvent == DUNGEONEVENT.QUEST && !x.eventIcon.enabled);
        if (questRooms.Count > 0)
            eventKeys.Add("Quest");
        float rand = Random.Range(0f, 1f);

        // Rolls above successChance fail. A revealed map takes priority in choosing which message
        // is shown.
        if (rand > successChance || eventKeys.Count == 0 ||DM.isMapRevealed)
        {
            if (DM.isMapRevealed)
                UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Finished"));
            else
                UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Failed"));
        }
        else
        {
            string selectedKey = eventKeys[Random.Range(0, eventKeys.Count)];
            DM.CastRevealEffect(null);
            switch (selectedKey)
            {
                case "Random":
                    // Up to five rooms are revealed, fewer if fewer exist. For example, three
                    // candidates means all three are revealed.
                    int count = 5;
                    if (randomRooms.Count < 5)
                        count = randomRooms.Count;
                    for (int i = 0; i < count; i++)
                    {
                        int roomIndex = Random.Range(0, randomRooms.Count);
                        randomRooms[roomIndex].SpotRoom(false);
                        randomRooms[roomIndex].SetRoomIcon(true);
                        // Each picked room is removed, so no room is picked twice.
                        randomRooms.Remove(randomRooms[roomIndex]);
                    }
                    yield return new WaitForSeconds(1f);
                    UM.ShowInteractionMessage(Localization.Get(localizingKey + "_RevealRandom"));
                    break;
                case "Bonfire":
                    foreach (DungeonRoom room in bonfireRooms)
                    {
                        room.SpotRoom(false);
                        room.SetRoomIcon(true);
                    }
                    yield return new WaitForSeconds(1f);
                    UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Bonfire"));
                    break;
                case "Exit":                
                    exitRoom.SpotRoom(false);
                    exitRoom.SetRoomIcon(true);
                    yield return new WaitForSeconds(1f);
                    UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Exit"));
                    break;
                case "Quest":
                    foreach (DungeonRoom room in questRooms)
                    {
                        room.SpotRoom(false);
                        room.SetRoomIcon(true);
                    }
                    yield return new WaitForSeconds(1f);
                    UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Quest"));
                    break;
            }
        }
        FinishEvent();       
    }
}
