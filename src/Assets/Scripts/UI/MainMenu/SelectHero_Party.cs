/*
 * Party editor that pairs a scrolling roster of hero slots with a row of entry slots, where
 * indices 0 to 2 are frontline and 3 onward are backline. Initialize fills the roster, and
 * SetEntryHeroesToEntrySlots moves the current entry heroes into entry slots. SwitchSelectionMode
 * toggles between picking a roster hero and choosing an entry slot for it. ConfirmParty writes the
 * entry slots back to GM.entryHero and sets each hero's position, while CancelParty rebuilds
 * everything from GM.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectHero_Party : SelectHero
{
    public List<EntrySlot> entrySlots;
    public SelectHeroSlot_Party selectedSlot;
    public UISprite arrow;
    public UILabel label_maxEntry;
    public UIGrid entryGrid;
    public UISprite box;
    public GameObject sortButton;
    public UIScrollView scrollView;
    public GameObject slotPrefab;

    public override void OnEnable()
    {
        base.OnEnable();
        Initialize();
        SetEntryHeroesToEntrySlots();
    }
    public override void Initialize(ItemSlot itemSlot = null)
    {
        gameObject.SetActive(true);

        foreach (var slot in entrySlots)
            slot.MakeEmpty();

        // The roster grows from slotPrefab until every owned hero has a slot, and each new slot
        // gets this panel as its owner.
        if (slots.Count < GM.ownHeroList.Count)
        {
            int count = GM.ownHeroList.Count - slots.Count;
            for (int i =0;i<count;i++)
            {
                var s = Instantiate(slotPrefab, table.transform).GetComponent<SelectHeroSlot_Party>();
                s.selectHero = this;
                slots.Add(s);
            }
        }

        foreach (SelectHeroSlot s in slots) s.gameObject.SetActive(false);
        int index = 0;
        // Entry heroes take the first slots in GM.entryHero order, which
        // SetEntryHeroesToEntrySlots relies on.
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            slots[i].transform.parent = table.transform;
            slots[i].Initialize(GM.entryHero[i]);
            index++;
        }
        // Only in town are the remaining living owned heroes listed and sorting offered; in a
        // dungeon the roster holds the entry heroes alone.
        if (GM.gameFlow == GameFlow.Town)
        {
            for (int i = 0; i < GM.ownHeroList.Count; i++)
            {
                if (!GM.entryHero.Contains(GM.ownHeroList[i]) &&
                    GM.ownHeroList[i].stats.cha_State != CHA_STATE.DEAD)
                {
                    slots[index].transform.parent = table.transform;
                    slots[index].Initialize(GM.ownHeroList[i]);
                    index++;
                }
            }
            sortButton.SetActive(true);
        }
        else
        {
            sortButton.SetActive(false); 
        }

        arrow.enabled = false;
        SwitchSelectionMode(false, null);
        table.Reposition();
        scrollView.ResetPosition();
        SetEntryWindowSize();
    }


    void SetEntryHeroesToEntrySlots()
    {
        // Frontline heroes fill entry slots from index 0 and backline heroes from index 3,
        // matching the split ConfirmParty applies.
        int frontSlotIndex = 0;
        int backSlotIndex = 3;
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            // This reads slots[i], so it must run after Initialize has put entry hero i into slot
            // i.
            if (slots[i].hero.stats.cha_Position == CHA_POSITION.FRONTLINE)
            {
                entrySlots[frontSlotIndex].SetSlot(slots[i] as SelectHeroSlot_Party);
                frontSlotIndex++;
            }
            else
            {
                entrySlots[backSlotIndex].SetSlot(slots[i] as SelectHeroSlot_Party);
                backSlotIndex++;
            }
        }
        table.Reposition();
        scrollView.ResetPosition();
        SetEntryWindowSize();
    }

    #region Select Mode
    public override void OnDisable()
    {
        SwitchSelectionMode(false, null);
    }

    public override void OnClick()
    {
        Cancel();
    }

    public void Cancel()
    {
        SetEntryWindowSize();
        SwitchSelectionMode(false, null);
    }

    public void SwitchSelectionMode(bool isSelection, SelectHeroSlot_Party heroSlot = null)
    {
        arrow.enabled = isSelection;

        // In selection mode the other roster slots grey out and roster key navigation stops. The
        // entry slots then take over navigation, starting at the first empty one.
        if (isSelection)
        {
            selectedSlot = heroSlot;
            foreach (SelectHeroSlot_Party s in slots)
            {
                if (selectedSlot != s)
                    s.SetEnable(false);
                s.GetComponent<UIKeyNavigation>().enabled = false;
            }
                
            // The picked slot keeps its normal look but cannot be clicked again.
            selectedSlot.col.enabled = false;


            foreach (EntrySlot s in entrySlots)
            {
                s.TurnOnOff(true);
                s.GetComponent<UIKeyNavigation>().enabled = true;
            }

            for (int i = 0; i < entrySlots.Count; i++)
            {
                if (entrySlots[i].heroSlot == null)
                {
                    UM.SetNavigation(entrySlots[i].gameObject);
                    break;
                }
            }
        }
        else
        {
            // Leaving selection mode re-enables the roster and hides the entry slots. heroSlot, if
            // given, is passed to SetNavigation along with the table's first navigable child.
            foreach (SelectHeroSlot_Party s in slots)
            {
                s.SetEnable(true);
                s.GetComponent<UIKeyNavigation>().enabled = true;
            }

            foreach (EntrySlot s in entrySlots)
            { 
                s.TurnOnOff(false);
                s.GetComponent<UIKeyNavigation>().enabled = false;
            }
            UIKeyNavigation navigation = table.GetComponentInChildren<UIKeyNavigation>();
            UM.SetNavigation(heroSlot != null ? heroSlot.gameObject : null, false, navigation != null ? navigation.gameObject : null);

            selectedSlot = null;
            table.Reposition();
        }
    }    
    #endregion

    public void NGUI_ShowConfirmWindow()
    {
        if (CountEntry() == 0)
        {
            UM.ShowErrorMessage("MustEntryHasAtLeastOneHero");
            return;
        }

        // Outside town the entry count must equal the current party size, so no hero can be left
        // out of the dungeon party.
        if(GM.gameFlow != GameFlow.Town && CountEntry() != GM.entryHero.Count)
        {
            UM.ShowErrorMessage("MustNotLeaveEntryHeroInDungeon");
            return;
        }

        // The last two strings match the ConfirmParty and CancelParty methods below.
        UM.OpenConfirmWindow("ConfirmParty", this, "ConfirmParty", "CancelParty");
    }
    int CountEntry()
    {
        int count = 0;
        for (int i = 0; i < entrySlots.Count; i++)
            if (entrySlots[i].heroSlot != null) count++;
        return count;
    }

    public void SetEntryWindowSize(bool expand = false)
    {
        int max = 0;
        int count = CountEntry();
        // In town the target is capped at five, so seven owned heroes give 5 and three give 3;
        // elsewhere it is the current party size.
        if (GM.gameFlow == GameFlow.Town)   max = GM.ownHeroList.Count >= 5 ? 5 : GM.ownHeroList.Count;
        else                                max = GM.entryHero.Count;

        // The count is tinted with an NGUI color tag until it reaches max, then shown plain.
        if (count == max) label_maxEntry.text = "([FFFFFF]" + count.ToString() + "/" + max.ToString() + ")";
        else              label_maxEntry.text = "([FFC800]" + count.ToString() + "[FFFFFF]/" + max.ToString() + ")";

        // A full party with no expand request hides the empty entry slots and shrinks the box to
        // 20 plus 130 per slot, so four slots give 540. Otherwise every entry slot shows in an
        // 800-high box.
        if (count == max && !expand)
        {
            foreach (var slot in entrySlots)
                if (slot.heroSlot == null)
                    slot.gameObject.SetActive(false);
            box.height = 20 + max * 130;
            entryGrid.Reposition();
        }
        else
        {
            foreach (var slot in entrySlots) slot.gameObject.SetActive(true);
            box.height = 800;
            entryGrid.Reposition();
        }
    }
    
    public void ConfirmParty()
    {
        // The party is rebuilt in entry-slot order and stops at five heroes; slots 0 to 2 make a
        // hero frontline and the rest backline.
        GM.entryHero.Clear();
        for (int i=0; i<entrySlots.Count; i++)
        {
            if (GM.entryHero.Count >= 5) break;
            if (entrySlots[i].heroSlot != null)
            {
                GM.entryHero.Add(entrySlots[i].heroSlot.hero);

                if (i < 3) entrySlots[i].heroSlot.hero.stats.cha_Position = CHA_POSITION.FRONTLINE;
                else       entrySlots[i].heroSlot.hero.stats.cha_Position = CHA_POSITION.BACKLINE;
            }
        }

        UM.OpenMainMenu(UM.mainMenus[0], false);
        UM.party.InitializeHeroIndicaters();
    }

    public void CancelParty()
    {
        Initialize();
    }

    public override void RemoveInsertedHeroInSlotList(List<SelectHeroSlot> list)
    {
        base.RemoveInsertedHeroInSlotList(list);
        // Slots already placed in entry slots are dropped from the list, so a sort neither hides
        // nor moves them.
        foreach (var slot in entrySlots)
        {
            if (slot.heroSlot != null && list.Contains(slot.heroSlot))
                list.Remove(slot.heroSlot);
        }
    }

    public override void SetSortedHerotoSlot(List<HeroControl> list, List<SelectHeroSlot> slotList)
    {
        // Their heroes are dropped as well, which keeps hero i matched to the i-th free slot.
        foreach (var slot in entrySlots)
        {
            if(slot.heroSlot != null)
                list.Remove(slot.heroSlot.hero);
        }

        for (int i = 0; i < list.Count; i++)
        {
            slotList[i].transform.parent = table.transform;
            slotList[i].Initialize(list[i]);
            slotList[i].gameObject.SetActive(true);
        }
    }

    public void NGUI_ButtonCancel()
    {
        // With nothing selected, cancel returns to the main menu; otherwise it only leaves
        // selection mode, passing the selected slot as the focus target.
        if(selectedSlot == null)
            UM.OpenMainMenu(UM.mainMenus[0], false);
        else
        {
            SetEntryWindowSize();
            SwitchSelectionMode(false, selectedSlot);
        }
    }

    public void NGUI_CancelSelectHero()
    {
        EntrySlot cancelSlot = null;
        // A selected hero already sitting in an entry slot is taken out, while a selected roster
        // hero just cancels the selection. With nothing selected, the entry slot under the pointer
        // is emptied.
        if (selectedSlot != null)
        {
            if (selectedSlot.entrySlot != null) cancelSlot = selectedSlot.entrySlot;
            else                                Cancel();
        }
        else
        {
            if (UICamera.hoveredObject != null)
                cancelSlot = UICamera.hoveredObject.GetComponentInParent<EntrySlot>();
        }

        if (cancelSlot != null)
        {
            SoundManager.Instance.PlaySound("ItemPickUp");
            cancelSlot.MakeEmpty();

            SwitchSelectionMode(false, null);

            // Focus then moves to the first remaining entry hero, if there is one.
            EntrySlot firstEntry = entrySlots.Find(x => x.heroSlot != null);
            if (firstEntry != null)
                UM.SetNavigation(firstEntry.heroSlot.gameObject);
        }
    }
}
