/*
 * Runs a pond event that is either tainted or healing, depending on whether the room's IS_state is
 * LOCKED. OnEnable picks the localization key and effects: indices 3 and 2 when tainted, 1 and 0
 * when healing, so pondEffects needs at least four entries. Effects 0 and 2 show only while the
 * event is unfinished, and FinishEvent hides them.
 */
using UnityEngine;

public class IS_HealingPond : InteractiveStuff
{
    public SkillParameter healSkill;
    public SkillParameter failedSkill;
    public GameObject[] pondEffects;
    public SkillParameter alternateSkill;

    public override void OnEnable()
    {
        base.OnEnable();

        foreach(GameObject effect in pondEffects)
        {
            effect.SetActive(false);
        }

        if (DM.playerRoom.IS_state == STATE.LOCKED)
        {
            localizingKey = "TaintedPond";

            pondEffects[3].SetActive(true);
            pondEffects[2].SetActive(!DM.playerRoom.eventFinished);
        }
        else
        {
            localizingKey = "HealingPond";

            pondEffects[1].SetActive(true);
            pondEffects[0].SetActive(!DM.playerRoom.eventFinished);
        }
    }

    public override void ShowLocked()
    {
        float rand = Random.Range(0f, 1f);

        // A roll above successChance casts failedSkill; otherwise the heal is cast, or
        // alternateSkill while CheckQuestEvent holds.
        if (rand > successChance)
        {
            CastSkill(failedSkill, "_Failed");
        }
        else
        {
            CastSkill(CheckQuestEvent() ? alternateSkill : healSkill, "_Succeed");
        }

        FinishEvent();
    }

    public override void Execute()
    {
        // A locked pond first goes through UnlockIS; an unlocked pond heals at once and finishes.
        if (DM.playerRoom.IS_state == STATE.LOCKED)
        {
            UnlockIS();
        }
        else
        {
            CastSkill(CheckQuestEvent() ? alternateSkill : healSkill, "_Succeed");
            FinishEvent();
        }
    }

    public override void FinishEvent(bool isCheckClear = true)
    {
        base.FinishEvent();
        
        pondEffects[0].SetActive(false);
        pondEffects[2].SetActive(false);
    }
}
