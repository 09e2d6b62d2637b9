/*
 * Fills one hero row in the party main menu with portrait, job, level, position and colored
 * HP/MP/armor/exp readouts, refreshing the numbers every frame from the hero's stats. Clicking the
 * row makes the hero UIManager's selected hero and refreshes the preview, traits, explore skills
 * and any open sub-menu to match. Each frame the row also compares its hero with
 * UIManager.selectedHero to light and pulse itself, so only the selected row stays highlighted.
 */
using UnityEngine;

public class HeroSlot : MonoBehaviour
{
    public HeroControl hero;
    public CharacterStats stats;
    public CharacterData data;
    public UISprite portrait;
    public UILabel heroName;
    public UILabel heroJob;
    public UILabel heroLevel;
    public UISprite levelupIcon;
    public ConditionIcon conditionIcon;
    public UILabel HP;
    public UILabel MP;
    public UILabel armor;
    public UILabel exp;
    public UISlider slider_HP;
    public UISlider slider_MP;
    public UISlider slider_armor;
    public UISlider slider_exp;
    public UIGrid buffGrid;
    public UISprite targetIcon;
    public UISprite selectedLight;
    public TweenScale tween;
    public UILabel position;
    public MainMenu_Party party;

    UIManager m_UM;
    GameManager m_GM;
    ItemManager m_IM;

    #region Custom Getter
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

    void OnHover(bool isOver)
    {
        targetIcon.enabled = isOver;
    }

    void OnDisable()
    {
        targetIcon.enabled = false;
    }

    void OnClick()
    {
        SetHeroInfo();
    }

    public void SetHeroInfo()
    {
        if (UM != null)
        {
            UM.selectedHero = hero;
            UM.ShowPreviewCharacter();
            UM.SetTrait(stats);
            UM.SetExploreSkill(stats);
            // Open sub-menus are switched off and back on so their disable and enable handlers run
            // again for the newly selected hero.
            for (int i = 0; i < UM.mainMenus[0].subMenuButtons.Count; i++)
            {
                if (UM.mainMenus[0].subMenuButtons[i].subMenu.activeInHierarchy)
                {
                    UM.mainMenus[0].subMenuButtons[i].subMenu.SetActive(false);
                    UM.mainMenus[0].subMenuButtons[i].subMenu.SetActive(true);
                }

            }
            UM.ActivateFireSuccesionButtons();
            ItemManager.Instance.SetActiveEquipSlotItem();
            SoundManager.Instance.PlaySound("ItemPickUp");
            // Focus moves to this row once the refresh is done.
            UM.SetNavigation(this.gameObject);
        }
    }

    public void Initialize(HeroControl heroCon)
    {
        hero = heroCon;
        stats = hero.stats;
        data = hero.data;
        conditionIcon.cha = stats;

        // Names that pass GameManager's important-character check use a portrait sprite built from
        // the name; others use the data's portrait image.
        if (GM.CheckImportantCharacterName(stats.characterName))
        {
            portrait.spriteName = "Portrait_" + stats.characterName;
        }
        else
        {
            portrait.spriteName = data.portraitImg;
        }
        
        heroName.text = Localization.Get(stats.characterName);
        heroJob.text = Localization.Get(stats.job.ToString());
        heroLevel.text = stats.level.ToString();
        // Only heroes in the entry party get a position label; any other hero's label is emptied.
        if (GM.entryHero.Contains(heroCon))
        {
            position.text = Localization.Get(stats.cha_Position.ToString());
        }
        else
        {
            position.text = string.Empty;
        }
    }

    void Update()
    {
        if (stats != null)
        {
            // The bracketed hex codes are NGUI color tags: the current value is red at 20% of max
            // or less, orange below max, white when full. For example 15/100 is red, 50/100 orange
            // and 100/100 white; the slash and max stay white.
            if ((float)stats.HP / stats.maxHP <= 0.2f)
            {
                HP.text = "[FF0000]" + stats.HP + "[FFFFFF]/" + stats.maxHP;
            }
            else if (stats.HP < stats.maxHP)
            {
                HP.text = "[FF8000]" + stats.HP + "[FFFFFF]/" + stats.maxHP;
            }
            else
            {
                HP.text = "[FFFFFF]" + stats.HP + "[FFFFFF]/" + stats.maxHP;
            }

            if ((float)stats.MP / stats.maxMP <= 0.2f)
            {
                MP.text = "[FF0000]" + stats.MP + "[FFFFFF]/" + stats.maxMP;
            }
            else if (stats.MP < stats.maxMP)
            {
                MP.text = "[FF8000]" + stats.MP + "[FFFFFF]/" + stats.maxMP;
            }
            else
            {
                MP.text = "[FFFFFF]" + stats.MP + "[FFFFFF]/" + stats.maxMP;
            }

            // Armor turns red only at exactly zero with a nonzero max, so a hero with 0/0 armor
            // falls through to white.
            if (stats.armor == 0 && stats.maxArmor != 0)
            {
                armor.text = "[FF0000]" + stats.armor + "[FFFFFF]/" + stats.maxArmor;
            }
            else if (stats.armor < stats.maxArmor)
            {
                armor.text = "[FF8000]" + stats.armor + "[FFFFFF]/" + stats.maxArmor;
            }
            else
            {
                armor.text = "[FFFFFF]" + stats.armor + "[FFFFFF]/" + stats.maxArmor;
            }
            // Exp text and bar value both come from the level-up data, given current exp and
            // level.
            exp.text = stats.statsDB.levelUp.GetExpText(stats.exp, stats.level);
            slider_HP.value = (float)stats.HP / stats.maxHP;
            slider_MP.value = (float)stats.MP / stats.maxMP;
            // A zero maxArmor gives an empty armor bar instead of a division by zero.
            slider_armor.value = stats.maxArmor == 0 ? 0f : (float)stats.armor / stats.maxArmor;
            slider_exp.value = stats.statsDB.levelUp.GetExpBarValue(stats.exp, stats.level);
            levelupIcon.enabled = stats.CheckPassiveActivatable();
            heroLevel.text = stats.level.ToString();
        }
        if(hero != null && hero == UM.selectedHero)
        {
            selectedLight.enabled = true;
            // PlayForward is called every frame while selected; the else branch stops and rewinds
            // the tween so a deselected row goes back to its start scale.
            tween.PlayForward();
        }
        else
        {
            selectedLight.enabled = false;
            tween.enabled = false;
            tween.ResetToBeginning();
        }
    }
}
