/*
 * A single popup serves selling, throwing away and crafting an item, with a quantity stepper.
 * OpenItemSellWindow and OpenCraftWindow choose the visible buttons, title, icon and quantity
 * range, and remember the previously hovered object so OnDisable can restore navigation.
 * SetItemSellQuantityCostLabel works out the gold at half cost and enables the plus and minus
 * buttons according to the bounds. AdjustItemSellQuantity steps the quantity between 1 and
 * maxQuantity. NGUI_CraftItem crafts one item per unit of quantity, spending materials and
 * recording stats.
 */
using UnityEngine;

public class ItemSell : MonoBehaviour {
    public SellItemIcon itemIcon; // 아이콘
    public UILabel nameLabel;
    public UILabel goldLabel;
    public UILabel quantityLabel;
    public UISprite titleIcon;
    public UILabel titleLabel;
    public UIButton sellButton;
    public UIButton throwAwayButton;
    public UIButton craftButton;
    public int quantity;
    public int maxQuantity;
    public OwnItem selectedItem;
    public CraftingItem craftSlot;
    public UIButton plusButton;
    public UIButton minusButton;
    public GameObject quantityWindow;
    public GameObject lastHoveredObj;
    UIManager m_UM;
    protected UIManager UM
    { get { if (m_UM == null && UIManager.Instance != null) { m_UM = UIManager.Instance; } return m_UM; } set => m_UM = value; }

    void OnDisable()
    {
        if (lastHoveredObj != null)
        {
            UIManager.Instance.SetNavigation(lastHoveredObj, false);
        }
    }
    public void OpenItemSellWindow(OwnItem item, bool isSell = false)
    {
        // The hovered object is captured before OpenWindow runs and before hoveredObject is
        // overwritten, so OnDisable can give focus back to it.
        lastHoveredObj = UICamera.hoveredObject;

        UM.OpenWindow(gameObject);
        UICamera.hoveredObject = gameObject;
        gameObject.transform.position = Vector3.zero;

        // Only equipment and material items get the quantity stepper.
        if (item.data.itemType == ITEMTYPE.EQUIP || item.data.itemType == ITEMTYPE.MATERIAL)
        {
            quantityWindow.SetActive(true);
        }
        else
        {
            quantityWindow.SetActive(false);
        }

        craftButton.gameObject.SetActive(false);

        if (isSell)
        {
            titleIcon.spriteName = "Cs_Gold00";
            titleLabel.text = Localization.Get("ItemSell");
            sellButton.gameObject.SetActive(true);
            throwAwayButton.gameObject.SetActive(false);
            goldLabel.enabled = true;
        }
        else
        {
            titleIcon.spriteName = "Cs_Shovel";
            titleLabel.text = Localization.Get("ItemThrowAway");
            sellButton.gameObject.SetActive(false);
            throwAwayButton.gameObject.SetActive(true);
            goldLabel.enabled = false;
        }

        nameLabel.text = Localization.Get(item.data.itemName);

        itemIcon.data = item.data;
        itemIcon.icon.spriteName = item.data.itemIconName;
        itemIcon.SetIconColor();

        // Selling starts at the full owned quantity, which is also the maximum, so the plus button
        // starts disabled.
        quantity = item.quantity;
        maxQuantity = item.quantity;
        selectedItem = item;

        SetItemSellQuantityCostLabel(maxQuantity, quantity, item.data.itemCost);
    }

    public void OpenCraftWindow(ItemData data, int craftMaxQuantity, string menuName, CraftingItem slot)
    {
        lastHoveredObj = UICamera.hoveredObject;
        UM.OpenWindow(gameObject);
        UICamera.hoveredObject = gameObject;
        gameObject.transform.position = new Vector3(5.5f, -3f, 0f);

        quantityWindow.SetActive(true);
        titleIcon.spriteName = "Town_" + menuName;
        titleLabel.text = Localization.Get(menuName);

        sellButton.gameObject.SetActive(false);
        throwAwayButton.gameObject.SetActive(false);
        craftButton.gameObject.SetActive(true);

        goldLabel.enabled = false;

        nameLabel.text = Localization.Get(data.itemName);

        itemIcon.data = data;
        itemIcon.icon.spriteName = data.itemIconName;
        itemIcon.SetIconColor();

        // Crafting starts at 1, and the caller supplies the maximum craftable count.
        quantity = 1;
        maxQuantity = craftMaxQuantity;
        craftSlot = slot;

        SetItemSellQuantityCostLabel(maxQuantity, quantity, data.itemCost);
    }

