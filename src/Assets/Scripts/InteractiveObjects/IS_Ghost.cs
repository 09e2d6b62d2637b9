/*
 * Runs a ghost event whose appearance, demanded item and text depend on the playing quest's
 * region, using the region's enum value as the index. OnEnable shows only that region's ghost
 * object, takes its Animator and sets needItem and localizingKey. RunPostProcess sends the
 * demanded item to the treasure rooms. IE_Execute only greets the party until UseItem has been
 * called; after that it thanks them, plays the open animation, shows the room's gainedItems and
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Ghost : InteractiveStuff
{
    public GameObject[] ghosts;
    public ItemData[] demandItems;

    /// <summary>
    /// Set by UseItem and reset in OnEnable, so a re-enabled ghost starts again in its greeting
    /// state.
    /// </summary>
    bool hasBringItem = false;

    public override void OnEnable()
    {
        foreach (GameObject gObj in ghosts)
        {
            if (gObj != null)
            {
                gObj.SetActive(false);
            }
        }

        // A region with no ghost object keeps the previous animator; ghosts and demandItems must
        // both have an entry for every region value used as an index.
        if (ghosts[GM.playingQuest.region.GetHashCode()] != null)
        {
            ghosts[GM.playingQuest.region.GetHashCode()].SetActive(true);
            // The region ghost's Animator is assigned before base.OnEnable runs.
            animator = ghosts[GM.playingQuest.region.GetHashCode()].GetComponent<Animator>();
        }

        base.OnEnable();

        needItem = demandItems[GM.playingQuest.region.GetHashCode()];

        hasBringItem = false;

        localizingKey = "Ghost_" + GM.playingQuest.region.ToString();
    }

    public override void UseItem()
    {
        hasBringItem = true;

        base.UseItem();
    }

    public override IEnumerator IE_Execute()
    {
        UM.popupText.mouseOver.gameObject.SetActive(false);

        if (!hasBringItem)
        {
            UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, localizingKey + "_Greeting", buttonPosition, 0f, 2.5f);
            yield return new WaitForSeconds(1.5f);

            // Input is released after the greeting so the player can hand over the item.
            UM.PreventInput(false);
        }
        else
        {
            UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, localizingKey + "_Grateful", buttonPosition, 0f, 2.5f);
            yield return new WaitForSeconds(2f);

            UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, localizingKey + "_Item", buttonPosition, 0f, 2.5f);
            yield return new WaitForSeconds(2f);

            animator.SetTrigger("Open");
            yield return null;
            
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
            
            FinishEvent();
        }
    }

    public override STATE RunPostProcess(DungeonRoom room)
    {
        List<DungeonRoom> list = new List<DungeonRoom>();

        for (int i = 0; i < DM.rooms.Count; i++)
        {
            if (DM.rooms[i].dungeonEvent == DUNGEONEVENT.TREASURE)
            {
                list.Add(DM.rooms[i]);
            }
        }

        // Every room holding a TREASURE event is passed along with this region's demanded item.
        SetDemandItemToRoom(list, demandItems[GM.playingQuest.region.GetHashCode()]);

        return base.RunPostProcess(room);
    }
}
