/*
 * Party panel that lists living heroes in pooled hero slots inside a table. On enable, living
 * entry heroes fill the first slots; in town, the other living owned heroes follow and the sort
 * button is shown. Focus and item info are restored from a linked equipment slot left over from
 * item selection. Sorting cycles through GRIDSORT modes and refills the same slots. On disable,
 * dungeon previews are restored and preview characters are reset and hidden, while Update keeps a
 * sub-button notice icon current every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenu_Party : MainMenu
{
    public UITable table;
    public List<HeroSlot> heroSlots;
    public UIScrollView scrollView;

    public GameObject partyWindow;
    public GameObject editWindow;
    public GameObject successionWindow;

    public GameObject sortButton;
    public GRIDSORT sortType;
    public UILabel label_sort;

    public GameObject heroSlotPrefab;

    public override void OnEnable()
    {
        base.OnEnable();
        partyWindow.SetActive(true);
        editWindow.SetActive(false);
        successionWindow.SetActive(false);

        // For example, 6 owned heroes with 1 dead need 5 slots. This count assumes every living
        // entry hero is also in ownHeroList.
        int neededSlotCount = GM.ownHeroList.Count - GM.ownHeroList.FindAll(x => x.stats.cha_State == CHA_STATE.DEAD).Count;

        // The slot pool only grows; spare slots are hidden below rather than destroyed.
        while (heroSlots.Count < neededSlotCount)
        {
            HeroSlot tempSlot = Instantiate(heroSlotPrefab, table.transform).GetComponent<HeroSlot>();
            tempSlot.party = this;
            heroSlots.Add(tempSlot);
        }

        foreach (HeroSlot slot in heroSlots)
        {
            slot.gameObject.SetActive(false);
        }

        int index = 0;

        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            if (GM.entryHero[i].stats.cha_State != CHA_STATE.DEAD)
            {
                heroSlots[index].Initialize(GM.entryHero[i]);
                heroSlots[index].gameObject.SetActive(true);
                index++;
            }
        }

        // Outside town only the entry heroes are shown, and the sort button is hidden.
        if (GM.gameFlow == GameFlow.Town)
        {
            for (int i = 0; i < GM.ownHeroList.Count; i++)
            {
                if (!GM.entryHero.Contains(GM.ownHeroList[i]) && GM.ownHeroList[i].stats.cha_State != CHA_STATE.DEAD)
                {
                    heroSlots[index].Initialize(GM.ownHeroList[i]);
                    heroSlots[index].gameObject.SetActive(true);
                    index++;
                }
            }
            sortButton.SetActive(true);
        }
        else
        {
            sortButton.SetActive(false);
        }
        table.Reposition();
        scrollView.ResetPosition();
        
        SetHeroInfoSelectedHero();

        itemInfo.gameObject.SetActive(false);

        // A linked slot that belongs to the equipment slots gets focus and shows its item. It is
        // then cleared, so this restore happens only once.
        if( UM.selectFunction.linkedSlot != null && ItemManager.Instance.equipmentSlot.Contains(UM.selectFunction.linkedSlot))
        {
            UM.SetNavigation(UM.selectFunction.linkedSlot.gameObject);
            if (UM.selectFunction.linkedSlot.icon.data != null)
            {
                itemInfo.SetItemInfo(UM.selectFunction.linkedSlot.icon.data);
            }
        }
        UM.selectFunction.linkedSlot = null;

        // The label shows the sort that the next button press will apply, because
        // NGUI_SortHeroGrid applies sortType before advancing it.
        label_sort.text = Localization.Get("SortBy" + sortType.ToString());

        // If the selected hero can activate a passive, the passive sub-menu is opened after the
        // base class has already clicked the first sub-menu button.
        if (UM.selectedHero.stats.CheckPassiveActivatable())
        {

            subMenuButtons.Find(x => x.name.Contains("Passive")).OnClick();

        }


    }

    public override void OnDisable()
    {
        base.OnDisable();
        if (GM.gameFlow == GameFlow.Dungeon)
        {
            DungeonManager.Instance.SetPreviewCharactersToDungeon(DungeonManager.Instance.playerDirection);
        }

        UM.party.InitializeHeroIndicaters();

        foreach (CharacterStats tempCharacter in UM.previewCharacters)
        {
            // Rebind resets each preview animator before the character is hidden, so it starts
            // from its default state the next time it is shown.
            tempCharacter.ChaAni.animator.Rebind();
            tempCharacter.gameObject.SetActive(false);
        }

        itemInfo.gameObject.SetActive(false);
    }

    public void NGUI_OpenEntryEdit()
    {
        partyWindow.SetActive(false);
        editWindow.SetActive(true);
    }
    public void NGUI_SortHeroGrid()
    {
        SortHeroGrid(sortType);
        // Advancing by 1 follows the GRIDSORT numeric order, and after MENTAL it wraps to JOB.
        if (sortType == GRIDSORT.MENTAL)
        {
            sortType = GRIDSORT.JOB;
        }
        else
        {
            sortType = (GRIDSORT)((int)sortType + 1);
        }

        label_sort.text = Localization.Get("SortBy" + sortType.ToString());
        SetHeroInfoSelectedHero();
    }

    void SetHeroInfoSelectedHero()
    {
        // Slot 0 shows its info when no hero is selected or when the selected hero's slot is
        // missing or hidden.
        if (UM.selectedHero == null)
        {
            heroSlots[0].SetHeroInfo();
        }
        else
        {
            HeroSlot selectedSlot = heroSlots.Find(x => x.hero == UM.selectedHero);
            if (selectedSlot != null && selectedSlot.gameObject.activeInHierarchy)
            {
                selectedSlot.SetHeroInfo();
            }
            else
            {
                heroSlots[0].SetHeroInfo();
            }
        }
    }

    public void SortHeroGrid(GRIDSORT sortType)
    {
        List<HeroControl> sorted = new List<HeroControl>(GM.ownHeroList);
        // All living owned heroes are included, not just the entry. JOB sorts ascending, while
        // LEVEL (by exp) and MENTAL (by condition percent) sort descending; List.Sort is not
        // stable, so tied heroes may change order.
        sorted.RemoveAll(x => x.stats.cha_State == CHA_STATE.DEAD);

        switch (sortType)
        {
            case GRIDSORT.JOB:
                sorted.Sort((o1, o2) => o1.stats.job.CompareTo(o2.stats.job));
                break;
            case GRIDSORT.LEVEL:
                sorted.Sort((o1, o2) => o2.stats.exp.CompareTo(o1.stats.exp));
                break;
            case GRIDSORT.MENTAL:
                sorted.Sort((o1, o2) => o2.stats.condition.percent.CompareTo(o1.stats.condition.percent));
                break;
            default:
                break;
        }
        foreach (HeroSlot slot in heroSlots)
        {
            slot.gameObject.SetActive(false);
        }

        for (int i = 0; i < sorted.Count; i++)
        {
            heroSlots[i].Initialize(sorted[i]);
            heroSlots[i].gameObject.SetActive(true);
        }
        table.Reposition();
    }

    public void NGUI_OpenSuccessionHero()
    {
        partyWindow.SetActive(false);
        successionWindow.SetActive(true);
        SoundManager.Instance.PlaySound("ItemPickUp");

    }

    public void NGUI_SetNavToSelectedHero()
    {
        HeroSlot selectedSlot = heroSlots.Find(x => x.hero == UM.selectedHero);
        if (UM.selectedHero != null && selectedSlot != null)
        {
            UM.SetNavigation(selectedSlot.gameObject);
        }
        else
        {
            UM.SetNavigation(heroSlots[0].gameObject);
        }
    }

    void Update()
    {
        if (UM.selectedHero != null && UM.selectedHero.stats != null)
        {
            // The notice icon on the third sub-menu button follows CheckPassiveActivatable every
            // frame while a hero with stats is selected.
            subMenuButtons[2].noticeIcon.enabled = UM.selectedHero.stats.CheckPassiveActivatable();
        }
    }
}
