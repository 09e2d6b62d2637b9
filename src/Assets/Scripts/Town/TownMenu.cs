using UnityEngine;

// A button of the town menu (its UIButton opens the menu): remembered as the last one hovered, for key navigation.
public class TownMenu : MonoBehaviour
{
    void OnHover(bool isOver)
    {
        if (isOver)
        {
            Singleton<TownManager>.Instance.lastHoveredMenu = this;
        }
    }
}
