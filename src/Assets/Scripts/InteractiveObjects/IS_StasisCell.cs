/*
 * Drives a stasis cell that holds a pit fiend. OnEnable picks the cell's animator controller from
 * aniCons by room state, and when the room is LOCKED it also puts the fiend's animator back into
 * its stunned pose. ShowLocked starts a random roll: either the fiend wakes and a battle starts,
 * or an electric shock kills it and the cell resets itself. IE_Execute is the plain opening path,
 * which finishes the event and shows the room's loot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IS_StasisCell : InteractiveStuff
{
    public GameObject pitFiend;
    public List<RuntimeAnimatorController> aniCons;
    public MonsterEntryData monster;
    public GameObject electricShock;

    public Animator pitFiendAni;

    public override void OnEnable()
    {
        base.OnEnable();
        // LOCKED uses aniCons[0] and rebinds both animators so the cell and the fiend restart from
        // their default states before the stun is set; any other state uses aniCons[1].
        if (DM.playerRoom.IS_state == STATE.LOCKED)
        {
            animator.runtimeAnimatorController = aniCons[0];
            animator.Rebind();
            pitFiendAni.Rebind();
            pitFiendAni.SetBool("StunBool", true);
            pitFiendAni.SetTrigger("Stun");
        }
        else
        {
            animator.runtimeAnimatorController = aniCons[1];
        }
    }

    public override void ShowLocked()
    {
        StartCoroutine(IE_PitFiendBattle());
    }

    IEnumerator IE_PitFiendBattle()
    {
        animator.SetTrigger("Open");
        float rand = Random.Range(0f, 1f);

        // The fiend wakes only when the roll exceeds successChance, so the wake chance is 1 -
        // successChance; with successChance 0.7, a roll of 0.8 starts a battle and a roll of 0.5
        // triggers the shock.
        if (rand > successChance)
        {
            // success to wake pitFiend
            pitFiend.GetComponent<Animator>().SetBool("StunBool", false);
            pitFiend.GetComponent<Animator>().SetTrigger("Awake");
            // Waits one frame so the Open trigger has taken effect before the cell's current clip
            // length is read.
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            int random = Random.Range(0, GameManager.Instance.entryHero.Count);
            UIManager.Instance.PopupDungeonSpeech(GameManager.Instance.entryHero[random].stats, 
                GameManager.Instance.entryHero[random].stats.ChaBUI.barPosition.transform, DUNGEONEVENT.BATTLE, false);
            yield return new WaitForSeconds(1f);
            // Setting the state to NONE means a later OnEnable takes the aniCons[1] branch instead
            // of restoring the stun.
            DungeonManager.Instance.playerRoom.IS_state = STATE.NONE;
            DungeonManager.Instance.StartBattle(monster, false);
        }
        else
        {
            // failed to awake and explored
            yield return new WaitForSeconds(0.5f);
            InstantEffect(electricShock);
            pitFiend.GetComponent<Animator>().SetTrigger("Dead");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            yield return new WaitForSeconds(1f);
            UIManager.Instance.ShowInteractionMessage(Localization.Get("StasisCellOverload", true));
            DungeonManager.Instance.playerRoom.IS_state = STATE.NONE;
            animator.Rebind();
            pitFiendAni.Rebind();
            // Turning the object off and on reruns OnEnable, which now sees state NONE and
            // switches the cell to aniCons[1].
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            UIManager.Instance.PreventInput(false);
        }
    }

    public override IEnumerator IE_Execute()
    {
        animator.SetTrigger("Open");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        FinishEvent(true);
        UIManager.Instance.SetOpenLootWindow(DungeonManager.Instance.playerRoom.gainedItems, transform.position);
    }
}
