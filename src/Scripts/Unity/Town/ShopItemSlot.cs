/*
 * Shop row that shows either a stocked ShopItem or an OwnItem; the mode is given by which of
 * shopItem and throwItem is non-null, and each Initialize overload clears the other. Update checks
 * every frame whether the row is affordable, showing a red cost and a cover when it is not, along
 * with how many copies the player owns. CallBuyItem sends a purchase to the matching
 * ItemManager.BuyItem overload. For OwnItem rows it also renews the town's thrown-item slots.
 */
using UnityEngine;

public class ShopItemSlot : MonoBehaviour {
    public ShopItem shopItem;
    public UILabel itemName;
    public ItemIcon itemIcon;
    public UILabel itemCost;
    public UILabel have;
    public UISprite cover;
    public OwnItem throwItem;
    public void Initialize(ShopItem item)
    {
        shopItem = item;

        throwItem = null;

        itemIcon.icon.spriteName = shopItem.item.itemIconName;
        itemIcon.icon.GrayScale(false);

        itemName.text = Localization.Get(shopItem.item.itemName);
        itemCost.text = shopItem.item.itemCost.ToString();
        // maxStock 0 marks unlimited stock: no count is shown, and the sold-out greying below
        // never applies.
        if(item.maxStock != 0)
        {
            itemIcon.quantityLabel.text = item.stock.ToString();
        }
        else
        {
            itemIcon.quantityLabel.text = string.Empty;
        }       

        itemIcon.BG.GrayScale(false);

        itemIcon.data = item.item;

        itemName.color = shopItem.item.ReturnItemColor(false);
        itemIcon.SetIconColor();

        // A limited item whose stock has reached 0 is greyed out as sold out.
        if(shopItem.stock == 0 && item.maxStock != 0)
        {
            itemIcon.icon.GrayScale();
            itemIcon.BG.GrayScale();
        }

        gameObject.SetActive(true);
    }

    public void Initialize(OwnItem item)
    {
        shopItem = null;

        throwItem = item;

        itemIcon.icon.spriteName = item.data.itemIconName;
        itemIcon.icon.GrayScale(false);

        itemName.text = Localization.Get(item.data.itemName);
        itemCost.text = item.data.itemCost.ToString();

        itemIcon.quantityLabel.text = item.quantity.ToString();


        itemIcon.BG.GrayScale(false);

        itemIcon.data = item.data;

        itemName.color = item.data.ReturnItemColor(false);
        itemIcon.SetIconColor();

        gameObject.SetActive(true);
    }

    void Update()
    {
        // Because this runs every frame, the cost colour and cover follow gold changes without a
        // refresh call. The quantity label is set to white only in the buyable branch and is left
        // as it is otherwise.
        if (CheckBuyable())
        {
            itemCost.color = Color.white;
            cover.enabled = false;
            itemIcon.quantityLabel.color = Color.white;
        }
        else
        {
            itemCost.color = Color.red;
            cover.enabled = true;
        }

        int ownedCount = 0;

        if (shopItem != null)
        {
            ownedCount = ItemManager.Instance.CheckInventoryItem(shopItem.item);
        }
        else
        {
            if(throwItem != null)
            {
                ownedCount = ItemManager.Instance.CheckInventoryItem(throwItem.data);
            }
        }
        

        if (ownedCount > 0)
        {
            have.gameObject.SetActive(true);
            have.text = ownedCount.ToString();
        }
        else
        {
            have.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The price must fit ownGold; for example, a cost of 100 with 80 gold gives false. A limited
    /// item (maxStock above 0) also needs stock above 0, while an unlimited one needs only gold.
    /// The shopItem branch returns before throwItem is checked, and with neither set the result is
    /// false.
    /// </summary>
    bool CheckBuyable()
    {
        if(shopItem != null && shopItem.item != null)
        {
            if (shopItem.item.itemCost > GameManager.Instance.ownGold)
            {
                return false;
            }

            if (shopItem.maxStock > 0)
            {
                if (shopItem.stock > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        if(throwItem != null && throwItem.data != null)
        {
            if (throwItem.data.itemCost > GameManager.Instance.ownGold)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public void CallBuyItem()
    {
        if (CheckBuyable())
        {
            if(shopItem != null)
            {
                ItemManager.Instance.BuyItem(this);
            }
            else if(throwItem != null)
            {
                ItemManager.Instance.BuyItem(throwItem, transform);
                // After buying back an OwnItem, the town's thrown-item rows are rebuilt.
                TownManager.Instance.RenewThrowItemSlots();
            }
        }
    }

    void OnDisable()
    {
        // Resets the icon's button to its normal state at once, so it is not still highlighted the
        // next time the row is shown.
        itemIcon.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
    }
}
