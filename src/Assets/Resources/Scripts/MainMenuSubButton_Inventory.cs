/*
 * Inventory-tab variant. A click asks UIManager to activate the tab for itemType. Each frame the
 * button shows a white label and yellow icon while the inventory's open tab matches, using the
 * UISprite on its own object.
 */
using Rewired;
using UnityEngine;

public class MainMenuSubButton_Inventory : MainMenuSubButton
{
    private void Start()
    {
        icon = GetComponent<UISprite>();
    }


    public override void OnClick()
    {
        UIManager.Instance.ActivateInventoryTab(itemType);
    }

    public override void Update()
    {
        if (UIManager.Instance.inventory.openedTab == itemType)
        {
            this.tween.PlayForward();
            menuName.color = Color.white;
            icon.color = Color.yellow;
        }
        else
        {
            this.tween.ResetToBeginning();
            menuName.color = Color.gray;
            icon.color = Color.white;
        }
    }

    public ITEMTYPE itemType;
    public UISprite icon;
}
