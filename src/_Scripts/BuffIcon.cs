/*
 * Shows one buff or debuff as an icon with its stack count, and opens and closes the buff tooltip
 * that UIManager shares with other icons. Initialize must run before any hover, because OnHover
 * reads buff without checking it.
 */
using UnityEngine;
using ECM;

public class BuffIcon : MonoBehaviour
{
    public UISprite icon;
    public BuffDebuff buff;
    public UILabel stack;
    public UISprite box;
    public UIKeyNavigation keyNav;
    void OnHover(bool isOver)
    {
        if(isOver)
        {
            UIManager.Instance.ShowBuffTooltip(buff,buff.MakeDescription(),transform);
            // The highlight box appears only when controllerID is non-zero. With a zero ID,
            // hovering opens just the tooltip.
            if (UIManager.Instance.controllerID != 0)
            box.enabled = true;
        }

        else
        {
            UIManager.Instance.buffToolTip.window.SetActive(false);
            box.enabled = false;
        }
    }

    public void Initialize(BuffDebuff chaBuff)
    {
        buff = chaBuff;
        icon.spriteName = buff.icon.spriteName;
        // A single stack shows no number, so the label is cleared rather than showing 1.
        if (buff.stack > 1)
        {
            stack.text = buff.stack.ToString();
        }

        else
        {
            stack.text = string.Empty;
        }
    }

    public void OnDisable()
    {
        // The tooltip is shared, so it is closed only when it currently shows this icon's buff. A
        // tooltip opened by another icon is left open.
        if(UIManager.Instance.buffToolTip.openedBuff != null && UIManager.Instance.buffToolTip.openedBuff == buff)
        {
            UIManager.Instance.buffToolTip.window.SetActive(false);
        }

        box.enabled = false;
    }
    
}
