/*
 * A resting point that restores stamina once per room. It plays its animation, restores the full
 * default stamina with the Accumulate skill or half otherwise, and casts the rest skill. A quest
 * event swaps in the alternate skill. It also records the rest.
 */
using UnityEngine;
using System.Collections;

public class IS_SavePoint : InteractiveStuff
{
    public SkillParameter saveSkill;
    public SkillParameter alternateSkill;
    public override IEnumerator IE_Execute()
    {
        UM.PreventInput(true);
        button.gameObject.SetActive(false);
        // After the event finishes, only FinishEvent runs, so stamina can't be restored twice.
        if(!DM.playerRoom.eventFinished)
        { 
            animator.SetTrigger("Open");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            // Resting with no stamina left unlocks an achievement.
            if (DM.staminaLeft <= 0)
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_RestStaminaZero);
            if (GM.CheckExploreSkill(EXPLORESKILL.Accumulate))
                DM.AdjustStamina(DM.staminaDefault);
            else
                DM.AdjustStamina(Mathf.RoundToInt(DM.staminaDefault * 0.5f));
            CastSkill(CheckQuestEvent() ? alternateSkill : saveSkill, "_Rested");
            yield return new WaitForSeconds(1.5f);
            GM.SetGameRecord("BonfireRit", 1);
        }
        FinishEvent();
    }
}
