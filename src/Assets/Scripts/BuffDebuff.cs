/*
 * Defines a buff or debuff that lives as a child GameObject of a character and drives its whole
 * lifecycle. InstantBuff clones a prefab onto a target and scales its power from the maker's
 * stats. It then merges with or replaces existing entries according to overlapType, applies
 * passive multipliers, inserts it into target.buffs, raises action events and spawns looping
 * effects. While the buff is active, ApplyBuffAttribute adds its stat blocks to a character, and
 * CalculateDamage turns its power into a Deal. Detonate runs end-of-life effects, and Dispel and
 * DestroyBuff take it off the owner's list and return its pooled effects. MakeDescription builds
 * the hover tooltip by joining localized templates and then filling their placeholders.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffDebuff : MonoBehaviour
{
    /// <summary>
    /// Filled from this GameObject in Awake. InstantBuff hides it on each new clone.
    /// </summary>
    public UISprite icon;
    /// <summary>
    /// A buff can set both buffType and debuffType. MakeDescription appends a template for each one
    /// that is not NONE.
    /// </summary>
    public BUFFTYPE buffType;
    public DEBUFFTYPE debuffType;
    /// <summary>
    /// Selects the resistance in JudgeBuffChance, the detonation behaviour in Detonate, the action
    /// event raised in InstantBuff and the record key counted for received effects.
    /// </summary>
    public CATEGORY category;
    /// <summary>
    /// Decides in InstantBuff whether a new copy replaces, merges with, coexists with or is refused
    /// by buffs already on the target.
    /// </summary>
    public OVERLAPTYPE overlapType;
    public bool dispelable;
    public bool isUltimateBuff;
    public string buffName;
    /// <summary>
    /// The setter clamps negative values to zero, so assigning -3 stores 0. LoadBuff also goes
    /// through this setter.
    /// </summary>
    public int duration
    {
        get { return m_duration; }
        set
        {
            m_duration = value;
            if (m_duration < 0)
                m_duration = 0;
        }
    }
    /// <summary>
    /// Serialized directly, so values set in the inspector are not passed through the property's
    /// clamp.
    /// </summary>
    [SerializeField] int m_duration;
    public bool isDurationFixed;
    /// <summary>
    /// Picks the tick word shown in the tooltip. A BATTLE value also lets Detonate fire
    /// detonatorBuff when it is called with isBattleEnd.
    /// </summary>
    public DURATIONTYPE durationReduceType;
    /// <summary>
    /// Only turned into text here. Conditions that match none of MakeDescription's branches add
    /// nothing to the tooltip.
    /// </summary>
    public List<ACTIONEVENT> destroyConditions;
    public int destroyDamage;
    public TARGETRANGE buffRange;

    [Header("<HOT/DOT/Inc/Dec/Enc/Det>")]
    public PARAMETER parameter;
    public ELEMENT element;

    [Header("Attributes")]
    public Status status = new Status();
    public AdjustAttribute adjust = new AdjustAttribute();
    public Resistance resist = new Resistance();
    /// <summary>
    /// Damage or heal amount. InstantBuff recomputes it from the maker's stats when called with a
    /// positive ratio.
    /// </summary>
    public int power;
    /// <summary>
    /// InstantBuff sets this from buffStack, and STACK overlap adds the old buff's count to it.
    /// </summary>
    public int stack;
    /// <summary>
    /// When true, CalculateDamage skips the target's armor entirely and reports zero blocked.
    /// </summary>
    public bool penetrate;

    /// <summary>
    /// Only read by MakeDescription in this class, where its name fills the (orderBuff)
    /// placeholder.
    /// </summary>
    public BuffDebuff orderBuff;

    /// <summary>
    /// Fractions of the character's current max HP and MP, added in ApplyBuffAttribute.
    /// </summary>
    public float maxHPratio;
    public float maxMPratio;
    public int addtionalArmor;
    /// <summary>
    /// InstantBuff adds maker.level times this to addtionalArmor on the clone.
    /// </summary>
    public float armorLevelBonus;


    [Header("<Counter>")]
    public bool isCounter;

    [Header("<Decoy>")]
    public CharacterStats decoy;
    public CharacterStats secured;

    [Header("<Confuse>")]
    public bool friendlyFire;
    public bool onlyBasicAttack;

    [Header("<Detonator>")]
    public BuffDebuff detonatorBuff;
    public TARGETRANGE detonatorRange;
    /// <summary>
    /// Zero means the detonator buff is applied without a resistance roll. Any other value is
    /// rolled through JudgeBuffChance.
    /// </summary>
    public float detonatorDebuffChance;
    /// <summary>
    /// Passed as the ratio to InstantBuff, so a positive value recomputes the spawned buff's power
    /// from the detonating character's stats.
    /// </summary>
    public float detonatorPowerRatio;
    /// <summary>
    /// Action points given to each character in detonatorRange when Detonate runs outside battle
    /// end. It also adds a line to the tooltip.
    /// </summary>
    public int detonateActionPoint;
    /// <summary>
    /// Makes Dispel call Detonate, and switches the (whenFinished) wording in the tooltip.
    /// </summary>
    public bool isDetonateWhenDispel;


    [Header("<Enchant>")]
    public BuffDebuff enchantDebuff;
    public float enchantDebuffChance;
    public float enchantPowerRatio;
    public List<CATEGORY> enchantDispels;

    [Header("<Shield>")]
    public int shieldNumber;
    public BuffDebuff shieldDebuff;
    public float shieldDebuffChance;
    public GameObject shieldEffect;

    [Header("<LastStand>")]
    public bool isPreventComa;
    public bool afterComa;

    [Header("<Chaser>")]
    public BuffDebuff chasingBuff;

    [Header("<Gained>")]
    public int gainedDamage;
    public float gainedDamageDetoRatio;

    [Header("<Misc>")]
    public GameObject effect;
    public GameObject turnEffect;
    public GameObject destroyEffect;
    public List<GameObject> loopEffects;

    /// <summary>
    /// Owner of this instance, set by InstantBuff. DestroyBuff removes the buff from this
    /// character's list.
    /// </summary>
    public CharacterStats cha;
    CharacterStats m_maker;
    /// <summary>
    /// The getter falls back to GameManager's GMstats when no maker was stored, so buffs without a
    /// creator are credited to that character.
    /// </summary>
    public CharacterStats maker
    {
        get
        {
            if (m_maker == null)
                m_maker = GameManager.Instance.GMstats;
            return m_maker;
        }
        set { m_maker = value; }
    }
    /// <summary>
    /// InstantBuff links the two instances to each other, so each side's linkedBuff points to the
    /// other.
    /// </summary>
    public BuffDebuff linkedBuff;
    public BuffLinkType linkType;

    public bool hasAdditionalDescription;
    public string helpKey;

    public int ID;

    [ContextMenu("SetBuffIconEditor")]
    public void SetBuffIconEditor()
    {
        GetComponent<UISprite>().spriteName = buffName;
    }

    void Awake()
    {
        icon = GetComponent<UISprite>();
    }

    /// <summary>
    /// Receives NGUI's hover event. The description is rebuilt on every hover, so it reflects
    /// current power and stats.
    /// </summary>
    void OnHover(bool isOver)
    {
        if (isOver)
        {
            UIManager.Instance.ShowBuffTooltip(this, MakeDescription());
        }
        else
        {
            UIManager.Instance.buffToolTip.window.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the tooltip in stages. It first appends templates for the buff type and debuff type,
    /// then order, detonator, counter, extra, link, dispel, destroy-condition and attribute
    /// sections. Placeholders are filled with Replace. Each replace only affects text appended
    /// before it, so the position of each Replace call decides which templates get filled. Colored
    /// spans use NGUI's bracketed hex color tags.
    /// </summary>
    public string MakeDescription()
    {
        string description = string.Empty;
        string powerText = string.Empty;
        string tickText = string.Empty;
        string elementText = string.Empty;

        #region [속성저항 표시]
        // No element label is shown for NONE or HEAL.
        if (element != ELEMENT.NONE && element != ELEMENT.HEAL)
        {
            elementText = "[FFFF00]" + Localization.Get(element.ToString()) + "[FFFFFF]";
        }

        // Healing power is shown as a positive amount, and all other elements as a negative one.
        // For example, power 30 of FIRE on HP is passed to MakeStatustoText as -30.
        if (power > 0)
        {
            if (element == ELEMENT.HEAL)
            {
                switch (parameter)
                {
                    case PARAMETER.HP:
                        powerText = UIManager.Instance.MakeStatustoText("HP", power, false, power);
                        break;
                    case PARAMETER.MP:
                        powerText = UIManager.Instance.MakeStatustoText("MP", power, false, power);
                        break;
                    case PARAMETER.ARMOR:
                        powerText = UIManager.Instance.MakeStatustoText("Armor", power, false, power);
                        break;
                    default:
                        powerText = string.Empty;
                        break;
                }
            }
            else
            {
                switch (parameter)
                {
                    case PARAMETER.HP:
                        powerText = UIManager.Instance.MakeStatustoText("HP", -Mathf.Abs(power), false, -Mathf.Abs(power));
                        break;
                    case PARAMETER.MP:
                        powerText = UIManager.Instance.MakeStatustoText("MP", -Mathf.Abs(power), false, -Mathf.Abs(power));
                        break;
                    case PARAMETER.ARMOR:
                        powerText = UIManager.Instance.MakeStatustoText("Armor", -Mathf.Abs(power), false, -Mathf.Abs(power));
                        break;
                    default:
                        powerText = string.Empty;
                        break;
                }
            }
        }


        #endregion
        #region [효과지속시간 표시]
        // Picks the unit word that replaces (tick) in the templates.
        switch (durationReduceType)
        {
            case DURATIONTYPE.ENDOFTURN:
                tickText = Localization.Get("Order");
                break;
            case DURATIONTYPE.STARTOFACTION:
                tickText = Localization.Get("Order");
                break;
            case DURATIONTYPE.AFTERACTION:
                tickText = Localization.Get("Action");
                break;
            case DURATIONTYPE.PERMANENT:
                tickText = Localization.Get("Order");
                break;
            case DURATIONTYPE.BATTLE:
                // Battle-long heal-over-time and damage-over-time effects still tick per order, so
                // they keep the order wording.
                if (buffType == BUFFTYPE.HOT || debuffType == DEBUFFTYPE.DOT)
                    tickText = Localization.Get("Order");
                else
                    tickText = Localization.Get("Battle");
                break;
            default:
                break;
        }
        #endregion

        #region [버프 타입에 따라 설명문 추가]
        // Base template key is "BuffDescription_" followed by the enum name, for example
        // BuffDescription_SHIELD.
        if (buffType != BUFFTYPE.NONE)
        {
            description += Localization.Get("BuffDescription_" + buffType.ToString());
        }
        #endregion
        switch (buffType)
        {
            case BUFFTYPE.NONE:
                break;
            case BUFFTYPE.DECOY:
                // Reads secured, which InstantBuff only fills for DECOY-type clones, so this
                // relies on the instance coming from InstantBuff.
                description += Localization.Get(secured.characterName);
                break;
            case BUFFTYPE.SECURED:
                description += Localization.Get(decoy.characterName);
                break;
            case BUFFTYPE.HOT:
                break;
            case BUFFTYPE.INCREASE:
                // INCREASE and STANCE discard their type template. Their effect is shown by the
                // attributes section near the end.
                description = string.Empty;
                break;
            case BUFFTYPE.ENCHANT:
                // Without an element the enchant template is dropped. Otherwise the element name
                // is placed into it.
                if (element == ELEMENT.NONE)
                    description = string.Empty;
                else
                    description = description.Replace("(element)", "[FFFF00]" + elementText + "[FFFFFF]");

                if (enchantDebuff != null)
                {
                    description += Localization.Get("BuffDescription_ENCHANTbuff");
                    description = description.Replace("(enchantDebuff)", "[FFFF00]" + Localization.Get(enchantDebuff.buffName) + "[FFFFFF]");
                }
                break;
            case BUFFTYPE.SHIELD:
                if (shieldDebuff != null)
                {
                    description += Localization.Get("BuffDescription_SHIELDbuff");
                    description = description.Replace("(shieldDebuff)", "[FFFF00]" + Localization.Get(shieldDebuff.buffName) + "[FFFFFF]");
                }
                if (power > 0)
                {
                    if (element != ELEMENT.HEAL)
                        description += Localization.Get("BuffDescription_SHIELDpower");
                    else
                        description += Localization.Get("BuffDescription_SHIELDheal");
                }
                // Shield counts of 100 or more are not shown in the tooltip.
                if (shieldNumber < 100)
                {
                    description += "\n" + Localization.Get("BuffDescription_SHIELDnumber") + shieldNumber;
                }

                break;
            case BUFFTYPE.LASTSTAND:
                if (afterComa)
                {
                    description += "\n[FF0000]" + Localization.Get("BuffDescription_afterComa") + "[FFFFFF]";
                }
                break;
            case BUFFTYPE.TOTALIZE:
                break;
            case BUFFTYPE.STANCE:
                description = string.Empty;
                break;
            case BUFFTYPE.SERENITY:
                description = description.Replace("(power)", powerText);
                break;
            case BUFFTYPE.CHASER:
                break;
            case BUFFTYPE.CHANNELING:
                if (power > 0 && parameter == PARAMETER.HP)
                {
                    switch (buffRange)
                    {
                        case TARGETRANGE.MELEE:
                            description += Localization.Get("BuffDescription_CHANNELING_heal");
                            break;
                        case TARGETRANGE.RANGED:
                            description += Localization.Get("BuffDescription_CHANNELING_damage");
                            break;
                        case TARGETRANGE.FRIENDLY:
                            description += Localization.Get("BuffDescription_CHANNELING_heal");
                            break;
                        case TARGETRANGE.ALL:
                            description += Localization.Get("BuffDescription_CHANNELING_damage");
                            break;
                        default:
                            break;
                    }
                }
                break;
            default:
                break;
        }

        if (debuffType != DEBUFFTYPE.NONE)
        {
            // A newline is added only when something is already written, so the text never starts
            // with an empty line.
            if (description.Length > 0)
                description += "\n";
            description += Localization.Get("BuffDescription_" + debuffType.ToString());
        }

        #region [디버프 타입에 따라 설명문 추가]
        switch (debuffType)
        {
            case DEBUFFTYPE.NONE:
                break;
            case DEBUFFTYPE.FREEZE:
                break;
            case DEBUFFTYPE.DETONATOR:
                // These assignments replace the whole description built so far, including any
                // buff-type text. HEAL is checked last, so a healing DETONATOR uses the HEAL
                // wording even for the POISON or COMA categories.
                if (category == CATEGORY.POISON || category == CATEGORY.COMA)
                    description = Localization.Get("BuffDescription_" + category.ToString());
                if (element == ELEMENT.HEAL)
                    description = Localization.Get("BuffDescription_" + debuffType.ToString() + "HEAL");
                break;
            case DEBUFFTYPE.DOT:
                break;
            case DEBUFFTYPE.DECREASE:
                // DECREASE keeps text only for ELECTROCUTE or a buff named Fear. Otherwise its
                // stats speak for themselves in the attributes section.
                if (category == CATEGORY.ELECTROCUTE)
                    description = Localization.Get("BuffDescription_" + category.ToString());
                else if (buffName == "Fear")
                    description = Localization.Get("BuffDescription_FEAR");
                else
                    description = string.Empty;
                break;
            case DEBUFFTYPE.MISFORTUNE:
                break;
            case DEBUFFTYPE.CONFUSE:
                // The friendly-fire line is appended directly after the CONFUSE template, with no
                // newline.
                if (friendlyFire)
                    description += Localization.Get("BuffDescription_CONFUSEfriendly");
                break;
            case DEBUFFTYPE.EXPOSED:
                break;
            case DEBUFFTYPE.STIGMA:
                break;
            default:
                break;
        }

        #endregion
        #region [오더버프 설명문 추가]
        if (orderBuff != null)
        {
            description += Localization.Get("BuffDescription_OrderBuff");
            description = description.Replace("(orderBuff)", "[FFFF00]" + Localization.Get(orderBuff.buffName) + "[FFFFFF]");
        }
        #endregion

        #region [기폭버프 설명문 추가]
        // The (detonatorBuff) name is filled only after the gained-ratio template is appended, so
        // a placeholder in either template gets the name.
        if (detonatorBuff != null || detonateActionPoint != 0)
        {
            if (detonatorBuff != null)
            {
                description += Localization.Get("BuffDescription_CHANNELING_buff");
                if (gainedDamageDetoRatio != 0f)
                {
                    description += Localization.Get("BuffDescription_GainedDetoRatio");
                    if (gainedDamageDetoRatio > 0f)
                        description = description.Replace("(gainedDetoRatio)", "[FFFF00]" + Localization.Get("BuffDescription_ProportionDirect") + "[FFFFFF]");
                    else
                        description = description.Replace("(gainedDetoRatio)", "[FFFF00]" + Localization.Get("BuffDescription_ProportionInverse") + "[FFFFFF]");
                }
                description = description.Replace("(detonatorBuff)", "[FFFF00]" + Localization.Get(detonatorBuff.buffName) + "[FFFFFF]");
            }
            if (detonateActionPoint != 0)
            {
                description += Localization.Get("BuffDescription_DETONATORactionPoint");
                description = description.Replace("(detonatorActionPoint)", UIManager.Instance.MakeStatustoText("ActionPoint", detonateActionPoint, false, -9999999, 1f, true));
            }
        }
        #endregion

        #region [설명문 내용 수치화]
        // These three placeholders are filled once here. Templates appended below this point keep
        // any (power), (tick) or (element) text literally.
        description = description.Replace("(power)", powerText);
        description = description.Replace("(tick)", tickText);
        description = description.Replace("(element)", elementText);
        #endregion
        #region[카운터 버프 설명문 추가]
        if (isCounter)
        {
            if (description.Length > 0)
                description += "\n";
            description += Localization.Get("BuffDescription_COUNTER");
        }
        #endregion

        #region[버프 추가설명 표시되도록 추가]
        if (hasAdditionalDescription)
        {
            if (description.Length > 0)
                description += "\n";
            description += Localization.Get("BuffDescription_" + buffName);
        }
        #endregion

        #region [링크버프 설명 추가]
        if (linkedBuff != null)
        {
            // Only CHILD and FREIND links add a line. It names the maker through the fallback
            // getter, and the linked buff's localized name.
            if ((linkType == BuffLinkType.CHILD) || (linkType == BuffLinkType.FREIND))
            {
                if (description.Length > 0)
                    description += "\n";
                description += Localization.Get("BuffDescription_LinkedBuff");
                description = description.Replace("(chaName)", Localization.Get(maker.characterName));
                description = description.Replace("(buffName)", Localization.Get(linkedBuff.buffName));
            }
        }
        #endregion

        #region [버프 지속시간 처리방식 표시]
        // The (whenFinished) placeholder is resolved here because only templates appended above it
        // can contain it.
        if (isDetonateWhenDispel)
        {
            description = description.Replace("(whenFinished)", Localization.Get("BuffDescription_WhenDispelled"));
        }
        else
        {
            description = description.Replace("(whenFinished)", Localization.Get("BuffDescription_WhenFinished"));
        }
        #endregion

        #region [버프 해제여부 표시]
        if (dispelable == false)
        {
            if (description.Length > 0)
                description += "\n";
            // The disabled-dispel notice ends with its own newline.
            description += "[FFC800]" + Localization.Get("DispelDisable") + "[FFFFFF]" + "\n";
        }
        #endregion

        #region [버프 파괴 조건 표시]
        // Each matched condition appends its label plus ", ", and the last two characters are
        // removed after the loop. For example, a received-damage condition and a heal condition
        // give "BeDamaged, BeHealed" in localized form. Branches are tested in order, so a Damage
        // condition is labeled as damage even if its category is MESMERIZE.
        if (destroyConditions != null && destroyConditions.Count > 0)
        {
            string destroyConditionsText = string.Empty;
            for (int i = 0; i < destroyConditions.Count; i++)
            {
                if (destroyConditions[i].happen == HAPPEN.Damage)
                {
                    if (destroyConditions[i].isGive == false)
                        destroyConditionsText += Localization.Get("BeDamaged") + ", ";
                    else
                        destroyConditionsText += Localization.Get("CauseDamage") + ", ";
                }
                else if (destroyConditions[i].happen == HAPPEN.Freezed)
                    destroyConditionsText += Localization.Get("Fainted") + ", ";
                else if (destroyConditions[i].happen == HAPPEN.Kill)
                {
                    // A kill counts as killing an enemy when the actor is the owner, or an enemy
                    // on the receiving side. Any other kill is shown as a friend falling into
                    // coma.
                    if (destroyConditions[i].actor == ACTOR.Self || (destroyConditions[i].actor == ACTOR.Enemy && destroyConditions[i].isGive == false))
                        destroyConditionsText += Localization.Get("KillEnemy") + ", ";
                    else
                        destroyConditionsText += Localization.Get("FriendComa") + ", ";
                }
                else if (destroyConditions[i].happen == HAPPEN.Heal)
                    destroyConditionsText += Localization.Get("BeHealed") + ", ";
                else if (destroyConditions[i].category == CATEGORY.MESMERIZE)
                    destroyConditionsText += Localization.Get("MESMERIZE") + ", ";
                else if (destroyConditions[i].category == CATEGORY.ELECTROCUTE)
                    destroyConditionsText += Localization.Get("ELECTROCUTE") + ", ";
                else if (destroyConditions[i].happen == HAPPEN.Revive)
                    destroyConditionsText += Localization.Get("FriendRevive") + ", ";
            }
            if (destroyConditionsText.Length > 0)
                destroyConditionsText = destroyConditionsText.Remove(destroyConditionsText.Length - 2);
            if (description.Length > 0)
                description += "\n";
            description += Localization.Get("BuffDescription_destroyWhen") + "\n";
            description = description.Replace("(destroyCondition)", "[FFC800]" + destroyConditionsText + "[-]");
        }

        #endregion
        #region[버프 공격력 방어력 치피회피 명중 속도]
        // Collects stat text from MakeStatustoText for status, adjust and resist and for the
        // max-HP, max-MP and armor bonuses. The final character of the joined text is cut off, and
        // an empty result adds no attributes section.
        string adjustText = string.Empty;
        adjustText += UIManager.Instance.ReturnStatusAdjustResistText(status, adjust, resist, true);
        if (maxHPratio != 0f)
            adjustText += UIManager.Instance.MakeStatustoText("MaxHP", maxHPratio, true, -9999999f, 1f, true);
        if (maxMPratio != 0f)
            adjustText += UIManager.Instance.MakeStatustoText("MaxMP", maxMPratio, true, -9999999f, 1f, true);
        if (addtionalArmor != 0)
            adjustText += UIManager.Instance.MakeStatustoText("MaxArmor", addtionalArmor, true, -9999999, 1f, true);

        if (adjustText.Length > 0)
            adjustText = adjustText.Remove(adjustText.Length - 1);
        if (adjustText.Length > 0)
        {
            if (description.Length > 0)
                description += "\n";
            description += Localization.Get("BuffDescription_Attributes") + "\n";
            description += adjustText;
        }
        #endregion

        // Range placeholders are filled last, so every template appended above can use them.
        description = SetRangeTextByTargetRange(buffRange, "(range)", description);
        description = SetRangeTextByTargetRange(detonatorRange, "(detonatorRange)", description);

        return description;
    }

    /// <summary>
    /// Replaces key with a colored localized label for the range. Ranges other than the four
    /// handled ones leave the placeholder in the text unchanged.
    /// </summary>
    public string SetRangeTextByTargetRange(TARGETRANGE range, string key, string text)
    {
        switch (range)
        {
            case TARGETRANGE.MELEE:
                text = text.Replace(key, "[00FF80]" + Localization.Get("SELF") + "[-]");
                break;
            case TARGETRANGE.RANGED:
                text = text.Replace(key, "[FFC800]" + Localization.Get("ALLENEMY") + "[-]");
                break;
            case TARGETRANGE.FRIENDLY:
                text = text.Replace(key, "[00FFFF]" + Localization.Get("FRIENDLY") + "[-]");
                break;
            case TARGETRANGE.ALL:
                text = text.Replace(key, "[FF0080]" + Localization.Get("ALL") + "[-]");
                break;
            default:
                break;
        }

        return text;
    }

    /// <summary>
    /// Damage pipeline: scale power by the target's resistance for the element, add the maker's
    /// passive bonus, subtract armor unless penetrating, then halve once for each Defense or
    /// DefenseImproved buff. For example, power 100 with fire resistance 0.2 gives 80. A passive
    /// factor of 0.25 adds 20, giving 100. Armor 30 gives 70, with 30 blocked, and one Defense buff
    /// gives 35. Elements without a case, such as HEAL, skip resistance scaling.
    /// </summary>
    public Deal CalculateDamage(CharacterStats target)
    {
        int damage = power;
        switch (element)
        {
            case ELEMENT.PHYSICAL:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.physical));
                break;
            case ELEMENT.FIRE:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.fire));
                break;
            case ELEMENT.ICE:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.ice));
                break;
            case ELEMENT.LIGHTNING:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.lightning));
                break;
            case ELEMENT.LIGHT:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.light));
                break;
            case ELEMENT.DARK:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.dark));
                break;
            case ELEMENT.RADIATION:
                damage = Mathf.RoundToInt(damage * (1f - target.resist.radiation));
                break;
            default:
                break;
        }

        // The passive factor comes from the target given the maker's passives, and is added as a
        // fraction of the already resisted damage.
        damage += Mathf.RoundToInt(damage * target.ApplyPassiveWhenCalHit(maker.passives));

        int blocked = 0;
        if (penetrate == false)
        {
            blocked = target.armor + target.additionalArmor;
            // Blocked is capped at the damage, so armor can bring damage to zero but never below,
            // and the Deal reports only what was actually absorbed.
            if (damage < blocked)
                blocked = damage;

            damage -= blocked;
        }

        // The check is by buff name, not type, so several such buffs compound. Two of them cut
        // damage to about a quarter.
        for (int i = 0; i < target.buffs.Count; i++)
        {
            if (target.buffs[i].buffName.Equals("Defense") || target.buffs[i].buffName.Equals("DefenseImproved"))
            {
                damage = Mathf.RoundToInt(damage * 0.5f);
            }
        }

        // Non-negative results, including zero, are reported to SetWeakPointKey with the element
        // and maker.
        if (damage < 0)
        {
            damage = 0;
        }
        else
        {
            target.SetWeakPointKey(element, damage, maker);
        }

        return new Deal(PARAMETER.DAMAGE, damage, maker, blocked, false, penetrate);
    }

    /// <summary>
    /// Returns each looping effect to the object pool instead of destroying it, and removes this
    /// instance from the owner's list. It resets the owner's animator when a channeling buff ends,
    /// then destroys the GameObject. cha must be set, which InstantBuff guarantees for clones.
    /// </summary>
    public void DestroyBuff()
    {
        foreach (GameObject effect in loopEffects)
        {
            if (effect != null)
                ObjectPool.Instance.PushToPool(effect);
        }
        cha.buffs.Remove(this);
        if (buffType == BUFFTYPE.CHANNELING)
            cha.ChaAni.ChangeAnimator(0);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Called on a prefab or template instance. The returned clone is the live buff, and null is
    /// returned when NOOVERLAP refuses a duplicate name. Order matters: power is fixed from the
    /// maker first, then overlap merging runs, then target-side and item multipliers. This lets
    /// STACK merging strip the efficiency bonus from the old copy before the combined buff receives
    /// it once.
    /// </summary>
    public BuffDebuff InstantBuff(CharacterStats target, CharacterStats maker, float ratio, Transform textTrans, bool ignoreActionEvent = false, int buffStack = 1, bool ignoreLinkedbuff = false)
    {
        BuffDebuff addBuff = Instantiate(this, target.transform);
        // Unity appends a clone suffix to instantiated names, and several lookups here compare
        // buffName, so the prefab's name is restored.
        addBuff.name = this.name;
        addBuff.cha = target;
        // The clone starts with a copy of the prefab's effect list, so it is emptied before
        // AttachBuffEffect fills it with this instance's effects.
        addBuff.loopEffects.Clear();
        // Buffs from summons are credited to the summon's owner, so overlap checks and kill credit
        // use that character.
        if (maker != null && maker.race == RACE.SUMMON)
            addBuff.maker = maker.summonMaker;
        else
        {
            addBuff.maker = maker;
            if (maker == null)
                maker = GameManager.Instance.GMstats;
        }
        addBuff.icon.enabled = false;
        addBuff.GetComponent<BoxCollider>().enabled = false;
        // Power is recomputed only for positive ratios, and never ends up below 1. For example,
        // damage 50, magical bonus 10, multiplier 1.2 and ratio 0.5 give (50 + 10) × 1.2 × 0.5 =
        // 36.
        if (ratio > 0f)
        {
            if (element == ELEMENT.PHYSICAL)
                addBuff.power = Mathf.RoundToInt((maker.status.damage + maker.adjust.physical) * maker.adjust.damageMultiplier * ratio);
            else
                addBuff.power = Mathf.RoundToInt((maker.status.damage + maker.adjust.magical) * maker.adjust.damageMultiplier * ratio);
            if (addBuff.power <= 0)
                addBuff.power = 1;
        }

        #region[채널링 스텟 조정]
        // All CHANNELINGENHANCE ratios on the maker are summed and applied once. A sum of 0.25
        // turns power 36 into 45 and multiplies the stat blocks by 1.25.
        if (addBuff.buffType == BUFFTYPE.CHANNELING)
        {
            float channelingRatio = 0f;
            for (int i = 0; i < maker.passives.Count; i++)
            {
                if (maker.passives[i].passiveType == PASSIVETYPE.CHANNELINGENHANCE)
                {
                    channelingRatio += maker.passives[i].buffPowerRatio;
                }
            }
            addBuff.power += Mathf.RoundToInt(addBuff.power * channelingRatio);
            addBuff.status.Multiply(1f + channelingRatio);
            addBuff.adjust.Multiply(1f + channelingRatio);
            addBuff.resist.Multiply(1f + channelingRatio);
        }
        #endregion

        #region[믿에 달라고 애원하는 인간, 경계의 미학, 강철의 수호자, 파멸의 개조 패시브스킬관련]
        if(armorLevelBonus != 0f)
        {
            // Adds armor from the maker's level, for example level 10 with bonus 1.5 adds 15.
            addBuff.addtionalArmor += Mathf.RoundToInt(maker.level * armorLevelBonus); 
        }
        #endregion
        #region[지속피해버프 중첩수 적용]
        addBuff.stack = buffStack;
        #endregion
        #region[중복버프 처리]
        // Remembers the slot of a replaced buff so the new one takes its place in the list order.
        // -1 means append.
        int buffInsertIndex = -1; 
        // Walks backwards because DestroyBuff removes entries from this same list. Going from the
        // end keeps the indices still to be visited valid.
        for (int i = target.buffs.Count - 1; i >= 0; i--)
        {
            switch (overlapType)
            {
                case OVERLAPTYPE.NONE:
                    break;
                case OVERLAPTYPE.UNIQUE:
                    if (target.buffs[i].buffName == buffName)
                    {
                        target.buffs[i].DestroyBuff();
                        buffInsertIndex = i;
                    }
                    break;
                case OVERLAPTYPE.INDIVIDUAL:
                    // INDIVIDUAL replaces only a same-named buff from the same maker, compared
                    // after summons are mapped to their owner.
                    if ((target.buffs[i].buffName == buffName) && (target.buffs[i].maker == addBuff.maker))
                    {
                        target.buffs[i].DestroyBuff();
                        buffInsertIndex = i;
                    }
                    break;
                case OVERLAPTYPE.STACK:
                    if (target.buffs[i].buffName == buffName)
                    {
                        // Removes the target's BUFFEFFICIENCY boost from the old copy before
                        // merging, because the efficiency section below boosts the merged buff
                        // again.
                        for (int j = 0; j < target.passives.Count; j++)
                        {
                            if (target.passives[j].passiveType == PASSIVETYPE.BUFFEFFICIENCY)
                            {
                                target.buffs[i].power = Mathf.RoundToInt(target.buffs[i].power / (1f + target.passives[j].buffPowerRatio));
                                target.buffs[i].status.Multiply(1f / (1f + target.passives[j].buffPowerRatio));
                                target.buffs[i].adjust.Multiply(1f / (1f + target.passives[j].buffPowerRatio));
                                target.buffs[i].resist.Multiply(1f / (1f + target.passives[j].buffPowerRatio));
                            }
                        }
                        addBuff.status.Add(target.buffs[i].status);
                        addBuff.adjust.Add(target.buffs[i].adjust);
                        addBuff.resist.Add(target.buffs[i].resist, true);
                        addBuff.maxHPratio += target.buffs[i].maxHPratio;
                        addBuff.maxMPratio += target.buffs[i].maxMPratio;
                        addBuff.addtionalArmor += target.buffs[i].addtionalArmor;
                        addBuff.stack += target.buffs[i].stack;
                        // Power is merged weighted by remaining duration and then spread over the
                        // new duration. For example, an old copy at duration 2 with power 10 and a
                        // new one at duration 3 with power 20 give (20 + 60) / 3 ≈ 27.
                        int powerSum = target.buffs[i].duration * target.buffs[i].power;
                        powerSum += addBuff.duration * addBuff.power;
                        powerSum = Mathf.RoundToInt((float)powerSum / addBuff.duration);
                        addBuff.power = powerSum;
                        target.buffs[i].DestroyBuff();
                        buffInsertIndex = i;
                    }
                    break;
                case OVERLAPTYPE.BUFFTYPE:
                    // BUFFTYPE overlap replaces any buff of the same buffType whose own
                    // overlapType is also BUFFTYPE, whatever its name.
                    if ((target.buffs[i].buffType == buffType) && (target.buffs[i].overlapType == overlapType))
                    {
                        target.buffs[i].DestroyBuff();
                        buffInsertIndex = i;
                    }
                    break;
                case OVERLAPTYPE.NOOVERLAP:
                    // A same-named buff blocks the new one entirely. The clone is destroyed before
                    // anything is added.
                    if ((target.buffs[i].buffName == buffName))
                    {
                        GameObject.Destroy(addBuff.gameObject);
                        return null;
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion
        #region [버프효율상승 패시브스킬에 의한 효과상승]
        // Each BUFFEFFICIENCY passive on the receiving target boosts power and stat blocks by its
        // ratio, one after another.
        for (int i = 0; i < target.passives.Count; i++)
        {
            if (target.passives[i].passiveType == PASSIVETYPE.BUFFEFFICIENCY)
            {
                addBuff.power += Mathf.RoundToInt(addBuff.power * target.passives[i].buffPowerRatio);
                addBuff.status.Multiply(1f + target.passives[i].buffPowerRatio);
                addBuff.adjust.Multiply(1f + target.passives[i].buffPowerRatio);
                addBuff.resist.Multiply(1f + target.passives[i].buffPowerRatio);
            }
        }

        #endregion
        #region [조우한 광인 패시브에 의한 버프상승]
        // The maker's ITEMHANDLE ratios apply only in battle, and only while the battle manager's
        // current command has an item.
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            if ((BattleManager.Instance != null) && (BattleManager.Instance.CmC.item != null))
            {
                float itemRatio = 0f;
                for (int i = 0; i < maker.passives.Count; i++)
                {
                    if (maker.passives[i].passiveType == PASSIVETYPE.ITEMHANDLE)
                        itemRatio += maker.passives[i].buffPowerRatio;
                }
                if (itemRatio != 0f)
                {
                    addBuff.power += Mathf.RoundToInt(addBuff.power * itemRatio);
                    addBuff.status.Multiply(1f + itemRatio);
                    addBuff.adjust.Multiply(1f + itemRatio);
                    addBuff.resist.Multiply(1f + itemRatio);
                }
            }
        }

        #endregion
        #region [데코이, 시큐어드 버프 대상 입력 처리]
        if (addBuff.buffType == BUFFTYPE.SECURED)
        {
            addBuff.decoy = maker;
        }
        if (addBuff.buffType == BUFFTYPE.DECOY)
        {
            addBuff.secured = maker;
        }
        #endregion
        #region [버프 리스트에 추가 및 버프 적용여부 플래그 처리 ]

        // The clone is added only after overlap handling, so the loop above never meets the new
        // buff itself.
        if (buffInsertIndex == -1)
            target.buffs.Add(addBuff);
        else
            target.buffs.Insert(buffInsertIndex, addBuff);
        target.caughtBuff = true;

        #endregion
        #region [액션이벤트 발동 및 텍스트 출력]
        // Raises Buff events for BUFF-category entries and Harmful events with the category for
        // all others, on both the target and the maker, and pops the buff name in a color chosen
        // by its type. Skipping these with ignoreActionEvent also skips the popup text.
        if (!ignoreActionEvent)
        {
            if (category == CATEGORY.BUFF)
            {
                target.SetActionEvent(ACTOR.Self, false, HAPPEN.Buff, CATEGORY.NONE);
                maker.SetActionEvent(ACTOR.Self, true, HAPPEN.Buff, CATEGORY.NONE);

                if (buffType == BUFFTYPE.HOT)
                {
                    UIManager.Instance.PopupNumber(Localization.Get(buffName) + "!", textTrans, TEXTCOLOR.GREEN, 3, addBuff.icon.spriteName);
                }
                else
                {
                    UIManager.Instance.PopupNumber(Localization.Get(buffName) + "!", textTrans, TEXTCOLOR.YELLOW, 3, addBuff.icon.spriteName);
                }

            }
            else
            {
                target.SetActionEvent(ACTOR.Self, false, HAPPEN.Harmful, category);
                maker.SetActionEvent(ACTOR.Self, true, HAPPEN.Harmful, category);
                if (debuffType == DEBUFFTYPE.DOT)
                {
                    UIManager.Instance.PopupNumber(Localization.Get(buffName) + "!", textTrans, TEXTCOLOR.RED, 3, addBuff.icon.spriteName);
                }
                else if ((debuffType == DEBUFFTYPE.CONFUSE) && (category == CATEGORY.BUFF))
                {
                    UIManager.Instance.PopupNumber(Localization.Get(buffName) + "!", textTrans, TEXTCOLOR.YELLOW, 3, addBuff.icon.spriteName);
                }
                else
                {
                    UIManager.Instance.PopupNumber(Localization.Get(buffName) + "!", textTrans, TEXTCOLOR.PURPLE, 3, addBuff.icon.spriteName);
                }
            }

            // FREEZE also raises a Freezed event on both sides, in addition to the event above.
            if (debuffType == DEBUFFTYPE.FREEZE)
            {
                target.SetActionEvent(ACTOR.Self, false, HAPPEN.Freezed, CATEGORY.NONE);
                maker.SetActionEvent(ACTOR.Self, true, HAPPEN.Freezed, CATEGORY.NONE);
            }
        }
        #endregion
        #region[연계버프 부여처리]
        // Creates the mirrored buff on the maker, with the target as its maker and no power
        // recomputation, then points both instances at each other.
        if (linkedBuff != null && !ignoreLinkedbuff)
        {
            addBuff.linkedBuff = linkedBuff.InstantBuff(maker, target, 0f, maker.ChaBUI.barPosition, ignoreActionEvent, 1, false);
            addBuff.linkedBuff.linkedBuff = addBuff;
        }

        #endregion
        // Effects are attached before the clone is activated, and are added to its loopEffects so
        // DestroyBuff can return them to the pool.
        AttachBuffEffect(addBuff, target, maker);

        addBuff.gameObject.SetActive(true);

        // Received harmful categories are counted in the records under a player or enemy key,
        // depending on whether the target is human. COMA, BUFF and NONE are not counted.
        switch (addBuff.category)
        {
            case CATEGORY.COMA:
            case CATEGORY.BUFF:
            case CATEGORY.NONE:
                break;
            default:
                if (target.race == RACE.HUMAN)
                    RecordManager.Instance.AddStats("PlayerGot_" + addBuff.category.ToString());
                else
                    RecordManager.Instance.AddStats("EnemyGot_" + addBuff.category.ToString());
                break;
        }
        return addBuff;
    }

    /// <summary>
    /// Does nothing without an effect prefab or an animator on the target. Enchant effects go on
    /// weapon anchors that depend on the target's job, and any other buff gets a single effect at
    /// the hit position.
    /// </summary>
    public void AttachBuffEffect(BuffDebuff targetBuff, CharacterStats target, CharacterStats maker)
    {
        if (effect != null && target.ChaAni != null)
        {
            GameObject popEffect;
            if (buffType == BUFFTYPE.ENCHANT)
            {
                Transform effectPosition = null;
                // Non-rangers get the effect on the main-hand point. For one particular character
                // name with the listed jobs the two hand anchors are swapped, both here and in the
                // off-hand block.
                if (target.job != JOB.RANGER)
                {
                    effectPosition = target.ChaAni.enchantPoint.transform;
                    if (target.characterName == "Aria")
                    {
                        if (target.job == JOB.ROGUE || target.job == JOB.APPARITOR || target.job == JOB.INVOKER)
                        {
                            effectPosition = target.ChaAni.enchantPointOffHand.transform;
                        }
                    }

                    popEffect = GameManager.Instance.PopEffect(effect, effectPosition, target.transform.localScale);
                    targetBuff.loopEffects.Add(popEffect);
                    if (target.race == RACE.HUMAN)
                    {
                        target.ChaAni.SetEffectPosition(target, popEffect, 0);
                    }
                }

                if (target.ChaAni.enchantPointOffHand != null)
                {
                    effectPosition = target.ChaAni.enchantPointOffHand.transform;
                    if (target.characterName == "Aria")
                    {
                        if (target.job == JOB.ROGUE || target.job == JOB.APPARITOR || target.job == JOB.INVOKER)
                        {
                            effectPosition = target.ChaAni.enchantPoint.transform;
                        }
                    }
                    // Only the listed jobs get a second copy on the off-hand anchor.
                    if (target.job == JOB.FIGHTER || target.job == JOB.ROGUE || target.job == JOB.MONK || target.job == JOB.CHARMER)
                    {
                        popEffect = GameManager.Instance.PopEffect(effect, effectPosition, target.transform.localScale);
                        targetBuff.loopEffects.Add(popEffect);
                        target.ChaAni.SetEffectPosition(target, popEffect, 1);
                    }
                }

                // Rangers get the effect on the arrow anchor, moved to a fixed local offset along
                // it.
                if (target.ChaAni.enchantPointArrow != null && target.job == JOB.RANGER)
                {
                    effectPosition = target.ChaAni.enchantPointArrow.transform;
                    popEffect = GameManager.Instance.PopEffect(effect, effectPosition, target.transform.localScale);
                    popEffect.transform.localPosition = new Vector3(2.75f, 0f, -0.01f);
                    targetBuff.loopEffects.Add(popEffect);
                }
            }
            else
            {
                popEffect = GameManager.Instance.PopEffect(effect, target.ChaAni.hitPosition, target.transform.localScale);
                targetBuff.loopEffects.Add(popEffect);
            }
        }
    }

    /// <summary>
    /// Adds this buff's blocks and bonuses to cha. Max HP and MP grow by a fraction of their
    /// current values, so maxHP 200 with ratio 0.1 gains 20. Since the ratios scale current values,
    /// the results depend on how many buffs were applied before.
    /// </summary>
    public void ApplyBuffAttribute(CharacterStats cha)
    {
        cha.status.Add(status);
        cha.adjust.Add(adjust);
        cha.resist.Add(resist, false);
        cha.additionalArmor += addtionalArmor;
        cha.maxHP += Mathf.RoundToInt(cha.maxHP * maxHPratio);
        cha.maxMP += Mathf.RoundToInt(cha.maxMP * maxMPratio);
    }

    /// <summary>
    /// Three phases, all centered on cha. Outside battle end it grants action points to the range
    /// and runs DETONATOR effects on each target. It then applies detonatorBuff, which at battle
    /// end happens only for BATTLE-duration buffs. Finally it plays destroyEffect on cha when
    /// neither targeted path played it already.
    /// </summary>
    public void Detonate(CharacterStats cha, bool isBattleEnd = false)
    {
        List<CharacterStats> detoTargetList = new List<CharacterStats>();
        List<CharacterStats> detoBuffTargetList = new List<CharacterStats>();
        if (!isBattleEnd)
        {
            if (detonateActionPoint != 0)
            {
                detoTargetList = cha.MakeBuffTargetList(detonatorRange, cha);

                foreach (var target in detoTargetList)
                {
                    target.GetActionPoint(detonateActionPoint, true);
                }
            }

            if (debuffType == DEBUFFTYPE.DETONATOR)
            {
                detoTargetList = cha.MakeBuffTargetList(detonatorRange, cha);
                foreach (CharacterStats target in detoTargetList)
                {
                    if (destroyEffect != null)
                        GameManager.Instance.PopEffect(destroyEffect, target.ChaAni.hitPosition, target.transform.localScale);
                    switch (category)
                    {
                        // Poison detonation sends humans into coma and kills others outright,
                        // crediting the maker in killCharacters.
                        case CATEGORY.POISON:
                            if (target.race == RACE.HUMAN)
                            {
                                target.triggerComa = true;
                                target.killCharacters.Add(maker);
                            }
                            else
                            {
                                target.triggerDead = true;
                                target.killCharacters.Add(maker);
                            }
                            UIManager.Instance.PopupNumber(Localization.Get("POISON"), target.ChaBUI.barPosition.transform, TEXTCOLOR.RED, 3, buffName);
                            break;
                        case CATEGORY.COMA:
                            target.triggerDead = true;
                            break;
                        default:
                            // Harmful buffs, and BUFF-category ones with RANGED range, deal damage
                            // through CalculateDamage. Other BUFF-category detonations give power
                            // as a plain HP deal with no armor.
                            if (power > 0)
                            {
                                if (!(category == CATEGORY.BUFF) || category == CATEGORY.BUFF && detonatorRange == TARGETRANGE.RANGED)
                                {
                                    target.SetDeal(CalculateDamage(target));
                                }
                                else
                                {
                                    target.SetDeal(PARAMETER.HP, power, maker, 0, false, false);
                                }
                            }
                            break;
                    }
                }
            }
        }

        #region [버프 기폭]
        if (detonatorBuff != null)
        {
            if (!isBattleEnd || durationReduceType == DURATIONTYPE.BATTLE)
            {
                detoBuffTargetList = cha.MakeBuffTargetList(detonatorRange, cha);
                foreach (CharacterStats target in detoBuffTargetList)
                {
                    if (destroyEffect != null)
                        GameManager.Instance.PopEffect(destroyEffect, target.ChaAni.hitPosition, target.transform.localScale);
                    // A COMA-category detonator buff is not spawned. Like poison, it puts humans
                    // into coma and kills others directly.
                    if (detonatorBuff.category != CATEGORY.COMA)
                    {
                        if (detonatorDebuffChance != 0f && !JudgeBuffChance(detonatorDebuffChance, target, maker, 1))
                        {
                            UIManager.Instance.PopupNumber(Localization.Get(detonatorBuff.buffName) + " " + Localization.Get("Resisted"), target.ChaBUI.barPosition, TEXTCOLOR.WHITE, 3, string.Empty);
                        }
                        else
                        {
                            // The detonating character is passed as maker, so its stats and
                            // passives drive the new buff's power.
                            BuffDebuff detoBuff = detonatorBuff.InstantBuff(target, cha, detonatorPowerRatio, target.ChaBUI.barPosition.transform);
                            if (detoBuff != null)
                            {
                                if (gainedDamageDetoRatio != 0f && gainedDamage != 0)
                                {
                                    // For example, gainedDamage 40, ratio 0.5 and power 20 give
                                    // detoRatio 1, which doubles the spawned buff's stat blocks.
                                    float detoRatio = gainedDamage * gainedDamageDetoRatio / power;

                                    detoBuff.status.Multiply(1f + detoRatio);
                                    detoBuff.adjust.Multiply(1f + detoRatio);
                                    detoBuff.resist.Multiply(1f + detoRatio);
                                }
                                // This extra channeling scaling depends on this buff's type, not
                                // on the spawned buff's, and uses the detonating character's
                                // passives.
                                if (buffType == BUFFTYPE.CHANNELING)
                                {
                                    float channelingRatio = 0f;
                                    for (int i = 0; i < cha.passives.Count; i++)
                                    {
                                        if (cha.passives[i].passiveType == PASSIVETYPE.CHANNELINGENHANCE)
                                        {
                                            channelingRatio += cha.passives[i].buffPowerRatio;
                                        }
                                    }
                                    detoBuff.power += Mathf.RoundToInt(detoBuff.power * channelingRatio);
                                    detoBuff.status.Multiply(1f + channelingRatio);
                                    detoBuff.adjust.Multiply(1f + channelingRatio);
                                    detoBuff.resist.Multiply(1f + channelingRatio);
                                }
                            }

                        }
                    }
                    else
                    {
                        if (target.race == RACE.HUMAN)
                        {
                            target.triggerComa = true;
                            target.killCharacters.Add(maker);
                        }
                        else
                        {
                            target.triggerDead = true;
                            target.killCharacters.Add(maker);
                        }
                    }
                }
            }
        }
        #endregion

        #region [연출]
        if (destroyEffect != null)
        {
            if (detonatorBuff == null && debuffType != DEBUFFTYPE.DETONATOR)
                GameManager.Instance.PopEffect(destroyEffect, cha.ChaAni.hitPosition, cha.transform.localScale);
        }
        #endregion
    }

    /// <summary>
    /// Hides the tooltip window only when it is showing this buff, so disabling other buffs leaves
    /// an open tooltip alone.
    /// </summary>
    void OnDisable()
    {
        if (this.gameObject != null)
            if (UIManager.Instance.buffToolTip.openedBuff != null)
                if (UIManager.Instance.buffToolTip.openedBuff == this)
                    if (UIManager.Instance.buffToolTip.window != null)
                        UIManager.Instance.buffToolTip.window.SetActive(false);
    }


    #region [버프/디버프 지속확률 계산]
    /// <summary>
    /// A chance of 5 or more always succeeds. Otherwise the executer's bonus is added, at half
    /// value when buffCount is 4 or more. The level gap times 0.1 plus the category resistance is
    /// subtracted, and the result is compared with a random roll. For example, 0.6 + 0.1 = 0.7, and
    /// a two-level gap (0.2) plus 0.15 stun resistance lowers it to 0.35. The category is read from
    /// this instance, so in Detonate it is the detonating buff's category.
    /// </summary>
    public bool JudgeBuffChance(float buffChance, CharacterStats target, CharacterStats executer, int buffCount)
    {
        if (buffChance >= 5f)
        {
            return true;
        }
        float addChance = executer.adjust.buffChance;
        if (buffCount >= 4)
            addChance *= 0.5f;
        buffChance += addChance;
        float levelNegativeChance = (target.level - executer.level) * 0.1f;
        switch (category)
        {
            case CATEGORY.STUN:
                levelNegativeChance += target.resist.stun;
                break;
            case CATEGORY.BLEED:
                levelNegativeChance += target.resist.bleed;
                break;
            case CATEGORY.POISON:
                levelNegativeChance += target.resist.poison;
                break;
            case CATEGORY.BURN:
                levelNegativeChance += target.resist.burn;
                break;
            case CATEGORY.FROSTBITE:
                levelNegativeChance += target.resist.frostbite;
                break;
            case CATEGORY.ELECTROCUTE:
                levelNegativeChance += target.resist.electrocute;
                break;
            case CATEGORY.BLIND:
                levelNegativeChance += target.resist.blind;
                break;
            case CATEGORY.UNCLEAN:
                levelNegativeChance += target.resist.unclean;
                break;
            case CATEGORY.DEBUFF:
                levelNegativeChance += target.resist.debuff;
                break;
            case CATEGORY.MESMERIZE:
                levelNegativeChance += target.resist.mesmerize;
                break;
            default:
                break;
        }

        // A combined penalty of 4 or more always fails, before any roll.
        if (levelNegativeChance >= 4f)
        {
            return false;
        }
        buffChance -= levelNegativeChance;
        float rand = UnityEngine.Random.Range(0f, 1f);
        if (buffChance >= rand)
        {
            return true;
        }

        return false;
    }

    #endregion
    #region [버프 해제 처리]
    /// <summary>
    /// Records the name on the owner and optionally detonates around detonateCha. Detonation runs
    /// before DestroyBuff, while this buff is still on the owner's list.
    /// </summary>
    public void Dispel(CharacterStats cha, CharacterStats detonateCha)
    {
        cha.dispelledBuffNames.Add(buffName); 
        if (this.isDetonateWhenDispel)
            Detonate(detonateCha);
        this.DestroyBuff();
    }
    #endregion
    #region [버프 불러오기]
    /// <summary>
    /// Copies the values that change during play from a saved instance. Every field not listed
    /// keeps the prefab's value.
    /// </summary>
    public void LoadBuff(BuffDebuff source)
    {
        name = source.name;
        power = source.power;
        status.Copy(source.status);
        adjust.Copy(source.adjust);
        resist.Copy(source.resist);
        duration = source.duration;
        stack = source.stack;
        shieldNumber = source.shieldNumber;
        afterComa = source.afterComa;
        gainedDamage = source.gainedDamage;
        durationReduceType = source.durationReduceType;
    }
    #endregion

    /// <summary>
    /// Editor helper that adds this buff to GameManager's buffDB when it is missing, and logs when
    /// another entry shares its name.
    /// </summary>
    [ContextMenu("AddToDB")]
    public void AddToDB()
    {
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (!gm.buffDB.Contains(this))
        {
            gm.buffDB.Add(this);
        }

        if (gm.buffDB.Find((x) => (x.name == name && x != this)) != null)
        {
            GameManager.DebugLog("Same Name exist! : " + this.name);
        }
    }
}
