/*
 * Displays one stack of a gained item and, when clicked, moves it into the player's holdings. Gold
 * is added to the gold total at once, while other items are created one at a time until MakeItem
 * fails. SetItem fills the icon from a GainedItem and takes at most one stack from it, and Update
 * keeps the count label in step with quantity.
 */
using UnityEngine;

public class GainedItemIcon : ItemIcon
{
	public int quantity;

	public override void OnHover(bool isOver)
	{
		if(isOver)
		{
			// An emptied icon opens no info window.
			if(data != null && quantity != 0)
			{
				UIManager.Instance.OpenItemInfo(data, transform, this, false);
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

	public override void Update()
	{
		if (quantity > 0)
		{
			quantityLabel.enabled = true;
			quantityLabel.text = quantity.ToString();
		}
		else
		{
			quantityLabel.enabled = false;
		}
	}

	public override void OnClick()
	{
		GetDropItem();
		UIManager.Instance.itemInfo.gameObject.SetActive(false);
	}

	public void ResetState()
	{
		data = null;
		quantity = 0;
		icon.GrayScale(false);
		GetComponent<Collider>().enabled = true;
		gameObject.SetActive(false);
	}

	public void GetDropItem()
	{
		if(quantity > 0)
		{
			tween.ResetToBeginning();
			tween.PlayForward();

			if(data != null)
			{
				if(data.itemName == "GoldCoin" && quantity > 0)
				{
					icon.GrayScale(true);
					BG.GrayScale(true);
					rarityBorder.color = Color.clear;
					GameManager.Instance.AdjustOwnGold(quantity);
					quantity = 0;
					return;
				}
			}

			// Each pass creates one item; when MakeItem fails the loop stops and the rest stays in
			// quantity for a later click.
			while(quantity > 0)
			{
				if(ItemManager.Instance.MakeItem(data, false))
				{
					SoundManager.Instance.PlaySound("ItemPutDown");
					quantity -= 1;

					if(quantity == 0)
					{
                        icon.GrayScale(true);
						BG.GrayScale(true);
						rarityBorder.color = Color.clear;
					}
				}
				else
				{
					SoundManager.Instance.PlaySound("ItemPickUp");
					UM.ShowSlotisFulled(data);
					break;
				}
			}
		}
	}

	public bool SetItem(GainedItem gainedItem)
	{
		ResetState();

		data = gainedItem.item;
		icon.spriteName = gainedItem.item.itemIconName;
		SetIconColor();
		gameObject.SetActive(true);

		// Example: 25 gained with a max stack of 10 leaves this icon at 10 and the GainedItem at
		// 15, and returns false to say more remains.
		if(gainedItem.quantity <= gainedItem.item.itemMaxStack)
		{
			quantity = gainedItem.quantity;
			gainedItem.quantity = 0;
		}
		else
		{
			quantity = gainedItem.item.itemMaxStack;
			gainedItem.quantity -= gainedItem.item.itemMaxStack;
			return false;
		}

		return true;
	}
}
