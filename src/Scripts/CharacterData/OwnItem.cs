using System;
using UnityEngine;

//System.Serializable allows to see the content of a class in the editor
[Serializable]
public class OwnItem
{
    public ItemData data;
    public int quantity;
    public float gainedTime;

    public CharacterStats equipedCha;

    public bool isNew;

    public bool isLocked;

    //Method that puts this item in the character's equipment slot
    public void Equip(CharacterStats cha, int index)
    {
        cha.equippedItem[index] = this;
        equipedCha = cha;

        // Checked after the slot is filled, so this item counts toward the legendary check.
        if(cha.CheckEquipItemRarity(RARITY.LEGENDARY))
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_EquipLegendaryFive);
        }


    }

    //Method that clears the character's equipment slot holding this item
    public void Unequip(CharacterStats cha)
    {
        // This item must already sit in one of cha's slots; otherwise IndexOf returns -1 and the
        // indexing throws.
        int index = System.Array.IndexOf(cha.equippedItem, this);
        // The slot gets an empty OwnItem, never null.
        cha.equippedItem[index] = new OwnItem();
        equipedCha = null;
    }
}
