using System.Collections.Generic;
using UnityEngine;

// The sub-menu buttons of one town menu, named after it.
public class SubMenuButtons : MonoBehaviour
{
    public List<TownSubTab> buttons;
}
