/*
 * Handles a damaging terrain hazard in a dungeon room. OnEnable hides the object once the room's
 * event is finished and its state is NONE. IE_Execute blocks input, looks for a hero with the
 * evade skill, and casts damageSKill on either path; when such a hero is found, the endure
 * resistance is first added to every party member. It then waits and finishes the event.
 */
using UnityEngine;
using System.Collections;

public class IS_TerrainDamage : InteractiveStuff
{
    public SkillParameter damageSKill;
    public EXPLORESKILL evadeSkill;
    public Resistance endure;

    public override void OnEnable()
    {
        base.OnEnable();
        // Both conditions must hold; a finished room in any other state keeps the hazard visible.
        if(DungeonManager.Instance.playerRoom.eventFinished)
        {
            if (DungeonManager.Instance.playerRoom.IS_state == STATE.NONE)
            {
                gameObject.SetActive(false);
                return;
            }
        }
    }

    public override IEnumerator IE_Execute()
    {
        UIManager.Instance.PreventInput(true);
        // A null result means no entry hero has evadeSkill.
        hero = GameManager.Instance.CheckExploreSkill(evadeSkill);
        if (hero != null)
        {
            UIManager.Instance.PopupReactionSpeech(hero.stats,
                hero.stats.ChaBUI.barPosition.transform, evadeSkill.ToString(), true);
            yield return new WaitForSeconds(1f);
            foreach (var h in GameManager.Instance.entryHero)
            {
                // The resistance is added before CastSkill so the damage lands on heroes who
                // already carry it.
                h.stats.resist.Add(endure, false);
            }
            CastSkill(damageSKill, "_Casted");
        }
        else
        {
            // Without an evader, a random entry hero reacts with localizingKey, and the damage is
            // cast with no resistance added.
            int rand = Random.Range(0, GameManager.Instance.entryHero.Count);
            UIManager.Instance.PopupReactionSpeech(GameManager.Instance.entryHero[rand].stats,
                GameManager.Instance.entryHero[rand].stats.ChaBUI.barPosition.transform, localizingKey, false);
            
            yield return new WaitForSeconds(1f);
            CastSkill(damageSKill, "_Casted");
        }

        yield return new WaitForSeconds(1.5f);
        FinishEvent(true);
    }
}
