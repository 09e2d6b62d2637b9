/// <summary>
/// Shows one entry of ItemManager's lost-item list and lets the player reclaim it one unit per
/// GetItem call. Update hides the count once the entry is gone or empty. Each successful MakeItem
/// plays a tween and a sound and takes one from the quantity. At zero, the icon and background turn
/// gray, the rarity border clears and the entry leaves the list. If MakeItem fails, a full-slots
/// message shows and nothing changes.
/// </summary>
public class LostItemIcon : ItemIcon
{
    public OwnItem lostItem;

    public override void Update()
    {
        if(this.lostItem != null && this.lostItem.quantity > 0)
        {
            this.quantityLabel.enabled = true;
            this.quantityLabel.text = this.lostItem.quantity.ToString();
        }
        else
        {
            this.quantityLabel.enabled = false;
        }
    }

    public override void SetItem(ItemData itemData, int amount = 0)
    {
        base.SetItem(itemData, amount);

        this.icon.GrayScale(false);
        this.BG.GrayScale(false);
    }

    public void GetItem()
    {
        if(lostItem != null)
        {
            if(ItemManager.Instance.MakeItem(this.data, false))
            {
                this.RunTween();
                SoundManager.Instance.PlaySound("ItemPutDown");
                lostItem.quantity -= 1;

                if(lostItem.quantity == 0)
                {
                    icon.GrayScale(true);
                    BG.GrayScale(true);
                    this.rarityBorder.color = UnityEngine.Color.clear;
                    ItemManager.Instance.lostItem.Remove(lostItem);
                    lostItem = null;
                }
            }
            else
            {
                SoundManager.Instance.PlaySound("ItemPickUp");
                UM.ShowSlotisFulled(data);
                return;
            }
        }
    }
}
