/*
 * Runs a forge-style crafting event where the player offers items and gets either a crafted reward
 * or essences. IE_Execute opens the ItemOffer window, giving it this object and the offer type;
 * Forge then takes the list of offered items and starts IE_Forge. IE_Forge plays the open
 * animation and calls MakeLootTable, which works out a target rarity and a success chance from the
 * offered items' total cost and highest rarity. On success it rewrites root's loot settings and
 * rolls items into the player room's gainedItems through SetRoomLootTable. Otherwise FailtoCraft
 * fills that list with essences, and the loot window then shows whatever the list holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IS_Forge : InteractiveStuff
{
    /// <summary>
    /// Offer window opened by IE_Execute; it gets a reference to this forge and the current
    /// offerType before it is shown.
    /// </summary>
    public ItemOffer itemOffer;
    /// <summary>
    /// Failure rewards indexed by rarity in FailtoCraft: NORMAL and FINE share index 0, and RARE
    /// through MYTH use indices 1 to 4, so five entries are needed.
    /// </summary>
    public List<ItemData> essences;
    /// <summary>
    /// WEAPON makes a success roll one weapon, and any other type rolls up to two items; CONSUMABLE
    /// also halves the rarity's gold threshold in MakeLootTable.
    /// </summary>
    public ITEMTYPE offerType;

    public override IEnumerator IE_Execute()
    {
        UM.popupText.mouseOver.gameObject.SetActive(false);

        itemOffer.forge = this;
        itemOffer.offerItemType = offerType;
        itemOffer.gameObject.SetActive(true);

        // Input is released so the player can use the offer window; IE_Forge blocks it again once
        // items are submitted.
        UM.PreventInput(false);

        yield break;
    }

    public void Forge(List<OwnItem> list)
    {
        StartCoroutine(IE_Forge(list));
    }

    IEnumerator IE_Forge(List<OwnItem> list)
    {
        UM.PreventInput(true);

        animator.SetTrigger("Open");
        // Waits one frame so that layer 0's current clip info belongs to the state the Open
        // trigger started, not the previous one.
        yield return null;
        
        yield return new WaitForSeconds(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

        // Both outcomes leave the reward in DM.playerRoom.gainedItems, which the loot window below
        // reads.
        if (MakeLootTable(list))
        {
            UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Succeed"));
        }
        else
        {
            UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Failed"));
        }

        yield return null;

        FinishEvent();

        UM.SetOpenLootWindow(DM.playerRoom.gainedItems, transform.position);
    }

    /// <summary>
    /// Gold bounds are root's min and max gold multiplied by root.level; MakeLootTable sets both to
    /// zero first, so a forge roll gives no gold, and the offered item data goes along as
    /// insertedList.
    /// </summary>
    public void SetRoomLootTable(DungeonRoom room, List<ItemData> insertedList)
    {
        ItemManager.Instance.SetLootTable(root.minGold * root.level,
                                          root.maxGold * root.level,
                                          root.level,
                                          root.race,
                                          root.weaponAmount, root.weaponChance, root.weaponRarity,
                                          root.itemAmount, root.itemChance, root.itemRarity,
                                          room.gainedItems, true, true, insertedList);
    }

    /// <summary>
    /// Returns true only when a roll actually produced items. Example: two items costing 2000 and
    /// 1500, highest rarity RARE, weapon offer: sumGold 3500 and standardGold 3000, with no upgrade
    /// because 3500 is not above 9000, and chance 3500 / 6000 = 0.58.
    /// </summary>
    bool MakeLootTable(List<OwnItem> list)
    {
        int sumGold = 0;
        RARITY rarity = RARITY.NORMAL;

        for (int i = 0; i < list.Count; i++)
        {
            sumGold += list[i].data.itemCost;

            // RARITY values are compared by enum order, starting from NORMAL; an empty list leaves
            // NORMAL with sumGold 0 and so a chance of 0.
            if (rarity < list[i].data.itemRarity)
            {
                rarity = list[i].data.itemRarity;
            }
        }

        int standardGold = 0;

        switch(rarity)
        {
            case RARITY.NORMAL:
                standardGold = 400;
                break;
            case RARITY.FINE:
                standardGold = 800;
                break;
            case RARITY.RARE:
                standardGold = 3000;
                break;
            case RARITY.EPIC:
                standardGold = 6000;
                break;
            case RARITY.LEGENDARY:
                standardGold = 10000;
                break;
            case RARITY.MYTH:
                standardGold = 30000;
                break;
        }

        // Example: a consumable offer whose best item is FINE uses 400 instead of 800, which
        // halves both the upgrade threshold and the chance divisor.
        if (offerType == ITEMTYPE.CONSUMABLE)
        {
            standardGold /= 2;
        }

        if (rarity != RARITY.MYTH)
        {
            // Rarity goes up one step when the total cost is more than three times the threshold.
            // Example: EPIC with sumGold 20000 is above 18000, so it becomes LEGENDARY, while
            // standardGold stays at the EPIC value of 6000.
            if (sumGold > standardGold * 3)
            {
                switch(rarity)
                {
                    case RARITY.NORMAL:
                        rarity = RARITY.FINE;
                        break;
                    case RARITY.FINE:
                        rarity = RARITY.RARE;
                        break;
                    case RARITY.RARE:
                        rarity = RARITY.EPIC;
                        break;
                    case RARITY.EPIC:
                        rarity = RARITY.LEGENDARY;
                        break;
                    case RARITY.LEGENDARY:
                        rarity = RARITY.MYTH;
                        break;
                    case RARITY.MYTH:
                        rarity = RARITY.MYTH;
                        break;
                }
            }
        }

        // The chance can exceed 1. With the EPIC example above, 20000 / 12000 = 1.67, so the
        // random roll below always passes.
        float chance = sumGold / (standardGold * 2f);

        // Cleared before either branch, so the loot window shows only this craft's result.
        DM.playerRoom.gainedItems.Clear();

        // Besides the roll, the rarity's underlying enum value plus 5 must reach the playing
        // quest's level, so low rarities fail in high-level quests however much is offered.
        if (chance >= Random.Range(0f, 1f) && rarity.GetHashCode() + 5 >= GM.playingQuest.level)
        {
            root.minGold = 0;
            root.maxGold = 0;
            // GetHashCode on an enum returns its underlying integer, so the loot level follows the
            // rarity's position in RARITY.
            root.level = rarity.GetHashCode();
            root.race = RACE.TREASURE;
            root.weaponRarity = rarity;
            root.itemAmount = 0;
            root.itemChance = 0;
            root.itemRarity = rarity;

            if (offerType == ITEMTYPE.WEAPON)
            {
                root.weaponAmount = 1;
                root.weaponChance = 5f;
                root.itemAmount = 0;
                root.itemChance = 0;

                if (rarity == RARITY.MYTH)
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_GetMythItemForge);
                }
            }
            else
            {
                root.weaponAmount = 0;
                root.weaponChance = 0;
                root.itemAmount = 2;
                root.itemChance = 0.5f;

                if (rarity == RARITY.MYTH)
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_GetMythItemCauldron);
                }
            }

            // The offered items' data is passed to the loot table along with root's settings.
            List<ItemData> insertedList = new List<ItemData>();

            foreach (OwnItem ownItem in list)
            {
                insertedList.Add(ownItem.data);
            }

            SetRoomLootTable(DM.playerRoom, insertedList);

            // The loot roll can still come back empty, for example because the item chance is
            // below 1; essences are given in that case too.
            if (DM.playerRoom.gainedItems.Count == 0)
            {
                FailtoCraft(rarity, sumGold);
                return false;   
            }
            else
            {
                return true;
            }
        }
        else
        {
            FailtoCraft(rarity, sumGold);
            return false;
        }
    }

    /// <summary>
    /// Adds essences worth roughly the offered cost: count = round(sumGold / essence cost), with a
    /// minimum of 1. Example: sumGold 1000 with an essence costing 300 gives 3.33, so 3 essences.
    /// </summary>
    public void FailtoCraft(RARITY rarity, int sumGold)
    {
        ItemData essence = null;

        switch(rarity)
        {
            case RARITY.NORMAL:
                essence = essences[0];
                break;
            case RARITY.FINE:
                essence = essences[0];
                break;
            case RARITY.RARE:
                essence = essences[1];
                break;
            case RARITY.EPIC:
                essence = essences[2];
                break;
            case RARITY.LEGENDARY:
                essence = essences[3];
                break;
            case RARITY.MYTH:
                essence = essences[4];
                break;
        }

        int essenceCount = Mathf.RoundToInt((float)sumGold / essence.itemCost);

        // Offerings cheaper than half an essence would round to zero, so at least one is always
        // granted.
        if (essenceCount == 0)
        {
            essenceCount = 1;
        }

        ItemManager.Instance.AddItemToGainedItem(essence, essenceCount, DM.playerRoom.gainedItems);

        RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_FailtoCraftItem);
    }
}
