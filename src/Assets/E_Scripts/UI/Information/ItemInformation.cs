/*
 * Fills the item detail panel that icons open. SetItemInfo shows a known item's name, description,
 * cost, type and subtype, note and the jobs that can use it, and adds equipment stats and skill
 * text. While selecting, those stats are compared with a given item or with the linked slot's
 * item. SetUnfoundItemInfo instead shows a blacked-out icon and a list of ways to obtain the item.
 * Both methods record the icon that opened the panel, and Update fades the panel out once that
 * icon is gone or inactive; null item data fades it out at once.
 */
using UnityEngine;
using System.Collections.Generic;
public class ItemInformation : MonoBehaviour
{
    public ItemInfoIcon icon;
    public UILabel itemName;
    public UILabel cost;
    public UILabel decription;
    public UILabel note;
    public UILabel type;
    public UILabel subType;
    public TweenAlpha tween;
    public UILabel job;
    public ItemIcon linkedItem;
    UIManager m_UM;
    /// <summary>
    /// Looks up UIManager.Instance on first read and caches it; because Unity's == treats a
    /// destroyed object as null, a destroyed cached manager is looked up again.
    /// </summary>
    UIManager UM
    {
        get
        {
            if (m_UM == null)
            {
                m_UM = UIManager.Instance;
            }
            return m_UM;
        }
        set
        {
            m_UM = value;
        }
    }

    public void SetItemInfo(ItemData itemData, int amount = 0, ItemIcon linked = null, ItemData compareData = null)
    {
        // This is stored before the null check, so Update always watches the latest icon, even
        // when the panel is being hidden.
        this.linkedItem = linked;

        if (itemData == null)
        {
            this.tween.PlayReverse();
            return;
        }
        // Activating first lets a disabled panel fade in instead of running the tween on an
        // inactive object.
        this.gameObject.SetActive(true);
        this.tween.PlayForward();

        // Token items share one description: the text after the six-character "Token_" prefix is
        // localized as a boss name. For example, "Token_Dragon" shows "Token : " plus the
        // localized "Dragon", and that name replaces "(bossName)" in the shared template.
        if (itemData.itemName.Contains("Token_") == false)
        {
            itemName.text = Localization.Get(itemData.itemName);
            decription.text = Localization.Get(itemData.itemName + "_Description");
        }
        else
        {
            itemName.text = Localization.Get("Token") + " : " + Localization.Get(itemData.itemName.Substring(6));
            decription.text = Localization.Get("Token_Description").Replace("(bossName)", Localization.Get(itemData.itemName.Substring(6)));
        }
        icon.SetItem(itemData, 0);
        icon.icon.color = Color.white;
        itemName.color = itemData.ReturnItemColor();
        // A zero or negative cost clears the cost label.
        if (itemData.itemCost > 0)
        {
            cost.text = itemData.itemCost.ToString() + " " + Localization.Get("Gold");
        }
        else
        {
            cost.text = null;
        }
        // Consumables, materials and quest items get no stat block; every other type gets stats
        // appended after a blank line.
        switch (itemData.itemType)
        {
            case ITEMTYPE.CONSUMABLE:
            case ITEMTYPE.MATERIAL:
            case ITEMTYPE.QUEST:
                break;
            default:
                // While mainMenus[1] is selecting, stats are compared with compareData if it is
                // given, otherwise with the linked slot's item; outside that mode nothing is
                // compared.
                if (UM.mainMenus[1].JudgeOptional())
                {
                    if (compareData == null)
                    {
                        if (UM.selectFunction.linkedSlot != null)
                        {
                            decription.text += "\n\n" + UM.ShowEquipItemStatus(itemData, UM.selectFunction.linkedSlot.item.data);
                        }
                        else
                            decription.text += "\n\n" + UM.ShowEquipItemStatus(itemData, null);
                    }
                    else
                    {
                        decription.text += "\n\n" + UM.ShowEquipItemStatus(itemData, compareData);
                    }
                }
                else
                {
                    decription.text += "\n\n" + UM.ShowEquipItemStatus(itemData, null);
                }
                break;
        }

        if (itemData.itemSkill != null)
        {
            decription.text += "\n" + UM.MakeSkillDescription(itemData.itemSkill, null, false);
        }
        if (itemData.questType == QUESTTYPE.SUB)
        {
            decription.text += "\n" + Localization.Get("EventItem_Description");
        }
        type.text = Localization.Get(itemData.itemType.ToString());
        subType.text = string.Empty;
        // These checks run in order and later matches overwrite earlier ones, so an event item
        // always shows "EventItem" and an accessory type wins over clothes, offhand or weapon.
        if (itemData.weaponType != WEAPONTYPE.Non)
        {
            subType.text = Localization.Get(itemData.weaponType.ToString());
        }
        if(itemData.offhandType != OFFHANDTYPE.Non)
        {
            subType.text = Localization.Get(itemData.offhandType.ToString());
        }
        if (itemData.clothesType != CLOTHESTYPE.Non)
        {
            subType.text = Localization.Get(itemData.clothesType.ToString());
        }
        if (itemData.accessoryType != ACCESSORYTYPE.NONE)
        {
            subType.text = Localization.Get(itemData.accessoryType.ToString());
        }
        if (itemData.questType == QUESTTYPE.SUB)
        {
            subType.text = Localization.Get("EventItem");
        }

        if (itemData.itemName.Contains("Token_") == false)
        {
            note.text = Localization.Get(itemData.itemName + "_Note");
        }
        else
        {
            note.text = Localization.Get("Token_Note");
        }

        // A job-exclusive item shows that job with an NGUI color tag and "JobOnly"; any other item
        // lists the jobs able to equip it.
        if (itemData.exclusiveJob != JOB.NONE)
        {
            job.text = "[FF2200]" + Localization.Get(itemData.exclusiveJob.ToString()) + " " + Localization.Get("JobOnly");
        }
        else
        {
            job.text = this.MakeEquiableHeroList(itemData);
        }
    }

