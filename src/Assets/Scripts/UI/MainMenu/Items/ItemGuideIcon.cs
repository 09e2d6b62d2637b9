/*
 * An item-guide entry that stays black until its item is in GameManager's found list. Hovering
 * opens its info, marks it seen and hides its new label.
 */
using UnityEngine;

public class ItemGuideIcon : ItemIcon
{
	public ItemGuide itemGuide;
	public UILabel newText;

	public override void OnHover(bool isOver)
	{
		if(isOver)
		{
			// The last argument tells the info window whether the item is still unfound, read from
			// the black tint that SetIconByFound sets.
			UM.OpenItemInfo(data, transform, this, icon.color == Color.black);
			newText.enabled = false;
			itemGuide.openedIcon = this;

			if(GameManager.Instance.foundItems.ContainsKey(data.itemName))
			{
				GameManager.Instance.foundItems[data.itemName] = true;
			}
		}
		else
		{
			UIManager.Instance.itemInfo.gameObject.SetActive(false);
		}

		if (selectLight != null)
		{
			selectLight.enabled = isOver;
		}
	}

	public bool SetIconByFound()
	{
		if (GameManager.Instance.foundItems.ContainsKey(data.itemName))
		{
			icon.color = Color.white;
			newText.enabled = !GameManager.Instance.foundItems[data.itemName];
			return true;
		}
		else
		{
			icon.color = Color.black;
			newText.enabled = false;
			return false;
		}
	}
}
