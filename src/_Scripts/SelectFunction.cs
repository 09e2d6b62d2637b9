/*
 * A pop-up menu of item actions placed beside an inventory or equipment slot. Initialize links the
 * slot, shows only the buttons that fit the slot type, the item and the game flow, sizes the frame
 * and moves key navigation into the menu. Each action handler first calls TurnOffFunctionWindow
 * and then acts on linkedSlot's item. TurnOffFunctionWindow hides the menu, whose OnDisable
 * restores the navigation state saved on open, and returns focus to the linked slot.
 */
using System.Collections.Generic;
using UnityEngine;
using ECM;
using UnityEngine.EventSystems;

public class SelectFunction : MonoBehaviour
{
    public List <UIButton>functions;
    public UIGrid grid;
    public ItemSlot linkedSlot;
    public SelectHero selectHero;
    public UISprite box;
    private List <UIKeyNavigation> uiNavList = new List<UIKeyNavigation>();
    BattleManager BM;

    /// <summary>
    /// A click on the menu object itself closes it.
    /// </summary>
    void OnClick()
    {
        TurnOffFunctionWindow();
    }

    public void Initialize(ItemSlot slot)
    {
        linkedSlot = slot;
        // The menu sits 1.75 units right of the slot and never below y = -4. A slot at y = -6 puts
        // the menu at -4.
        transform.position = new Vector3(slot.transform.position.x + 1.75f, slot.transform.position.y, slot.transform.position.z);
        
        if(transform.position.y < -4)
        {
            transform.position = new Vector3(transform.position.x,-4,transform.position.z);
        }
        
        foreach(UIButton button in functions)
        {
            button.gameObject.SetActive(false);
        }
        
        // Keeps the navigation list returned here so that OnDisable can hand it back when the menu
        // closes.
        uiNavList = UIManager.Instance.TurnOnOffUINavList();

        // Equip slots always offer ChangeEquip and EquipAll. Unequip and UnequipAll appear only
        // when the slot holds an item.
        if(linkedSlot.CheckIsEquipSlot())
        {
            if(linkedSlot.item.data != null)
            {
                TurnOnFunction("ChangeEquip");

                TurnOnFunction("Unequip");
                TurnOnFunction("EquipAll");
                TurnOnFunction("UnequipAll");

            }

            else
            {
                TurnOnFunction("ChangeEquip");
                TurnOnFunction("EquipAll");
            }
        }

        else
        {
            // Equippable item types offer EquipItem outside battle.
            if(linkedSlot.item.data.itemType == ITEMTYPE.WEAPON || linkedSlot.item.data.itemType == ITEMTYPE.OFFHAND || linkedSlot.item.data.itemType == ITEMTYPE.CLOTHES || linkedSlot.item.data.itemType == ITEMTYPE.ACCESSORY)
            {
                if(GameManager.Instance.gameFlow != GameFlow.Battle)
                    TurnOnFunction("EquipItem");
            }

            // Items with a non-zero cost get the sell or discard action and the lock toggle.
            // Zero-cost items get none of these.
            if(linkedSlot.item.data.itemCost != 0)
            {
                if(GameManager.Instance.gameFlow == GameFlow.Town)
                {
                    // Locked items cannot be sold in town.
                    if(!linkedSlot.item.isLocked)
                        TurnOnFunction("SellItem");


                }
                
                else
                {
                    // Locked items cannot be thrown away outside town.
                    if(!linkedSlot.item.isLocked)
                        TurnOnFunction("ThrowAway");
                        
                        // This check sits outside the lock test. An item skill allows use in
                        // battle, or in a dungeon when the skill is a dungeon skill.
                        if(linkedSlot.item.data.itemSkill != null)
                        {
                            if(GameManager.Instance.gameFlow == GameFlow.Battle || (GameManager.Instance.gameFlow == GameFlow.Dungeon && linkedSlot.item.data.itemSkill.isDungeonSkill))
                            {
                                TurnOnFunction("UseItem");
                            }
                        }

                        
                }

                TurnOnFunction("ToggleLock");
            }

            // A non-empty coroutine name also shows UseItem, whatever the item costs.
            if(linkedSlot.item.data.coroutine != string.Empty)
            {
                TurnOnFunction("UseItem");
            }

        }

        TurnOnFunction("Cancel");

        // Each visible button adds 55 to the frame height. A filled equip slot shows four buttons
        // plus Cancel, giving 275.
        box.height= 0;
        for(int i = 0; i < functions.Count; i++)
        {
            if(functions[i].gameObject.activeSelf)
            {
                box.height += 55;
            }
        }

        grid.Reposition();

        // Focus goes to the first active UIKeyNavigation found in the grid.
        UIManager.Instance.SetNavigation(grid.GetComponentInChildren<UIKeyNavigation>().gameObject);
        
        
        
    }

