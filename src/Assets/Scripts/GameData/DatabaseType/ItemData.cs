/*
 * Describes one item asset: its type and subtypes, rarity, cost, attached skill or passive,
 * equipment bonuses, crafting materials and drop rules. ReturnItemColor and ReturnItemBGColor map
 * rarity and item type to display colors. CheckCraftable counts how many can be crafted from the
 * inventory through ItemManager. ShowAbsoluteDropChance logs this item's share of drops within its
 * category.
 */
using System.Collections.Generic;
using UnityEngine;
using Anima2D;

[System.Serializable]
public class ItemData : ScriptableObject
{
    public string itemName;
    public string itemIconName;
    public SpriteMesh meshData;
    public ITEMTYPE itemType;
    public WEAPONTYPE weaponType;
    public OFFHANDTYPE offhandType;
    public CLOTHESTYPE clothesType;
    public ACCESSORYTYPE accessoryType;
    public CONSUMABLETYPE consumableType;
    public MATERIALTYPE materialType;
    public QUESTTYPE questType;

    public RARITY itemRarity;
    public int itemCost;
    public JOB exclusiveJob;
    public int itemMaxStack = 1;

    public SkillParameter itemSkill;
    public PassiveData itemPassive;
    public string coroutine;

    [Header("<EquipmentParameter>")]
    public EquipmentParameter equipment;

    [Header("<Material>")]
    public List<Materials> materials;

    [Header("<DropOption>")]
    public Drop drop;

    [Header("<ETC>")]
    public ELEMENT attackElement;

    //--------------------
    [System.Serializable]
    public struct EquipmentParameter
    {
        public int actionPoint;
        public int HP;
        public int MP;
        public int Armor;

        public Status status;
        public AdjustAttribute adjust;
        public Resistance resist;
    }
    //--------------------
    [System.Serializable]
    public struct Drop
    {
        public bool humanoid, beast, undead, cryptid, dragon, demon, treasure, lode;
        public float chance;
        public int max, minLevel, maxLevel;
        public List<REGION> region;
    }
    //--------------------
    public Color ReturnItemColor(bool isClear = false)
    {
        switch (this.itemRarity)
        {
            case RARITY.NORMAL:
                // Only NORMAL honours isClear, returning a transparent color instead of white.
                return isClear? Color.clear : Color.white;                
            case RARITY.FINE:
                return Color.green;
            case RARITY.RARE:
                return new Color(0f, 0.5f, 1f, 1f);                
            case RARITY.EPIC:
                return new Color(0.7f, 0f, 1f, 1f);                
            case RARITY.LEGENDARY:
                return new Color(1f, 0.2f, 0f, 1f);
            case RARITY.MYTH:
                return new Color(1f, 0.8f, 0f, 1f);
            default:
                return Color.white;
        }
    }
    //--------------------
    public Color ReturnItemBGColor()
    {
        switch (this.itemType)
        {
            case ITEMTYPE.CONSUMABLE:
                return new Color(1f,0.3f,0.5f,1f);                
            case ITEMTYPE.WEAPON:
                return new Color(1f, 0.8f, 0f, 1f);
            case ITEMTYPE.OFFHAND:
                return Color.green;
            case ITEMTYPE.CLOTHES:
                return new Color(0f, 0.5f, 1f, 1f);                
            case ITEMTYPE.ACCESSORY:
                return new Color(0.5f, 0f, 1f, 1f);                
            case ITEMTYPE.MATERIAL:
                return Color.white;                
            case ITEMTYPE.QUEST:
                return new Color(0.5f, 0.3f, 1f, 1f);                
            default:
                return Color.white;
        }
    }
    //--------------------
    [System.Serializable]
    public struct Materials
    {
        public ItemData item;
        public int amount;
    }
    //--------------------
    public int CheckCraftable()
    {
        // Returns the smallest floor(held / needed) over all materials, or 0 if any material falls
        // short or the list is empty.
        int has = 0, count = 0;
        for (int i = 0; i < materials.Count; i++)
        {
            has = ItemManager.Instance.CheckInventoryItem(materials[i].item, true);
            if (has < materials[i].amount)
            {
                count = 0;
                break;
            }
            else if (i == 0 || (i != 0 && count > Mathf.FloorToInt(has / materials[i].amount)))
                count = Mathf.FloorToInt(has / materials[i].amount);
        }
        return count;
    }
    //-------------------
    [ContextMenu("ShowAbsoluteDropChance")]
    public void ShowAbsoluteDropChance()
    {
        List<ItemData> tempItemDB = new List<ItemData>();
        List<float> tempDropChance = new List<float>();

        for (int i = 0; i < ItemManager.Instance.itemDB.Count; i++)
        {
            // Materials and untyped items are compared only with each other; every other item only
            // with weapons, offhands, clothes and accessories.
            if (this.itemType == ITEMTYPE.MATERIAL || this.itemType == ITEMTYPE.NONE)
            {
                if (ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.MATERIAL || ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.NONE)
                {
                    tempItemDB.Add(ItemManager.Instance.itemDB[i]);
                    tempDropChance.Add(ItemManager.Instance.itemDB[i].drop.chance);
                }
            }
            else
            {
                if (ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.WEAPON || ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.OFFHAND ||
                    ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.CLOTHES || ItemManager.Instance.itemDB[i].itemType == ITEMTYPE.ACCESSORY)
                {
                    tempItemDB.Add(ItemManager.Instance.itemDB[i]);
                    tempDropChance.Add(ItemManager.Instance.itemDB[i].drop.chance);
                }
            }
        }

        // For each rarity index, items whose rarity hash code equals that index are rescaled so
        // their weights sum to rarityChances at that index. Rare items weighing 1 and 3 with a
        // rare chance of 0.2 become 0.05 and 0.15.
        for (int i = 0; i < ItemManager.Instance.rarityChances.Count; i++)
        {
            float total = 0;
            for (int j = 0; j < tempItemDB.Count; j++)
            {
                if (tempItemDB[j].itemRarity.GetHashCode() == i)
                {
                    total += tempItemDB[j].drop.chance;
                }
            }
            // Totals are taken before rescaling, so each item's scale uses the raw sum of its
            // rarity group.
            for (int j = 0; j < tempDropChance.Count; j++)
            {
                if (tempItemDB[j].itemRarity.GetHashCode() == i)
                {
                    tempDropChance[j] = tempDropChance[j] * (ItemManager.Instance.rarityChances[i] / total);
                }
            }
        }

        // Stays 0 when this item is outside the pool, which logs 0%.
        float thisChance = 0;

        for (int i = 0; i < tempItemDB.Count; i++)
        {
            if (this == tempItemDB[i])
            {
                thisChance = tempDropChance[i];
            }
        }

        // Running sum; only the last entry, the total of all scaled weights, is read below.
        for (int i = 1; i < tempDropChance.Count; i++)
        {
            tempDropChance[i] += tempDropChance[i - 1];
        }

        // The share of the total: with only the two rare items above in the pool, the first logs
        // 25%.
        string message = this.itemName + " : " + thisChance / tempDropChance[tempDropChance.Count - 1] * 100 + "%";
        GameManager.DebugLog(message);
    }
}
