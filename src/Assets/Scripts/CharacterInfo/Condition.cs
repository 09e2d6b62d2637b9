/*
 * Tracks a human character's condition as a percentage clamped to 0–125 and keeps the character's
 * mental passive in step with the band that percentage falls in. AdjustCondition is the entry
 * point. It filters by race, a quest switch, arena quests and difficulty, then applies the change.
 * It compares the band before and after, and pulses the character's condition icon, harder when
 * the band changed. The stats reference it stores lets later writes to percent refresh the
 * passive. JudgeOvercome rolls whether a character recovers to 100 or flees.
 */
using UnityEngine;

[System.Serializable]
public class Condition
{
    [SerializeField]int m_percent;

    /// <summary>
    /// Set on the first AdjustCondition call for a human; until then, writing percent does not
    /// touch passives.
    /// </summary>
    CharacterStats stats;

    ConditionIcon icon;

    //-----------------------------------------
    public int percent
    {
        get
        {
            return m_percent;
        }
        set
        {
            m_percent = value;
            // The clamp means an absolute set of 200 stores 125 and anything below zero stores 0.
            m_percent = Mathf.Clamp(m_percent, 0,125);

            if(stats!=null)
                SetPassive(stats);
        }
    }
    //-----------------------------------------
    public PassiveData GetPassive()
    {
        // Bands match the intervals in AdjustCondition: 101–125 gives index 0, 76–100 gives 1,
        // 51–75 gives 2, 26–50 gives 3 and 0–25 gives 4. For example, 80 gives index 1, so
        // mentalPassive needs at least five entries.
        if (percent > 100)
            return GameManager.Instance.mentalPassive[0];
        else if (percent > 75)
            return GameManager.Instance.mentalPassive[1];
        else if (percent > 50)
            return GameManager.Instance.mentalPassive[2];
        else if (percent > 25)
            return GameManager.Instance.mentalPassive[3];
        else
            return GameManager.Instance.mentalPassive[4];
    }
    //-----------------------------------------
    public void SetPassive(CharacterStats cha)
    {
        // Every mental passive is stripped first so a band change never leaves the old tier's
        // passive alongside the new one.
        foreach (PassiveData mental in GameManager.Instance.mentalPassive)
            cha.passives.RemoveAll(x=>x == mental);

        cha.passives.Add(GetPassive());
    }
    //-----------------------------------------
    public void AdjustCondition(int adjust, CharacterStats cha, bool isAbsolute, bool playingQuest)
    {
        // Non-humans are ignored entirely, and stats is not bound for them.
        if (cha.race != RACE.HUMAN) return;

        stats = cha;

        // While this switch check fails, losses are dropped but gains still apply.
        if (!GameManager.Instance.CheckSwitchConditions("Quest_Main_SearchTotem") && adjust < 0)
            return;

        // During a quest whose name contains "Arena_", only absolute sets take effect.
        if (GameManager.Instance.playingQuest != null && GameManager.Instance.playingQuest.name.Contains("Arena_") && !isAbsolute)
            return;

        if (!isAbsolute)
        {
            if (adjust < 0)
            {
                // avoidFatigue shrinks a loss: -10 with 0.2 becomes -10 - (-2) = -8. A factor
                // above 1 would turn the loss into a gain, so that result is forced back to -1.
                adjust -= Mathf.RoundToInt(adjust * cha.adjust.avoidFatigue);
                if (adjust > 0)
                    adjust=-1;

                // Difficulty scales only losses: -8 becomes -4 on Easy and -12 on Hard.
                switch (GameManager.Instance.difficulty)
                {
                    case GameDifficulty.Easy:
                        adjust = Mathf.RoundToInt(adjust * 0.5f);
                        break;
                    case GameDifficulty.Normal:
                        break;
                    case GameDifficulty.Hard:
                        adjust = Mathf.RoundToInt(adjust * 1.5f);
                        break;
                }
            }
            else
            {
                // Gains grow by the same factor: +10 with 0.2 becomes +12, and a result below zero
                // is forced to +1.
                adjust += Mathf.RoundToInt(adjust * cha.adjust.avoidFatigue);
                if (adjust < 0)
                    adjust = 1;
            }
        }

        // Band index before the change; with these bounds, 80 falls in (75,100] and gives 1.
        int[] intervals = { 125, 100, 75, 50, 25, -1 };
        int indexBefore=0;
        for (int i = 0; i < intervals.Length-1; i++)
        {
            if(percent <= intervals[i] && percent > intervals[i+1])
            {
                indexBefore = i;
                break;                
            }
        }

        if (isAbsolute)
            percent = adjust;
        else if (playingQuest)
        {
            // In a quest, a gain that would cross above 100 stops at 100, so 95 + 10 gives 100.
            // Only a value already above 100 can climb further, up to the 125 clamp.
            if (percent + adjust > 100 && percent <= 100)
            {
                percent = 100;
            }
            else
                percent += adjust;
        }
        else
            percent += adjust;

        // Same band search after the change, so the icon can tell whether the tier moved.
        int indexAfter = 0;
        for (int i = 0; i < intervals.Length - 1; i++)
        {
            if (percent <= intervals[i] && percent > intervals[i + 1])
            {
                indexAfter = i;
                break;
            }
        }

        icon = null;
        // Characters with heroSlotStats use the icon on their battle HP bar. Others use the first
        // active party indicator bound to these stats, and if none is found, nothing animates.
        if (cha.heroSlotStats != null)
        {
            icon = cha.ChaBUI.HPbar.conditionIcon;
        }
        else
        {
            for (int i = 0; i < UIManager.Instance.party.heroIndicaters.Count; i++)
            {
                if (UIManager.Instance.party.heroIndicaters[i].gameObject.activeInHierarchy &&
                    UIManager.Instance.party.heroIndicaters[i].hero.stats == cha)
                {                    
                    icon = UIManager.Instance.party.heroIndicaters[i].conditionIcon;
                    break;
                }
            }
        }
        if (icon != null)
        {
            icon.ChangeState();                

            // A band change pulses the icon from scale 3; a change within one band pulses from
            // 1.5.
            if (indexBefore != indexAfter)
            {
                icon.tweenScale.from = new Vector3(3f, 3f, 3f);
                icon.PlayTween();
            }
            else
            {
                icon.tweenScale.from = new Vector3(1.5f, 1.5f, 1.5f);
                icon.PlayTween();
            }
        }
    }
    //-----------------------------------------
    public bool JudgeOvercome(CharacterStats cha)
    {
        float judge = Random.Range(0.0f, 1.00f);
        // A roll above 0.25 off Easy, roughly a 75% chance, is a failure; on Easy the roll always
        // succeeds.
        if (judge > 0.25f && GameManager.Instance.difficulty != GameDifficulty.Easy)
        {
            // In battle, holding the first aria passive turns a failed roll into a success, with
            // no flee and no condition reset.
            if (cha.passives.Contains(GameManager.Instance.ariaPassives[0]) && GameManager.Instance.gameFlow == GameFlow.Battle)
                return true;

            cha.PlayFleeAni(true);

            // Outside battle the flee animation plays, but the character is not marked dead.
            if (GameManager.Instance.gameFlow == GameFlow.Battle)
            {
                cha.ChaBUI.chaCollider.enabled = false;
                cha.ChaBUI.HPbar.gameObject.SetActive(false);
                cha.cha_State = CHA_STATE.DEAD;
            }        
            return false;
        }
        else
        {
            UIManager.Instance.PopupBattleSpeech(cha, cha.ChaBUI.barPosition, "Overcome");
            UIManager.Instance.PopupNumber(Localization.Get("Overcome"), cha.ChaBUI.barPosition.transform, TEXTCOLOR.YELLOW);
            // Success resets condition to 100 as an absolute set, which bypasses the arena filter
            // and the fatigue and difficulty scaling.
            cha.condition.AdjustCondition(100, cha, true, false);
            return true;
        }       
    }
}
