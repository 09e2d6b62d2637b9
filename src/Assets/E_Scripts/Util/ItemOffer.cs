/*
 * Runs an offer window where the player moves owned items into a fixed set of offer slots and
 * hands them to a forge. OnEnable builds the inventory side from ItemManager's lists, either
 * consumables and materials or all equipment. It skips equipped, zero-cost and locked items,
 * merges same-data stacks into ShopItem entries sorted by rarity and spawns one icon for each
 * entry. OfferItem and ReturnItem move units between the inventory side and the offer slots.
 * ConfirmOffer takes the offered items out of the owned stacks and passes its list to forge.Forge,
 * and OnDisable destroys the spawned icons and resets the slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemOffer : MonoBehaviour
{
    public UIGrid inventoryGrid;
    public List<ItemOfferIcon> itemIcons;

    public List<ItemOfferIcon> offerIcons;
    public UIGrid offerGrid;
    public UIButton acceptButton;

    public GameObject itemOfferIconPrefab;

    public ITEMTYPE offerItemType;
    public List<ShopItem> itemList;
    public UIScrollView scrollView;

    public IS_Forge forge;
    public UILabel label_instruction;
    public UILabel label_offerItems;

    /// <summary>
    /// Cached in Awake, so they are set before OnEnable first builds the list.
    /// </summary>
    UIManager UM;
    ItemManager IM;

    private void Awake()
    {
        this.UM = UIManager.Instance;
        this.IM = ItemManager.Instance;
    }

    private void OnEnable()
    {
        // The labels use forge.localizingKey; without a forge they keep their previous text.
        if(forge != null)
        {
            label_instruction.text = Localization.Get(forge.localizingKey + "_Instruction");
            label_offerItems.text = Localization.Get(forge.localizingKey + "_OfferItems");
        }

        List<OwnItem> offerableItems = new List<OwnItem>();
        if (offerItemType == ITEMTYPE.CONSUMABLE)
        {
            offerableItems = new List<OwnItem>(IM.consumableItem);
            offerableItems.AddRange(IM.materialItem);
        }
        else
        {
            offerableItems = new List<OwnItem>(IM.weaponItem);
            offerableItems.AddRange(IM.offhandItem);
            offerableItems.AddRange(IM.clothesItem);
            offerableItems.AddRange(IM.accessoryItem);
        }

        // Walks backward, so removing an entry does not skip the one after it.
        for (int i = offerableItems.Count - 1; i >= 0; i--)
        {
            if (offerableItems[i].equipedCha != null || offerableItems[i].data.itemCost == 0 || offerableItems[i].isLocked)
            {
                offerableItems.Remove(offerableItems[i]);
            }
        }

        itemList = new List<ShopItem>();
        // Stacks are merged: two owned stacks of the same item with 3 and 2 give one ShopItem with
        // stock and maxStock of 5, and ReturnItem restores stock to that maxStock.
        for (int i = 0; i < offerableItems.Count; i++)
        {
            var shopItem = itemList.Find(x => x.item == offerableItems[i].data);
            if (shopItem == null)
            {
                shopItem = new ShopItem();
                shopItem.item = offerableItems[i].data;
                shopItem.maxStock += offerableItems[i].quantity;
                shopItem.stock += offerableItems[i].quantity;
                itemList.Add(shopItem);
            }
            else
            {
                shopItem.maxStock += offerableItems[i].quantity;
                shopItem.stock += offerableItems[i].quantity;
            }
        }

        if (itemList.Count > 0)
        {
            this.itemIcons = new List<ItemOfferIcon>();
            // Sorted by rarity, so the first icon, where navigation starts, is the lowest rarity.
            itemList.Sort((o1, o2) => o1.item.itemRarity.CompareTo(o2.item.itemRarity));

            for (int i = 0; i < itemList.Count; i++)
            {
                var itemIcon = Instantiate(this.itemOfferIconPrefab, this.inventoryGrid.transform).GetComponent<ItemOfferIcon>();
                itemIcon.SetItem(itemList[i].item, itemList[i].stock);
                itemIcon.itemOffer = this;
                itemIcon.item = itemList[i];
                this.itemIcons.Add(itemIcon);
            }

            UM.SetNavigation(this.itemIcons[0].gameObject, false, null);
        }

        // Offer slots are emptied each time the window opens.
        foreach (var offerIcon in this.offerIcons)
        {
            offerIcon.Reset();
        }

        inventoryGrid.Reposition();
        offerGrid.Reposition();
        this.scrollView.ResetPosition();
    }

    private void OnDisable()
    {
        // Clearing forge means a later opening without a forge shows no forge labels and
        // ConfirmOffer skips Forge; the spawned icons are destroyed because OnEnable spawns a new
        // set.
        forge = null;
        foreach(ItemOfferIcon icon in itemIcons)
        {
            if (icon != null)
            {
                Destroy(icon.gameObject);
            }
        }

        foreach (var offerIcon in this.offerIcons)
        {
            offerIcon.Reset();
        }
    }

    public void NGUI_ConfirmOffer()
    {
        string localizingKey = string.Empty;
        if(forge != null)
        {
            localizingKey = forge.localizingKey;
        }

        // A slot counts as filled when its GameObject is active in the hierarchy; the confirm
        // window calls ConfirmOffer by name when accepted.
        if (offerIcons.Find(x => x.gameObject.activeInHierarchy) == null)
        {
            UM.ShowErrorMessage(localizingKey + "_NoOfferedItem");
        }
        else
        {
            UM.OpenConfirmWindow(localizingKey + "_ConfirmOffer", this, "ConfirmOffer", null);
        }
    }

    public void ConfirmOffer()
    {
        // Each filled slot becomes a new OwnItem with its data and stock, and this list drives the
        // removal below and is what Forge receives.
        List<OwnItem> newOfferList = new List<OwnItem>();
        for (int i = 0; i < offerIcons.Count; i++)
        {
            if (offerIcons[i].item.item != null)
            {
                OwnItem offeredItem = new OwnItem();
                offeredItem.data = offerIcons[i].item.item;
                offeredItem.quantity = offerIcons[i].item.stock;
                newOfferList.Add(offeredItem);
            }
        }

        for (int i = 0; i < newOfferList.Count; i++)
        {
            List<OwnItem> offerTypeList;
            offerTypeList = IM.ReturnItemList(newOfferList[i].data.itemType);

            // Walks backward because RemoveItem can shrink the list; only stacks that pass
            // OnEnable's filter (unequipped, priced, unlocked) are taken from.
            for (int j = offerTypeList.Count - 1; j >= 0; j--)
            {
                if (offerTypeList[j].data == newOfferList[i].data && offerTypeList[j].equipedCha == null && offerTypeList[j].data.itemCost != 0 && offerTypeList[j].isLocked == false)
                {
                    // Units are moved one at a time. A stack of 3 against an offer of 5 drops to 0
                    // and is removed, and the loop goes on to the next stack with 2 still owed;
                    // once the owed count reaches 0 first, the loop breaks.
                    while (offerTypeList[j].quantity > 0 && newOfferList[i].quantity > 0)
                    {
                        offerTypeList[j].quantity--;
                        newOfferList[i].quantity--;
                    }

                    if (offerTypeList[j].quantity == 0)
                    {
                        IM.RemoveItem(offerTypeList[j]);
                    }
                    else if (newOfferList[i].quantity == 0)
                    {
                        break;
                    }
                }
            }
        }
        if(forge != null)
        {
            forge.Forge(newOfferList);
        }
        UM.CloseWindowByButton(this.gameObject);
    }

    public void NGUI_CloseWindow()
    {
        UM.CloseWindowByButton(this.gameObject);
    }

    /// <summary>
    /// An icon with maxStock 0 is handled as an offer slot, since OfferItem sets no maxStock, while
    /// inventory icons carry OnEnable's totals. If the icon is not found in the list, compareIndex
    /// stays 0.
    /// </summary>
    public void SetNavigationAvailableSlot(ItemOfferIcon icon)
    {
        int compareIndex = 0;

        if (icon.item.maxStock == 0)
        {
            for (int i = 0; i < offerIcons.Count; i++)
            {
                if (icon == offerIcons[i])
                {
                    compareIndex = i;
                    break;
                }
            }

            var availableSlot = offerIcons.Find(x => x.gameObject.activeInHierarchy);

            // An offer slot leads to the previous slot; the fallback is the first active slot, or
            // else the first inventory icon.
            UM.SetNavigation(compareIndex > 0 ? offerIcons[compareIndex - 1].icon.gameObject : null, false, availableSlot != null ? availableSlot.icon.gameObject : this.itemIcons.Count > 0 ? this.itemIcons[0].icon.gameObject : null);
        }
        else
        {
            for (int i = 0; i < this.itemIcons.Count; i++)
            {
                if (icon == this.itemIcons[i])
                {
                    compareIndex = i;
                    break;
                }
            }

            // An inventory icon leads to the next icon, or to none at the end; the fallback is the
            // first inventory icon.
            UM.SetNavigation(this.itemIcons.Count > compareIndex + 1 ? this.itemIcons[compareIndex + 1].icon.gameObject : null, false, this.itemIcons.Count > 0 ? this.itemIcons[0].icon.gameObject : null);
        } 
    }

    /// <summary>
    /// Adds one unit: a slot already holding this item gets +1, otherwise the first empty slot is
    /// filled, and false is returned when every slot is taken. The inventory icon's stock is not
    /// changed here.
    /// </summary>
    public bool OfferItem(ItemData data)
    {
        ItemOfferIcon offerIcon = this.offerIcons.Find(x => x.item.item == data);
        if (offerIcon == null)
        {
            for (int i = 0; i < offerIcons.Count; i++)
            {
                if (this.offerIcons[i].item.item == null)
                {
                    offerIcon = this.offerIcons[i];
                    break;
                }
            }
            if (offerIcon == null)
            {
                return false;
            }

            ShopItem newItem = new ShopItem();
            newItem.item = data;
            newItem.stock = 1;
            offerIcon.SetItem(newItem.item, newItem.stock);
            offerIcon.itemOffer = this;
            offerIcon.item = newItem;
            offerIcon.gameObject.SetActive(true);
            inventoryGrid.Reposition();
            offerGrid.Reposition();
        }
        else
        {
            offerIcon.item.stock += 1;
        }
        // Refreshes the label for both a new slot and an existing one.
        offerIcon.SetItem(offerIcon.item.item, offerIcon.item.stock);
        return true;
    }

    /// <summary>
    /// Returns the whole slot at once: the matching inventory icon goes back to its full maxStock,
    /// loses its gray tint and replays its tween, and then the slot is emptied.
    /// </summary>
    public void ReturnItem(ItemOfferIcon returnIcon)
    {
        ItemOfferIcon icon = this.itemIcons.Find(x => x.item.item == returnIcon.item.item);
        icon.item.stock = icon.item.maxStock;
        icon.SetItem(icon.item.item, icon.item.stock);
        icon.icon.GrayScale(false);
        icon.tween.ResetToBeginning();
        icon.tween.PlayForward();
        returnIcon.Reset();
        offerGrid.Reposition();
    }
}
