/*
 * Owns the party bar: it binds HeroIndicater entries to GameManager's entry heroes and switches
 * key navigation between hero entries, dungeon skill buttons and buff icons. SwitchHeroSelect
 * turns hero selection on or off and swaps the gamepad hint icons. SwitchBuffShow does the same
 * for browsing buffs and condition icons, also locking town menu navigation while it is on.
 * HeroIndicater reads dungeonSkillButtons, dungeonSkillGrid and lastSelectedHero from here.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyControl : MonoBehaviour
{
    public TweenPosition tween;
    public UIGrid grid;
    public List<HeroIndicater> heroIndicaters;
    public UIGrid dungeonSkillGrid;
    public List<CommandButton> dungeonSkillButtons;
    public List<GamePadIcon> gamePadIcons;
    public HeroIndicater lastSelectedHero;

    GameManager m_GM;

    GameManager GM
    {
        get
        {
            if (m_GM == null)
            {
                m_GM = GameManager.Instance;
            }

            return m_GM;
        }
        set { m_GM = value; }
    }

	void Start ()
    {
        InitializeHeroIndicaters();
	}

    public void InitializeHeroIndicaters()
    {
        //manipulate skill grid
        foreach (CommandButton cmdBtn in UIManager.Instance.party.dungeonSkillButtons)
        {
            cmdBtn.gameObject.SetActive(false);
        }

        // Every entry is hidden, then Initialize re-enables one per entry hero, so entry i matches
        // GM.entryHero[i]; there must be at least that many entries, and extras stay hidden.
        foreach (HeroIndicater HI in heroIndicaters)
        {
            HI.gameObject.SetActive(false);
        }

        //set hero
        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            heroIndicaters[i].Initialize(GM.entryHero[i]);
        }

        grid.Reposition();

        // Starts with hero selection off, which also clears target marks and sets the hint icons.
        SwitchHeroSelect(false);

        // from and to get the same x, so the position tween holds the bar at 400 in town and 0 in
        // any other flow.
        if (GM.gameFlow == GameFlow.Town)
        {
            tween.from.x = 400;
            tween.to.x = 400;
        }
        else
        {
            tween.from.x = 0;
            tween.to.x = 0;
        }
    }

    public HeroIndicater GetActivatedHeroIndicator()
    {
        for (int i = 0; i < heroIndicaters.Count; i++)
        {
            // Returns the first entry whose select light is active and enabled, and entry 0 when
            // none is.
            if (heroIndicaters[i].selectLight.isActiveAndEnabled)
            {
                return heroIndicaters[i];
            }
        }
        return heroIndicaters[0];
    }

    public void SwitchHeroSelect(bool isSelect, bool closeCommandBG = true)
    {
        foreach (HeroIndicater heroIndicater in heroIndicaters)
        {
            heroIndicater.keyNav.enabled = isSelect;
        }

        foreach (CommandButton cmdBtn in dungeonSkillButtons)
        {
            cmdBtn.keyNav.enabled = isSelect;
        }

        if (isSelect)
        {
            // Turning selection on sends focus to the selected hero, or to the first one.
            UIManager.Instance.SetNavigation(GetActivatedHeroIndicator().gameObject);
        }
        else
        {
            foreach (HeroIndicater heroIndicater in heroIndicaters)
            {
                heroIndicater.targetIcon.enabled = false;
            }

            foreach (CommandButton cmdBtn in dungeonSkillButtons)
            {
                cmdBtn.arrow.enabled = false;
            }

            // The command panel closes only when closeCommandBG is set and UIManager.controllerID
            // is 2 or more; NGUI's selected and hovered objects are then cleared so no entry keeps
            // focus or hover.
            if (closeCommandBG && UIManager.Instance.controllerID >= 2)
            {
                UIManager.Instance.CloseCommandBG(true);
            }
            UICamera.selectedObject = null;
            UICamera.hoveredObject = null;
        }

        // In the dungeon, hint icons 0 and 1 swap with the selection state; in other flows both
        // are hidden with their key labels cleared.
        if (GM.gameFlow == GameFlow.Dungeon)
        {
            if (isSelect)
            {
                gamePadIcons[0].gameObject.SetActive(false);
                gamePadIcons[1].gameObject.SetActive(true);
            }
            else
            {
                gamePadIcons[1].gameObject.SetActive(false);
                gamePadIcons[0].gameObject.SetActive(true);
            }
        }
        else
        {
            gamePadIcons[0].gameObject.SetActive(false);
            gamePadIcons[0].keyLabel.text = string.Empty;
            gamePadIcons[1].gameObject.SetActive(false);
            gamePadIcons[1].keyLabel.text = string.Empty;
        }
    }

    public void SwitchBuffShow(bool isShow)
    {
        foreach (HeroIndicater heroIndicater in heroIndicaters)
        {
            foreach(BuffIcon buffIcon in heroIndicater.buffs)
            {
                buffIcon.keyNav.enabled = isShow;
            }
            heroIndicater.conditionIcon.keyNav.enabled = isShow;
        }

        // While buffs are browsed, town menu buttons lose key navigation so focus cannot reach
        // them; they get it back when browsing ends.
        if(GM.gameFlow == GameFlow.Town)
        {
            foreach(GameObject menu in Singleton<TownManager>.Instance.menuButtons)
            {
                menu.GetComponent<UIKeyNavigation>().enabled = !isShow;
            }
        }
        TimeIcon timeIcon = FindObjectOfType<TimeIcon>();
        if(timeIcon != null)
        {
            timeIcon.keyNav.enabled = isShow;
        }

        // Hint icons 2 and 3 swap with the buff-browsing state.
        gamePadIcons[2].gameObject.SetActive(!isShow);
        gamePadIcons[3].gameObject.SetActive(isShow);

        if (isShow)
        {
            // Focus goes to the first active buff icon, scanning heroes and then their buffs in
            // order, and returns; with no active buff it lands on the first hero's condition icon.
            for (int i = 0; i < heroIndicaters.Count; i++)
            {
                for(int j = 0; j < heroIndicaters[i].buffs.Count; j++)
                {
                    if (heroIndicaters[i].buffs[j].gameObject.activeInHierarchy)
                    {
                        UIManager.Instance.SetNavigation(heroIndicaters[i].buffs[j].gameObject);
                        return;
                    }
                }
            }
            UIManager.Instance.SetNavigation(heroIndicaters[0].conditionIcon.gameObject);
        }
        else
        {
            foreach (HeroIndicater heroIndicater in heroIndicaters)
            {
                foreach (BuffIcon buffIcon in heroIndicater.buffs)
                {
                    // Each buff icon's OnDisable is called directly to clear its state, and the
                    // buff tooltip and skill info windows are closed.
                    buffIcon.OnDisable();
                }
            }
            UIManager.Instance.buffToolTip.window.SetActive(false);
            UIManager.Instance.skillInfo.window.SetActive(false);
            UICamera.hoveredObject = null;

            if(GM.gameFlow == GameFlow.Town)
            {
                Singleton<TownManager>.Instance.SetNavTownMenuButton();
            }
        }
    }

    public void NGUI_OpenInventory()
    {
        // The command panel is closed and the consumables tab set before the menu opens, so the
        // inventory opens on that tab.
        UIManager.Instance.CloseCommandBG(true);
        UIManager.Instance.inventory.openedTab = ITEMTYPE.CONSUMABLE;
        UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[1], true);
    }
}
