/*
 * Quest log menu. On enable it rebuilds the slot list from GM.questDB, then selects the quest in
 * progress, or else the last slot in catalog, and navigates to the first folder. Slots are pooled
 * in catalog: existing ones are reused in order, and new ones are instantiated only when more are
 * needed. Each listed quest goes in folder 0 if it is the playing quest, folder 2 if done,
 * otherwise folder 1. The grids and table are then repositioned.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenu_Quest : MainMenu
{
    private void Start()
    {
        this.scrollView.ResetPosition();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // The list is rebuilt before any slot is selected, so the catalog matches current quest
        // switches.
        RenewQuestList();

        if (GM.playingQuest != null)
        {
            for (int i = 0; i < catalog.Count; i++)
            {
                if (catalog[i].data == GM.playingQuest)
                {
                    catalog[i].SetQuestInfo();
                    UM.SetNavigation(folder[0].gameObject);
                    break;
                }
            }
        }
        else if (catalog.Count > 0)
        {
            catalog[catalog.Count - 1].SetQuestInfo();
            UM.SetNavigation(folder[0].gameObject);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        UM.questInfo.window.SetActive(false);
    }

    public void RenewQuestList()
    {
        // The coroutine has no yield before its end, so StartCoroutine runs it to completion at
        // once and the catalog is filled before OnEnable continues.
        StartCoroutine(IE_RenewQuestList());
    }

    IEnumerator IE_RenewQuestList()
    {
        foreach (QuestSlot slot in catalog)
        {
            slot.gameObject.SetActive(false);
        }

        int slotCount = 0;
        for (int i = 0; i < GM.questDB.Count; i++)
        {
            // Only quests with a switch are listed, and a finished REPEAT quest is skipped.
            Switches questSwitch = GM.ReturnSwitch(GM.questDB[i].name);
            if (questSwitch != null)
            {
                if ((GM.questDB[i].type == QUESTTYPE.REPEAT) && (questSwitch.isDone == true))
                {
                    continue;
                }

                QuestSlot slot = null;
                // e.g. 5 pooled slots and 7 listed quests: slots 0 to 4 are reused and
                // reactivated, and two new ones are instantiated and appended.
                if (slotCount >= catalog.Count)
                {
                    slot = Instantiate(questSlotPrefab, folder[0].grid.transform).GetComponent<QuestSlot>();
                    slot.mainMenu_quest = this;
                    catalog.Add(slot);
                }
                else
                {
                    slot = catalog[slotCount];
                    slot.gameObject.SetActive(true);
                }
                slotCount++;

                UIGrid grid = null;
                if (questSwitch.isDone == true)
                {
                    grid = folder[2].grid;
                    slot.isDone = true;
                }
                else
                {
                    grid = folder[1].grid;
                    slot.isDone = false;
                }
                // The playing quest goes to folder 0 whatever its done state.
                if (GM.playingQuest == GM.questDB[i])
                {
                    grid = folder[0].grid;
                }

                slot.transform.SetParent(grid.transform);
                slot.data = GM.questDB[i];
                slot.icon.spriteName = GM.questDB[i].GetQuestIconName();
                slot.level.text = Localization.Get("Level", true) + " " + GM.questDB[i].level;
                slot.nameLabel.text = GM.questDB[i].ReturnQuestName();
                slot.SetSlotColor();
            }
        }

        foreach (SubMenuFolder subMenu in folder)
        {
            subMenu.grid.Reposition();
        }
        table.repositionNow = true;
        scrollView.ResetPosition();

        yield break;
    }

    public UITable table;
    public GameObject questSlotPrefab;
    public List<QuestSlot> catalog;
    public List<SubMenuFolder> folder;
    public Transform questInfoPosition;
    public UIScrollView scrollView;
}
