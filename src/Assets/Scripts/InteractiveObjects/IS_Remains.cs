/*
 * Remains the party can search. If the party has a priest, that priest refuses and nothing else
 * happens. Otherwise one roll decides the result: below successChance gives loot with a white
 * effect, below 0.8 casts a disease skill with a cyan effect, and anything higher fails. The
 * effect shows during the open animation and fades afterwards.
 */
using UnityEngine;
using System.Collections;

public class IS_Remains : InteractiveStuff
{
    public SkillParameter diseaseSkill;
    public SpriteRenderer successEffect;
    public SpriteRenderer diseaseEffect;
    public override IEnumerator IE_Execute()
    {
        bool hasReligiousJob = false;
        CharacterStats cha = null;
        // Only the first priest found speaks the refusal.
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            if (GM.entryHero[i].stats.job == JOB.PRIEST)
            {
                hasReligiousJob = true;
                cha = GM.entryHero[i].stats;
                break;
            }
        }
        if (hasReligiousJob)
        {
            // The refusal does not call FinishEvent, so the event stays unfinished and can be
            // tried again.
            UM.PopupReactionSpeech(cha, cha.ChaBUI.barPosition.transform, "RejectRemains", true);
            UM.PreventInput(false);
        }
        else
        {
            float rand = Random.Range(0f, 1f);
            // For example, with successChance 0.5, a roll of 0.3 succeeds, 0.6 causes disease and
            // 0.9 fails. The disease band exists only when successChance is below 0.8.
            if (rand < successChance)
            {
                if (successEffect != null)
                {
                    successEffect.gameObject.SetActive(true);
                    successEffect.color = Color.white;
                }
            }
            else if (rand < 0.8f)
            {
                if (diseaseEffect != null)
                {
                    diseaseEffect.gameObject.SetActive(true);
                    diseaseEffect.color = Color.cyan;
                }
            }
            animator.SetTrigger("Open");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            // The same roll is reused after the animation, so the effect shown beforehand matches
            // the result.
            if (rand < successChance)
            {
                UM.ShowInteractionMessage(Localization.Get(actionName + "_Succeed"));
                UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
                StartCoroutine(FadeOutEffect(successEffect));
            }
            else if (rand < 0.8f)
            {
                CastSkill(diseaseSkill, "_Disease");
                StartCoroutine(FadeOutEffect(diseaseEffect));
            }
            else
            {
                UM.ShowInteractionMessage(Localization.Get(actionName + "_Failed"));
            }
            FinishEvent();
        }
    }

    /// <summary>
    /// Alpha drops by deltaTime per frame. From the full alpha set above, the fade takes about one
    /// second.
    /// </summary>
    private IEnumerator FadeOutEffect(SpriteRenderer effect)
    {
        if (effect != null)
        {
            while (effect.color.a > 0)
            {
                effect.color = new Vector4(effect.color.r, effect.color.g, effect.color.b, effect.color.a - Time.deltaTime);
                yield return null;
            }
        }
    }
}
