/*
 * A lava mining point that can turn into a fight. Its locked reaction shows an ambush line from a
 * random hero and then starts a battle with the configured monster entry. Mining rolls against
 * successChance. On a failed roll the party gets hit by a skill, and a hero with SharpEye first
 * warns the party and raises every hero's evasion. Either way, loot is shown and the mining record
 * is counted.
 */
using UnityEngine;
using System.Collections;
public class IS_LavaLode : IS_ResourcePoint
{
    public SkillParameter skill;
    public MonsterEntryData entry;

    public override void ShowLocked()
    {
        StartCoroutine(IE_TurnToGolem());
    }

    private IEnumerator IE_TurnToGolem()
    {
        animator.SetTrigger("Locked");
        yield return new WaitForSeconds(1.5f);
        // The speaker is picked uniformly from the entered heroes. Random.Range with int bounds
        // excludes the upper bound.
        int rand = Random.Range(0, GM.entryHero.Count);
        UM.PopupReactionSpeech(GM.entryHero[rand].stats, GM.entryHero[rand].stats.ChaBUI.barPosition.transform, "Ambushed", false);
        yield return new WaitForSeconds(1.0f);
        DM.StartBattle(entry, true);
    }

    public override IEnumerator IE_Execute()
    {
        float rand = Random.Range(0f, 1f);
        // For example, with successChance 0.7, a roll of 0.4 mines cleanly and 0.85 triggers the
        // failure path.
        if (rand < successChance)
        {
            animator.SetTrigger("Open");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            UM.ShowInteractionMessage(Localization.Get(actionName + "_Succeed"));
        }
        else
        {
            hero = GM.CheckExploreSkill(EXPLORESKILL.SharpEye);
            if (hero != null)
            {
                animator.SetTrigger("Miss");
                yield return new WaitForSeconds(0.3f);
                UM.PopupReactionSpeech(hero.stats, hero.stats.ChaBUI.barPosition.transform, "Danger", false);
                for (int i = 0; i < GM.entryHero.Count; i++)
                {
                    // The warning adds 0.5 to every entered hero's evasion before the skill below
                    // is cast.
                    GM.entryHero[i].stats.status.evasion += 0.5f;
                }
                yield return new WaitForSeconds(1.2f);
            }
            else
            {
                animator.SetTrigger("Miss");
                yield return new WaitForSeconds(1.2f);
            }          
                CastSkill(skill, "_Miss");
                yield return new WaitForSeconds(1.5f);
        }
        // Loot and the record happen on both the success and failure paths.
        UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
        GM.SetGameRecord("Mined", 1);
        FinishEvent();
    }
}
