/*
 * Draws one character's battle status bar from its CharacterStats: HP fill with delayed damage and
 * heal trails, MP, HP text, action-point icons, armor, buff icons and, while targeting, the chance
 * to hit. Update rebuilds all of this every frame, but only during GameFlow.Battle and only for
 * characters that are not summons. Hover and click are passed to cha.ChaBUI only when UIManager's
 * controllerID is non-zero. A click acts only while the select light is on and the BattleManager
 * is in the TARGET phase. Initialize lines the three HP fills up and turns off key navigation.
 */
using UnityStandardAssets.CrossPlatformInput;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class HP_Bar : MonoBehaviour
{
    // Character
    public CharacterStats cha;
    public BattleUI BUI;
    public BattleManager BM;

    // Status
    public UISprite hpSlider, damageSlider, healSlider;
    public UISprite mpSlider;
    public GameObject mpBar;
    public UILabel hpText;
    public UILabel nameLabel;
    public UIGrid  buffGrid;
    public GameObject[] turnIcon;

    public UIGrid turnGrid;

    public GameObject divideLine;
    public UISprite armorIcon;
    public UILabel armortext;

    public ConditionIcon conditionIcon;
    public GameObject icons;

    public UISprite selectLight;
    public UIKeyNavigation keyNav;

    public List<BuffIcon> buffIcons;
    public GameObject     buffIconPrefab;

    public void OnHover(bool isOver)
    {
        if (isOver)
        {
            if (UIManager.Instance.controllerID != 0)
            {
                selectLight.enabled = true;
                cha.ChaBUI.OnMouseEnter();
            }
        }
        else
        {
            if (UIManager.Instance.controllerID != 0)
                cha.ChaBUI.OnMouseExit();
            // Leaving the bar always turns the light off, even when ChaBUI is not notified.
            selectLight.enabled = false;
        }
    }

    private void OnDisable()
    {
        selectLight.enabled = false;
        // A disabled bar clears its highlight and its hover state on ChaBUI.
        cha.ChaBUI.OnMouseExit();
    }

    private void OnClick()
    {
        if (UIManager.Instance.controllerID != 0)
        {
            if (selectLight.enabled)
            {
                if (BM.playerPhase == PLAYERPHASE.TARGET)
                {
                    cha.ChaBUI.ClickExecute();
                }
            }
        }
    }

    public void Initialize()
    {
        // The float cast avoids integer division; for example, HP 30 of 120 gives 0.25. All three
        // fills start equal, so no trail shows.
        hpSlider.fillAmount     = (float)cha.HP / cha.maxHP;
        healSlider.fillAmount   = hpSlider.fillAmount;
        damageSlider.fillAmount = hpSlider.fillAmount;
        if (nameLabel != null)
        {
            nameLabel.text = Localization.Get(cha.characterName);
        }
        TurnOnOffKeyNav(false);
    }

    IEnumerator AdjustDamageBar()
    {
        // Runs only when HP fell below the shown fill and the panel is active. The HP and heal
        // fills jump at once. After 0.5 seconds the damage fill shrinks by 1.5 times the gap per
        // second, so any gap closes in about 0.67 seconds; a gap of 0.3 shrinks by 0.45 per
        // second.
        if ((float)cha.HP / cha.maxHP < hpSlider.fillAmount && BUI.HPMPPanel.isActiveAndEnabled)
        {
            hpSlider.fillAmount = (float)cha.HP / cha.maxHP;
            healSlider.fillAmount = hpSlider.fillAmount;
            float barGap = damageSlider.fillAmount - hpSlider.fillAmount;
            yield return new WaitForSeconds(0.5f);
            while (damageSlider.fillAmount > hpSlider.fillAmount)
            {
                damageSlider.fillAmount -= Time.deltaTime * barGap * 1.5f;
                yield return null;
            }
        }
        yield return null;
    }

    IEnumerator AdjustHealBar()
    {
        // Keeps watching for as long as the character is not a summon and hpSlider exists. After
        // each rise in HP, the heal fill jumps and, after 0.5 seconds, the HP and damage fills
        // climb together at 1.5 times the gap per second.
        while (cha.race != RACE.SUMMON && hpSlider != null)
        {
            if ((float)cha.HP / cha.maxHP > hpSlider.fillAmount && BUI.HPMPPanel.isActiveAndEnabled)
            {
                healSlider.fillAmount = (float)cha.HP / cha.maxHP;
                float barGap = healSlider.fillAmount - hpSlider.fillAmount;
                yield return new WaitForSeconds(0.5f);
                while (hpSlider.fillAmount < healSlider.fillAmount)
                {
                    hpSlider.fillAmount += Time.deltaTime * barGap * 1.5f;
                    damageSlider.fillAmount += Time.deltaTime * barGap * 1.5f;
                    yield return null;
                }
            }
            yield return null;
        }
    }

    void Update()
    {
        if (GameManager.Instance != null && cha.race != RACE.SUMMON && GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            // The text is rebuilt every frame using the label's color tags, red up to [-].
            hpText.text = "[FF0000]" + cha.HP + "/" + cha.maxHP + "[-]";
            hpText.enabled = false;
            hpText.enabled = true;
            if (cha.buffs.Count > 0)
            {
                // Only the first buff is checked; if it is COMA, the localized COMA text replaces
                // the HP numbers.
                if (cha.buffs[0].category == CATEGORY.COMA)
                {
                    hpText.text = "[FF0000]" + Localization.Get("COMA") + "[-]";
                 }
            }

            if (!cha.statsDB.isBoss)
            {
                // Bars that are not boss bars follow ChaBUI.barPosition, with y capped at 5 world
                // units.
                transform.position = new Vector3(cha.ChaBUI.barPosition.transform.position.x, cha.ChaBUI.barPosition.transform.position.y, 0f);
                if (transform.position.y > 5f)
                {
                    transform.position = new Vector3(cha.ChaBUI.barPosition.transform.position.x, 5f, 0f);
                }
            }
            if (mpSlider != null)
            {
                mpSlider.fillAmount = (float)cha.MP / cha.maxMP;
            }

            // Icons fill from the end of the array. With actionPoint 2, turnIcon[4] and [3] are
            // shown and [2] to [0] hidden, so the array needs at least five entries.
            for(int i = 0; i < 5; i++)
            {
                if(cha.actionPoint > i)
                {
                    turnIcon[4-i].SetActive(true);
                }
                else
                {
                    turnIcon[4 - i].SetActive(false);
                }
                turnGrid.Reposition();
            }

            // Total armor is armor plus additionalArmor. A positive total shows in yellow, zero
            // hides both icon and text, and a negative total shows in red.
            if (cha.armor + cha.additionalArmor > 0)
            {
                armorIcon.enabled = true;
                armortext.text = (cha.armor + cha.additionalArmor).ToString();
                armortext.color = Color.yellow;
            }
            else if (cha.armor + cha.additionalArmor == 0)
            {
                armorIcon.enabled = false;
                armortext.text = string.Empty;
            }
            else
            {
                armorIcon.enabled = true;
                armortext.text = (cha.armor + cha.additionalArmor).ToString();
                armortext.color = Color.red;
            }
            armortext.enabled = false;
            armortext.enabled = true;

            if (BM != null)
            {
                // The hit chance is added only for hostile commands that are not heal, heal-buff
                // or buff, only for non-summons, and only when the command's front-line or
                // back-line restriction matches this character's position.
                if (BM.playerPhase == PLAYERPHASE.TARGET && BM.CmC.targetRange != TARGETRANGE.FRIENDLY && cha.race != RACE.SUMMON && BM.CmC.attackType != ATTACKTYPE.HEAL && BM.CmC.attackType != ATTACKTYPE.HEALBUFF && BM.CmC.attackType != ATTACKTYPE.BUFF)
                {
                    if(!(BM.CmC.targetNumber == TARGETNUMBER.FRONTLINE && cha.cha_Position == CHA_POSITION.BACKLINE)
                        && !(BM.CmC.targetNumber == TARGETNUMBER.BACKLINE && cha.cha_Position == CHA_POSITION.FRONTLINE))
                    {
                        cha.JudgeHit(BM.CmC);
                        // toHit, read after JudgeHit, is clamped to 0..1. Below 0.5 an orange tag
                        // is inserted, and the value is shown to one decimal place: 0.8567 becomes
                        // Round(856.7) = 857, times 0.1, giving 85.7%.
                        if (cha.ChaBUI.toHit < 0f)
                        {
                            cha.ChaBUI.toHit = 0f;
                        }

                        if (cha.ChaBUI.toHit > 1f)
                        {
                            cha.ChaBUI.toHit = 1f;
                        }
                        if (cha.ChaBUI.toHit < 0.5f)
                        {
                            hpText.text += "[FF8000] ";
                        }
                        hpText.text += " " + Mathf.Round(cha.ChaBUI.toHit * 1000f) * 0.1f + "%";
                    }
                }
            }

            // The icon pool grows to match the buff count but never shrinks. Extra icons are
            // hidden, and the active ones are re-initialized each frame with the buff at the same
            // index.
            for(int i = 0; i < cha.buffs.Count; i++)
            {
                if(i + 1 > buffIcons.Count)
                {
                    buffIcons.Add(Instantiate(buffIconPrefab, buffGrid.transform).GetComponent<BuffIcon>());
                }
            }
            for(int i = 0; i < buffIcons.Count; i++)
            {
                if(i + 1 > cha.buffs.Count)
                {
                    buffIcons[i].gameObject.SetActive(false);
                }
                else
                {
                    buffIcons[i].gameObject.SetActive(true);
                    buffIcons[i].Initialize(cha.buffs[i]);
                }
            }
            buffGrid.Reposition();
        }
    }

    /// <summary>
    /// keyNav is optional; turning navigation off also clears the select light.
    /// </summary>
    public void TurnOnOffKeyNav(bool isOn)
    {
        if(keyNav != null)
        {
            keyNav.enabled = isOn;
        }
        if(isOn == false)
        {
            selectLight.enabled = false;
        }
    }
}
