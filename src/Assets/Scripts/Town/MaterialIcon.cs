using UnityEngine;

// A material (or the gold) that a craft or an upgrade costs: red while the party owns too few.
public class MaterialIcon : MonoBehaviour
{
    public ItemData data;
    public int amount;
    public UISprite icon;
    public UIKeyNavigation keyNav;

    public void SetIconColor()
    {
        int possess = ItemManager.Instance.goldItem.Contains(data) ? GameManager.Instance.ownGold : ItemManager.Instance.CheckInventoryItem(data);
        icon.color = possess >= amount ? Color.white : Color.red;
    }
}
