/*
 * The base behaviour for gatherable points, used directly and by the lode subclasses. Interaction
 * is refused for exhausted mining. Execution plays the open animation and rolls successChance for
 * loot. The override of FinishEvent re-rolls loot for repeatable points, marks the room event
 * done, and then either shows quest clear or saves. When enabled, the component sets its animation
 * and region decoration and takes its requirements from the state entry matching the room.
 */
using UnityEngine;
using System.Collections;

public class IS_ResourcePoint : InteractiveStuff
{
    public override void CalculateResult()
    {
        // The found hero is stored in the inherited field and read later by subclasses such as
        // IS_RichLode.
        hero = GM.CheckExploreSkill(needSkill);
        // Mining is refused only when stamina is zero or below and no hero has needSkill.
        if (DM.staminaLeft <= 0 && actionName == "Mine" && hero == null)
        {
            UM.ShowInteractionMessage(Localization.Get(actionName + "_Exhausted"));
            return;
        }
        base.CalculateResult();
    }

    public override IEnumerator IE_Execute()
    {
        if (animator != null)
        {
            animator.SetTrigger("Open");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        }
        float rand = Random.Range(0f, 1f);
        if (rand < successChance)
        {
            UM.ShowInteractionMessage(Localization.Get(actionName + "_Succeed"));
            UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
            if (actionName == "Mine")
                GM.SetGameRecord("Mined", 1);
        }
        else
        {
            UM.ShowInteractionMessage(Localization.Get(actionName + "_Failed"));
        }
        FinishEvent();
    }

    public override void OnEnable()
    {
        button = UM.pressButton;
        // Finished rooms jump to the finished animation. Repeatable points are then rebound, so
        // they still appear usable.
        if (animator != null && DM.playerRoom != null && DM.playerRoom.eventFinished)
            animator.SetTrigger("Finished");
        if (animator != null && isRepeat)
            animator.Rebind();
        foreach (GameObject g in decorations)
        {
            if (g != null)
                g.SetActive(false);
        }
        if (decorations.Count > 0 && decorations[GM.playingQuest.region.GetHashCode()] != null)
            decorations[GM.playingQuest.region.GetHashCode()].SetActive(true);
        // needSkill and needItem come from the first state entry matching the room's IS_state. If
        // no entry matches, they stay unchanged.
        if (DM.playerRoom !=null && states.Find(x=>x.state == DM.playerRoom.IS_state)!= null)
        {         
            needSkill = states.Find(x => x.state == DM.playerRoom.IS_state).needSkill;
            needItem = states.Find(x => x.state == DM.playerRoom.IS_state).needItem;
        }
    }

    public override bool CheckConditions(int questLevel, REGION questRegion, DUNGEONEVENT dEvent)
    {
        // Lode-type points are excluded when the quest goal is gathering resources.
        if(GameManager.Instance.playingQuest.goal == QUESTGOAL.RESOURCE
            && root.race == RACE.LODE)
        {
            return false;
        }
        return base.CheckConditions(questLevel, questRegion, dEvent);
    }

    public override void FinishEvent(bool isCheckClear = true)
    {
        // A repeatable point clears its loot and rolls a new loot table, so the next interaction
        // gives fresh items.
        if (isRepeat)
        {
            animator.Rebind();
            DM.playerRoom.gainedItems.Clear();
            SetRoomLootTable(DM.playerRoom);
        }
        DM.playerRoom.SetEventBool(true);
        UM.PreventInput(false);
        // Quest clear is shown only for a quest room with no quest points left and when
        // isCheckClear is true. In every other case the game is saved.
        if (isCheckClear && DM.playerRoom.dungeonEvent == DUNGEONEVENT.QUEST && DM.questPointLeft == 0)
            DM.ShowQuestClear();
        else
            GM.SaveGame();
    }
}
