/*
 * Lets the player pick a hero to equip the item in the given inventory slot. Hovering previews
 * that item against what the hero wears in the matching equipment slot. Clicking swaps the two and
 * returns the old piece to the same inventory slot.
 */
using UnityEngine;

public class SelectHeroSlot_Inventory : SelectHeroSlot
{
	public SelectHero_Inventory selectHero;
	public ItemSlot itemSlot;
	public MainMenu_Inventory inventory;
	private int changingIndex;

	public override void Initialize(HeroControl heroCon, ItemSlot slot = null)
	{
		base.Initialize(heroCon, slot);
		itemSlot = slot;

		SetEnable(heroCon.stats.JudgeUsable(itemSlot.item.data));
	}

	public override void OnHover(bool isOver)
	{
		if (isOver)
		{
			selectedBG.enabled = true;
			changingIndex = stats.FindProperEquipSlot(itemSlot.item.data);

			if (stats.equippedItem[changingIndex].data != null)
			{
				if (!inventory.changingItem.activeSelf)
				{
					inventory.ShowChangingItem(stats.equippedItem[changingIndex].data);
				}
			}

			UIManager.Instance.mainMenus[1].itemInfo.SetItemInfo(itemSlot.item.data, 0, itemSlot.icon, stats.equippedItem[changingIndex].data);
		}
		else
		{
			selectedBG.enabled = false;
			inventory.changingItem.SetActive(false);
		}
	}

	public override void OnClick()
	{
		changingIndex = stats.FindProperEquipSlot(itemSlot.item.data);

		// The item is kept in a local because the slot is reset and may be refilled with the old
		// equipment before the new item is equipped.
		OwnItem ownItem = itemSlot.item;
		itemSlot.Reset();

		if (stats.equippedItem[changingIndex].data != null)
		{
			itemSlot.SetItem(stats.equippedItem[changingIndex]);
			stats.equippedItem[changingIndex].Unequip(stats);
		}

		ownItem.Equip(stats, changingIndex);

		SoundManager.Instance.PlaySound("ItemPutDown");

		inventory.itemInfo.tween.PlayReverse();
		selectHero.gameObject.SetActive(false);

		// Refreshes the open inventory tab so that the swap shows.
		if (UIManager.Instance.inventory.window.activeSelf)
		{
			UIManager.Instance.ActivateInventoryTab(UIManager.Instance.inventory.openedTab);
		}

		ItemManager.Instance.SetNavigationAvailableItemSlot(itemSlot);
	}
}