    /// <summary>
    /// Matches buttons by GameObject name and shows only the first match. An unknown key shows
    /// nothing.
    /// </summary>
    public void TurnOnFunction(string key)
    {
        for(int i = 0; i < functions.Count; i++)
        {
            if(functions[i].name == key)
            {
                functions[i].gameObject.SetActive(true);
                break;
            }
        }
    }

    public void TurnOffFunctionWindow()
    {
        SoundManager.Instance.PlaySound("ItemPickUp");
        gameObject.SetActive(false);
        
        // Focus returns to the slot when it has its own UIKeyNavigation, and otherwise to its
        // icon.
        if(linkedSlot != null)
        {
            if(linkedSlot.GetComponent<UIKeyNavigation>() != null)
            {
                UIManager.Instance.SetNavigation(linkedSlot.gameObject);
            }
            
            else
            {
                UIManager.Instance.SetNavigation(linkedSlot.icon.gameObject);
            }

        }
        
    }

    void OnDisable()
    {
        UIManager.Instance.TurnOnOffUINavList(uiNavList);
    }

    public void ThrowItem()
    {
        TurnOffFunctionWindow();
        UIManager.Instance.itemSell.OpenItemSellWindow(linkedSlot.item);   
    }

    public void SellItem()
    {
        TurnOffFunctionWindow();
        UIManager.Instance.itemSell.OpenItemSellWindow(linkedSlot.item,true);
    }

    

    public void UnequipItem()
    {   
        TurnOffFunctionWindow();

        // ReturnToInventory's result only decides whether the return sound plays. The equip slots
        // and the preview model are refreshed either way.
        if(ItemManager.Instance.ReturnToInventory(linkedSlot.item))
        {
            SoundManager.Instance.PlaySound("ItemReturn");
        }
        ItemManager.Instance.SetActiveEquipSlotItem();

        if(UIManager.Instance.selectedHero.previewCharacter != null)
        {
            ItemManager.Instance.ChangeItemMesh(UIManager.Instance.selectedHero.stats,UIManager.Instance.selectedHero.previewCharacter.GetComponent<CharacterStats>());
        }
        
        if(linkedSlot != null)
        {
            UIManager.Instance.SetNavigation(linkedSlot.gameObject);
        }
        
        
    }



    public void AutoEquip()
    {
        TurnOffFunctionWindow();
        ItemManager.Instance.AutoEquipItem();
        if(linkedSlot != null)
        {
            UIManager.Instance.SetNavigation(linkedSlot.gameObject);
        }
    }

    public void TakeOffAll()
    {
        TurnOffFunctionWindow();
        ItemManager.Instance.TakeOffEquipment(UIManager.Instance.selectedHero);
        ItemManager.Instance.SetActiveEquipSlotItem();
        if(linkedSlot != null)
        {
            UIManager.Instance.SetNavigation(linkedSlot.gameObject);
        }
    }

    public void SelectEquipment()
    {
        TurnOffFunctionWindow();
        UIManager.Instance.inventory.openedTab = linkedSlot.slotType;
        UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[1]);
        
    }

    public void SelectHero()
    {
        TurnOffFunctionWindow();
        selectHero.Initialize(linkedSlot);
    }
    
    public void UseItem()
    {
        TurnOffFunctionWindow();
        
        
        if(GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            // BattleManager is looked up by object name on first use and cached in BM.
            if (BM == null)
                BM = GameObject.Find("BattleManager").GetComponent<BattleManager>();

            // Items are ignored once the battle has ended.
            if(BM.battlePhase != BATTLEPHASE.BATTLEEND)
                BM.UseInventoryItem(linkedSlot.item);
        }

        else
        {
            // Any flow other than Battle uses the dungeon item path.
            GameManager.Instance.UseItemInDungeon(linkedSlot.item);
        }
        
    }

    public void NGUI_ToggleLock()
    {
        SoundManager.Instance.PlaySound("ButtonClick");
        TurnOffFunctionWindow();
        linkedSlot.item.isLocked = !linkedSlot.item.isLocked;
        // Redraws the slot icon so the new lock state shows.
        linkedSlot.icon.SetItem(linkedSlot.item.data, linkedSlot.item.quantity);
    }
}
