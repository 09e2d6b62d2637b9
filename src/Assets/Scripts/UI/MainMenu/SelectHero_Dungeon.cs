using UnityEngine;

// Chooses the hero of the party who uses an interactive stuff of the dungeon (an enhancement), then runs the stuff.
public class SelectHero_Dungeon : SelectHero
{
    public InteractiveStuff IS;

    public void OpenSelectHero(InteractiveStuff stuff)
    {
        IS = stuff;
        gameObject.SetActive(true);

        foreach (var s in slots)
            s.gameObject.SetActive(false);

        // Needs at least as many slots as party members, all of type SelectHeroSlot_Dungeon, and a
        // non-empty party for slots[0].
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            ((SelectHeroSlot_Dungeon)slots[i]).selectHero = this;
            slots[i].Initialize(GM.entryHero[i]);
        }
        table.Reposition();
        UM.SetNavigation(slots[0].gameObject);
    }

    public void ExecuteInteractiveStuff(HeroControl hero)
    {
        // The picker closes before the stuff runs with the chosen hero.
        gameObject.SetActive(false);
        IS.hero = hero;
        IS.Execute();
    }
}
