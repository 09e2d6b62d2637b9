/*
 * A merchant room object. When enabled it turns the room's rolled loot into the shop's stock. On
 * interaction it plays a greeting once, fills the shop slots and opens the shop window. A bye
 * speech is hooked to the UI manager's merchantSpeech event while the object is enabled. Loot is
 * rolled with gold scaled by quest level.
 */
using UnityEngine;
using System.Collections;

public class IS_Merchant : InteractiveStuff
{
    public override void OnEnable()
    {
        base.OnEnable();
        // The handler is added here and removed in OnDisable, so each enable adds exactly one
        // subscription.
        UM.merchantSpeech += PopupByeSpeech;
        // Conversion runs only when new loot exists. Clearing gainedItems afterwards keeps a later
        // enable from overwriting the stock, which may already be partly bought.
        if(DM.playerRoom.gainedItems.Count > 0)
        {
            DM.playerRoom.merchantItems.Clear();
            for(int i=0; i<DM.playerRoom.gainedItems.Count; i++)
            {
                ShopItem shopItem = new ShopItem();
                shopItem.item = DM.playerRoom.gainedItems[i].item;
                // Each loot entry's quantity becomes both the maximum and the current stock.
                shopItem.maxStock = DM.playerRoom.gainedItems[i].quantity;
                shopItem.stock = shopItem.maxStock;
                DM.playerRoom.merchantItems.Add(shopItem);
            }
            DM.playerRoom.gainedItems.Clear();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        UM.merchantSpeech -= PopupByeSpeech;
    }

    public override void CalculateResult()
    {
        StartCoroutine(IE_OpenShop());
    }

    private IEnumerator IE_OpenShop()
    {
        button.gameObject.SetActive(false);
        // The greeting animation only plays while the room event is unfinished. Later visits go
        // straight to the shop.
        if (animator != null && !DM.playerRoom.eventFinished)
        {
            UM.PreventInput(true);
            animator.SetTrigger("Open");
            // The collider is disabled during the greeting so the merchant can't be clicked again
            // until it ends.
            GetComponent<BoxCollider2D>().enabled = false;
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.WHITE, name + "_Greeting", buttonPosition, 0, 1.5f, 1f, 1.5f);
            yield return new WaitForSeconds(1f);
            GetComponent<BoxCollider2D>().enabled = true;
            UM.PreventInput(false);
        }
        ItemManager.Instance.RenewShopItem(UM.merchantShop.slots, DM.playerRoom.merchantItems);
        UM.OpenWindow(UM.merchantShop.window, true);
        UM.merchantShop.window.transform.position = Vector3.zero;
        // Gamepad navigation starts on the first active slot. Inactive slots are skipped.
        for(int i=0; i<UM.merchantShop.slots.Count; i++)
        {
            if(UM.merchantShop.slots[i].gameObject.activeSelf)
            {
                UM.SetNavigation(UM.merchantShop.slots[i].itemIcon.gameObject);
                break;
            }
        }
        FinishEvent();
    }

    public void PopupByeSpeech()
    {
        UM.PopupSpeechBubble(false, EXTEND.POPUP, TEXTCOLOR.WHITE, name + "_Bye", buttonPosition, 0, 1.5f, 1f, 1.5f);
    }

    public override void SetRoomLootTable(DungeonRoom room)
    {
        int questLevel = GameManager.Instance.playingQuest.level;
        // Gold bounds are multiplied by quest level. For example, minGold 10 and maxGold 25 at
        // level 3 give 30 to 75.
        ItemManager.Instance.SetLootTable(root.minGold * questLevel, root.maxGold * questLevel, questLevel, root.race, root.weaponAmount, root.weaponChance,
            root.weaponRarity, root.itemAmount, root.itemChance, root.itemRarity, room.gainedItems, true, false);
    }
}
