/*
 * Base inventory slot that holds an OwnItem and its icon, with virtual members that derived slots
 * can override. Reset empties the slot by assigning a fresh OwnItem, clearing the rarity edge
 * colour, and hiding the selection light and icon. In this class, CheckIsEquipSlot always returns
 * false.
 */
using UnityEngine;

public class ItemSlot : MonoBehaviour {
    public OwnItem item = new OwnItem();
    public ItemSlotIcon icon;
    public int slotIndex;
    public ITEMTYPE slotType;
    public UISprite rarityEdge;
    public UISprite selectLight;

    public virtual void OnHover(bool isOver)
    {
        
    }

    public virtual bool CheckIsEquipSlot()
    {
        return false;
    }

    public virtual void Reset()
    {
        item = new OwnItem();
        rarityEdge.color = Color.clear;
        selectLight.enabled = false;
        icon.gameObject.SetActive(false);
    }

    /// <summary>
    /// The slot keeps the reference passed in and forwards its data and quantity to the icon.
    /// </summary>
    public virtual void SetItem(OwnItem ownItem)
    {
        item = ownItem;
        icon.SetItem(ownItem.data, ownItem.quantity);
    }

    public virtual void OnDisable()
    {
        selectLight.enabled = false;
    }
}
