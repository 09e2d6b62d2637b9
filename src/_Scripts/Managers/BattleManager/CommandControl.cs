/*
 * Holds the values one character uses for a single use of a skill or item.
 * SkillParameter.SetCommand fills them in, with costs and powers already worked out from that
 * character's stats. ConsumeItem uses up one of a carried item. SpendCost takes the costs from the
 * executer, GameManager's ultimate and gold, gives back ultimate and restarts cooldowns on the
 * executer's skill list. CheckClickable tests whether a character may be targeted, and AdjustPower
 * rescales the damage powers. commandExecuter must be set before SpendCost or the NOSELF target
 * rule is used.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CommandControl
{
    /// <summary>
    /// SetCommand sets this and baseSkill to the same SkillParameter. SpendCost reads it for the
    /// gold cost and to match cooldowns by skillName.
    /// </summary>
    public SkillParameter skill;
    public TARGETRANGE targetRange;
    public TARGETNUMBER targetNumber;
    public BuffDebuff targetBuff;
    public ATTACKTYPE attackType;
    public ELEMENT element;
    /// <summary>
    /// When built by SetCommand, the HP, MP and armor costs are already reduced by the executer's
    /// cost efficiency; costUlt is copied unchanged.
    /// </summary>
    public int costHP, costMP, costArmor, costUlt;
    public int cooldown;
    /// <summary>
    /// Copy of the skill's remaining cooldown when the command was built. SpendCost restarts
    /// cooldowns on the executer's skills, not on this field.
    /// </summary>
    public int cooldownLeft;
    public bool isShieldSkill;
    public bool isUsingAllCost;
    public bool isUsingAllActionPoint;
    public bool isOnlyDispelable;
    public RACE targetRace;
    public JOB jobExist;
    public int getActionPoint;
    public bool freeAction;
    public int chainAttack;
    public int defaultChainAttack;
    public int killChainBonus;
    public bool chainReaction;
    public float chainAdjust;
    public bool penetrate;
    public float drainHP, drainMP;
    public float divide;
    public float buffsBonus;
    public float debuffsBonus;
    public int cooldownReduce;
    public bool flipHPMP;
    public float ratioPhysical;
    public float ratioFire;
    public float ratioIce;
    public float ratioLightning;
    public float ratioLight;
    public float ratioDark;
    public float ratioRadiation;
    public float ratioNone;
    public float ratioHeal;
    /// <summary>
    /// The pow values are final amounts worked out in SetCommand from the executer's stats, the
    /// attribute bonus and a random factor, not ratios.
    /// </summary>
    public int powPhysical;
    public int powFire;
    public int powIce;
    public int powLightning;
    public int powLight;
    public int powDark;
    public int powRadiation;
    public int powNone;
    public int powHeal;
    public int powArmorRepair;
    public int powAddUltimate;
    public bool isRatioMaxHP;
    public float ratioMaxMP;
    public int conditionAdjust;
    public int absoluteHP;
    public int absoluteMP;
    public float toHit;
    public float toCritical;
    public float buffChance;
    public bool isUncounterable;
    public int addBuffDuration, addDebuffDuration;
    public float exeHPRatio;
    public bool exeHPOver;
    public float exeDamageRatio;
    public float exeArmorRatio;
    public string aniTrigger;
    public int aniAdjust;
    public GameObject effect;
    public GameObject gainerEffect;
    public GameObject fireEffect;
    public List<BuffDebuff> buffs;
    public float buffPowerRatio;
    public BuffDebuff selfBuff;
    public GameObject projectile;
    public bool superArmor;
    public List<CATEGORY> dispels;
    public float dispelSuccessRatio;
    public bool scapegoat;
    public bool isDeleteTargetBuff;
    public bool isReversal;
    public GameObject summonItem;
    public SUMMONTYPE summonType;
    public int summonNumber;
    public bool setPrimaryTarget;
    public bool setUndesiredTarget;
    public CHA_POSITION summonPosition;
    public int moveSummoner;
    public List<SkillParameter> randomSkills;
    public List<SkillParameter> cooldownShareSkills;
    public SkillParameter rootSkill;
    public SkillParameter baseSkill;

    /// <summary>
    /// Set by SetCommand. SpendCost changes its HP, MP, armor damage, action points and skill
    /// cooldowns.
    /// </summary>
    public CharacterStats commandExecuter;
    public OwnItem item;
    public bool shuffleLine;
    public bool isDungeonSkill;
    public bool hasExtraSpeech;

    /// <summary>
    /// Removes one from the stack and drops the item from ItemManager once the quantity reaches
    /// zero or below. Returns false and changes nothing when there is no item or the item has no
    /// data.
    /// </summary>
    public bool ConsumeItem()
    {
        if(item != null && item.data != null)
        {
            item.quantity -= 1;
            if(item.quantity <= 0)
            {
                ItemManager.Instance.RemoveItem(item);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Steps run in this order: normal costs, ultimate gain, the all-cost drain, the action point
    /// reset, then the cooldown restart. Ultimate gain is checked after costUlt has already been
    /// taken.
    /// </summary>
    public void SpendCost()
    {
        commandExecuter.HP -= costHP;
        commandExecuter.MP -= costMP;
        commandExecuter.armorDamage += costArmor;

        // Gold-bonus skills also pay a share of the current gold; for example, 1000 gold with
        // attributeBonusRatio 0.1 costs 100 gold.
        GameManager.Instance.ultimate -= costUlt;
        if(skill.parameterBonus == PARAMETER.GOLD)
        {
            GameManager.Instance.AdjustOwnGold(-Mathf.RoundToInt(GameManager.Instance.ownGold * skill.attributeBonusRatio));
        }

        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            if (commandExecuter.race == RACE.HUMAN)
            {
                // Adds up ultimateRate over the members of playerList who are not dead.
                float ultimateRateSum = 0;
                foreach (CharacterStats cha in BattleManager.Instance.playerList)
                {
                    if (cha.cha_State != CHA_STATE.DEAD)
                    {
                        ultimateRateSum += cha.status.ultimateRate;
                    }
                }

                // Gain is the base plus the base times the summed rate; for example,
                // powAddUltimate 10 with a sum of 0.5 gives 15.
                float add = Mathf.RoundToInt(powAddUltimate + (powAddUltimate * ultimateRateSum));
                // A negative result is replaced by 1.
                if (add < 0)
                {
                    add = 1;
                }

                // Ultimate is only gained from skills that cost no ultimate.
                if (costUlt == 0)//ultimateに関しては、既に支払われている。-であるから、やろうとしていることは+の計算で良い・・・という詭弁。
                {
                    GameManager.Instance.ultimate += Mathf.RoundToInt(add);
                }
            }
        }

        // For each cost type with a positive cost, the rest of that resource is drained after the
        // normal deduction. HP is left at 1, MP at 0, armorDamage gets maxArmor added on top and
        // ultimate goes to 0.
        if (isUsingAllCost)
        {
            if (costHP > 0)
            {
                commandExecuter.HP = 1;
            }
            if (costMP > 0)
            {
                commandExecuter.MP = 0;
            }
            if(costArmor > 0)
            {
                commandExecuter.armorDamage += commandExecuter.maxArmor;
            }
            if(costUlt > 0)
            {
                GameManager.Instance.ultimate = 0;
            }
        }
        if(isUsingAllActionPoint)
        {
            commandExecuter.actionPoint = 0;
        }

        // Cooldowns are only restarted while in battle.
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            for(int i = 0; i < commandExecuter.skills.Count; i++)
            {
                // Skills are matched by skillName, so every entry with that name is restarted.
                // Setting cooldownLeft to cooldown starts the full wait, since SkillParameter
                // clamps it to 0..cooldown.
                if(commandExecuter.skills[i].skillName == skill.skillName)
                {
                    commandExecuter.skills[i].cooldownLeft = commandExecuter.skills[i].cooldown;
                }
                // Skills listed in cooldownShareSkills are also restarted when the executer owns
                // them.
                for(int j = 0; j < cooldownShareSkills.Count; j++)
                {
                    if(cooldownShareSkills[j].skillName == commandExecuter.skills[i].skillName)
                    {
                        commandExecuter.skills[i].cooldownLeft = commandExecuter.skills[i].cooldown;
                    }
                }

                // The rootSkill, when one is set, has its cooldown restarted as well.
                if (rootSkill != null)
                {
                    if (commandExecuter.skills[i].skillName == rootSkill.skillName)
                    {
                        commandExecuter.skills[i].cooldownLeft = commandExecuter.skills[i].cooldown;
                    }
                }
            }
        }
    }

    /// <summary>
    /// cha is the candidate target and playableCha the acting character. Each rule that fails
    /// returns false right away, and only a target that passes all of them returns true.
    /// </summary>
    public bool CheckClickable(CharacterStats cha, CharacterStats playableCha)
    {
        if (cha.cha_State == CHA_STATE.DEAD) { return false; }
        // FRONTLINE skills can't reach back-line characters, and BACKLINE skills can't reach
        // front-line ones.
        if((targetNumber == TARGETNUMBER.FRONTLINE && cha.cha_Position == CHA_POSITION.BACKLINE) || (targetNumber == TARGETNUMBER.BACKLINE && cha.cha_Position == CHA_POSITION.FRONTLINE)) { return false; }
        if(targetNumber == TARGETNUMBER.NOSELF && commandExecuter == cha) { return false; }
        if (isOnlyDispelable && !cha.CheckBuffCategory(dispels)) { return false; }
        if(targetRace != RACE.NONE && cha.race != targetRace) { return false; }
        // A character in a coma can only be targeted by a skill whose dispels include COMA.
        if(cha.CheckComa() && !dispels.Contains(CATEGORY.COMA)) { return false; }

        // A human who is not confused can't aim melee or ranged skills at humans; a confused human
        // can.
        if(playableCha.race == RACE.HUMAN && !playableCha.confused)
        {
            if(targetRange == TARGETRANGE.MELEE || targetRange == TARGETRANGE.RANGED)
            {
                if(cha.race == RACE.HUMAN)
                { return false; }
            }
        }
        // For humans and summons, FRIENDLY skills aimed at SELF may only pick the acting
        // character. Other FRIENDLY skills may only pick humans.
        if(playableCha.race == RACE.HUMAN || playableCha.race == RACE.SUMMON)
        {
            if (targetRange == TARGETRANGE.FRIENDLY)
            {
                if(targetNumber == TARGETNUMBER.SELF)
                {
                    if(playableCha != cha)
                    { return false; }
                }
                else
                {
                    if (cha.race != RACE.HUMAN)
                    {
                        return false;
                    }
                }
            }
        }

        // FAMILIAR skills may only target characters whose job is FAMILIAR.
        if(jobExist == JOB.FAMILIAR)
        {
            if(cha.job != JOB.FAMILIAR)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each damage power is multiplied by 1 + ratio and floored at 0; heal, armor repair and
    /// ultimate stay as they are. For example, powFire 100 with ratio -0.3 becomes 70, and with
    /// ratio -1.5 it becomes -50 and then 0.
    /// </summary>
    public void AdjustPower(float ratio)
    {
        powPhysical += Mathf.RoundToInt(powPhysical * ratio);
        powFire += Mathf.RoundToInt(powFire * ratio);
        powIce += Mathf.RoundToInt(powIce * ratio);
        powLightning += Mathf.RoundToInt(powLightning * ratio);
        powLight += Mathf.RoundToInt(powLight * ratio);
        powDark += Mathf.RoundToInt(powDark * ratio);
        powNone += Mathf.RoundToInt(powNone * ratio);
        powRadiation += Mathf.RoundToInt(powRadiation * ratio);

        if(powPhysical < 0) {powPhysical = 0; }
        if(powFire < 0) { powFire = 0; }
        if(powIce < 0) { powIce = 0; }
        if(powLightning < 0) { powLightning = 0; }
        if(powLight < 0) { powLight = 0; }
        if(powDark < 0) { powDark = 0; }
        if(powNone < 0) { powNone = 0; }
        if(powRadiation < 0) { powRadiation = 0; }
    }
}
