// Enums of item data.

public enum ITEMTYPE
{
    WEAPON,
    OFFHAND,
    CLOTHES,
    ACCESSORY,
    CONSUMABLE,
    MATERIAL,
    QUEST,
    /// <summary>
    /// The menus loop from WEAPON up to QUEST, so the members above NONE form the seven tabs and
    /// grids, in this order.
    /// </summary>
    NONE,
    EQUIP,
    HEROLIST
}

public enum RARITY { NORMAL, FINE, RARE, EPIC, LEGENDARY, MYTH }

public enum WEAPONTYPE { Non, DAGGER }

public enum OFFHANDTYPE { Non, SHIELD }

public enum CLOTHESTYPE { Non }

public enum ACCESSORYTYPE { NONE }

public enum CONSUMABLETYPE { }

public enum MATERIALTYPE { }

public enum EQUIPMENT { }
