/*
 * Builds a browsable guide of every item in the item database and refreshes it each time the panel
 * is shown. Awake creates one icon per item, in ComparerRank order, under the table. OnEnable
 * moves each icon into the grid for its item type and refreshes it. It then unlocks an achievement
 * when every item has been found, lays out the grids and table, and puts controller focus on an
 * icon. The icon list is built once and reused on every later enable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemGuide : MonoBehaviour
{
    public GameObject iconPrefab;
    public List<ItemGuideIcon> icons;
    public List<UIGrid> grids;
    public UITable table;
    public UIScrollView scrollView;
    public ItemGuideIcon openedIcon;

    private GameManager m_GM;
    /// <summary>
    /// Looks up the singleton lazily and caches it, so the field fills on first use even if the
    /// manager is created after this component; the setter lets another instance be injected.
    /// </summary>
    protected GameManager GM { get { if (m_GM == null && GameManager.Instance != null) m_GM = GameManager.Instance; return m_GM; } set { m_GM = value; } }

    private ItemManager m_IM;
    protected ItemManager IM { get { if (m_IM == null && ItemManager.Instance != null) m_IM = ItemManager.Instance; return m_IM; } set { m_IM = value; } }

    private void Awake()
    {
        ItemGuideIcon iconComponent = null;
        // Sorting a copy leaves the shared itemDB order untouched; IM is read here in Awake, so
        // ItemManager.Instance must already exist by then.
        List<ItemData> sortedList = new List<ItemData>(IM.itemDB);
        sortedList.Sort(ComparerRank);
        for (int i = 0; i < sortedList.Count; i++)
        {
            // Each icon keeps a back-reference to this guide and is appended to icons, so any
            // icons already assigned in the Inspector stay at the front of the list.
            iconComponent = Instantiate(iconPrefab, table.transform).GetComponent<ItemGuideIcon>();
            iconComponent.data = sortedList[i];
            iconComponent.itemGuide = this;

            icons.Add(iconComponent);
        }
    }

    private void OnEnable()
    {
        bool isAllCollected = true;
        for (int i = 0; i < icons.Count; i++)
        {
            icons[i].transform.SetParent(table.transform);
            // The grid index is the item type's hash code, which for an int-backed enum is its
            // numeric value, so grids must be ordered by ITEMTYPE value.
            icons[i].transform.SetParent(grids[icons[i].data.itemType.GetHashCode()].transform);
            icons[i].SetItem(icons[i].data);
            // A false result from SetIconByFound clears the flag, so the achievement needs every
            // icon to report true; an empty icons list leaves the flag true.
            if (!icons[i].SetIconByFound())
            {
                isAllCollected = false;
            }
        }
        if (isAllCollected)
        {
            RecordManager.Instance.UnlockAchievementByKey("TOWN_CollectAllItem");
        }

        foreach (UIGrid tempGrid in grids)
        {
            tempGrid.Reposition();
        }
        table.Reposition();

        // An icon remembered in openedIcon keeps focus; otherwise focus goes to the first icon of
        // the first grid and the scroll view returns to its start.
        if (openedIcon != null)
        {
            UIManager.Instance.SetNavigation(openedIcon.gameObject);
        }
        else
        {
            UIManager.Instance.SetNavigation(grids[0].transform.GetComponentInChildren<ItemGuideIcon>().gameObject);
            scrollView.ResetPosition();
        }
    }

    private int ComparerRank(ItemData lhs, ItemData rhs)
    {
        // Keys are compared in order: item type, rarity, the sub-type for that item type (name for
        // QUEST), cost, then name. Types with no case here skip straight to cost. For example, two
        // CONSUMABLE items with equal rarity and consumableType but costs 50 and 80 compare as -1,
        // so the cheaper one comes first.
        int rank = lhs.itemType.CompareTo(rhs.itemType);

        if (rank == 0)
            rank = lhs.itemRarity.CompareTo(rhs.itemRarity);

        if (rank == 0)
        {
            switch (lhs.itemType)
            {
                case ITEMTYPE.WEAPON:
                    rank = lhs.weaponType.CompareTo(rhs.weaponType);
                    break;
                case ITEMTYPE.OFFHAND:
                    rank = lhs.offhandType.CompareTo(rhs.offhandType);
                    break;
                case ITEMTYPE.CLOTHES:
                    rank = lhs.clothesType.CompareTo(rhs.clothesType);
                    break;
                case ITEMTYPE.ACCESSORY:
                    rank = lhs.accessoryType.CompareTo(rhs.accessoryType);
                    break;
                case ITEMTYPE.CONSUMABLE:
                    rank = lhs.consumableType.CompareTo(rhs.consumableType);
                    break;
                case ITEMTYPE.MATERIAL:
                    rank = lhs.materialType.CompareTo(rhs.materialType);
                    break;
                case ITEMTYPE.QUEST:
                    rank = lhs.itemName.CompareTo(rhs.itemName);
                    break;
            }
        }

        if (rank == 0)
        {
            rank = lhs.itemCost.CompareTo(rhs.itemCost);
        }

        if (rank == 0)
        {
            rank = lhs.itemName.CompareTo(rhs.itemName);
        }
        return rank;
    }
}
