/*
 * Runs a bee hive interaction: it plays the open animation, gives the heroes a honey skill, then
 * either starts a battle or finishes the room event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_BeeHive : InteractiveStuff
{
    public SkillParameter honeyDrink;
    public MonsterEntryData[] monsters;

    public override IEnumerator IE_Execute()
    {
        animator.SetTrigger("Open");
        // Waits a frame so the animator has entered the Open state before its clip length is read.
        yield return null;

        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        CastSkill(honeyDrink, "_GotHoney");

        //Check Battle
        if (DM.playerRoom.IS_state == STATE.AMBUSHED || (GM.CheckSwitchConditions("Dialog_NPC_Tavern_DentalCariesBoy_02", false) 
            && !GM.CheckSwitchConditions("Event_NestQueenClear", true)))
        {
            // A battle starts when the room was rolled as ambushed or when both switch conditions
            // hold. The switch case uses monsters[1] and the other case monsters[0], so the array
            // needs two entries.
            yield return new WaitForSeconds(1);
            int random = Random.Range(0, GM.entryHero.Count);
            UM.PopupDungeonSpeech(GM.entryHero[random].stats, GM.entryHero[random].stats.ChaBUI.barPosition.transform, DUNGEONEVENT.BATTLE);
            yield return new WaitForSeconds(1);

            if (GM.CheckSwitchConditions("Dialog_NPC_Tavern_DentalCariesBoy_02", false) 
                && !GM.CheckSwitchConditions("Event_NestQueenClear", true))
            {
                DM.StartBattle(monsters[1], true);
            }
            else
            {
                DM.StartBattle(monsters[0], true);
            }
        }
        else
        {
            FinishEvent(true);
        }

    }
}
