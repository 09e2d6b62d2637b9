/*
 * Inventory panel with a normal mode and a selection mode, used when an item or hero is being
 * chosen for another slot. Initialize sets the mode and chooses which prompts, cancel button and
 * default objects are shown. OnEnable replays the info tween, reopens the tab stored in
 * UM.inventory.openedTab and, in selection mode, shows the item being replaced. OnDisable always
 * drops back to normal mode, so Initialize must be called again for each selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenu_Inventory : MainMenu
{
    public bool isSelectionMode = false;

    public UILabel label_selectItem;
    public UILabel label_selectHero;
    public List<GameObject> defaults;
    public SelectHero selectHero;
    public GameObject changingItem;
    public ItemInfoIcon changingIcon;
    public UILabel changingLabel;

    public GameObject selectItemCancelButton;
    public GameObject sellItemGuide;

    /// <summary>
    /// This override does not call base.OnEnable, so no sub-menu button is clicked here; the tab is
    /// restored from UM.inventory.openedTab instead.
    /// </summary>
    public override void OnEnable()
    {
        itemInfo.tween.ResetToBeginning();
        itemInfo.tween.PlayForward();

        UM.ActivateInventoryTab(UM.inventory.openedTab);
        selectHero.gameObject.SetActive(false);

        // Because && short-circuits, the linked slot's item is read only in selection mode and
        // outside the hero list tab; an empty linked slot hides the changing-item preview instead.
        if (isSelectionMode && UM.inventory.openedTab != ITEMTYPE.HEROLIST && UM.selectFunction.linkedSlot.item.data != null)
        {
            ShowChangingItem(UM.selectFunction.linkedSlot.item.data);
        }
        else
        {
            changingItem.SetActive(false);
        }
    }
    public override void Initialize(bool optional = false)
    {
        // Every label and button is reset first, and then only the ones for the current mode are
        // turned back on, so state from an earlier call never carries over.
        isSelectionMode = optional;
        label_selectItem.enabled = false;
        label_selectHero.enabled = false;
        selectItemCancelButton.SetActive(false);
        sellItemGuide.SetActive(true);

        if (isSelectionMode)
        {
            //아이템 교체 창이었다면, selectHero랑 Cancel을 둘 다 처리
            if (selectHero.isActiveAndEnabled)
            {
                // When the hero picker is showing, only the select-hero prompt appears; item
                // selection instead shows its own prompt and cancel button and hides the sell
                // guide.
                label_selectHero.enabled = true;
            }
            else
            {
                label_selectItem.enabled = true;
                selectItemCancelButton.SetActive(true);
                sellItemGuide.SetActive(false);
            }
        }
        else
        {
            changingItem.SetActive(false);
        }

        // Default objects are visible only outside selection mode.
        foreach (GameObject obj in defaults)
        {
            obj.SetActive(!isSelectionMode);
        }
    }
    public override bool JudgeOptional()
    {
        return isSelectionMode;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        isSelectionMode = false;
    }
    public override void ShowChangingItem(ItemData item)
    {
        changingIcon.SetItem(item);
        changingLabel.text = Localization.Get(item.itemName);
        changingLabel.color = item.ReturnItemColor();
        changingItem.SetActive(true);
    }
    public override void MoveSubMenuButton(bool isLeft)
    {
        int currentIndex = 0;

        for (int i = 0; i < subMenuButtons.Count; i++)
        {
            // The current position comes from matching the open inventory tab to each button's
            // itemType, not from which sub-menu is active. If nothing matches, the index stays 0;
            // wrap-around then works as in the base class.
            if( UIManager.Instance.inventory.openedTab == subMenuButtons[i].GetComponent<MainMenuSubButton_Inventory>().itemType)
            {
                currentIndex = i;
                break;
            }
        }

        if(isLeft)
        {
            currentIndex--;
            if (currentIndex < 0)
            {
                currentIndex = subMenuButtons.Count - 1;
            }
            subMenuButtons[currentIndex].OnClick();
        }
        else
        {
            currentIndex++;
            if (currentIndex >= subMenuButtons.Count)
            {
                currentIndex = 0;
            }
            subMenuButtons[currentIndex].OnClick();
        }
    }

    public void NGUI_SellItem()
    {
        if (!JudgeOptional())
        {
            // UICamera.hoveredObject is the NGUI object currently under the pointer or controller
            // focus. Selling happens only outside selection mode and only when that object carries
            // an ItemSlotIcon.
            ItemSlotIcon linkedSlot = UICamera.hoveredObject.GetComponent<ItemSlotIcon>();
            if (linkedSlot != null)
            {
                linkedSlot.SellItem();
            }
        }
    }
    public void NGUI_CancelSelectItem()
    {
        // From the hero list tab, cancelling closes the whole main menu; from any other tab it
        // reopens the first main menu.
        if (UM.inventory.openedTab == ITEMTYPE.HEROLIST)
        {
            UM.CloseMainMenu();
        }
        else
        {
            UM.OpenMainMenu(UM.mainMenus[0], false);
        }
    }
}
