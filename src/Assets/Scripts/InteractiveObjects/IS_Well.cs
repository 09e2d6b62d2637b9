/*
 * Runs a well whose outcome comes from one random roll taken at the start of IE_Execute. The same
 * roll first chooses which content objects to show before the open animation, then picks the
 * matching effect after it, so the visuals agree with the result. OnEnable hides every content
 * object. An AMBUSHED room ignores the roll, shows contents[4] and starts a battle without
 * finishing the event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IS_Well : InteractiveStuff
{
    public List<GameObject> contents;
    public SkillParameter clearWater;
    public SkillParameter taintedWater;
    public MonsterEntryData monster;
    public EXPLORESKILL checkRotten;

    public override void OnEnable()
    {
        base.OnEnable();
        foreach (var go in contents)
            go.SetActive(false);
    }

    public override IEnumerator IE_Execute()
    {
        // With successChance 0.6: below 0.2 the well is empty, 0.2 to 0.6 gives clear water, 0.6
        // to 0.8 gives an item, and 0.8 or above gives tainted water. If successChance is 0.2 or
        // less, the clear-water band is never reached.
        float rand = Random.Range(0f, 1f);
        if (DungeonManager.Instance.playerRoom.IS_state == STATE.AMBUSHED)
        {
            contents[4].SetActive(true);
        }
        else if (rand < 0.2f)
        {
            contents[0].SetActive(true);
        }
        else if (rand < successChance)
        {
            contents[0].SetActive(true);
            contents[1].SetActive(true);
        }
        else if (rand < successChance + 0.2f)
        {
            contents[3].SetActive(true);
        }            
        else
        {
            contents[0].SetActive(true);
            contents[2].SetActive(true);
        }

        animator.SetTrigger("Open");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        if (DungeonManager.Instance.playerRoom.IS_state == STATE.AMBUSHED)
        {
            int random = Random.Range(0, GameManager.Instance.entryHero.Count);
            UIManager.Instance.PopupReactionSpeech(GameManager.Instance.entryHero[random].stats,
                GameManager.Instance.entryHero[random].stats.ChaBUI.barPosition.transform, "Ambushed", false);
            yield return new WaitForSeconds(1f);

            DungeonManager.Instance.StartBattle(monster, true);
            yield break;
        }

        if (rand < 0.2f)
        {
            UIManager.Instance.ShowInteractionMessage(Localization.Get(localizingKey + "_Empty", true));
        }
        else if (rand < successChance)
        {
            CastSkill(clearWater, "_ClearWater");
        }            
        else if (rand < successChance + 0.2f)
        {
            UIManager.Instance.ShowInteractionMessage(Localization.Get(localizingKey + "_ItemGet", true));
            UIManager.Instance.SetOpenLootWindow(DungeonManager.Instance.playerRoom.gainedItems, transform.position);
        }
        else
        {
            // A hero with checkRotten only voices a warning, and taintedWater is not cast; without
            // such a hero, the party takes taintedWater.
            hero = GameManager.Instance.CheckExploreSkill(checkRotten);
            if (hero != null)
            {
                UIManager.Instance.PopupReactionSpeech(hero.stats,
                    hero.stats.ChaBUI.barPosition.transform, "Rotten", false);

                yield return new WaitForSeconds(1f);
            }
            else
                CastSkill(taintedWater, "_TaintedWater");
        }

        FinishEvent(true);
    }
}
