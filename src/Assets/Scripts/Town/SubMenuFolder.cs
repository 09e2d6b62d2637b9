using UnityEngine;

// A folder of a menu's list: the grid that holds the slots of one kind (the item type, or the folder's name).
public class SubMenuFolder : MonoBehaviour
{
    public ITEMTYPE type;
    public UIGrid grid;
}
