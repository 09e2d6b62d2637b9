/*
 * Lists the help topics in GM.helps as slots, reusing pooled slots and instantiating more when
 * needed. Each topic gets a folder index from its key prefix. The shown slots are sorted by key
 * and then moved into their folders, after which the folder grids and the outer table are laid out
 * again. On enable, focus goes to the slot whose key matches the icon currently shown in the Help
 * window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HelpRecord : MonoBehaviour {
    public List<SubMenuFolder> folder;
    public List<HelpSlot> slots;
    public GameObject prefab;
    public UITable table;
    public Help help;

    GameManager m_GM;
    protected GameManager GM
    { get { if (m_GM == null && GameManager.Instance != null) { m_GM = GameManager.Instance; } return m_GM; } set => m_GM = value; }

    void OnEnable()
    {
        SetHelpSlots();

        // Help.SetHelp sets helpIcon.spriteName to the topic key, so it identifies the last topic
        // that was opened.
        HelpSlot s = slots.Find(x => x.key == help.helpIcon.spriteName);

        if(s != null)
        {
            UIManager.Instance.SetNavigation(s.gameObject);
        }
    }

    void SetHelpSlots()
    {
        foreach(HelpSlot s in slots)
        {
            s.gameObject.SetActive(false);
        }

        help.gameObject.SetActive(false);

        List<HelpSlot> shownSlots = new List<HelpSlot>();
        for(int i = 0; i < GM.helps.Count; i++)
        {
            HelpSlot s;
            if (slots.Count <= i)
            {
                s = Instantiate(prefab, folder[0].grid.transform).GetComponent<HelpSlot>();
                s.help = help;
                slots.Add(s);
            }
            else
            {
                s = slots[i];
            }

            // index picks the folder: MainMenu_ gives 0, Dungeon_ 1, Battle_ 2, Town_ 3, and
            // anything else 4, so folder needs at least five entries. The checks run in order, so
            // a key containing both "Dungeon_" and "Battle_" goes to folder 1.
            s.key = GM.helps.Keys.ToList()[i];

            if (slots[i].key.Contains("MainMenu_"))
            {
                s.index = 0;
            }
            else if (slots[i].key.Contains("Dungeon_"))
            {
                s.index = 1;
            }
            else if (slots[i].key.Contains("Battle_"))
            {
                s.index = 2;
            }
            else if (slots[i].key.Contains("Town_"))
            {
                s.index = 3;
            }
            else
            {
                s.index = 4;
            }
            // Every shown slot is first parented to folder 0 and activated; it moves to its own
            // folder after sorting.
            s.transform.SetParent(folder[0].grid.transform);
            s.gameObject.SetActive(true);
            shownSlots.Add(slots[i]);
        }

        // Reparenting in sorted order appends each slot as the last child of its folder, so the
        // children follow alphabetical key order.
        shownSlots.Sort((o1, o2) => o1.key.CompareTo(o2.key));
        
        for(int i = 0; i < shownSlots.Count; i++)
        {
            shownSlots[i].transform.SetParent(folder[shownSlots[i].index].grid.transform);
            shownSlots[i].InitializeSlot(this);
        }

        foreach(SubMenuFolder f in folder)
        {
            f.grid.Reposition();
        }

        // repositionNow asks the outer table to lay out the resized folders again.
        table.repositionNow = true;
    }
}
