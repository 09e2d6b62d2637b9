/*
 * Represents one recipe entry in the town crafting lists. SetItemInfo runs when the entry is
 * chosen. It clears the highlight on every entry in the smithy, alchemy and market catalogs,
 * highlights this one, fills the shared item info panel and material icons, and points the shared
 * craft button at this entry's OpenCraftWindow. Update runs every frame on each entry: it colors
 * the name by craftability and shows the held count. Only the entry the button targets enables or
 * grays the button. Awake caches keyNav and Start caches TM, and SetItemInfo and Update both
 * depend on those values.
 */
using Rewired;
using UnityEngine;

public class CraftingItem : MonoBehaviour
{
    private void Awake()
    {
        this.keyNav = base.GetComponent<UIKeyNavigation>();
    }

    public void SetItemInfo()
    {
        // All three catalogs are reset because the previously selected entry may sit in a
        // different catalog from this one.
        foreach (CraftingItem item in Singleton<TownManager>.Instance.craft.smithyCatalog)
        {
            item.selectedBG.enabled = false;
            item.itemName.color = Color.white;
        }
        foreach (CraftingItem item in Singleton<TownManager>.Instance.craft.alchemyCatalog)
        {
            item.selectedBG.enabled = false;
            item.itemName.color = Color.white;
        }
        foreach (CraftingItem item in Singleton<TownManager>.Instance.craft.marketCatalog)
        {
            item.selectedBG.enabled = false;
            item.itemName.color = Color.white;
        }
        this.selectedBG.enabled = true;
        this.itemName.color = Color.black;

        TM.craft.itemInfo.gameObject.SetActive(true);
        TM.craft.itemInfo.SetItemInfo(this.data, 0, TM.craft.itemInfo.icon, null);

        // Every material icon is hidden and cleared first, so a recipe with fewer materials leaves
        // no stale icons; e.g. after a 4-material recipe, choosing a 2-material one leaves icons 2
        // and 3 hidden.
        for (int i = 0; i < TM.craft.materialIcon.Count; i++)
        {
            TM.craft.materialIcon[i].gameObject.SetActive(false);
            TM.craft.materialIcon[i].data = null;
        }

        // Material i fills icon i, so materialIcon needs at least as many entries as
        // data.materials; a material with a null item leaves its icon hidden.
        for (int i = 0; i < this.data.materials.Count; i++)
        {
            if (this.data.materials[i].item != null)
            {
                TM.craft.materialIcon[i].data = this.data.materials[i].item;
                TM.craft.materialIcon[i].amount = this.data.materials[i].amount;
                TM.craft.materialIcon[i].gameObject.SetActive(true);
                TM.craft.materialIcon[i].icon.spriteName = this.data.materials[i].item.itemIconName;
                TM.craft.materialIcon[i].SetIconColor();
            }
        }

        // Icons 0 and 3 lead left back to this entry, so at least four material icons must exist.
        TM.craft.materialIcon[0].keyNav.onLeft = base.gameObject;
        TM.craft.materialIcon[3].keyNav.onLeft = base.gameObject;

        // Icon 3's data was cleared above unless this recipe filled it, so down from icon 0 only
        // moves to icon 3 when that icon is shown.
        if (TM.craft.materialIcon[3].data == null)
        {
            TM.craft.materialIcon[0].keyNav.onDown = TM.craft.materialIcon[0].gameObject;
        }
        else
        {
            TM.craft.materialIcon[0].keyNav.onDown = TM.craft.materialIcon[3].gameObject;
        }

        // Rewriting the first persistent delegate by target and method name makes the one shared
        // button act on the last selected entry; Update compares against this target.
        var onClick = TM.craft.craftButton.onClick;
        onClick[0].target = this;
        onClick[0].methodName = "OpenCraftWindow";

        TM.craft.materialGrid.Reposition();

        TM.selectedMenu.selectedObj = this.gameObject;

        SoundManager.Instance.PlaySound("ItemPickUp");
    }

    public void OpenCraftWindow()
    {
        // Only the highlighted entry opens the window; the craftable result is passed along with
        // the current sub-menu name.
        if (selectedBG.enabled == true)
        {
            UIManager.Instance.itemSell.OpenCraftWindow(this.data, this.data.CheckCraftable(), Singleton<TownManager>.Instance.selectedMenu.currentSubMenuName, this);
        }
    }

    private void Start()
    {
        this.TM = Singleton<TownManager>.Instance;
        GetComponent<UIDragScrollView>().scrollView = Singleton<TownManager>.Instance.craft.scroll;
        this.keyNav.onLeft = TM.selectedMenu.navHelper.gameObject;
    }

    private void Update()
    {
        // A CheckCraftable result above zero counts as craftable; only the entry the button
        // targets changes the button, so other entries never override it.
        if (this.data.CheckCraftable() > 0)
        {
            this.itemName.color = this.data.ReturnItemColor();
            if ((TM.craft.craftButton.onClick[0].target == this))
            {
                TM.craft.craftButton.enabled = true;
                TM.craft.craftButtonIcon.GrayScale(false);
            }
        }
        else
        {
            this.itemName.color = Color.gray;
            if ((TM.craft.craftButton.onClick[0].target == this))
            {
                TM.craft.craftButton.enabled = false;
                TM.craft.craftButtonIcon.GrayScale(true);
            }
        }

        // The held count label is hidden when the inventory holds none.
        int itemNum = ItemManager.Instance.CheckInventoryItem(this.data);
        if (itemNum > 0)
        {
            this.have.gameObject.SetActive(true);
            this.have.text = itemNum.ToString();
        }
        else
        {
            this.have.gameObject.SetActive(false);
        }
    }

    private void OnHover(bool isOver)
    {
        this.arrow.enabled = isOver;
    }

    private void OnDisable()
    {
        this.arrow.enabled = false;
    }

    public ItemData data;
    public UISprite icon;
    public UILabel itemName;
    public UISprite selectedBG;
    public UISprite arrow;
    public UILabel have;
    private TownManager TM;
    public UIKeyNavigation keyNav;
}