    public int SetItemSellQuantityCostLabel(int max, int amount, int itemCost)
    {
        // Gold is half the total cost, truncated toward zero; for example, itemCost 15 and amount
        // 3 give 45 * 0.5 = 22.5, which becomes 22.
        int gold = (int)(itemCost * amount * 0.5f);
        quantityLabel.text = amount.ToString();

        // At the maximum the quantity turns gold-coloured and plus is disabled. Minus is disabled
        // whenever amount is 1, so with a maximum of 1 both buttons are off.
        if (max == amount)
        {
            quantityLabel.color = new Color(1, 0.85f, 0);
            plusButton.isEnabled = false;
            if (amount == 1)
            {
                minusButton.isEnabled = false;
            }
            else
            {
                minusButton.isEnabled = true;
            }
        }
        else
        {
            quantityLabel.color = Color.white;
            plusButton.isEnabled = true;
            if (amount == 1)
            {
                minusButton.isEnabled = false;
            }
            else
            {
                minusButton.isEnabled = true;
            }
        }

        goldLabel.text = gold + " " + Localization.Get("Gold");

        return gold;
    }

    /// <summary>
    /// Keeps the quantity between 1 and maxQuantity. The click sound and label refresh still run
    /// when the value is already at a bound.
    /// </summary>
    public void AdjustItemSellQuantity(bool isPlus)
    {
        if (isPlus)
        {
            if (quantity < maxQuantity)
            {
                quantity += 1;
            }
        }
        else
        {
            if(quantity > 1)
            {
                quantity -= 1;
            }
        }

        SoundManager.Instance.PlaySound("ButtonClick");
        // itemIcon.data is set by both open methods, so the cost is read correctly in both sell
        // and craft modes.
        SetItemSellQuantityCostLabel(maxQuantity, quantity, itemIcon.data.itemCost);
    }

    public void NGUI_CraftItem()
    {
        for(int i = 0; i < quantity; i++)
        {
            // Each iteration first tries MakeItem and spends the recipe's materials only if that
            // succeeds.
            if (ItemManager.Instance.MakeItem(craftSlot.data))
            {
                for (int k = 0; k < craftSlot.data.materials.Count; k++)
                {
                    ItemManager.Instance.SpendMatchedItem(craftSlot.data.materials[k].item, craftSlot.data.materials[k].amount);
                }
            }
            else
            {
                // For a material result that passes CheckMaterialSlotisSecureAfterSpend, the
                // materials are spent first and MakeItem is then called again.
                if (craftSlot.data.itemType == ITEMTYPE.MATERIAL && ItemManager.Instance.CheckMaterialSlotisSecureAfterSpend(craftSlot.data))
                {
                    for (int k = 0; k < craftSlot.data.materials.Count; k++)
                    {
                        ItemManager.Instance.SpendMatchedItem(craftSlot.data.materials[k].item, craftSlot.data.materials[k].amount);
                    }
                    ItemManager.Instance.MakeItem(craftSlot.data);
                }
                else
                {
                    // Otherwise the loop stops early and the completion popup is skipped. The
                    // put-down sound plays only if at least one item was already crafted in this
                    // call, and the slot's info is refreshed.
                    UIManager.Instance.ShowSlotisFulled(craftSlot.data);
                    if(i != 0)
                    {
                        SoundManager.Instance.PlaySound("ItemPutDown");
                    }
                    craftSlot.SetItemInfo();
                    return;
                }
            }

            // A recipe with no material whose name contains "Token_" counts as a craft: it adds to
            // SUM_Crafted and unlocks the legendary achievement at LEGENDARY rarity or above. Any
            // other recipe counts as a token exchange.
            if (craftSlot.data.materials.Find(x => x.item.name.Contains("Token_")).item == null)
            {
                RecordManager.Instance.AddStats("SUM_Crafted", 1);
                if (craftSlot.data.itemRarity >= RARITY.LEGENDARY)
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_CraftLegendaryItem);
                }
            }
            else
            {
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_ExchangeToken);
            }
        }        

        // The popup, sound and refresh run once after the whole loop, not once per item.
        UIManager.Instance.PopupNumber(Localization.Get(craftSlot.data.itemName) + " " + Localization.Get("CraftComplete"), craftButton.transform, TEXTCOLOR.WHITE, 4, craftSlot.data.itemIconName);
        SoundManager.Instance.PlaySound("ItemPutDown");
        craftSlot.SetItemInfo();
    }
}
