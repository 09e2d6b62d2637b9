/*
 * Sub-tab button. A click hides every sibling sub-menu listed on the parent menu, shows its own
 * sub-menu and plays a sound, and when nothing is hovered it moves navigation to navObj. Update
 * highlights the button while subMenu is active.
 */
using Rewired;
using UnityEngine;

public class MainMenuSubButton : MainMenuButton
{
    public override void OnClick()
    {
        foreach (MainMenuSubButton s in menu.subMenuButtons)
        {
            s.subMenu.gameObject.SetActive(false);
        }
        // Cleared before showing the sub-menu, so the null check below only sees hover set after
        // it appears.
        UICamera.hoveredObject = null;

        subMenu.SetActive(true);
        SoundManager.Instance.PlaySound("ItemPickUp");
        if (UICamera.hoveredObject == null)
        {
            if (navObj != null)
            {
                UIManager.Instance.SetNavigation(navObj);
            }
        }
    }

    public override void Update()
    {
        if (subMenu != null)
        {
            if (subMenu.activeSelf)
            {
                this.tween.PlayForward();
                menuName.color = Color.white;
            }
            else
            {
                this.tween.ResetToBeginning();
                menuName.color = Color.gray;
            }
        }
    }

    public GameObject subMenu;
    public UISprite noticeIcon;
    public GameObject navObj;
}
