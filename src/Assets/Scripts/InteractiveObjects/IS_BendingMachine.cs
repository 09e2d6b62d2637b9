/*
 * Runs a coin-operated dispenser whose offered item and artwork follow the current room's
 * IS_state. CalculateResult blocks input and checks the inventory for needItem, then either goes
 * through UseItem or shows the locked reaction. IE_Execute rolls successChance, plays the open or
 * miss animation and passes a one-item loot list to the loot window. Input stays blocked from
 * CalculateResult until ShowLocked or the end of IE_Execute releases it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_BendingMachine : InteractiveStuff
{
	public List<ItemData> sellingItems;
	public List<SpriteRenderer> itemImages;
	public List<SpriteRenderer> itemBlurImages;

	public override void OnEnable()
	{
		foreach (SpriteRenderer itemImage in itemImages)
			itemImage.enabled = false;
		foreach (SpriteRenderer itemBlurImage in itemBlurImages)
			itemBlurImage.enabled = false;
		// The state enum is cast straight to an index, so itemImages, itemBlurImages and
		// sellingItems must be ordered to match the STATE values.
		itemImages[(int)DM.playerRoom.IS_state].enabled = true;
		itemBlurImages[(int)DM.playerRoom.IS_state].enabled = true;
		base.OnEnable();
	}

	public override void CalculateResult()
	{
		UM.PreventInput(true);
		button.gameObject.SetActive(false);
		if (ItemManager.Instance.CheckInventoryItem(needItem, true) > 0)
		{
			hero = GM.entryHero[0];
			UseItem();
		}
			
		else
			ShowLocked();
	}

	public override IEnumerator IE_Execute()
	{
		// Earlier room loot is discarded so the list holds only this state's item.
		DM.playerRoom.gainedItems.Clear();
		GainedItem gainedItem = new GainedItem();
		gainedItem.quantity = 1;
		gainedItem.item = sellingItems[(int)DM.playerRoom.IS_state];
		DM.playerRoom.gainedItems.Add(gainedItem);
		float rand = Random.Range(0f, 1f);
		bool success = false;
		if (rand < successChance)
			success = true;
		if (success)
		{
			animator.SetTrigger("Open");
			yield return new WaitForSeconds(1.5f);
			animator.Rebind();
			UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, name + "_Purchased", firePoint, 0f, 0f, 1f, 1.5f);
			yield return new WaitForSeconds(1f);
		}
		else
		{
			animator.SetTrigger("Miss");
			yield return new WaitForSeconds(1.5f);
			UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, name + "_Empty", firePoint, 0f, 0f, 1f, 1.5f);
			yield return new WaitForSeconds(1f);
		}	

		UM.PreventInput(false);
		// The loot window opens on both outcomes; success saves the game, while failure ends the
		// event.
		UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
		if (success)
		{
			GM.SaveGame (string.Empty);
		}
		else
			FinishEvent(true);
	}

	public override void ShowLocked()
	{
		if (animator != null)
			animator.SetTrigger("Locked");
		UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.YELLOW, base.name + "_InsertCoin", firePoint, 0f, 0f, 1f, 1.5f);
		UM.PreventInput(false);
	}
}
