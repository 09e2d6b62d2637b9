/// <summary>
/// Shows a reward's icon and puts its localized name in the quantity label, adding a "Stock
/// +amount" suffix only when amount is above zero; it does not call base SetItem.
/// </summary>
public class UpgradeRewardIcon : ItemIcon
{
    public override void SetItem(ItemData itemData, int amount = 0)
    {
        this.data = itemData;
        this.icon.spriteName = itemData.itemIconName;
        this.SetIconColor();

        this.quantityLabel.text = Localization.Get(itemData.itemName);

        if (amount > 0)
        {
            this.quantityLabel.text += " " + Localization.Get("Stock") + " +" + amount.ToString();
        }
    }
}
