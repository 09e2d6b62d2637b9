/*
 * A party entry position that holds at most one hero slot taken from the SelectHero_Party table. A
 * click places the table's selected hero here, swaps it with this entry's hero, or clears the
 * entry. SetSlot moves the hero slot under this entry and MakeEmpty sends it back to the table,
 * and both keep heroSlot and the slot's entrySlot back-link in step.
 */
using UnityEngine;

public class EntrySlot : MonoBehaviour
{
    public SelectHero_Party selectHero;
    public SelectHeroSlot_Party heroSlot;
    public UISprite selectLight;
    public BoxCollider col;
    public UILabel label_position;
    public UISprite hoverLight;

    public void TurnOnOff(bool isON)
    {
        selectLight.enabled = isON;
        col.enabled = isON;
    }

    void OnClick()
    {
        if(heroSlot != null)
        {
            
            // Clicking the entry that already holds the selected hero removes that hero and ends
            // selection mode.
            if(selectHero.selectedSlot == heroSlot)
            {
                MakeEmpty();
                selectHero.SwitchSelectionMode(false);
                return;
            }
            
            else
            {
                // Finds the entry that currently holds the selected hero, so the two can be
                // swapped.
                EntrySlot selectedEntry = selectHero.entrySlots.Find(x=>x.heroSlot == selectHero.selectedSlot);


                if(selectedEntry != null)
                {
                    // Swap: this entry's hero is remembered and the entry is emptied. The entry
                    // then takes the selected hero, and SetSlot also empties selectedEntry.
                    // Finally the remembered hero becomes the selection and is placed into
                    // selectedEntry.
                    SelectHeroSlot_Party swappedSlot = heroSlot; 
                    MakeEmpty();
                    SoundManager.Instance.PlaySound("ItemPutDown");
                    SetSlot();
                    selectHero.selectedSlot = swappedSlot;
                    selectedEntry.SetSlot();
                    return;
                }
                
                else
                {
                    // The selected hero sits in no entry, so this entry is cleared and falls
                    // through to receive that hero below.
                    MakeEmpty();
                    selectHero.SetEntryWindowSize(false);
                }
            }
            

            

        }
        SoundManager.Instance.PlaySound("ItemPutDown");
        SetSlot();
    }

    public void MakeEmpty()
    {
        if(heroSlot != null)
        {
            // Back under the table, the slot gets its collider and key scrolling again. Toggling
            // it inactive and active runs the slot's OnDisable and OnEnable.
            heroSlot.transform.parent = selectHero.table.transform;
            
            heroSlot.col.enabled = true;
            heroSlot.gameObject.SetActive(false);
            heroSlot.gameObject.SetActive(true);   
            heroSlot.entrySlot = null;

            selectHero.table.Reposition();
            heroSlot.scrollByKey.enabled = true;
            heroSlot = null;


            selectHero.SetEntryWindowSize(false);
        }
        

        label_position.enabled = true;
        // The empty entry stays visible with its position label, but takes no clicks until
        // TurnOnOff enables its collider.
        col.enabled = false;
        gameObject.SetActive(true);
        
    }

    public void SetSlot(SelectHeroSlot_Party slot = null)
    {
        // A hero may sit in only one entry, so any entry already holding the selection is emptied
        // first.
        foreach(EntrySlot entry in selectHero.entrySlots)
            {
                if(entry.heroSlot == selectHero.selectedSlot)
                {
                    entry.MakeEmpty();
                }
            }

        if(slot == null)
        {
            slot = selectHero.selectedSlot;
        }

        heroSlot = slot; 
        heroSlot.transform.parent = this.transform;
        // Fixed offset of the hero slot inside this entry.
        heroSlot.transform.localPosition = new Vector3(-120,-3,0);
        heroSlot.gameObject.SetActive(false);
        heroSlot.gameObject.SetActive(true);
        // While seated, the hero slot takes no clicks or key scrolling, so input goes to the entry
        // instead.
        heroSlot.col.enabled = false;
        heroSlot.entrySlot = this;
        heroSlot.scrollByKey.enabled = false;
        selectHero.SwitchSelectionMode(false);
        label_position.enabled = false;
        selectHero.SetEntryWindowSize(false);

        
        
       
    }

    void OnHover(bool isOver)
    {
        hoverLight.enabled = isOver;
    }

    void OnDisable()
    {
        hoverLight.enabled = false;
        selectLight.enabled = false;
    }
}
