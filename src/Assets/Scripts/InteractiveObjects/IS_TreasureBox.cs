/*
 * Runs a treasure box whose room state changes how it opens. In COVERED, a region-specific cover
 * must first be burned off or endured. In AMBUSHED, opening the box starts a battle. Otherwise, a
 * failed roll springs a trap before the box opens. OnEnable chooses the animator controller and
 * shows the cover for the current region. CalculateResult decides how the cover is dealt with and
 * sets isCoverErased; IE_Execute reads this flag, handles the cover, rolls the trap, opens the
 * box, records the opening, and ends in a battle or the loot window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IS_TreasureBox : InteractiveStuff
{
    public SkillParameter trappedSkill;
    public EXPLORESKILL evadeSkill;
    public MonsterEntryData monster;
    public List<RuntimeAnimatorController> aniCons;

    [Header("<Cover>")]
    public GameObject[] covers;
    public List<SkillParameter> coverSkills;
    public GameObject fire;
    /// <summary>
    /// Set by CalculateResult before Execute runs: true when a fire skill or an item removes the
    /// cover, false when the party opens the box anyway and takes the region's cover damage.
    /// </summary>
    bool isCoverErased;

    public override void OnEnable()
    {
        base.OnEnable();
        // aniCons[1] is used only for AMBUSHED rooms; every other state uses aniCons[0].
        if (DungeonManager.Instance.playerRoom.IS_state != STATE.AMBUSHED)
        {
            animator.runtimeAnimatorController = aniCons[0];
        }
        else
        {
            animator.runtimeAnimatorController = aniCons[1];
        }

        // All covers are hidden first so only the current region's cover can be visible; null
        // slots are skipped.
        foreach (var cover in covers)
        {
            if (cover != null)
                cover.SetActive(false);
        }
        if (DungeonManager.Instance.playerRoom.IS_state == STATE.COVERED && !DungeonManager.Instance.playerRoom.eventFinished)
        {
            // covers and coverSkills are indexed by the region enum's integer value, which
            // GetHashCode returns for an enum; a region with value 2 uses covers[2] and
            // coverSkills[2].
            if (covers[GameManager.Instance.playingQuest.region.GetHashCode()] != null)
            {
                covers[GameManager.Instance.playingQuest.region.GetHashCode()].SetActive(true);
                covers[GameManager.Instance.playingQuest.region.GetHashCode()].GetComponent<SpriteRenderer>().color = Color.white;
            }
            else
            {
                // A region with no cover object drops the room to NONE and reloads needSkill and
                // needItem from the state entry for NONE.
                DungeonManager.Instance.playerRoom.IS_state = STATE.NONE;
                needSkill = states.Find(x => x.state == DungeonManager.Instance.playerRoom.IS_state).needSkill;
                needItem = states.Find(x => x.state == DungeonManager.Instance.playerRoom.IS_state).needItem;
            }
        }
    }

    public override void CalculateResult()
    {
        if (DungeonManager.Instance.playerRoom.IS_state == STATE.COVERED)
        {
            UIManager.Instance.PreventInput(true);
            button.gameObject.SetActive(false);
            // Ways to remove the cover are tried in this order: a hero from CheckFireSkill, then
            // needItem from the inventory used by the first entry hero, then, outside SNOWLAND,
            // opening through the cover.
            hero = CheckFireSkill();

            if (hero != null)
            {
                isCoverErased = true;
                UseHeroSkill();
            }
            else if (ItemManager.Instance.CheckInventoryItem(needItem, true) > 0)
            {
                isCoverErased = true;
                hero = GameManager.Instance.entryHero[0];
                UseItem();
            }
            else if (GameManager.Instance.playingQuest.region != REGION.SNOWLAND)
            {
                isCoverErased = false;
                Execute();
            }
            else
            {
                // In SNOWLAND with no fire skill or item, the box is not opened; input is released
                // and FinishEvent is not called on this path.
                UIManager.Instance.ShowInteractionMessage(Localization.Get(localizingKey + "_IceCovered", true));
                UIManager.Instance.PreventInput(false);
            }
        }
        else
        {
            base.CalculateResult();
        }
    }

    /// <summary>
    /// Starts from opaque white and lowers alpha by Time.deltaTime each frame, so the fade takes
    /// about one second; the cover is deactivated once alpha reaches zero.
    /// </summary>
    IEnumerator FadeOutCover(GameObject cover)
    {
        var sprite = cover.GetComponent<SpriteRenderer>();
        Color color = Vector4.one;
        while(sprite.color.a > 0)
        {
            color.a -= Time.deltaTime;
            sprite.color = color;
            yield return null;
        }
        cover.SetActive(false);
    }

    public override IEnumerator IE_Execute()
    {
        if (DungeonManager.Instance.playerRoom.IS_state == STATE.COVERED)
        {
            if (isCoverErased)
            {
                // The fire effect is popped at the button position and given half a second before
                // the cover fades.
                Singleton<ObjectPool>.Instance.PopFromPool(fire, buttonPosition);
                yield return new WaitForSeconds(0.5f);
                yield return StartCoroutine(FadeOutCover(covers[GameManager.Instance.playingQuest.region.GetHashCode()]));
            }
            else
            {
                // Casts the region's cover skill with a key made of _Damaged_ plus the region's
                // enum name, then fades the cover.
                CastSkill(coverSkills[GameManager.Instance.playingQuest.region.GetHashCode()], "_Damaged_" + GameManager.Instance.playingQuest.region.ToString());
                yield return StartCoroutine(FadeOutCover(covers[GameManager.Instance.playingQuest.region.GetHashCode()]));
            }
        }

        float rand = Random.Range(0f, 1f);

        // The trap check runs after any cover handling: outside AMBUSHED, a roll above
        // successChance locks the box and fires trappedSkill; with successChance 0.8, a roll of
        // 0.9 is trapped and 0.5 is not.
        if (DungeonManager.Instance.playerRoom.IS_state != STATE.AMBUSHED && rand > successChance)
        {
            // cannot open and trapped (AMBUSHED): not counting
            UIManager.Instance.PreventInput(true);
            hero = GameManager.Instance.CheckExploreSkill(evadeSkill);
            animator.SetTrigger("Locked");

            if (hero != null)
            {
                UIManager.Instance.PopupReactionSpeech(hero.stats,
                hero.stats.ChaBUI.barPosition.transform, "Trap", false);

                yield return new WaitForSeconds(1f);
                // An evading hero adds 0.5 evasion to each entry hero before the trap is cast;
                // without one, the trap is cast after the same one-second wait.
                foreach (var h in GameManager.Instance.entryHero)
                {
                    h.stats.status.evasion += 0.5f;
                }
                CastSkill(trappedSkill, "_Trapped");
            }
            else
            {
                yield return new WaitForSeconds(1f);
                CastSkill(trappedSkill, "_Trapped");
            }
            yield return new WaitForSeconds(1.5f);
        }

        animator.SetTrigger("Open");
        yield return null;

        // The opening is recorded on every path that reaches this line, ambushed boxes included.
        GameManager.Instance.SetGameRecord("TreasureBoxOpened", 1, false);

        // ambushed
        if (DungeonManager.Instance.playerRoom.IS_state == STATE.AMBUSHED)
        {
            // An ambushed box skips the clip wait, FinishEvent and the loot: a random hero calls
            // out, the battle starts, and yield break ends the coroutine.
            yield return new WaitForSeconds(1f);
            int random = Random.Range(0, GameManager.Instance.entryHero.Count);
            UIManager.Instance.PopupDungeonSpeech(GameManager.Instance.entryHero[random].stats, 
                GameManager.Instance.entryHero[random].stats.ChaBUI.barPosition.transform, DUNGEONEVENT.BATTLE, false);
            yield return new WaitForSeconds(1f);

            DungeonManager.Instance.StartBattle(monster, true);
            yield break;
        }

        // A normal box waits for its open clip, finishes the event, then shows the room's gained
        // items at the box position.
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        FinishEvent(true);
        UIManager.Instance.SetOpenLootWindow(DungeonManager.Instance.playerRoom.gainedItems, transform.position);
    }
}
