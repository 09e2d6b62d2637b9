using System.Collections.Generic;
using UnityEngine;

// The window of the town menu that is open: its NPC, its sub-menus and the buttons that open them.
public class SelectedMenu : MonoBehaviour
{
    public UILabel menuName;
    public UILabel description;
    public UISprite icon;
    public UILabel NPCname;
    public UILabel speech;

    public List<SubMenuButtons> subMenuButtons;
    public List<GameObject> subMenu;
    public string currentSubMenuName;
    public TownSubTab currentButton;

    public UILabel subName;
    public UILabel subDescription;
    public UISprite subIcon;
    public TweenPosition subMenuTween;

    public GameObject navHelper;
    public GameObject selectedObj;
}
