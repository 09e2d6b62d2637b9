/*
 * Runs a time capsule that frees a captive character, cha, and offers them as a recruit. OnEnable
 * shows cha only while the room's event is unfinished. IE_Execute opens the capsule and shows a
 * rescue line. It then either reports a full hero list, adds a newly created hero straight into a
 * party of fewer than five, or just reports the rescue. The overridden FinishEvent marks the
 * room's event as done, restores input, and either shows quest clear or saves, depending on the
 * first switch's conditions.
 */
using UnityEngine;
using System.Collections;

public class IS_TimeCapsule : InteractiveStuff
{
    public CharacterStats cha;

    public override void OnEnable()
    {
        base.OnEnable();
        cha.gameObject.SetActive(!DungeonManager.Instance.playerRoom.eventFinished);
    }

    public override IEnumerator IE_Execute()
    {
        animator.SetTrigger("Open");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        UIManager.Instance.PopupReactionSpeech(cha, 
            cha.ChaBUI.barPosition.transform, "Rescued", true);
        yield return new WaitForSeconds(5f);

        // The full-list message needs both an unhireable hero list and passing
        // Quest_Sub_TimeCapsule conditions; in every other case a hero is created from cha's stats
        // at the quest level.
        if(GameManager.Instance.JudgeHeroHireable() == false && GameManager.Instance.CheckSwitchConditions("Quest_Sub_TimeCapsule", true))
        {
            UIManager.Instance.ShowInteractionMessage(Localization.Get("HeroHasRescued_HeroListisFull", true));
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            var hero = GameManager.Instance.CreateHero(cha.statsDB, GameManager.Instance.playingQuest.level,
            GameManager.Instance.ReturnHeroNameIndex(cha.statsDB.job), string.Empty, true);
            // With four or fewer entry heroes, the new hero joins the party directly, the dungeon
            // preview is rebuilt for the current direction, the hero gets max status, and the
            // captive is hidden; at five or more, the hero is created but stays outside the party.
            if (GameManager.Instance.entryHero.Count < 5)
            {
                UIManager.Instance.ShowInteractionMessage(Localization.Get("HeroHasRescued_DirectIn", true));
                yield return new WaitForSeconds(1.5f);
                GameManager.Instance.SetNewHeroInsertEntryProperPosition(hero);
                DungeonManager.Instance.SetPreviewCharactersToDungeon(DungeonManager.Instance.playerDirection);
                hero.stats.MakeMaxStatus();
                cha.gameObject.SetActive(false);
            }
            else
            {
                UIManager.Instance.ShowInteractionMessage(Localization.Get("HeroHasRescued", true));
                yield return new WaitForSeconds(1.5f);
            }
        }

        FinishEvent(true);
    }

    public override STATE RunPostProcess(DungeonRoom room)
    {
        MakeDemandItem(room, states[0].needItem);
        return base.RunPostProcess(room);
    }

    public override void FinishEvent(bool isCheckClear = true)
    {
        DungeonManager.Instance.playerRoom.SetEventBool(true);
        UIManager.Instance.PreventInput(false);

        // Replaces the base behaviour entirely: when the conditions of switches[0] fail, the quest
        // clear screen is shown; when they pass, the game is saved instead.
        if(GameManager.Instance.CheckSwitchConditions(switches[0].key, true) == false)
        {
            DungeonManager.Instance.ShowQuestClear();
        }
        else
        {
            GameManager.Instance.SaveGame(string.Empty);
        }
    }
}
