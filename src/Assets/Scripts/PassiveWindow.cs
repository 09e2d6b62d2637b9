/*
 * Rebuilds the talent window on every enable, from the selected hero's passive tree and the
 * passives the hero holds. Tier 0's first passive goes in the job slot; each later tier's passives
 * fill icons in tree order, and the held ones also fill slots in that same order. If any unlocked
 * slot is still empty, icons the hero can take are put into select mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveWindow : MonoBehaviour
{
    public PassiveSlot jobSlot;
    public List<PassiveIcon> icons;
    public List<PassiveSlot> slots;
    public UIGrid grid;
    public UILabel label_selectTalent;
    public UILabel label_selectableTalent;

    public void OnEnable()
    {
        label_selectTalent.enabled = false;
        label_selectableTalent.enabled = true;

        if (UIManager.Instance.selectedHero != null)
        {
            CharacterStats cha = UIManager.Instance.selectedHero.stats;

            // The job slot is given level 0, so it is never locked.
            jobSlot.Initialize(cha, cha.statsDB.passiveTree[0].list[0], 0);

            int iconCount = 0;
            int slotCount = 0;

            foreach(PassiveIcon icon in icons)
            {
                icon.gameObject.SetActive(false);
            }

            foreach (PassiveSlot slot in slots)
            {
                slot.MakeEmpty(cha);
            }

            // Tier index i doubles as the required level passed to each icon and slot, so tier 2
            // passives need level 2; icons must hold at least as many entries as the tree has
            // passives outside tier 0.
            for (int i = 1; i < cha.statsDB.passiveTree.Count; i++)
            {
                for (int j = 0; j < cha.statsDB.passiveTree[i].list.Count; j++)
                {
                    icons[iconCount].Initialize(cha, cha.statsDB.passiveTree[i].list[j], i);
                    iconCount++;

                    if (cha.passives.Contains(cha.statsDB.passiveTree[i].list[j]))
                    {
                        // Held passives beyond the slot count get no slot, though their icons
                        // still show as activated.
                        if (slotCount >= slots.Count) continue;

                        slots[slotCount].Initialize(cha, cha.statsDB.passiveTree[i].list[j], i);
                        slotCount++;
                    }
                }
            }
            grid.Reposition();
        }

        if (CheckEmptySlot())
        {
            SetSelectMode();
        }
    }

    public bool CheckEmptySlot()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            // An empty slot counts only when its lock is hidden, so a slot above the hero's level
            // never starts select mode.
            if (!slots[i].locked.activeInHierarchy && slots[i].passive == null)
            {
                return true;
            }
        }
        return false;
    }

    public void SetSelectMode()
    {
        foreach(PassiveIcon icon in icons)
        {
            // Only icons that are neither held nor locked become selectable, and the labels switch
            // to the select prompt.
            if (!icon.activated.enabled)
            {
                if (!icon.locked.activeInHierarchy)
                {
                    icon.select.enabled = true;
                }
            }
        }
        label_selectTalent.enabled = true;
        label_selectableTalent.enabled = false;
    }
}
