/*
 * A rich lode that can be mined repeatedly until a roll fails. Success gives loot, rolls fresh
 * loot and sets the room state to NONE without finishing the event. Failure still gives the
 * current loot but finishes the event. Unlike its base, it handles input unlock and saving itself
 * instead of calling FinishEvent.
 */
using UnityEngine;
using System.Collections;

public class IS_RichLode : IS_ResourcePoint
{
    public override IEnumerator IE_Execute()
    {
        float rand = Random.Range(0f, 1f);
        // hero is set by the base CalculateResult when a party member has needSkill. In that case
        // the roll is raised by 0.2 before the comparison.
        if (hero != null)
            rand += 0.2f;
        bool success = false;
        // A COVERED room always succeeds, whatever the roll.
        if (rand < successChance || DM.playerRoom.IS_state == STATE.COVERED)
            success = true;
        if (success)
        {
            animator.SetTrigger("Open");
            yield return new WaitForSeconds(1.2f);
            UM.ShowInteractionMessage(Localization.Get(actionName + "_Succeed"));
            animator.Rebind();
        }
        else
        {
            animator.SetTrigger("Miss");
            yield return new WaitForSeconds(1.5f);
            UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Failed"));
        }
        UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
        GM.SetGameRecord("Mined", 1);
        if(success)
        {
            DM.playerRoom.gainedItems.Clear();
            SetRoomLootTable(DM.playerRoom);
            // Setting the state to NONE means a COVERED room gets the guaranteed success only
            // once.
            DM.playerRoom.IS_state = STATE.NONE;
        }
        else
            DM.playerRoom.SetEventBool(true);
        UM.PreventInput(false);
        GM.SaveGame();
    }
}
