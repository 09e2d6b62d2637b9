/*
 * Defines a passive effect asset and the rules for applying it to CharacterStats. ApplyAttributes
 * checks the passive's condition and adds either its own stat changes or its penalty passive's.
 * AddPassive and RemovePassive keep the character's passive list, linked passive sets and upgraded
 * skills in step. The Judge methods are separate checks for trigger conditions: resource ratio,
 * action event, random chance and per-turn or per-battle frequency. The frequency check reads the
 * character's turnPassives and battlePassives lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PassiveData : ScriptableObject
{
    public PASSIVETYPE passiveType;
    public TRAITTYPE traitType;

    [HeaderAttribute("<Attribute>")]
    public float adjHPper;
    public float adjMPper;
    public Status status;
    public AdjustAttribute adjust;
    public Resistance resist;
    public int addtionalArmor;

    [HeaderAttribute("<ApplyByType>")]
    public int HPheal;
    public bool isPermanent;
    public bool isItemPassive;
    public int MPheal;
    public float damageMultiplier;
    public float criticalBonus;
    public float accuracyBonus;
    public bool isCounter;
    public int cooldownReduce;
    public int addBuffDuration;
    public int addDebuffDuration;
    public int actionPointBonus;
    public float chance; //달확률
    public BuffDebuff buff; //추가할 베디프만 골라준
    public float buffPowerRatio;
    public GameObject effect; //달았을때모습
    public GameObject turnEffect;     //지속되는 이펙트(베디프)
    public bool isDogmatic; //바뀌지 않음
    public FREQUENCY frequency; //한턴에 한번만 혹은 한번의 전투에서 한번만 발동 가능하다

    /// <summary>
    /// Fields from here on are trigger conditions read by ApplyAttributes and the Judge methods.
    /// </summary>
    [HeaderAttribute("<Conditions>")]
    // 패시브 탈착시 속성

    public EQUIPMENT equipItem;
    public bool equipped;

    // i_ 아이템과 관련된 속성

    public PARAMETER parameter;
    public float parameterRatio;
    public bool parameterIsOver;
    //	이 비율을 넘으면/아래면 (parameterIsOver로 구분) 발동된다
    public ACTIONEVENT actionEvent;

    public TARGETRANGE passiveRange;
    public CATEGORY targetCategory;
    public RACE race;
    public CHA_POSITION targetPosition;
    public SIZE size;
    public GameTime gameTime;

    //	TargetRange가 일치시 발동된다
    //	CharacterData-event target- target range 해서 이게 None 이면, 본인 외 다른 녀석이면 발동된다

    public CharacterData parentCha;
    public List<PassiveData> passiveSet;

    [HeaderAttribute("<SkillUpgrage>")]
    public SkillParameter upgradeSkill;
    public SkillParameter beforeSkill;
	
    [HeaderAttribute("<PenaltyPassive>")]
    public PassiveData penaltyPassive;

    /// <summary>
    /// noPenalty starts false, so any listed type whose condition fails falls through to the
    /// penalty passive. Unlisted passive types always get their own attributes. Outside the arena,
    /// DAYTIME matches only at the configured gameTime; in the arena it always takes the penalty
    /// branch.
    /// </summary>
    public void ApplyAttributes(CharacterStats cha)
    {
        bool noPenalty = false;
        switch (passiveType) {
            case PASSIVETYPE.EQUIPMENT:
                noPenalty = ItemManager.Instance.CheckEquipmentPassive(cha, equipItem, equipped);
                break;
            case PASSIVETYPE.CONCENTRATE:
                // One channeling buff is enough; the loop stops at the first match.
                for (int i = 0; i < cha.buffs.Count; i++) {
                    if (cha.buffs[i].buffType == BUFFTYPE.CHANNELING) {
                        noPenalty = true;
                        break;
                    }
                }
                break;
            case PASSIVETYPE.DAYTIME:
                if (GameManager.Instance.gameFlow != GameFlow.Arena)
                    noPenalty = (GameManager.Instance.gameTime == gameTime);
                break;
            default:
                noPenalty = true;
                break;
        }
        if (noPenalty) {
            AddAttributes(cha);
        } else {
            if (penaltyPassive != null)
                penaltyPassive.AddAttributes(cha);
        }
    }

    /// <summary>
    /// Changes add onto the current maximum, so several percentage passives compound. maxHP 200
    /// with two 0.1 passives becomes 220, then 242.
    /// </summary>
    public void AddAttributes( CharacterStats cha )
    {
        cha.maxHP += Mathf.RoundToInt( cha.maxHP * adjHPper );
        cha.maxMP += Mathf.RoundToInt( cha.maxMP * adjMPper );
        cha.status.Add( status );
        cha.adjust.Add( adjust );
        cha.resist.Add( resist, false );
        cha.maxArmor += addtionalArmor;
    }

    /// <summary>
    /// Unlisted parameters leave the ratio at 0. Both modes pass at an exact match. With HP 30/100
    /// = 0.3 and parameterRatio 0.5, the "under" mode passes (0.5 &gt;= 0.3) and the "over" mode
    /// fails.
    /// </summary>
    public bool JudgeParameterRatio( CharacterStats cha )
    {
        float par = 0;
        switch( parameter)
        {
            case PARAMETER.HP :
                par = (float)cha.HP / cha.maxHP;
                break;
            case PARAMETER.MP :
                par = (float)cha.MP / cha.maxMP;
                break;
            case PARAMETER.ARMOR :
                // Armor counts additionalArmor on top of armor against maxArmor, so this ratio can
                // exceed 1.
                par = (float)(cha.armor + cha.additionalArmor) / cha.maxArmor;
                break;
            default :
                break;
        }
        if( parameterIsOver )
        {
            if( parameterRatio <= par )
            {
                return true;
            }
        } else {
            if( parameterRatio >= par )
            {
                return true;
            }
        }
        return false;
    }

    public bool JudgeFellIntoCondition( CharacterStats cha )
    {
        if( cha.CheckActionEvent( actionEvent.actor, actionEvent.isGive, actionEvent.happen, actionEvent.category ) )
            return true;
        else
            return false;
    }
    /// <summary>
    /// The float Random.Range includes both ends, so a chance of 1 always passes and 0.3 passes
    /// about 30% of the time.
    /// </summary>
    public bool JudgeChance()
    {
        float prob = Random.Range(0, 1f);
        if( prob <= chance )
            return true;
        else
            return false;
    }

    /// <summary>
    /// Matches by asset reference: true if any equipped slot's item uses this exact PassiveData as
    /// its item passive.
    /// </summary>
    public bool CheckPassiveEquipped( CharacterStats cha )
    {
        for( int i=0; i<cha.equippedItem.Length; i++ )
        {
            if( cha.equippedItem[i].data != null && cha.equippedItem[i].data.itemPassive != null && this == cha.equippedItem[i].data.itemPassive )
                return true;
        }
        return false;
    }

    /// <summary>
    /// The early return keeps the list free of duplicates. It also stops recursion when linked
    /// passive sets refer back to a passive already added. A skill upgrade replaces the first skill
    /// whose name matches beforeSkill, so beforeSkill must be set whenever upgradeSkill is.
    /// </summary>
    public void AddPassive( CharacterStats cha )
    {
        if( cha.passives.Contains( this ) )
            return;
        cha.passives.Add( this );
        if( passiveSet.Count > 0 )
        {
            foreach( PassiveData pass in passiveSet )
            {
                pass.AddPassive( cha );
            }
        }
        if( upgradeSkill != null )
        {
            for( int i=0; i<cha.skills.Count; i++ )
            {
                if( cha.skills[i].skillName == beforeSkill.skillName )
                {
                    cha.skills[i] = upgradeSkill;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reverses AddPassive: removes this passive and its set, and swaps the first skill named like
    /// upgradeSkill back to beforeSkill.
    /// </summary>
    public void RemovePassive( CharacterStats cha )
    {
        cha.passives.Remove( this );
        if( passiveSet.Count > 0 )
        {
            foreach( PassiveData pass in passiveSet )
            {
                pass.RemovePassive( cha );
            }
        }
        if( upgradeSkill != null )
        {
            for( int i=0; i<cha.skills.Count; i++ )
            {
                if( cha.skills[i].skillName == upgradeSkill.skillName )
                {
                    cha.skills[i] = beforeSkill;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Upgrade passives are named after the skill they upgrade, not after the asset.
    /// </summary>
    public string ReturnPassiveName()
    {
        if( upgradeSkill != null )
        {
            return "" + Localization.Get("SkillUpgrade", true) + " : " + Localization.Get(beforeSkill.skillName, true);
        } else {
            return Localization.Get(this.name, true);
        }
    }

    /// <summary>
    /// NONE never limits. PERTURN and PERBATTLE block once this passive is in the matching list.
    /// PERTYPE blocks if any passive of the same passiveType has fired this battle. Any other value
    /// is treated as blocked.
    /// </summary>
    public bool JudgeFrequency( CharacterStats cha )
    {
        switch( frequency )
        {
            case FREQUENCY.NONE :
                return true;
            case FREQUENCY.PERTURN :
                if( cha.turnPassives.Contains( this ) )
                    return false;
                else
                    return true;
            case FREQUENCY.PERBATTLE :
                if( cha.battlePassives.Contains( this ) )
                    return false;
                else
                    return true;
            case FREQUENCY.PERTYPE :
                for( int i=0; i<cha.battlePassives.Count; i++ ) {
                    if( cha.battlePassives[i].passiveType == this.passiveType ) {
                        return false;
                    }
                }
                return true;
            default :
                return false;
        }
    }
    /// <summary>
    /// Replaces every occurrence of key with a color-tagged localized label: MELEE uses the "SELF"
    /// key and RANGED uses "ALLENEMY". Ranges not listed return the text unchanged.
    /// </summary>
    public string SetRangeTextByTargetRange( string key, string text )
    {
        switch( passiveRange )
        {
            case TARGETRANGE.MELEE :
                text = text.Replace(key, "[00FF80]" + Localization.Get("SELF", true) + "[-]");
                break;
            case TARGETRANGE.RANGED :
                text = text.Replace(key, "[FFC800]" + Localization.Get("ALLENEMY", true) + "[-]");
                break;
            case TARGETRANGE.FRIENDLY :
                text = text.Replace(key, "[00FFFF]" + Localization.Get("FRIENDLY", true) + "[-]");
                break;
            case TARGETRANGE.ALL :
                text = text.Replace(key, "[FF0080]" + Localization.Get("ALL", true) + "[-]");
                break;
            default :
                break;
        }
        return text;
    }
    [ContextMenu("AddToDB")]
    public void AddToDB()
    {
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if( !gm.passiveDB.Contains( this ) )
            gm.passiveDB.Add( this );
    }
}