    void Update()
    {
        // Runs every frame, so the panel fades as soon as the icon that opened it is destroyed,
        // disabled or cleared.
        if (this.linkedItem == null || this.linkedItem.isActiveAndEnabled == false)
        {
            this.tween.PlayReverse();
        }
    }

    /// <summary>
    /// Returns an empty string for non-equipment and "EveryJob" for accessories. For other items it
    /// joins the localized jobs of heroDB entries whose weapon, offhand or clothes lists hold this
    /// item's type, keeping only heroes found in the hireable list.
    /// </summary>
    string MakeEquiableHeroList(ItemData data)
    {
        if(data.itemType == ITEMTYPE.CONSUMABLE || data.itemType == ITEMTYPE.MATERIAL || data.itemType == ITEMTYPE.QUEST)
        {
            return string.Empty;
        }
        else if(data.itemType == ITEMTYPE.ACCESSORY)
        {
            return Localization.Get("EveryJob");
        }
        else
        {
            string equipableList = string.Empty;
            List<CharacterData> ableClass = GameManager.Instance.MakeHireableHeroList();

            for(int i = 0; i < GameManager.Instance.heroDB.Count; i ++)
            {
                if (GameManager.Instance.heroDB[i].eq_weapon.Contains(data.weaponType) || GameManager.Instance.heroDB[i].eq_offhand.Contains(data.offhandType) || GameManager.Instance.heroDB[i].eq_clothes.Contains(data.clothesType))
                {
                    if (ableClass.Contains(GameManager.Instance.heroDB[i]))
                    {
                        equipableList += Localization.Get(GameManager.Instance.heroDB[i].job.ToString()) + ", ";
                    }
                }
            }

            // Drops the trailing ", ", so two matches "A, B, " become "A, B"; with no match the
            // string stays empty.
            if(equipableList.Length > 2)
            {
                equipableList = equipableList.Remove(equipableList.Length - 2);
            }

            return equipableList;                
        }
    }

