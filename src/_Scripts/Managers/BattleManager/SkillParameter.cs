/*
 * Holds a skill's settings as set up on a Unity component, and turns them into a CommandControl
 * for the character who will use the skill. SetCommand copies the settings and works out costs and
 * powers from that character's HP, MP, armor, speed or gold, with a random power factor. The
 * GetCost methods apply the character's cost efficiency, and SetCommand and CalculateCost both use
 * them. CalculateCost decides whether the character may use the skill now and writes the reason it
 * can't onto a CommandButton. The remaining cooldown is kept here and clamped between 0 and
 * cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One buff requirement for CalculateCost, matched by buffName: hasBuff true means the character
/// must have the buff, false means it must not.
/// </summary>
[System.Serializable]
public class BuffCondition
{
    public BuffDebuff buff;
    public bool hasBuff;
}

/// <summary>
/// Settings for one skill, read by SetCommand and CalculateCost. CommandControl.SpendCost restarts
/// cooldownLeft through the executer's skill list.
/// </summary>
public class SkillParameter : MonoBehaviour
{
    public string skillName;
    public TARGETRANGE targetRange;
    public TARGETNUMBER targetNumber;
    public ATTACKTYPE attackType;
    public ELEMENT element;

    [Header("<Cost & Condition>")]
    public SKILLPOSITION skillPosition;
    public List<BuffCondition> buffCondition;
    public BuffDebuff targetBuff;
    public bool isDeleteTargetBuff;
    public bool isOnlyDispelable;
    public bool isPrimarySkill;
    /// <summary>
    /// When above 0, the character's action points must equal this value exactly for the skill to
    /// be usable.
    /// </summary>
    public int actionPointCondition;
    public int levelCondition;

    public int mobLeftCondition;
    public int playerLeftCondition;

    public RACE targetRace;
    public JOB jobExist;
    /// <summary>
    /// When 0 there is no HP rule. A negative value sets the highest HP fraction allowed, and a
    /// positive value sets a fraction the HP must be above.
    /// </summary>
    public float HPcondition;
    public int costHP, costMP, costArmor, costUlt;
    public int cooldown;
    /// <summary>
    /// Backing field kept serialized; all writes go through the clamping property.
    /// </summary>
    [SerializeField] private int m_cooldownLeft;
    /// <summary>
    /// The setter clamps to 0..cooldown; for example, with cooldown 3, writing 5 stores 3 and
    /// writing -1 stores 0.
    /// </summary>
    public int cooldownLeft 
    { 
        get
        {
            return m_cooldownLeft;
        }
        set
        {
            m_cooldownLeft = value;
            m_cooldownLeft = Mathf.Clamp(m_cooldownLeft, 0, cooldown);
        }
    }

    public bool basicAttack;
    public bool isShieldSkill;
    public bool isUsingAllCost;
    public bool isUsingAllActionPoint;

    [Header("<Bonus>")]
    public int getActionPoint;
    public bool freeAction;
    public int chainAttack;
    public int defaultChainAttack;
    public int killChainBonus;
    public bool buffChainBonus;
    public bool chainReaction;
    public float chainAdjust;
    public bool penetrate;
    public float drainHP, drainMP;
    public float divide;
    public float buffsBonus;
    public float debuffsBonus;
    public int cooldownReduce;
    public bool flipHPMP;

    [Header("<Ratio>")]
    public float ratioPhysical;
    public float ratioFire;
    public float ratioIce;
    public float ratioLightning;
    public float ratioLight;
    public float ratioDark;
    public float ratioRadiation;
    public float ratioNone;
    public float ratioHeal;
    public int addArmorRepair;
    public int addUltimate;
    public float toHitBonus;
    public float toCriticalBonus;
    public bool isUncounterable;
    public bool isRatioMaxHP;
    public float ratioMaxMP;
    public int conditionAdjust;
    public int absoluteHP;
    public int absoluteMP;

    [Header("<Buffs>")]
    public int addBuffDuration;
    public int addDebuffDuration;
    public float buffChance;
    public List<BuffDebuff> buffs;
    public float buffPowerRatio;
    public BuffDebuff selfBuff;

    [Header("ParameterBonus")]
    public PARAMETER parameterBonus;
    /// <summary>
    /// Flips the HP, MP, armor and speed bonus to the missing amount instead of the current amount.
    /// The gold bonus does not use it.
    /// </summary>
    public bool inverseBonus;
    /// <summary>
    /// Multiplies the attribute bonus. For GOLD skills SpendCost also uses it as the share of gold
    /// paid.
    /// </summary>
    public float attributeBonusRatio;

    [Header("<EXECUTION HP>")]
    public float exeHPRatio;
    public bool exeHPOver;
    public float exeDamageRatio;
    public float exeArmorRatio;

    [Header("<Range>")]
    public float ratioRange = 1;

    [Header("<Animation>")]
    public string aniTrigger;
    public int aniAdjust;
    public GameObject effect;
    public GameObject gainerEffect;
    public GameObject fireEffect;
    public GameObject projectile;
    public bool superArmor;

    [Header("<Dispel>")]
    public List<CATEGORY> dispels;
    public float dispelSuccessRatio;
    public bool scapegoat;
    public bool isReversal;

    [Header("<Summon>")]
    public GameObject summonItem;
    public SUMMONTYPE summonType;
    public int summonNumber;
    public bool setPrimaryTarget;
    public bool setUndesiredTarget;
    public CHA_POSITION summonPosition;
    public int moveSummoner;

    [Header("<Skills>")]
    public List<SkillParameter> randomSkills;
    public List<SkillParameter> cooldownShareSkills;
    public List<SkillParameter> skillSet;
    public SkillParameter rootSkill;

    [Header("<ETC>")]
    public bool shuffleLine;

    [Header("<UI>")]
    public bool isDungeonSkill;
    public bool hasExtraSpeech;

    /// <summary>
    /// Builds a new CommandControl for the commander. Plain settings are copied over, costs go
    /// through the efficiency getters, and powers are worked out from the commander's stats and the
    /// attribute bonus. The random factor is drawn once and shared by every power.
    /// </summary>
    public CommandControl SetCommand(CharacterStats commander)
    {
        CommandControl command = new CommandControl();
        command.commandExecuter = commander;
        command.skill = this;
        command.targetRange = targetRange;
        command.targetNumber = targetNumber;
        // If the commander has any TOTALIZE buff, a skill that is not a basic attack, not
        // SELF-targeted and has no "Item_" in its name targets ALL.
        for(int i = 0; i < commander.buffs.Count; i++)
        {
            if(commander.buffs[i].buffType == BUFFTYPE.TOTALIZE && !basicAttack && targetNumber != TARGETNUMBER.SELF && !(skillName.Contains("Item_")))
            {
                command.targetNumber = TARGETNUMBER.ALL;
            }
        }
        command.attackType = attackType;
        command.element = element;
        // Costs are reduced by the commander's cost efficiency; costUlt is not.
        command.costHP = GetCostHP(commander);
        command.costMP = GetCostMP(commander);
        command.costArmor = GetCostArmor(commander);
        command.costUlt = costUlt;
        command.cooldown = cooldown;
        command.cooldownLeft = cooldownLeft;
        command.isShieldSkill = isShieldSkill;
        command.isUsingAllCost = isUsingAllCost;
        command.isUsingAllActionPoint = isUsingAllActionPoint;
        command.targetBuff = targetBuff;
        command.isOnlyDispelable = isOnlyDispelable;
        command.targetRace = targetRace;
        command.jobExist = jobExist;

        command.getActionPoint = getActionPoint;
        command.freeAction = freeAction;
        command.chainAttack = chainAttack;
        command.defaultChainAttack = defaultChainAttack;
        command.killChainBonus = killChainBonus;
        // Adds one chain for each BUFF-category buff on the commander; for example, chainAttack 2
        // with three such buffs becomes 5.
        if (buffChainBonus)
        {
            for(int i = 0; i < commander.buffs.Count; i++)
            {
                if(commander.buffs[i].category == CATEGORY.BUFF)
                {
                    command.chainAttack += 1;
                }
            }
        }
        command.chainReaction = chainReaction;
        command.chainAdjust = chainAdjust;
        command.penetrate = penetrate;
        command.drainHP = drainHP;
        command.drainMP = drainMP;
        command.divide = divide;
        command.buffsBonus = buffsBonus;
        command.debuffsBonus = debuffsBonus;
        command.cooldownReduce = cooldownReduce;
        command.flipHPMP = flipHPMP;

        command.exeHPRatio = exeHPRatio;
        command.exeHPOver = exeHPOver;
        command.exeDamageRatio = exeDamageRatio;
        command.exeArmorRatio = exeArmorRatio;

        command.ratioPhysical = ratioPhysical;
        command.ratioFire = ratioFire;
        command.ratioIce = ratioIce;
        command.ratioLightning = ratioLightning;
        command.ratioLight = ratioLight;
        command.ratioDark = ratioDark;
        command.ratioRadiation = ratioRadiation;
        command.ratioNone = ratioNone;
        command.ratioHeal = ratioHeal;

        // The bonus is added to every power's base before the ratios apply. It stays 0 for
        // parameters not listed in the switch.
        int attributeBonus = 0;
        switch (parameterBonus)
        {
            case PARAMETER.HP:
                if(!inverseBonus)
                {
                    attributeBonus = commander.HP;
                }
                else
                {
                    // Uses missing HP; for example, maxHP 200, HP 50 and ratio 0.1 give 150 * 0.1
                    // = 15.
                    attributeBonus = commander.maxHP - commander.HP;
                }
                attributeBonus = Mathf.RoundToInt(attributeBonus * attributeBonusRatio);
                break;

            case PARAMETER.MP:
                if(!inverseBonus)
                {
                    attributeBonus = commander.MP;
                }
                else
                {
                    attributeBonus = commander.maxMP - commander.MP;
                }
                attributeBonus = Mathf.RoundToInt(attributeBonus * attributeBonusRatio);
                break;

            case PARAMETER.ARMOR:
                if(!inverseBonus)
                {
                    attributeBonus = commander.armor + commander.additionalArmor;
                }
                else
                {
                    // Counts additionalArmor along with armor in both directions.
                    attributeBonus = commander.maxArmor - (commander.armor + commander.additionalArmor);
                }
                attributeBonus = Mathf.RoundToInt(attributeBonus * attributeBonusRatio);
                break;

            case PARAMETER.SPEED:
                if(!inverseBonus)
                {
                    attributeBonus = commander.status.speed;
                }
                else
                {
                    // The inverse speed bonus is level + 4 minus speed; for example, level 10 and
                    // speed 9 give 5 before the ratio.
                    attributeBonus = commander.level + 4 - commander.status.speed;
                }
                attributeBonus = Mathf.RoundToInt(attributeBonus * attributeBonusRatio);
                break;

            case PARAMETER.GOLD:
                // Gold bonus is ownGold * ratio * 0.003, capped at 300; for example, 10000 gold at
                // ratio 1 gives 30, and 200000 gold would give 600, which is capped to 300.
                attributeBonus = Mathf.RoundToInt(GameManager.Instance.ownGold * attributeBonusRatio * .003f);
                if(attributeBonus > 300)
                {
                    attributeBonus = 300;
                }

                break;
            default:
                break;
        }

        // A float Random.Range between ratioRange and 1. For example, ratioRange 0.8 scales every
        // power by the same value in that range.
        float ratio = UnityEngine.Random.Range(ratioRange, 1);

        // Physical power uses damage plus the physical adjustment and the bonus, times
        // ratioPhysical and the random factor.
        command.powPhysical = Mathf.RoundToInt(((commander.status.damage + commander.adjust.physical) + attributeBonus) * ratioPhysical * ratio);
        // Elemental powers use the magical adjustment plus that element's own. For example, damage
        // 20, magical 5, fire 3, no bonus, ratioFire 1.5 and factor 0.9 give 28 * 1.5 * 0.9 =
        // 37.8, rounded to 38.
        command.powFire = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.fire) * ratioFire * ratio);
        command.powIce = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.ice) * ratioIce * ratio);
        command.powLightning = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.lightning) * ratioLightning * ratio);
        command.powLight = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.light) * ratioLight * ratio);
        command.powDark = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.dark) * ratioDark * ratio);
        command.powRadiation = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.radiation) * ratioRadiation * ratio);
        command.powHeal = Mathf.RoundToInt(((commander.status.damage + commander.adjust.magical) + attributeBonus + commander.adjust.heal) * ratioHeal * ratio);
        // The none-element power uses the physical adjustment, like physical power.
        command.powNone = Mathf.RoundToInt(((commander.status.damage + commander.adjust.physical) + attributeBonus) * ratioNone * ratio);
        command.isRatioMaxHP = isRatioMaxHP;
        command.ratioMaxMP = ratioMaxMP;
        command.conditionAdjust = conditionAdjust;
        command.absoluteHP = absoluteHP;
        command.absoluteMP = absoluteMP;

        command.powArmorRepair = addArmorRepair;
        command.powAddUltimate = addUltimate;
        // Hit and critical chances are the commander's stats plus the skill's flat bonuses.
        command.toHit = (commander.status.accuracy + toHitBonus);
        command.toCritical = (commander.status.critical + toCriticalBonus);
        command.isUncounterable = isUncounterable;
        command.buffChance = buffChance;
        command.buffPowerRatio = buffPowerRatio;
        command.addBuffDuration = addBuffDuration;
        command.addDebuffDuration = addDebuffDuration;
        command.aniTrigger = aniTrigger;
        command.aniAdjust = aniAdjust;
        command.effect = effect;
        command.gainerEffect = gainerEffect;
        command.fireEffect = fireEffect;
        // List and object fields are assigned by reference, so the command shares these lists with
        // this component.
        command.buffs = buffs;
        command.selfBuff = selfBuff;
        command.projectile = projectile;
        command.superArmor = superArmor;
        command.dispels = dispels;
        command.dispelSuccessRatio = dispelSuccessRatio;
        command.scapegoat = scapegoat;
        command.isDeleteTargetBuff = isDeleteTargetBuff;
        command.isReversal = isReversal;
        command.summonItem = summonItem;
        command.summonType = summonType;
        command.summonNumber = summonNumber;
        command.summonPosition = summonPosition;
        command.moveSummoner = moveSummoner;
        command.setPrimaryTarget = setPrimaryTarget;
        command.setUndesiredTarget = setUndesiredTarget;
        command.randomSkills = randomSkills;
        command.cooldownShareSkills = cooldownShareSkills;
        command.rootSkill = rootSkill;
        command.isDungeonSkill = isDungeonSkill;
        // baseSkill is this same component, like skill.
        command.baseSkill = this;
        command.hasExtraSpeech = hasExtraSpeech;
        command.shuffleLine = shuffleLine;

        return command;
    }
    /// <summary>
    /// Returns the raw cost when no character is given. Otherwise the cost is reduced by the
    /// character's efficiency fraction and floored at 0; for example, cost 20 at efficiency 0.25
    /// gives 20 - 5 = 15.
    /// </summary>
    public int GetCostHP(CharacterStats cha = null)
    {
        if(cha == null)
        {
            return costHP;
        }
        int efficientCost = costHP - Mathf.RoundToInt(costHP * cha.adjust.costEfficiency);
        if (efficientCost < 0) { efficientCost = 0; }
        return efficientCost;
    }
    public int GetCostMP(CharacterStats cha = null)
    {
        if (cha == null)
        {
            return costMP;
        }
        int efficientCost = costMP - Mathf.RoundToInt(costMP * cha.adjust.costEfficiency);
        if (efficientCost < 0) { efficientCost = 0; }
        return efficientCost;
    }
    public int GetCostArmor(CharacterStats cha = null)
    {
        if (cha == null)
        {
            return costArmor;
        }
        int efficientCost = costArmor - Mathf.RoundToInt(costArmor * cha.adjust.costEfficiency);
        if (efficientCost < 0) { efficientCost = 0; }
        return efficientCost;
    }

    /// <summary>
    /// Checks run in this order: HP, MP, armor, cooldown, ultimate, shield, buff conditions, action
    /// points, level, HP fraction. The first one that fails returns false and, when a button is
    /// given, sets its cost reason. The HP cost must be below current HP, so it can't bring HP to
    /// 0. MP is only checked for humans, and armor is compared with armor alone, without
    /// additionalArmor.
    /// </summary>
    public bool CalculateCost(CharacterStats cha, CommandButton button)
    {
        //HP
        if (GetCostHP(cha) != 0 && GetCostHP(cha) >= cha.HP)
        {
            if (button != null)
            {
                button.cost = COST.HP;
            }
            return false;
        }
        //MP
        if (GetCostMP(cha) != 0 && GetCostMP(cha) > cha.MP && cha.race == RACE.HUMAN)
        {
            if (button != null)
            {
                button.cost = COST.MP;
            }
            return false;
        }
        //ARMOR
        if (GetCostArmor(cha) != 0 && GetCostArmor(cha) > cha.armor)
        {
            if (button != null)
            {
                button.cost = COST.ARMOR;
            }
            return false;
        }
        //クールダウン
        if (cooldownLeft > 0)
        {
            if (button != null)
            {
                button.cost = COST.COOLDOWN;
            }
            return false;
        }
        //アルティメット
        if (costUlt > GameManager.Instance.ultimate)
        {
            if (button != null)
            {
                button.cost = COST.ULTIMATE;
            }
            return false;
        }

        //その他条件
        if (isShieldSkill && cha.race == RACE.HUMAN)
        {
            // Humans need equippedItem slot 1 to hold an item whose offhand type is SHIELD.
            if (cha.equippedItem[1].data == null || cha.equippedItem[1].data.offhandType != OFFHANDTYPE.SHIELD)
            {
                if (button != null)
                {
                    button.cost = COST.BANNED;
                }
                return false;
            }
        }
        // Every condition must hold: a required buff must be present and a banned buff absent.
        if (buffCondition.Count > 0)
        {
            for (int i = 0; i < buffCondition.Count; i++)
            {
                if (buffCondition[i].hasBuff)
                {
                    if (cha.CheckBuff(buffCondition[i].buff.buffName) == null)
                    {
                        if (button != null)
                        {
                            button.cost = COST.BANNED;
                        }
                        return false;
                    }
                }
                else
                {
                    if (cha.CheckBuff(buffCondition[i].buff.buffName) != null)
                    {
                        if (button != null)
                        {
                            button.cost = COST.BANNED;
                        }
                        return false;
                    }
                }
            }
        }
        if(actionPointCondition > 0)
        {
            // This check and the level check return false without setting a reason on the button.
            if(actionPointCondition != cha.actionPoint)
            {
                return false;
            }
        }
        if(levelCondition > 0)
        {
            if(levelCondition > cha.level)
            {
                return false;
            }
        }
        if(HPcondition != 0)
        {
            // HP fraction used for both signs; for example, HPcondition 0.5 needs more than half
            // HP.
            float hpRatio = (float)cha.HP / cha.maxHP;
            // A negative value sets a highest fraction; for example, -0.3 allows the skill only at
            // 30% HP or less.
            if(HPcondition < 0)
            {
                if(hpRatio > Mathf.Abs(HPcondition))
                {
                    if (button != null)
                    {
                        button.cost = COST.BANNED;
                    }
                    return false;
                }
            }
            else if(hpRatio <= HPcondition)
            {
                if (button != null)
                {
                    button.cost = COST.BANNED;
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when the character has any buff that is marked dispelable and whose category is in
    /// dispels.
    /// </summary>
    public bool CheckDispelable(CharacterStats cha)
    {
        for(int i = 0; i < cha.buffs.Count; i++)
        {
            if(dispels.Contains(cha.buffs[i].category) && cha.buffs[i].dispelable)
            {
                return true;
            }
        }
        return false;
    }
}
