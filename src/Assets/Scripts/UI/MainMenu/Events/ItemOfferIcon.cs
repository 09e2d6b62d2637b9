/*
 * Shows one shop stock entry inside an item offer. Clicking either moves one unit into the offer
 * and decrements stock, or hands the icon back through ReturnItem, and holding the press repeats
 * the click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemOfferIcon : ItemIcon
{
	public ItemOffer itemOffer;
	public ShopItem item;
	bool isPressed;
	float pressedTime;

	public override void OnClick()
	{
        if (item.stock == 0)
        {
            return;
        }

		// Entries with a nonzero maxStock are offered one unit at a time; a zero maxStock sends
		// the icon back via ReturnItem instead.
		if (item.maxStock != 0)
		{
			tween.ResetToBeginning();
			tween.PlayForward();

			if (itemOffer.OfferItem(item.item))
			{
				SoundManager.Instance.PlaySound("ItemPutDown");
				item.stock -= 1;
				SetItem(item.item, item.stock);

				if(item.stock == 0)
				{
                    icon.GrayScale(true);
                    itemOffer.SetNavigationAvailableSlot(this);
				}
			}
			else
			{
				UM.ShowErrorMessage("OfferItemsFulled");
				return ;
			}
		}
		else
		{
			itemOffer.ReturnItem(this);
			itemOffer.SetNavigationAvailableSlot(this);
			SoundManager.Instance.PlaySound("ItemPickUp");
		}
	}

	void OnPress(bool isPress)
	{
		if(isPress)
		{
			isPressed = true;
		}
		else
		{
			isPressed = false;
			pressedTime = 0;
		}
	}

	public override void Update()
	{
		if(isPressed)
		{
			pressedTime += Time.deltaTime;

			// Holding repeats the click: the first repeat fires after 0.4 s, and resetting to 0.33
			// makes each further repeat fire after about 0.07 s more.
			if(pressedTime > 0.4f)
			{
				pressedTime = 0.33f;
				OnClick();
			}
		}
		else
		{
			pressedTime = 0f;
		}
	}

	public void Reset()
	{
		item = new ShopItem();
		gameObject.SetActive(false);
	}

    public override void SetItem(ItemData itemData, int amount = 0)
    {
        gameObject.SetActive(true);

        data = itemData;
        // A count of zero is drawn red and any other count white through an NGUI color tag.
        if (amount == 0)
        {
            quantityLabel.text = "[FF0000]";
        }
        else
        {
            quantityLabel.text = "[FFFFFF]";
        }

        quantityLabel.text += amount.ToString();
        icon.spriteName = data.itemIconName;

        SetIconColor();
    }
}