    /// <summary>
    /// Variant for items not found yet: it shows no real name or note, only hints on how to obtain
    /// the item, and fades out on null in the same way as SetItemInfo.
    /// </summary>
    public void SetUnfoundItemInfo(ItemData itemData, ItemIcon linked)
    {
        this.linkedItem = linked;

        if (itemData == null)
        {
            this.tween.PlayReverse();
            return;
        }

        this.gameObject.SetActive(true);
        this.tween.PlayForward();

        itemName.text = Localization.Get("UnfoundItem");
        icon.SetItem(itemData, 0);
        // Black tint turns the icon into a silhouette.
        icon.icon.color = Color.black;
        itemName.color = itemData.ReturnItemColor();
        cost.text = null;

        decription.text = Localization.Get("UnfoundItem_HowToGet") + " : ";

        string howToGet = string.Empty;

        // Quest or zero-cost items count as boss-kill rewards when their name has "Token_", and as
        // event rewards otherwise.
        if (itemData.itemType == ITEMTYPE.QUEST || itemData.itemCost == 0)
        {
            if (itemData.itemName.Contains("Token_"))
            {
                howToGet = Localization.Get("BossKill");
            }
            else
            {
                howToGet = Localization.Get("FromEvent");
            }
        }
        if (itemData.drop.chance != 0f)
        {
            // Length > 2 tells whether some source is already listed, so the ", " separator is
            // placed only between entries.
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("RandomDrop");
        }

        // Only the first craft list that holds the item is named (market, then smithy, then
        // alchemy lab), and likewise only one shop (smithy before alchemy lab); an item in both
        // the equip and item craft lists shows only "CraftSmithy".
        if (ItemManager.Instance.marketCraftDB.CheckItemInCraftList(itemData))
        {
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("CraftMarket");
        }else if (ItemManager.Instance.equipCraftDB.CheckItemInCraftList(itemData))
        {
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("CraftSmithy");
        }
        else if(ItemManager.Instance.itemCraftDB.CheckItemInCraftList(itemData))
        {
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("CraftAlchemyLab");
        }

        if (ItemManager.Instance.equipShopDB.CheckItemInCraftList(itemData))
        {
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("BuySmithy");
        }
        else if (ItemManager.Instance.itemShopDB.CheckItemInCraftList(itemData))
        {
            if (howToGet.Length > 2)
            {
                howToGet += ", ";
            }

            howToGet += Localization.Get("BuyAlchemyLab");
        }

        decription.text += howToGet;

        type.text = Localization.Get(itemData.itemType.ToString());
        subType.text = string.Empty;
        if (itemData.weaponType != WEAPONTYPE.Non)
        {
            subType.text = Localization.Get(itemData.weaponType.ToString());
        }
        if (itemData.offhandType != OFFHANDTYPE.Non)
        {
            subType.text = Localization.Get(itemData.offhandType.ToString());
        }
        if (itemData.clothesType != CLOTHESTYPE.Non)
        {
            subType.text = Localization.Get(itemData.clothesType.ToString());
        }
        if (itemData.accessoryType != ACCESSORYTYPE.NONE)
        {
            subType.text = Localization.Get(itemData.accessoryType.ToString());
        }
        if (itemData.questType == QUESTTYPE.SUB)
        {
            subType.text = Localization.Get("EventItem");
        }

        // Unfound items get no note, so text from an earlier item is cleared.
        note.text = string.Empty;

        if (itemData.exclusiveJob != JOB.NONE)
        {
            job.text = "[FF2200]" + Localization.Get(itemData.exclusiveJob.ToString()) + " " + Localization.Get("JobOnly");
        }
        else
        {
            job.text = this.MakeEquiableHeroList(itemData);
        }
    }
}
