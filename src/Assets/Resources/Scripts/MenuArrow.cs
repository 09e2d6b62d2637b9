/*
 * Component exposing Click with a left flag, holding private lists of menu buttons.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public class MenuArrow : MonoBehaviour
{
    public void Click(bool isLeft)
    {
    }

    private List<MainMenuButton> mainMenuButtons;
    private List<MainMenuSubButton> subMenuButtons;
}
