/*
 * After the open animation, rolls the fruit's outcome: a roll above successChance means rotten,
 * otherwise fresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Fruit : InteractiveStuff
{
    public SkillParameter rottenSkill;
    public SkillParameter alternateSkill;
    public SkillParameter[] freshSkills = new SkillParameter[2];

    public override IEnumerator IE_Execute()
    {
        animator.SetTrigger("Open");
        yield return null;

        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        
        float rand = Random.Range(0f, 1f);

        if (rand > successChance)
        {
            // A hero with needSkill spots the rot and only reacts with a speech bubble, so
            // rottenSkill is cast only when no such hero exists.
            hero = GM.CheckExploreSkill(needSkill);

            if (hero != null)
            {
                UM.PopupReactionSpeech(hero.stats, hero.stats.ChaBUI.barPosition.transform, "Rotten", false);

                yield return new WaitForSeconds(1f);
            }
            else
            {
                CastSkill(rottenSkill, "_Rotten");
            }
        }
        else
        {
            // The integer Random.Range excludes its maximum, so this picks index 0 or 1 of
            // freshSkills; alternateSkill replaces it while CheckQuestEvent holds.
            int skillIndex = Random.Range(0, 2);
            
            CastSkill(CheckQuestEvent() ? alternateSkill : freshSkills[skillIndex], "_Fresh");
        }

        FinishEvent();
    }
}
