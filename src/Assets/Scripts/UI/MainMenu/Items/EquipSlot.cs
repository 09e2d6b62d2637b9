/*
 * A hero equipment slot whose type comes from the selected hero's slot layout. When empty, it
 * lists the equipment kinds the hero may use for weapon, offhand and clothes slots; when filled,
 * it shows the item name in the color from ReturnItemColor. Hover and click go to the item icon
 * when the slot is filled; when it is empty they light the slot and open the selectFunction
 * window.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class EquipSlot : ItemSlot
{
	public UILabel label_itemType;
	public UILabel label_itemName;
	public UISprite slotIcon;
	Vector4 slotColor = new Vector4(0f,0f,0f,0.25f);

    public void ChangeEquipType(ITEMTYPE itemType)
    {
        // A NONE type hides the slot, but its type, icon and label are still updated.
        if (itemType == ITEMTYPE.NONE)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
        slotType = itemType;

		slotIcon.enabled = true;
        slotIcon.spriteName = "Tab_" + itemType.ToString();

		label_itemType.text = Localization.Get(itemType.ToString());
    }

	public override bool CheckIsEquipSlot()
	{
		return true;
	}

    public override void SetItem(OwnItem ownItem)
    {
		base.SetItem(ownItem);

		label_itemName.text = Localization.Get(ownItem.data.itemName);
		label_itemName.color = ownItem.data.ReturnItemColor(false);
    }

	public override void Reset()
	{
		base.Reset();

		label_itemName.color = Color.white;

		slotIcon.color = slotColor;

		if (UIManager.Instance.selectedHero != null)
		{
			// The slot type is read again from the hero here, so the switch below uses the current
			// layout.
			ChangeEquipType(UIManager.Instance.selectedHero.data.eq_slotTypes[slotIndex]);
		}

		label_itemName.text = string.Empty;
		
		// Example: eq_weapon holding two kinds builds "[FFFFFF]A, [FFFFFF]B, ", and the step below
		// cuts the final ", ". Any other slot type leaves the label empty.
		if (UIManager.Instance.selectedHero != null)
		switch(slotType)
		{
			case ITEMTYPE.WEAPON:
				for (int i = 0; i < UIManager.Instance.selectedHero.stats.statsDB.eq_weapon.Count; i++)
				{
					label_itemName.text += "[FFFFFF]" + Localization.Get(UIManager.Instance.selectedHero.stats.statsDB.eq_weapon[i].ToString()) + ", ";
				}
				break;
			case ITEMTYPE.OFFHAND:
				for (int i = 0; i < UIManager.Instance.selectedHero.stats.statsDB.eq_offhand.Count; i++)
				{
					label_itemName.text += "[FFFFFF]" + Localization.Get(UIManager.Instance.selectedHero.stats.statsDB.eq_offhand[i].ToString()) + ", ";
				}
				break;
			case ITEMTYPE.CLOTHES:
				for (int i = 0; i < UIManager.Instance.selectedHero.stats.statsDB.eq_clothes.Count; i++)
				{
					label_itemName.text += "[FFFFFF]" + Localization.Get(UIManager.Instance.selectedHero.stats.statsDB.eq_clothes[i].ToString()) + ", ";
				}
				break;
		}

		if(label_itemName.text.Length > 2)
		{
            label_itemName.text = label_itemName.text.Remove(label_itemName.text.Length - 2);
        }
	}

	public override void OnHover(bool isOver)
	{
		if(item.data == null)
		{
			if(isOver)
			{
				slotIcon.color = Color.white;
			}
			else
			{
				slotIcon.color = slotColor;
			}
		}
		else
		{
			icon.OnHover(isOver);
		}
	}

	void OnClick()
	{
		if(item.data == null)
		{
			UIManager.Instance.OpenWindow(UIManager.Instance.selectFunction.gameObject, true);
			UIManager.Instance.selectFunction.Initialize(this);
		}
		else
		{
			icon.OnClick();
		}
	}
}
