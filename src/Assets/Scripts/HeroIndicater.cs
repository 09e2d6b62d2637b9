/*
 * Drives one party-bar entry: it shows a hero's portrait, HP/MP/armor sliders and buff icons, and
 * turns clicks and hover into hero selection or command targeting. While UIManager's command panel
 * is open, a click hands this hero to RunCommand, which fills GameManager's shared target list
 * from the pending command's target number and fires the executer's animation trigger. Otherwise a
 * click selects this hero and rebuilds the dungeon skill buttons held by the PartyControl.
 * Targeting across lines relies on party.heroIndicaters and GM.entryHero sharing the same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroIndicater : MonoBehaviour
{
    public HeroControl hero;
    public UISprite portrait;
    public UILabel label_name;
    public UISprite levelupIcon;
    public ConditionIcon conditionIcon;
    public UIGrid buffGrid;
    public UISprite targetIcon;
    public UISlider slider_HP;
    public UISlider slider_MP;
    public UISlider slider_armor;
    public UISprite selectLight;
    public TweenScale tween;
    public List<BuffIcon> buffs;
    public PartyControl party;
    public UIKeyNavigation keyNav;
    public GameObject buffIconPrefab;

    UIManager m_UM;
    GameManager m_GM;
    ItemManager m_IM;

    #region Custom Getter
    /// <summary>
    /// The singleton is cached on first read; GM and IM follow the same pattern.
    /// </summary>
    UIManager UM
    {
        get
        {
            if (m_UM == null)
            {
                m_UM = UIManager.Instance;
            }

            return m_UM;
        }
        set { m_UM = value; }
    }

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

    ItemManager IM
    {
        get
        {
            if (m_IM == null)
            {
                m_IM = ItemManager.Instance;
            }

            return m_IM;
        }
        set { m_IM = value; }
    }
    #endregion

    public void Initialize(HeroControl heroCon)
    {
        gameObject.SetActive(true);
        hero = heroCon;
        // Heroes holding the first of GameManager's ariaPassives get a portrait sprite named from
        // their character name instead of the data's portrait image.
        if (hero.stats.passives.Contains(GM.ariaPassives[0]))
        {
            portrait.spriteName = "Portrait_" + hero.stats.characterName;
        }
        else
        {
            portrait.spriteName = hero.data.portraitImg;
        }
        label_name.text = Localization.Get(hero.stats.characterName);
        conditionIcon.cha = hero.stats;
        conditionIcon.ChangeState();
        // Every entry starts deselected; only a click calls ActivateHero(true).
        ActivateHero(false);
    }

    void OnClick()
    {
        // A right click opens the hero info menu in any game flow, before the dungeon checks.
        if (UICamera.currentKey == KeyCode.Mouse1)
        {
            OpenHeroInfo();
            return;
        }

        if (GM.gameFlow == GameFlow.Dungeon)
        {
            // With the command panel open, clicking a hero picks it as the target instead of
            // selecting it.
            if (UM.commandBG.activeSelf)
            {
                RunCommand();
            }
            else
            {
                // Every entry is deselected first, so only one hero shows the select light at a
                // time.
                foreach(HeroIndicater _hero in party.heroIndicaters)
                {
                    _hero.ActivateHero(false);
                }
                
                ActivateHero(true);
                SoundManager.Instance.PlaySound("ItemPickUp");
            }
            // Set on both paths, so it records the hero last clicked, whether selected or
            // targeted.
            party.lastSelectedHero = this;
        }
    }

    void OnHover(bool isOver)
    {
        // The target preview runs only while a command is pending with an executer.
        if (UM.commandBG.activeSelf && GM.CmC != null && GM.CmC.commandExecuter != null)
        {
            if(isOver)
            {
                // For NOSELF commands the executer's own entry gets no mark; in every other case
                // the hovered hero is marked.
                if(GM.CmC.targetNumber != TARGETNUMBER.NOSELF || GM.CmC.commandExecuter != hero.stats)
                {
                    targetIcon.enabled = true;
                }
                
                if (GM.CmC.targetNumber == TARGETNUMBER.ONELINE || GM.CmC.targetNumber == TARGETNUMBER.FRONTLINE || GM.CmC.targetNumber == TARGETNUMBER.BACKLINE)
                {
                    // Line-type commands also mark every entry hero sharing the hovered hero's
                    // cha_Position; index i is reused for heroIndicaters, which PartyControl
                    // filled in entryHero order.
                    for (int i = 0; i < GM.entryHero.Count; i++)
                    {
                        if (GM.entryHero[i].stats.cha_Position == hero.stats.cha_Position)
                        {
                            party.heroIndicaters[i].targetIcon.enabled = true;
                        }
                    }
                }

                if (GM.CmC.targetNumber == TARGETNUMBER.ALL)
                {
                    for (int i = 0; i < party.heroIndicaters.Count; i++)
                    {
                        party.heroIndicaters[i].targetIcon.enabled = true;
                    }
                }
            }
            else
            {
                // Leaving any entry clears the marks on every entry, not just this one.
                foreach(HeroIndicater _hero in party.heroIndicaters)
                {
                    _hero.targetIcon.enabled = false;
                }
            }
        }

        // The scale changes on hover even while the icon is hidden, so it is already enlarged when
        // it gets enabled.
        if (isOver)
        {
            targetIcon.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
        }
        else
        {
            targetIcon.transform.localScale = Vector3.one;
        }

        // With key navigation on, the icon's visibility follows hover directly, overriding what
        // the targeting block set above.
        if(keyNav.enabled)
        {
            targetIcon.enabled = isOver;
        }
    }

    void OnDisable()
    {
        // Reset so a re-enabled entry starts without a leftover mark or hover scale.
        targetIcon.enabled = false;
        targetIcon.transform.localScale = Vector3.one;
    }

    public void RunCommand()
    {
        if (GM.CmC != null && GM.CmC.commandExecuter != null)
        {
            // The panel is closed and input blocked before targets are resolved; only the early
            // return below unblocks input here.
            UM.CloseCommandBG(false);
            UM.PreventInput(true);
            foreach(HeroIndicater _hero in party.heroIndicaters)
            {
                _hero.targetIcon.enabled = false;
            }
            if(GM.CmC.item != null)
            {
                // Item commands also turn off hero-select navigation; the second argument lets it
                // close the command panel when controllerID is 2 or more.
                UM.party.SwitchHeroSelect(false, true);
            }

            GM.targetList.Clear();
            var command = GM.CmC;
            // commandTargets is the same list object as GM.targetList, so each Add below fills the
            // game manager's list directly.
            List<CharacterStats> commandTargets = GM.targetList;

            // A NOSELF command aimed at its own user, or a click with touch ID -2 (NGUI's right
            // mouse button), is dropped with input restored and the target list left empty.
            if ((command.targetNumber == TARGETNUMBER.NOSELF && command.commandExecuter == hero.stats) || UICamera.currentTouchID == -2)
            {
                UM.PreventInput(false);
                return;
            }

            // Single-target kinds take just the clicked hero; the loop below adds line or
            // whole-party targets.
            if (command.targetNumber == TARGETNUMBER.SELF || command.targetNumber == TARGETNUMBER.ONE || command.targetNumber == TARGETNUMBER.NOSELF)
            {
                commandTargets.Add(hero.stats);
            }
            for (int i = 0; i < GM.entryHero.Count; i++)
            {
                if (command.targetNumber == TARGETNUMBER.ONELINE || command.targetNumber == TARGETNUMBER.FRONTLINE || command.targetNumber == TARGETNUMBER.BACKLINE)
                {
                    // Line kinds add every entry hero sharing the clicked hero's cha_Position, the
                    // clicked hero included.
                    if (hero.stats.cha_Position == GM.entryHero[i].stats.cha_Position)
                    {
                        commandTargets.Add(GM.entryHero[i].stats);
                    }
                }

                if (command.targetNumber == TARGETNUMBER.ALL)
                {
                    commandTargets.Add(GM.entryHero[i].stats);
                }
            }

            command.commandExecuter.ChaAni.animator.SetTrigger(command.aniTrigger);
            if (command.attackType == ATTACKTYPE.HEAL || command.attackType == ATTACKTYPE.HEALBUFF)
            {                
                // For heals the aid speech pops up over the executer, unless the only target is
                // the executer itself, as in a self-heal.
                if (!(GM.targetList.Count == 1 && GM.targetList[0] == command.commandExecuter))
                {
                    UM.PopupAidSpeech(command.commandExecuter, command.commandExecuter.ChaBUI.barPosition.transform, false);
                }
            }
        }
    }

    public void OpenHeroInfo()
    {
        UM.selectedHero = hero;
        UM.OpenMainMenu(UM.mainMenus[0], false);
        SoundManager.Instance.PlaySound("ItemPickUp");
    }

    public void ActivateHero(bool isActivate)
    {
        // The tween plays forward on activation and in reverse on deactivation.
        tween.Play(isActivate);
        selectLight.enabled = isActivate;

        if (isActivate)
        {
            // The skill grid is rebuilt for this hero, then focus goes to the first skill button
            // active in the hierarchy.
            SetDungeonSkillGrid();
            for (int i = 0; i < party.dungeonSkillButtons.Count; i++)
            {
                if (party.dungeonSkillButtons[i].gameObject.activeInHierarchy)
                {
                    UM.SetNavigation(party.dungeonSkillButtons[i].gameObject, false);
                    break;
                }
            }
        }
    }

    public void SetDungeonSkillGrid()
    {
        foreach (CommandButton button in party.dungeonSkillButtons)
        {
            button.gameObject.SetActive(false);
        }
        // Button 0 is shown for every hero, so skill buttons start at index 1.
        party.dungeonSkillButtons[0].gameObject.SetActive(true);

        int j = 1;
        for (int i = 0; i < hero.stats.skills.Count; i++)
        {
            // A skill takes a button only if it is a dungeon skill and the hero's level meets its
            // levelCondition; buttons fill in skill order.
            if (hero.stats.skills[i].isDungeonSkill && hero.stats.level >= hero.stats.skills[i].levelCondition)
            {
                party.dungeonSkillButtons[j].Initialize(hero.stats, hero.stats.skills[i]);
                // When CalculateCost returns false the cost text is drawn on the icon; otherwise
                // cost text and tints are reset, because buttons are reused between heroes.
                if (!party.dungeonSkillButtons[j].skill.CalculateCost(hero.stats, party.dungeonSkillButtons[j]))
                {
                    party.dungeonSkillButtons[j].ShowCostTextOnIcon();
                }
                else
                {
                    party.dungeonSkillButtons[j].costText.text = null;
                    party.dungeonSkillButtons[j].GetComponent<UISprite>().color = Color.white;
                    party.dungeonSkillButtons[j].skillName.color = Color.white;
                }
                j++;
                // Stops once the last button is filled; later matching skills get no button.
                if (j == party.dungeonSkillButtons.Count)
                {
                    break;
                }
            }
        }
        party.dungeonSkillGrid.Reposition();
    }

    void Update()
    {
        if (hero != null)
        {
            // The HP slider holds the fraction missing: 30 of 100 HP gives 0.7 and full health
            // gives 0. MP and armor show the fraction held.
            slider_HP.value = 1 - (float)hero.stats.HP / hero.stats.maxHP;
            slider_MP.value = (float)hero.stats.MP / hero.stats.maxMP;
            slider_armor.value = (float)hero.stats.armor / hero.stats.maxArmor;
            levelupIcon.enabled = hero.stats.CheckPassiveActivatable();

            // Icons whose buff reference is null are hidden; the loops below reassign the rest.
            foreach (BuffIcon buffIcon in buffs)
            {
                if (buffIcon.buff == null)
                {
                    buffIcon.gameObject.SetActive(false);
                }
            }

            // The icon pool only grows: one icon is instantiated under the buff grid for each buff
            // beyond the pool size, and none is destroyed when buffs end.
            for (int i = 0; i < hero.stats.buffs.Count; i++)
            {
                //add BuffIcon
                if (i + 1 > buffs.Count)
                {
                    GameObject _buffIcon_object = Instantiate(buffIconPrefab, buffGrid.transform);
                    BuffIcon _buffIcon = _buffIcon_object.GetComponent<BuffIcon>();
                    buffs.Add(_buffIcon);
                }
            }

            // Icon i shows buff i and icons past the buff count are hidden, so with 2 buffs and 4
            // icons, icons 2 and 3 are off.
            for (int i = 0; i < buffs.Count; i++)
            {
                if (i + 1 > hero.stats.buffs.Count)
                {
                    buffs[i].gameObject.SetActive(false);
                }
                else
                {
                    buffs[i].gameObject.SetActive(true);
                    buffs[i].Initialize(hero.stats.buffs[i]);
                }
            }
            buffGrid.Reposition();
        }
    }
}
