/*
 * Hero picker opened from an item slot. It lists only the entry heroes, sizes the background to
 * them and focuses the first clickable slot. On disable it restores the saved UI navigation and
 * the previously selected hero, and puts focus back on the item icon.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectHero_Inventory : SelectHero
{
    public HeroControl beforeHero;
    public ItemSlot selectedSlot;
    List<UIKeyNavigation> navList = new List<UIKeyNavigation>();

    public override void Initialize(ItemSlot itemSlot = null)
    {
        selectedSlot = itemSlot;
        // The value TurnOnOffUINavList returns is kept so OnDisable can hand it back.
        navList = UIManager.Instance.TurnOnOffUINavList();
        gameObject.SetActive(true);

        foreach (var s in slots)
            if (s != null) s.gameObject.SetActive(false);

        beforeHero = UM.selectedHero;
        UM.mainMenus[1].Initialize(true);
        // The height is 50 plus 100 per entry hero, so three heroes give 350.
        int height = 50;
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            slots[i].Initialize(GM.entryHero[i], itemSlot);
            height += 100;
        }

        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].col.enabled)    
            {
                UM.SetNavigation(slots[i].gameObject);
                break;
            }
        }

        BG.height = height;
    }

    public override void OnDisable()
    {
        UIManager.Instance.TurnOnOffUINavList(navList);

        if (beforeHero != null) { UM.selectedHero = beforeHero; beforeHero = null; }
        UM.mainMenus[1].Initialize(false);
        if(selectedSlot != null)
            UM.SetNavigation(selectedSlot.icon.gameObject);
    }
}
