/*
 * Tab button for a MainMenu. Each frame it plays its scale tween and whitens its label while the
 * menu is active and enabled, and otherwise resets the tween and grays the label. Clicking opens
 * the menu through UIManager.
 */
using Rewired;
using UnityEngine;

public class MainMenuButton : MonoBehaviour
{
    private void Awake()
    {
        UM = UIManager.Instance;
    }

    public virtual void Update()
    {
        if (menu != null)
        {
            if (menu.isActiveAndEnabled)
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

    public virtual void OnClick()
    {
        if (menu != null)
        {
            UM.OpenMainMenu(menu, false);
        }
    }

    public MainMenu menu;
    public TweenScale tween;
    public UILabel menuName;
    private UIManager UM;
}
