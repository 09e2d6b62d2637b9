/*
 * Base hero-picker panel that shows living heroes in reusable slot objects under an NGUI table.
 * SortSelectHeroGrid copies the hero and slot lists and lets subclasses pull out slots that must
 * stay put through RemoveInsertedHeroInSlotList. It then parks the remaining slots inactive and
 * refills them through SetSortedHerotoSlot. The sort type lives on partyMenu, and the sort button
 * applies it before advancing it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectHero : MonoBehaviour
{
    public UISprite BG;
    public UITable table;
    public List<SelectHeroSlot> slots;

    protected UIManager UM;
    protected GameManager GM;
    public UILabel label_sort;
    public MainMenu_Party partyMenu;

    /// <summary>
    /// Unity runs Awake before OnEnable on the same component, so subclass OnEnable code can rely
    /// on UM and GM being set.
    /// </summary>
    private void Awake()
    {
        UM = UIManager.Instance;
        GM = GameManager.Instance;
    }

    public virtual void Initialize(ItemSlot itemSlot = null) { }
    public virtual void OnDisable() { }
    public virtual void OnClick() { }
    public virtual void OnEnable()
    {
        // The label names the sort the button will apply next, not the order currently shown.
        if (label_sort != null)
            label_sort.text = Localization.Get("SortBy" + partyMenu.sortType.ToString());
    }

    public virtual void SortSelectHeroGrid(GRIDSORT sortType)
    {
        List<HeroControl> list = null;
        if (GM.gameFlow == GameFlow.Town) list = new List<HeroControl>(GM.ownHeroList);
        else                              list = new List<HeroControl>(GM.entryHero);

        // Walking backward keeps earlier removals from shifting entries not yet checked.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].stats.cha_State == CHA_STATE.DEAD)
                list.Remove(list[i]);
        }

        switch (sortType)
        {
            case GRIDSORT.JOB:      list.Sort((o1, o2) => o1.stats.job.CompareTo(o2.stats.job));                                break;
            // LEVEL orders by raw exp and MENTAL by condition percent, both highest first; JOB
            // sorts ascending.
            case GRIDSORT.LEVEL:    list.Sort((o1, o2) => o2.stats.exp.CompareTo(o1.stats.exp));                                break;
            case GRIDSORT.MENTAL:   list.Sort((o1, o2) => o2.stats.condition.percent.CompareTo(o1.stats.condition.percent));    break;
            default: break;
        }

        List<SelectHeroSlot> slotList = new List<SelectHeroSlot>(slots);
        RemoveInsertedHeroInSlotList(slotList);
        foreach (SelectHeroSlot slot in slotList)
        {
            slot.gameObject.SetActive(false);
            // Parked slots leave the table, so Reposition lays out only the refilled ones.
            slot.transform.parent = transform;
        }

        SetSortedHerotoSlot(list, slotList);

        table.Reposition();

        UIKeyNavigation navigation = table.GetComponentInChildren<UIKeyNavigation>();
        if (navigation != null)
            UM.SetNavigation(navigation.gameObject);
    }

    public virtual void RemoveInsertedHeroInSlotList(List<SelectHeroSlot> list) { }

    public virtual void SetSortedHerotoSlot(List<HeroControl> list, List<SelectHeroSlot> slotList)
    {
        // slotList needs at least as many slots as there are heroes, because slot i receives hero
        // i.
        for(int i =0;i < list.Count; i++)
        {
            slotList[i].transform.parent = table.transform;
            slotList[i].Initialize(list[i]);
            slotList[i].gameObject.SetActive(true);
        }
    }

    public void NGUI_SortSelectHeroGrid()
    {
        SortSelectHeroGrid(partyMenu.sortType);
        // MENTAL wraps back to JOB, and any other type steps to the next enum value, which the
        // label then names.
        if (partyMenu.sortType == GRIDSORT.MENTAL)      partyMenu.sortType = GRIDSORT.JOB;
        else                                            partyMenu.sortType += 1;
        label_sort.text = Localization.Get("SortBy" + partyMenu.sortType.ToString());
    }
}
