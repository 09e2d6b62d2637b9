/*
 * Shows one passive in the talent window: its icon, name and required level, and whether the
 * selected hero holds it or is too low level for it. Clicking adds or removes the passive on
 * UIManager's selected hero, then toggles the owning PassiveWindow off and on so its OnEnable
 * rebuilds every icon and slot from the new state.
 */
using UnityEngine;

public class PassiveIcon : MonoBehaviour
{
    public UISprite icon;
    public UILabel label_name;
    public PassiveData passive;
    public GameObject locked;
    public UILabel label_level;
    public UISprite select;
    public UISprite hover;
    public UISprite activated;
    public PassiveWindow window;

    public virtual void Initialize(CharacterStats cha, PassiveData chaPassive, int level)
    {
        passive = chaPassive;
        icon.spriteName = "P_" + passive.name;
        icon.enabled = true;
        label_name.text = passive.ReturnPassiveName();

        // level is the required level; a hero below it gets the lock and grayscale, for example
        // level 3 on a level 2 hero.
        if (level > cha.level)
        {
            locked.SetActive(true);

            icon.GrayScale(true);
        }
        else
        {
            locked.SetActive(false);
            icon.GrayScale(false);
        }

        label_level.text = Localization.Get("Level") + " " + level;
        // Held passives are white with the activated mark; all others are tinted gray.
        if (cha.passives.Contains(passive))
        {
            activated.enabled = true;
            icon.color = Color.white;
        }
        else
        {
            activated.enabled = false;
            icon.color = Color.gray;
        }
        // Select mode is off after every Initialize; PassiveWindow.SetSelectMode turns it back on
        // for eligible icons.
        select.enabled = false;
        gameObject.SetActive(true);
    }

    void OnHover(bool isOver)
    {
        hover.enabled = isOver;

        if (isOver)
        {
            if (passive != null)
            {
                UIManager.Instance.OpenPassiveInfo(passive, transform, gameObject);
            }
        }
        else
        {
            UIManager.Instance.skillInfo.window.SetActive(false);
        }
    }

    void OnDisable()
    {
        hover.enabled = false;
        if (select != null)
        {
            select.enabled = false;
        }
    }

    public virtual void OnClick()
    {
        // The select mark wins: an icon in select mode adds the passive, otherwise an activated
        // one removes it, and with neither the hero is unchanged.
        if (select.enabled)
        {
            SoundManager.Instance.PlaySound("ButtonClick");
            passive.AddPassive(UIManager.Instance.selectedHero.stats);
            // Switching the window off and on reruns PassiveWindow.OnEnable for a full rebuild.
            window.gameObject.SetActive(false);
            window.gameObject.SetActive(true);
        }
        else if (activated.enabled)
        {
            SoundManager.Instance.PlaySound("ButtonClick");
            passive.RemovePassive(UIManager.Instance.selectedHero.stats);
            window.gameObject.SetActive(false);
            window.gameObject.SetActive(true);
        }
        UIManager.Instance.SetNavigation(gameObject);
    }
}
