/*
 * Frees a caged prisoner by one of two means. CalculateResult first tries the hero returned by
 * CheckFireSkill and then the needed inventory item, used by the first entry hero, and otherwise
 * shows the locked state; the release itself can still fail at random.
 */
using UnityEngine;

public class IS_FrozenThing : IS_Cage
{
    public override void CalculateResult()
    {
        UM.PreventInput(true);
        button.gameObject.SetActive(false);

        hero = CheckFireSkill();

        if (hero != null)
        {
            UseHeroSkill();
        }
        else if (ItemManager.Instance.CheckInventoryItem(needItem) > 0)
        {
            hero = GM.entryHero[0];

            UseItem();
        }
        else
        {
            ShowLocked();
        }
    }

    public override void ReleasePrisoner()
    {
        float chance = Random.Range(0f, 1f);
        
        // Release succeeds only when successChance beats a roll in [0, 1]; on failure,
        // releasedPrisoner is set to null.
        if (successChance > chance)
        {
            base.ReleasePrisoner();
        }
        else
        {
            releasedPrisoner = null;
        }
    }
}
