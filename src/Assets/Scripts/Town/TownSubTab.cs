using UnityEngine;

// A tab or sub-menu button of a town menu: its UIButton does the work, TurnOnOff lights the chosen one.
public class TownSubTab : MonoBehaviour
{
    public UIButton button;
    public UILabel label;

    public void TurnOnOff(bool isOn)
    {
        label.color = isOn ? Color.white : Color.gray;
    }
}
