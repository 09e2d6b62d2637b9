/*
 * Lets the party pay for a skill cast on one chosen hero. Interaction hides the button and opens
 * hero selection. The execute coroutine charges stamina unless a hero has the needed explore
 * skill, plays the open animation, then applies the skill to that hero.
 */
using UnityEngine;
using System.Collections;
public class IS_HeroEnhancement : InteractiveStuff
{
    public SkillParameter skill;
    public override void CalculateResult()
    {
        button.gameObject.SetActive(false);
        DM.UI.selectHero.OpenSelectHero(this);
    }

    public override IEnumerator IE_Execute()
    {
        UM.PreventInput(true);
        // Stamina is charged only when no party member has needSkill.
        if (staminaCost != 0)
        {
            HeroControl skilledHero = GM.CheckExploreSkill(needSkill);
            if (skilledHero == null)
                DM.AdjustStamina(-staminaCost);
        }
        animator.SetTrigger("Open");
        // Waiting one frame lets the animator enter the Open clip, so the clip length read next
        // belongs to that clip.
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        CastSkill(skill, "_Casted");
        FinishEvent();
    }

    public override void CastSkill(SkillParameter skill, string key = null)
    {
        // The command is built from the game manager's stats and aimed only at the selected hero's
        // stats, because the target list is cleared first.
        GM.CmC = skill.SetCommand(GM.GMstats);
        GM.targetList.Clear();
        GM.targetList.Add(hero.stats);
        GM.CalculateDungeonCommand();

        if (key != null)
            UM.ShowInteractionMessage(Localization.Get(localizingKey + key));
    }
}
