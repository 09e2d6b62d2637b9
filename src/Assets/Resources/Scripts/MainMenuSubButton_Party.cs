/*
 * Party sub-tab. Like the base click, it hides sibling sub-menus and shows its own. It then picks
 * a navigation target: navObj if set, otherwise the first hero slot when no hero is selected,
 * otherwise the slot holding the selected hero.
 */
using Rewired;
using UnityEngine;

public class MainMenuSubButton_Party : MainMenuSubButton
{
    public override void OnClick()
    {
        foreach (MainMenuSubButton s in menu.subMenuButtons)
        {
            s.subMenu.gameObject.SetActive(false);
        }
        NGUITools.SetActive(subMenu, true);

        SoundManager.Instance.PlaySound("ItemPickUp");

        if(navObj != null)
        {
            UIManager.Instance.SetNavigation(navObj);
        }
        else if (UIManager.Instance.selectedHero == null)
        {
            UIManager.Instance.SetNavigation(menu_Party.heroSlots[0].gameObject);
        }
        else
        {
            // Slots are matched by hero reference; if none matches, navigation is left unchanged.
            for(int i = 0; i < menu_Party.heroSlots.Count; i++)
            {
                if(menu_Party.heroSlots[i].hero == UIManager.Instance.selectedHero)
                {
                    UIManager.Instance.SetNavigation(menu_Party.heroSlots[i].gameObject);
                }
            }
        }
    }

    public MainMenu_Party menu_Party;
}
