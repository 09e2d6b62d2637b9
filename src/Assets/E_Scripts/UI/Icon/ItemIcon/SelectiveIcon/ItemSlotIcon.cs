/*
 * Shows one owned item in an inventory slot, with its stack count, new and locked markers and a
 * forbid mark, and handles hover and click on it. Hover fills the shared item info panel and
 * clears the item's new flag. While the inventory is in selection mode (JudgeOptional), Update
 * works out every frame whether the item may be used or equipped, and OnClick acts only when that
 * forbid mark is off. A click in that mode uses a consumable in battle or in the dungeon, or
 * equips the item into the linked slot. Outside that mode, a shift-click sells the item and a
 * plain click opens the select window for this slot.
 */
using UnityEngine;
public class ItemSlotIcon : ItemIcon
{
    public MainMenu inventory;
    public ItemSlot slot; 
    public UISprite forbid;
    public UILabel newText;
    public UISprite lockedIcon;

    public override void OnHover(bool isOver)
    {
        // The highlight follows the cursor only for a filled slot, but the info panel below is
        // still updated; for an empty slot SetItemInfo gets null data and fades the panel out.
        if (slot.item.data != null)
            slot.selectLight.enabled = isOver;

        if (isOver)
        {
            itemInfo.SetItemInfo(slot.item.data, slot.item.quantity, this);
            // A comparison with the item in the linked slot appears only when choosing a
            // replacement from a non-equip slot, and never on the consumable tab.
            if (slot.CheckIsEquipSlot() == false && inventory.JudgeOptional() && UM.selectFunction.linkedSlot != null && UM.selectFunction.linkedSlot.item.data != null && UM.inventory.openedTab != ITEMTYPE.CONSUMABLE)
            {
                inventory.ShowChangingItem(UM.selectFunction.linkedSlot.item.data);
            }
            // The marker is cleared both on screen and on the item itself, so a later SetItem does
            // not show it again.
            this.newText.enabled = false;
            slot.item.isNew = false;
        }
        else
        {
            // Only equip slots fade the panel on exit; for other slots the panel keeps showing
            // until ItemInformation.Update sees that its linked icon is gone or inactive.
            if (slot.CheckIsEquipSlot())
            {
                itemInfo.tween.PlayReverse();
            }
        }
    }

    public override void SetItem(ItemData itemData, int amount = 0)
    {
        base.SetItem(itemData, amount);

        if (slot.item.data != null)
        {
            // These markers are refreshed only for a filled slot, and lockedIcon is optional, so
            // an icon without one is skipped.
            this.newText.enabled = slot.item.isNew;
            if(this.lockedIcon != null)
                this.lockedIcon.enabled = slot.item.isLocked;
        }
    }

    public override void Update()
    {
        base.Update();

        if (slot.item.data != null)
        {
            // Counts show only for stackable items: a potion stack of 5 with a max stack of 10
            // shows "5", while a sword with a max stack of 1 shows nothing.
            if (slot.item.data.itemMaxStack > 1)
            {
                this.quantityLabel.text = slot.item.quantity.ToString();
            }
            else
            {
                this.quantityLabel.text = string.Empty;
            }

            // Forbid is cleared every frame and then set again below, so it follows changes to the
            // selected hero and the game flow; it can be set only in selection mode while the hero
            // picker is hidden.
            this.forbid.enabled = false;

            if (inventory != null && inventory.JudgeOptional() && UM.selectFunction.selectHero.gameObject.activeSelf == false)
            {
                if (data.itemType == ITEMTYPE.CONSUMABLE)
                {
                    // A consumable with no skill is always forbidden; outside battle, only one
                    // whose skill is a dungeon skill is allowed.
                    if (data.itemSkill == null || (GameManager.Instance.gameFlow != GameFlow.Battle && data.itemSkill.isDungeonSkill == false))
                    {
                        this.forbid.enabled = true;
                    }
                }
                else
                {
                    if (UM.selectedHero.stats.JudgeUsable(slot.item.data) == false)
                    {
                        this.forbid.enabled = true;
                    }

                    // An accessory is also forbidden when the hero already wears another accessory
                    // of the same accessoryType; the item in the linked slot is skipped because it
                    // is the one being replaced.
                    if (data.itemType == ITEMTYPE.ACCESSORY)
                    {
                        for (int i = 0; i < UM.selectedHero.stats.equippedItem.Length; i++)
                        {
                            if (UM.selectedHero.stats.equippedItem[i].data != null && UM.selectedHero.stats.equippedItem[i] != UM.selectFunction.linkedSlot.item && UM.selectedHero.stats.equippedItem[i].data.itemType == ITEMTYPE.ACCESSORY)
                            {
                                if (UM.selectedHero.stats.equippedItem[i].data.accessoryType == this.data.accessoryType)
                                {
                                    this.forbid.enabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public override void OnClick()
    {
        if (inventory != null && inventory.JudgeOptional())
        {
            // This forbid flag comes from Update, so the click obeys the same usability rules that
            // are drawn on the icon.
            if (this.forbid.enabled == false)
            {
                if (UM.inventory.openedTab == ITEMTYPE.CONSUMABLE)
                {
                    if(GameManager.Instance.gameFlow == GameFlow.Battle)
                    {
                        BattleManager.Instance.UseInventoryItem(slot.item);
                    }
                    else
                    {
                        GameManager.Instance.UseItemInDungeon(slot.item);
                    }
                }
                else
                {
                    // Equip path: whatever sits in the linked slot is first unequipped from its
                    // wearer, then this item goes into that slot index and the menu returns to the
                    // first main menu.
                    if (UM.selectFunction.linkedSlot.item.data != null)
                    {
                        UM.selectFunction.linkedSlot.item.Unequip(UM.selectFunction.linkedSlot.item.equipedCha);
                    }

                    slot.item.Equip(UM.selectedHero.stats, UM.selectFunction.linkedSlot.slotIndex);
                    SoundManager.Instance.PlaySound("ItemPutDown");
                    UM.OpenMainMenu(UM.mainMenus[0], false);
                }
            }
            else
            {
                // Only accessories explain the refusal; any other forbidden item ignores the click
                // silently.
                if (data.itemType == ITEMTYPE.ACCESSORY)
                {
                    UM.ShowErrorMessage("CantEquipSameTypeAccessory");
                }
            }
        }
        else
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                // Equipped items can't be quick-sold this way.
                if (slot.CheckIsEquipSlot() == false)
                {
                    SellItem();
                }
            }
            else
            {
                UM.OpenWindow(UM.selectFunction.gameObject, true);
                UM.selectFunction.Initialize(slot);
            }
        }
    }

    public void SellItem()
    {
        // Zero-cost, locked and quest items are never sold, and the whole stack is sold at once.
        if (slot.item.data.itemCost != 0 && slot.item.isLocked == false)
        {
            if (slot.item.data.itemType != ITEMTYPE.QUEST)
            {
                UM.itemSell.quantity = slot.item.quantity;
                // The gold popup appears only in town, and the sell call is told the same town
                // flag.
                if (GameManager.Instance.gameFlow == GameFlow.Town)
                {
                    UM.PopupNumber("+" + UM.itemSell.SetItemSellQuantityCostLabel(slot.item.quantity, UM.itemSell.quantity, slot.item.data.itemCost) + " " + Localization.Get("Gold"), this.transform, TEXTCOLOR.YELLOW);
                }

                ItemManager.Instance.SellItem(slot.item, GameManager.Instance.gameFlow == GameFlow.Town);
            }
        }
    }
}
