/*
 * A breakable obstacle blocking one passage direction. When enabled, it shows only the decoration
 * for the current region and jumps to its finished animation if the passage is already open.
 * Breaking it clears the block on both sides of the passage and shows the move arrow.
 */
using UnityEngine;
using System.Collections;

public class IS_Obstacle : InteractiveStuff {
    public int direction;

    public override void OnEnable()
    {
        button = UM.pressButton;
        // If the passage in this direction is no longer blocked, the animation jumps to its broken
        // state.
        if (animator != null && DM != null && !DM.playerRoom.passage.blocked[direction])
            animator.SetTrigger("Finished");
        foreach (GameObject g in decorations)
        {
            if (g != null)
                g.SetActive(false);
        }
        // Decorations are indexed by the region enum's value, which GetHashCode returns for an
        // enum.
        if (decorations.Count > 0 && decorations[GM.playingQuest.region.GetHashCode()] != null)
            decorations[GM.playingQuest.region.GetHashCode()].SetActive(true);
    }

    public override void SetPressButtonFire()
    {

    }

    public override void ShowLocked()
    {
        // When the conditions are not met, the obstacle is still broken, but only after stamina is
        // deducted.
        if (staminaCost != 0)
            DM.AdjustStamina(-staminaCost);
        Execute();
    }

    public override IEnumerator IE_Execute()
    {
        animator.SetTrigger("Open");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Breaked"));
        DM.playerRoom.passage.blocked[direction] = false;
        DM.BG.moveArrow[direction].gameObject.SetActive(true);
        // The neighbour's passage back to this room is the opposite direction. For example,
        // breaking NORTH here clears SOUTH on the room to the north.
        int originNum = 0;
        switch(direction)
        {
            case (int)DUNGEONDIR.NORTH:
                originNum = (int)DUNGEONDIR.SOUTH;
                break;
            case (int)DUNGEONDIR.SOUTH:
                originNum = (int)DUNGEONDIR.NORTH;
                break;
            case (int)DUNGEONDIR.WEST:
                originNum = (int)DUNGEONDIR.EAST;
                break;
            case (int)DUNGEONDIR.EAST:
                originNum = (int)DUNGEONDIR.WEST;
                break;
        }
        DM.playerRoom.passage.room[direction].passage.blocked[originNum] = false;
        UM.PreventInput(false);
    }
}
