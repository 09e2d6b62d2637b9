/*
 * Help window that shows either a help topic or a dead-hero notice, switching between the circle
 * frame with the topic icon and a greyed hero portrait. SetHelp also records the topic in
 * GM.helps. On disable, the window returns navigation to the last hovered object and, while in
 * town, to the town menu button.
 */
using System.Collections.Generic;
using UnityEngine;

public class Help : MonoBehaviour {
    public UILabel title;
    public UILabel description;
    public UISprite circleFrame;
    public UISprite helpIcon;
    public UISprite heroIcon;
    public UILabel heroName;
    public GameObject lastHoveredObj;
    public List<UIKeyNavigation> uiNavList = new List<UIKeyNavigation>();

    GameManager m_GM;
    private GameManager GM
    {
        get
        {
            if (m_GM == null)
            {
                m_GM = GameManager.Instance;
            }
            return m_GM;
        }
        set => m_GM = value;
    }

    public void SetHelp(string key)
    {
        title.text = Localization.Get(key);
        description.text = Localization.Get(key + "_Description");
        helpIcon.spriteName = key;
        circleFrame.gameObject.SetActive(true);
        if(heroIcon != null)
        {
            heroIcon.gameObject.SetActive(false);
        }
        // GM is null when no GameManager instance exists, and in that case nothing is recorded.
        if (GM != null)
        {
            // A key that is already present is set to true, while a new key is added as false. The
            // first SetHelp for an unseen key therefore stores false, and only a later call
            // changes it to true, which HelpSlot shows as grey.
            if (GM.helps.ContainsKey(key))
            {
                GM.helps[key] = true;
            }
            else
            {
                GM.helps.Add(key, false);
            }
        }
    }

    public void SetDeadHero(JOB job, string chaName)
    {
        title.text = Localization.Get("Dead");
        description.text = Localization.Get("HeroDidNotMakeIt");
        circleFrame.gameObject.SetActive(false);
        heroIcon.gameObject.SetActive(true);
        heroIcon.GrayScale();
        heroIcon.spriteName = "Portrait_" + job.ToString();
        heroName.text = Localization.Get(chaName);
    }

    void OnDisable()
    {
        if (lastHoveredObj != null)
        {
            UIManager.Instance.SetNavigation(lastHoveredObj, false);
        }
        if (GM.gameFlow == GameFlow.Town)
        {
            TownManager.Instance.SetNavTownMenuButton();
        }
    }
}
