/*
 * Drives a character's combat and dungeon actions from a MonoBehaviour on that character: impacts,
 * counters, chain attacks, effects, revives and animator swaps. Most methods branch on
 * GameManager.Instance.gameFlow. In Battle they read and write BattleManager's current command
 * (BM.CmC) and target list, then hand timing back to AnimationControl through DelayedActionEnd.
 * Elsewhere they use GameManager's own command. Counter checks whether this character may counter
 * and, through TriggerCounter, fills counterList and fires the "Counter" trigger; CounterImpact
 * later swaps BM.CmC for a counter command, resolves it against counterList and restores it. The
 * serializable data classes below are plain records, and Status, AdjustAttribute and Resistance
 * also accumulate and scale their values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityChan;

public class CharacterAnimation : MonoBehaviour
{
    [Header("Animation")]
    public Vector3 originalPosition;
    public Vector3 originalScale;
    public Vector3 fixedPosition;
    public GameObject[] projectile;
    public GameObject enchantPoint;
    public GameObject enchantPointOffHand;
    public GameObject enchantPointArrow;

    public bool stunned;

    public Transform hitPosition;
    public Transform hitPositionAnchor;

    /// <summary>
    /// Weapon and item sprite meshes; none of them is read by the methods shown here except
    /// foodMesh, whose animation frame ChangeFoodMesh sets.
    /// </summary>
    public Anima2D.SpriteMeshInstance mainhandMesh;
    public Anima2D.SpriteMeshInstance offhandMesh;
    public Anima2D.SpriteMeshInstance shieldMesh;
    public Anima2D.SpriteMeshInstance bowMesh;
    public Anima2D.SpriteMeshInstance foodMesh;

    /// <summary>
    /// Set by TriggerCounter and by CancelDeath on self revive. CheckSuperArmor reads it, and
    /// CounterImpact reads the attacker's copy to decide whether to end the action.
    /// </summary>
    public bool isSuperArmored;
    public Transform firePoint;

    public Anima2D.SpriteMeshAnimation tileMesh;

    /// <summary>
    /// Buff applied to this character by CancelDeath whenever it is assigned.
    /// </summary>
    public BuffDebuff deathRattle;

    public Animator animator;
    public RuntimeAnimatorController[] animators;

    /// <summary>
    /// BM and AC are assigned only when Awake runs during Battle flow; in any other flow they stay
    /// null, so the methods that use them depend on being in battle.
    /// </summary>
    private BattleManager BM;
    private AnimationControl AC;
    private CharacterStats stats;
    public InteractiveStuff interObj;

    public SpringManager springManager;

    /// <summary>
    /// Holds the single character a pending counter hits; TriggerCounter fills it and CounterImpact
    /// passes it to CalculateImpact.
    /// </summary>
    List<CharacterStats> counterList = new List<CharacterStats>();

    void Awake()
    {
        stats = GetComponent<CharacterStats>();
        animator = GetComponent<Animator>();
        springManager = GetComponent<SpringManager>();
        // The battle managers are found by object name, so both "BattleManager" and
        // "AnimationControl" must exist in the scene when a character awakes in battle.
        if (GameManager.Instance != null && GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            BM = GameObject.Find("BattleManager").GetComponent<BattleManager>();
            AC = GameObject.Find("AnimationControl").GetComponent<AnimationControl>();
        }
    }

    /// <summary>
    /// Plays the "Idle2" variant when a 0–99 roll reaches the threshold. A threshold of 0 means 90,
    /// giving rolls 90–99, a 10% chance; a threshold of 100 never fires.
    /// </summary>
    public void RandomAniTrigger(int threshold)
    {
        if (threshold == 0)
        {
            threshold = 90;
        }

        int roll = Random.Range(0, 100);
        if (roll >= threshold)
        {
            animator.SetTrigger("Idle2");
        }
    }

    /// <summary>
    /// Resolves the hit of the current action. In battle it picks the elemental hit effect, applies
    /// damage to BM.targetedStatsList and schedules the action end; in a dungeon it finishes the
    /// player's move. A non-zero nextAttackDelay marks a follow-up hit.
    /// </summary>
    public void Impact(float nextAttackDelay = 0f)
    {
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            // Effects are indexed by the enum's integer value. The order of overrides is base
            // element, then the human mainhand weapon's element, then, for a rogue's first hit,
            // the offhand weapon's element or the base element when the offhand slot is empty.
            if (BM.CmC.skill.skillName == "Attack" && BM.CmC.commandExecuter.statsDB.attackElement != ELEMENT.NONE)
            {
                BM.CmC.effect = AC.attackElementEffects[BM.CmC.commandExecuter.statsDB.attackElement.GetHashCode()].gameObject;

                if (BM.CmC.commandExecuter.race == RACE.HUMAN)
                {
                    if (BM.CmC.commandExecuter.equippedItem[0].data && BM.CmC.commandExecuter.equippedItem[0].data.itemType == ITEMTYPE.WEAPON)
                    {
                        BM.CmC.effect = AC.attackElementEffects[BM.CmC.commandExecuter.equippedItem[0].data.attackElement.GetHashCode()].gameObject;
                    }

                    if (BM.CmC.commandExecuter.job == JOB.ROGUE && nextAttackDelay == 0f)
                    {
                        if (BM.CmC.commandExecuter.equippedItem[1].data)
                        {
                            BM.CmC.effect = AC.attackElementEffects[BM.CmC.commandExecuter.equippedItem[1].data.attackElement.GetHashCode()].gameObject;
                        }
                        else
                        {
                            BM.CmC.effect = AC.attackElementEffects[BM.CmC.commandExecuter.statsDB.attackElement.GetHashCode()].gameObject;
                        }
                    }
                }
            }

            // Cleared before the impact so that ChainAttack sees only the character this hit
            // records.
            BM.CmC.commandExecuter.lastHitCha = null;

            // A frozen attacker still completes the timing below but deals no impact.
            if (!stats.buffs.Find(x => x.debuffType == DEBUFFTYPE.FREEZE))
            {
                BM.CalculateImpact(BM.targetedStatsList);
            }

            // A zero delay becomes the default 0.5 s end. A given delay first restores the battle
            // time scale, unless a boss death is playing.
            if (nextAttackDelay == 0f)
            {
                nextAttackDelay = 0.5f;
            }
            else if (!AC.isBossDying)
            {
                Time.timeScale = AC.timeScale;
            }

            AC.DelayedActionEnd(nextAttackDelay);
        }

        if (GameManager.Instance.gameFlow == GameFlow.Dungeon)
        {
            if (tag == "Player")
            {
                // A pending interactive object consumes this impact and is cleared so it runs only
                // once. Otherwise the dungeon command resolves and player input is re-enabled.
                if (interObj != null)
                {
                    interObj.Execute();
                    interObj = null;
                }
                else
                {
                    GameManager.Instance.CalculateDungeonCommand();
                    UIManager.Instance.PreventInput(false);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a counter hit. It saves the attacker's command, builds this character's counter
    /// from its first skill, adds every COUNTERENHANCE passive multiplier (for example 0.2 and 0.3
    /// give AdjustPower(0.5)) and makes that command current so CalculateImpact and the effect
    /// lookup use it. It then restores the saved command.
    /// </summary>
    public void CounterImpact()
    {
        CommandControl bckCmC = BM.CmC;
        BM.CmCCounter = stats.skills[0].SetCommand(stats);

        float counterEnhance = 0f;

        for (int i = 0; i < stats.passives.Count; i++)
        {
            if (stats.passives[i].passiveType == PASSIVETYPE.COUNTERENHANCE)
            {
                counterEnhance += stats.passives[i].damageMultiplier;
            }
        }

        if (counterEnhance != 0f)
        {
            BM.CmCCounter.AdjustPower(counterEnhance);
        }

        BM.CmC = BM.CmCCounter;

        if (BM.CmC.commandExecuter.race == RACE.HUMAN)
        {
            if (BM.CmC.commandExecuter.equippedItem[0].data && BM.CmC.commandExecuter.equippedItem[0].data.itemType == ITEMTYPE.WEAPON)
            {
                BM.CmC.effect = AC.attackElementEffects[BM.CmC.commandExecuter.equippedItem[0].data.attackElement.GetHashCode()].gameObject;
            }
        }

        // counterList was filled by TriggerCounter with the character that was countered.
        BM.CalculateImpact(counterList);

        if (BM.CmC.commandExecuter.race == RACE.HUMAN)
        {
            if (BM.CmC.commandExecuter.CheckActionEvent(ACTOR.Self, true, HAPPEN.Kill, CATEGORY.NONE))
            {
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_CounterKill);
            }
        }

        // Ends the action at once when the counter killed the playable character.
        if (BM.playableStats.HP <= 0)
        {
            AC.DelayedActionEnd(0.5F);
        }

        // The saved command must be restored before the super-armor check, which inspects the
        // original attacker.
        BM.CmC = bckCmC;

        if (!BM.CmC.commandExecuter.ChaAni.isSuperArmored)
        {
            AC.DelayedActionEnd(0.5F);
        }
    }

    /// <summary>
    /// Repeats the current action against a new target list while chainAttack charges remain; each
    /// hop costs one charge and schedules a 1.5 s action end. An empty trigger replays the
    /// command's own animation trigger.
    /// </summary>
    public void ChainAttack(string trigger = "")
    {
        if (BM.CmC.chainAttack <= 0)
        {
            return;
        }

        // Chain reactions always retarget at random.
        if (BM.CmC.chainReaction)
        {
            BM.CmC.targetNumber = TARGETNUMBER.RANDOM;
        }

        BM.MakeTargetList(true);

        if (BM.CmC.chainReaction)
        {
            // && binds tighter than ||, so this stops when the rebuilt list holds only the last
            // character hit or when no hit was recorded. Otherwise that character is removed so
            // the chain jumps elsewhere.
            if (BM.targetedStatsList.Count == 1 && BM.targetedStatsList[0] == BM.CmC.commandExecuter.lastHitCha|| BM.CmC.commandExecuter.lastHitCha == null)
            {
                return;
            }

            BM.targetedStatsList.Remove(BM.CmC.commandExecuter.lastHitCha);
        }

        // The adjustment compounds per hop. With buffChance 0.4 and chainAdjust -0.25 the next hop
        // has 0.4 + 0.4 × -0.25 = 0.3, and the one after 0.225.
        if (BM.CmC.chainAdjust != 0F)
        {
            BM.CmC.AdjustPower(BM.CmC.chainAdjust);
            BM.CmC.buffChance += (BM.CmC.buffChance * BM.CmC.chainAdjust);
        }

        if (BM.targetedStatsList.Count > 0)
        {
            Time.timeScale = AC.timeScale;

            if (trigger == string.Empty)
            {
                // The animation runs on the playable character's animator, not necessarily this
                // one.
                BM.playableStats.ChaAni.animator.SetTrigger(BM.CmC.aniTrigger);
            }
            else
            {
                BM.playableStats.ChaAni.animator.SetTrigger(trigger);
            }

            BM.CmC.chainAttack--;
            AC.DelayedActionEnd(1.5f);
        }
    }

    /// <summary>
    /// Returns whether this character shrugs off the hit, restoring the battle time scale when it
    /// does.
    /// </summary>
    public bool CheckSuperArmor()
    {
        if (isSuperArmored)
        {
            Time.timeScale = AC.timeScale;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Decides whether this character counters the current attack. It leaves early on freeze, on a
    /// non-counter channel, when either side is already in the "Counter" state, for summon
    /// attackers, same-tag attackers, uncounterable commands and debuff attacks. Otherwise it
    /// counters when a counter buff is held or when the first FELLINTO counter passive passes all
    /// its checks.
    /// </summary>
    public void Counter()
    {
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            foreach (var buff in stats.buffs)
            {
                if (buff.debuffType == DEBUFFTYPE.FREEZE || (buff.buffType == BUFFTYPE.CHANNELING && !buff.isCounter))
                {
                    return;
                }
            }

            // Grouped as (attacker exists and is countering) or (this character is countering),
            // which blocks counter loops.
            if (BM.CmC.commandExecuter != null && BM.CmC.commandExecuter.ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Counter") || animator.GetCurrentAnimatorStateInfo(0).IsName("Counter"))
            {
                return;
            }

            if (BM.CmC.commandExecuter.race == RACE.SUMMON)
            {
                return;
            }

            // Matching tags mean both sides are allies, so no counter.
            if (BM.CmC.commandExecuter.tag == stats.tag)
            {
                return;
            }

            if (BM.CmC.isUncounterable)
            {
                return;
            }

            if (BM.CmC.attackType == ATTACKTYPE.DEBUFF)
            {
                return;
            }

            for (int i = 0; i < stats.buffs.Count; i++)
            {
                if (stats.buffs[i].isCounter)
                {
                    // A counter buff counters unconditionally and takes priority over passives.
                    TriggerCounter(BM.playableStats);
                    return;
                }
            }

            for (int i = 0; i < stats.passives.Count; i++)
            {
                // The checks short-circuit, so chance and frequency are judged only after ratio
                // and condition pass.
                if (stats.passives[i].passiveType == PASSIVETYPE.FELLINTO && stats.passives[i].isCounter && 
                    stats.passives[i].JudgeParameterRatio(stats) &&
                    stats.passives[i].JudgeFellIntoCondition(stats) && stats.passives[i].JudgeChance() && 
                    stats.passives[i].JudgeFrequency(stats))
                {
                    // The passive's buff lands before the counter animation starts, and the
                    // passive is then logged for the turn.
                    if (stats.passives[i].buff != null)
                    {
                        stats.passives[i].buff.InstantBuff(stats, stats, stats.passives[i].buffPowerRatio, stats.ChaBUI.barPosition.transform);
                    }
                    
                    TriggerCounter(BM.playableStats);
                    stats.AddPassiveToTurnBattleContainer(stats.passives[i]);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets the single counter target, starts the animation, gives super armor for the counter and
    /// clears live projectiles.
    /// </summary>
    private void TriggerCounter(CharacterStats cha)
    {
        counterList.Clear();
        counterList.Add(cha);
        stats.ChaAni.animator.SetTrigger("Counter");
        isSuperArmored = true;
        GameManager.Instance.DestroyProjectile();
    }

    public void ShakeCamera(float time = 0.05F)
    {
        // A zero duration falls back to the 0.05 s default; nothing shakes when AC was not found
        // at Awake.
        if (time == 0F)
        {
            time = 0.05F;
        }

        if (AC != null)
        {
            UIManager.Instance.ShakeCamera(0.1F, time, AC.mainCamera.gameObject);
            UIManager.Instance.ShakeCamera(0.1F, time, AC.focusCamera.gameObject);
        }
    }

    public void Fire()
    {
        // In battle the projectile uses the battle command and targets; otherwise it uses
        // GameManager's command and that command's executer as the shooter.
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            GameManager.Instance.FireProjectile(BM.CmC, BM.targetedStatsList, BM.playableStats);
        }
        else
        {
            GameManager.Instance.FireProjectile(GameManager.Instance.CmC, GameManager.Instance.targetList, GameManager.Instance.CmC.commandExecuter);
        }
    }

    public void DestroySelf()
    {
        // A summon is dropped from the battle's summon list before its object is destroyed.
        if (stats.race == RACE.SUMMON && BM != null)
        {
            BM.summonList.Remove(stats);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Pops a pooled effect at firePoint, passing this character's local scale along with it.
    /// </summary>
    public GameObject InstantEffect(GameObject effect)
    {
        return GameManager.Instance.PopEffect(effect, firePoint, transform.localScale, true);
    }

    public GameObject InstantEffect(GameObject effect, Transform trans)
    {
        return GameManager.Instance.PopEffect(effect, trans, transform.localScale, true);
    }

    /// <summary>
    /// Pools an effect at the fixed world position (0, 0, -10) instead of attaching it to the
    /// character.
    /// </summary>
    public GameObject InstantGlobalEffect(GameObject effect)
    {
        GameObject popedEffect = Singleton<ObjectPool>.Instance.PopFromPool(effect);
        popedEffect.transform.position = new Vector3(0, 0, -10);

        return popedEffect;
    }

    public void ActivateGainerEffect(int pointIndex = 0)
    {
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            ActivateEffect(pointIndex, BM.CmC.gainerEffect);
        }
        else
        {
            ActivateEffect(pointIndex, GameManager.Instance.CmC.gainerEffect);
        }
    }

    public void ActivateFireEffect(int pointIndex = 0)
    {
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            ActivateEffect(pointIndex, BM.CmC.fireEffect);
        }
        else
        {
            ActivateEffect(pointIndex, GameManager.Instance.CmC.fireEffect);
        }
    }

    /// <summary>
    /// Spawns an effect at a point chosen by index. 0 is the fire point, 1 the main enchant point
    /// and any higher index the offhand point, which falls back to firePoint when
    /// enchantPointOffHand is unset. Rangers use the arrow point at index 1 and above. For "Aria"
    /// as rogue, apparitor or invoker, points 1 and 2 swap.
    /// </summary>
    public void ActivateEffect(int pointIndex, GameObject effect)
    {
        if (effect == null)
        {
            return;
        }

        Transform effectPoint = null;

        if (pointIndex == 0)
        {
            effectPoint = firePoint;
        }
        else if (pointIndex == 1)
        {
            if (stats.characterName == "Aria")
            {
                if (stats.job == JOB.ROGUE || stats.job == JOB.APPARITOR || stats.job == JOB.INVOKER)
                {
                    effectPoint = enchantPointOffHand.transform;
                }
                else if (stats.job == JOB.RANGER)
                {
                    effectPoint = enchantPointArrow.transform;
                }
                else
                {
                    effectPoint = enchantPoint.transform;
                }
            }
            else if (stats.job == JOB.RANGER)
            {
                effectPoint = enchantPointArrow.transform;
            }
            else
            {
                effectPoint = enchantPoint.transform;
            }
        }
        else
        {
            if (enchantPointOffHand != null)
            {
                if (stats.characterName == "Aria")
                {
                    if (stats.job == JOB.ROGUE || stats.job == JOB.APPARITOR || stats.job == JOB.INVOKER)
                    {
                        effectPoint = enchantPoint.transform;
                    }
                    else if (stats.job == JOB.RANGER)
                    {
                        effectPoint = enchantPointArrow.transform;
                    }
                    else
                    {
                        effectPoint = enchantPointOffHand.transform;
                    }
                }
                else if (stats.job == JOB.RANGER)
                {
                    effectPoint = enchantPointArrow.transform;
                }
                else
                {
                    effectPoint = enchantPointOffHand.transform;
                }
            }
            else
            {
                effectPoint = firePoint;
            }
        }

        if (effectPoint == null)
        {
            GameManager.DebugLog("Effect transform is null!", true);
            return;
        }

        GameObject popedEffect = InstantEffect(effect, effectPoint);

        // Index 1 positions against equippedItem[0] and index 2 against equippedItem[1].
        if (pointIndex > 0)
        {
            SetEffectPosition(stats, popedEffect, pointIndex - 1);
        }
    }

    /// <summary>
    /// Shifts an enchant effect along its weapon for human characters only; other races keep the
    /// pooled position. The default x is 2.1 and a dagger gives 1. Monk, charmer and time traveler
    /// override the weapon value with -0.1 for "Aria" or 0.5 for others, and a familiar sits at the
    /// origin with z -0.015.
    /// </summary>
    public void SetEffectPosition(CharacterStats target, GameObject popedEffect, int weaponIndex)
    {
        if (target.race == RACE.HUMAN)
        {
            popedEffect.transform.localPosition = new Vector3(2.1F, 0, -0.01F);

            if (target.equippedItem[weaponIndex].data != null && target.equippedItem[weaponIndex].data.weaponType == WEAPONTYPE.DAGGER)
            {
                popedEffect.transform.localPosition = new Vector3(1F, 0, -0.01F);
            }
            if (target.job == JOB.MONK || target.job == JOB.CHARMER || target.job == JOB.TIMETRAVELER)
            {
                if (target.characterName == "Aria")
                {
                    popedEffect.transform.localPosition = new Vector3(-0.1F, 0, -0.01F);
                }
                else
                {
                    popedEffect.transform.localPosition = new Vector3(0.5F, 0, -0.01F);
                }
            }
            else if (target.job == JOB.FAMILIAR)
            {
                popedEffect.transform.localPosition = new Vector3(0, 0, -0.015F);
            }
        }
    }

    /// <summary>
    /// Clears pending reaction triggers so a queued Hit, Dodge or Guard does not play later.
    /// </summary>
    public void ResetTriggers()
    {
        stats.ChaAni.animator.ResetTrigger("Hit");
        stats.ChaAni.animator.ResetTrigger("Dodge");
        stats.ChaAni.animator.ResetTrigger("Guard");
    }

    /// <summary>
    /// Swaps the runtime animator controller while keeping a stun. Rebind resets the animator
    /// state, so the stun state is read first and reapplied afterwards. animatorIndex must be in
    /// range whenever the array is non-empty, and a null entry keeps the current controller.
    /// </summary>
    public void ChangeAnimator(int animatorIndex)
    {
        bool changed = false;

        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Stun") || animator.GetCurrentAnimatorStateInfo(0).IsName("StunStart"))
        {
            changed = true;
        }
        
        animator.Rebind();

        if (animators.Length > 0)
        {
            if (animators[animatorIndex] != null)
            {
                animator.runtimeAnimatorController = animators[animatorIndex];
            }
        }

        if (changed)
        {
            animator.SetBool("StunBool", true);
            animator.SetTrigger("Stun");
        }
    }

    /// <summary>
    /// Returns without change when a buff with the same name is still held. Otherwise it sets the
    /// stun bool and trigger.
    /// </summary>
    public void ResetAnimatorWhenGainerBuffDispelled(BuffDebuff buff)
    {
        foreach (var held in stats.buffs)
        {
            if (held.buffName == buff.buffName)
            {
                return;
            }
        }

        animator.SetBool("StunBool", true);
        animator.SetTrigger("Stun");
    }

    /// <summary>
    /// Marks the character dead without a death animation: queued triggers and all buffs are
    /// cleared first, and the collider and HP bar are hidden so it can no longer be targeted.
    /// </summary>
    public void Sacrifice()
    {
        ResetTriggers();

        stats.DeleteBuffDebuff();

        stats.cha_State = CHA_STATE.DEAD;

        stats.ChaBUI.chaCollider.enabled = false;
        stats.ChaBUI.HPbar.gameObject.SetActive(false);
    }

    public void ActionEnd()
    {
        AC.DelayedActionEnd(0.5F);
    }

    /// <summary>
    /// Removes every held buff with the given name; iterating from the end keeps the loop valid if
    /// DestroyBuff takes the entry out of stats.buffs.
    /// </summary>
    public void DeleteBuff(BuffDebuff buff)
    {
        for (int i = stats.buffs.Count - 1; i >= 0; i--)
        {
            if (stats.buffs[i].buffName == buff.buffName)
            {
                stats.buffs[i].DestroyBuff();
            }
        }
    }

    /// <summary>
    /// The coroutine starts only on an active object, since an inactive one cannot run coroutines.
    /// </summary>
    public void TurnOnOffSpringBone(float time = 0.1F)
    {
        if (springManager != null)
        {
            if (gameObject.activeSelf)
            {
                StartCoroutine(IE_TurnOnOffSpringBone(time));
            }
        }
    }

    /// <summary>
    /// Requests a reset on every spring bone each frame until the duration passes; 0.1 s at 60 fps
    /// covers about six frames.
    /// </summary>
    IEnumerator IE_TurnOnOffSpringBone(float time = 0.1F)
    {
        var passedTime = 0F;

        while (passedTime < time)
        {
            foreach (var bone in springManager.springBones)
            {
                bone.isReset = true;
            }

            passedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Brings a dying character back at 1 HP with one action point and fires deathRattle at power
    /// ratio 0. With selfRevive 1 it also restores armor, targeting and HP bars, and reverses the
    /// kill records already counted for this death.
    /// </summary>
    public void CancelDeath(int selfRevive = 0)
    {
        stats.cha_State = CHA_STATE.PLAYYET;
        stats.actionPoint = 1;
        
        stats.HP = 1;

        if (deathRattle != null)
        {
            deathRattle.InstantBuff(stats, stats, 0F, stats.ChaBUI.barPosition.transform);
        }

        if (selfRevive == 1)
        {
            stats.ChaAni.isSuperArmored = true;
            stats.triggerDead = false;
            stats.ChaBUI.chaCollider.enabled = true;
            stats.ChaBUI.HPbar.gameObject.SetActive(true);

            StartCoroutine(BattleManager.Instance.BUI.AdjustDamageBar(stats));
            StartCoroutine(BattleManager.Instance.BUI.AdjustHealBar(stats));

            // The -1 records undo the kill and boss-kill counts, and only one of one-shot-one-kill
            // or overkill is undone, matching how the death was counted.
            GameManager.Instance.SetGameRecord("KilledMonster", -1, false);

            if (stats.statsDB.isBoss)
            {
                GameManager.Instance.SetGameRecord("BossKilled", -1, false);
            }

            if (stats.oneShotOneKilled)
            {
                BattleManager.Instance.oneShotOneKill--;
            }
            else if (stats.overkilled)
            {
                BattleManager.Instance.overkill--;
            }

            if (stats.race != RACE.HUMAN)
            {
                // Drops the first Kill event this non-human received as a recipient; the break
                // keeps indices valid after Remove and stops after one removal.
                for (int i = 0; i < stats.actionEvents.Count; i++)
                {
                    if (stats.actionEvents[i].actor == ACTOR.Self && !stats.actionEvents[i].isGive && stats.actionEvents[i].happen == HAPPEN.Kill)
                    {
                        stats.actionEvents.Remove(stats.actionEvents[i]);
                        break;
                    }
                }
            }
        }
    }

    public void PlaySound(AudioClip clip)
    {
        SoundManager.Instance.PlaySound(clip);
    }

    /// <summary>
    /// Mathf.RoundToInt rounds a .5 result to the nearest even number, so a maxHP of 301 at ratio
    /// 0.5 gives 150.5 and then 150.
    /// </summary>
    public void MakeMaxHP(float ratio = 1F)
    {
        stats.HP = Mathf.RoundToInt(stats.maxHP * ratio);
    }

    /// <summary>
    /// The speech key is built as name + "_Speech_" + key, so "Aria" with "Win" gives
    /// "Aria_Speech_Win".
    /// </summary>
    public void PopupSpecialSpeech(string key = "")
    {
        UIManager.Instance.PopupAttackSpeech(stats, stats.ChaBUI.barPosition, stats.characterName + "_Speech_" + key);
    }

    /// <summary>
    /// Shows the food frame given by the current command's aniAdjust, taken from battle or dungeon
    /// state.
    /// </summary>
    public void ChangeFoodMesh()
    {
        int frame = 0;
        if (GameManager.Instance.gameFlow == GameFlow.Battle)
        {
            frame = BM.CmC.aniAdjust;
        }
        else
        {
            frame = GameManager.Instance.CmC.aniAdjust;
        }

        foodMesh.GetComponent<Anima2D.SpriteMeshAnimation>().frame = frame;
    }

    /// <summary>
    /// Keeps the hit marker unrotated each frame whatever its parents do, and makes it follow the
    /// anchor when one is set.
    /// </summary>
    void Update()
    {
        hitPosition.eulerAngles = Vector3.zero;

        if (hitPositionAnchor != null)
        {
            hitPosition.position = hitPositionAnchor.position;
        }
    }
}

/// <summary>
/// A record matched by actor, direction (isGive), event type and category; CancelDeath and
/// CheckActionEvent compare these fields.
/// </summary>
[System.Serializable]
public class ACTIONEVENT
{
    public ACTOR actor;
    public bool isGive;
    public HAPPEN happen;
    public CATEGORY category;

    public ACTIONEVENT(ACTOR actor, bool isGive, HAPPEN happen, CATEGORY category)
    {
        this.actor = actor;
        this.isGive = isGive;
        this.happen = happen;
        this.category = category;
    }
}

/// <summary>
/// One resolved change to a parameter on a character, with the blocked amount and the critical and
/// penetration flags.
/// </summary>
[System.Serializable]
public class Deal
{
    public PARAMETER param;
    public int amount;
    public CharacterStats cha;
    public int blocked;
    public bool wasCriticaled;
    public bool wasPenetrated;

    public Deal(PARAMETER _param, int _amount, CharacterStats _cha, int _blocked, bool _wasCriticaled, bool _wasPenetrated)
    {
        param = _param;
        amount = _amount;
        cha = _cha;
        blocked = _blocked;
        wasCriticaled = _wasCriticaled;
        wasPenetrated = _wasPenetrated;
    }
}

/// <summary>
/// Combat stat block that can be copied, summed field by field and scaled.
/// </summary>
[System.Serializable]
public class Status
{
    public int damage;
    public int speed;

    public float accuracy;
    public float evasion;
    public float critical;
    public float criticalRate;
    public float aggro;
    public float ultimateRate;

    public Status() { }

    public void Copy(Status from)
    {
        damage = from.damage;
        speed = from.speed;
        accuracy = from.accuracy;
        evasion = from.evasion;
        critical = from.critical;
        criticalRate = from.criticalRate;
        aggro = from.aggro;
        ultimateRate = from.ultimateRate;
    }

    public void Add(Status from)
    {
        damage += from.damage;
        speed += from.speed;
        accuracy += from.accuracy;
        evasion += from.evasion;
        critical += from.critical;
        criticalRate += from.criticalRate;
        aggro += from.aggro;
        ultimateRate += from.ultimateRate;
    }

    /// <summary>
    /// Integer fields round to whole numbers and float fields round to three decimals, so 0.1234 ×
    /// 2 = 0.2468 becomes 246.8, then 247, then 0.247.
    /// </summary>
    public void Multiply(float ratio)
    {
        damage = Mathf.RoundToInt(damage * ratio);
        speed = Mathf.RoundToInt(speed * ratio);
        accuracy = Mathf.Round(accuracy * ratio * 1000) * 0.001f;
        evasion = Mathf.Round(evasion * ratio * 1000) * 0.001f;
        critical = Mathf.Round(critical * ratio * 1000) * 0.001f;
        criticalRate = Mathf.Round(criticalRate * ratio * 1000) * 0.001f;
        aggro = Mathf.Round(aggro * ratio * 1000) * 0.001f;
        ultimateRate = Mathf.Round(ultimateRate * ratio * 1000) * 0.001f;
    }
}

/// <summary>
/// Damage, heal, utility and reward modifiers that are copied, summed and scaled the same way as
/// Status.
/// </summary>
[System.Serializable]
public class AdjustAttribute
{
    public float damageMultiplier;

    public int physical;
    public int magical;
    public int fire;
    public int ice;
    public int lightning;
    public int light;
    public int dark;
    public int radiation;

    public int heal;
    public float drainHeal;
    public float healRecieved;

    public float buffChance;
    public float avoidFatigue;
    public float costEfficiency;

    public float findGold;
    public float findItem;
    public float expBonus;

    public AdjustAttribute() { }

    public void Copy(AdjustAttribute from)
    {
        damageMultiplier = from.damageMultiplier;

        physical = from.physical;
        magical = from.magical;
        fire = from.fire;
        ice = from.ice;
        lightning = from.lightning;
        light = from.light;
        dark = from.dark;
        radiation = from.radiation;

        heal = from.heal;
        drainHeal = from.drainHeal;
        healRecieved = from.healRecieved;

        buffChance = from.buffChance;
        avoidFatigue = from.avoidFatigue;
        costEfficiency = from.costEfficiency;

        findGold = from.findGold;
        findItem = from.findItem;
        expBonus = from.expBonus;
    }

    public void Add(AdjustAttribute from)
    {
        damageMultiplier += from.damageMultiplier;

        physical += from.physical;
        magical += from.magical;
        fire += from.fire;
        ice += from.ice;
        lightning += from.lightning;
        light += from.light;
        dark += from.dark;
        radiation += from.radiation;

        heal += from.heal;
        drainHeal += from.drainHeal;
        healRecieved += from.healRecieved;

        buffChance += from.buffChance;
        avoidFatigue += from.avoidFatigue;
        costEfficiency += from.costEfficiency;

        findGold += from.findGold;
        findItem += from.findItem;
        expBonus += from.expBonus;

    }

    /// <summary>
    /// Integer bonuses round to whole numbers; float modifiers keep three decimals.
    /// </summary>
    public void Multiply(float ratio)
    {
        damageMultiplier = Mathf.Round(damageMultiplier * ratio * 1000) * 0.001f;

        physical = Mathf.RoundToInt(physical * ratio);
        magical = Mathf.RoundToInt(magical * ratio);
        fire = Mathf.RoundToInt(fire * ratio);
        ice = Mathf.RoundToInt(ice * ratio);
        lightning = Mathf.RoundToInt(lightning * ratio);
        light = Mathf.RoundToInt(light * ratio);
        dark = Mathf.RoundToInt(dark * ratio);
        radiation = Mathf.RoundToInt(radiation * ratio);

        heal = Mathf.RoundToInt(heal * ratio);
        drainHeal = Mathf.Round(drainHeal * ratio * 1000) * 0.001f;
        healRecieved = Mathf.Round(healRecieved * ratio * 1000) * 0.001f;

        buffChance = Mathf.Round(buffChance * ratio * 1000) * 0.001f;
        avoidFatigue = Mathf.Round(avoidFatigue * ratio * 1000) * 0.001f;
        costEfficiency = Mathf.Round(costEfficiency * ratio * 1000) * 0.001f;

        findGold = Mathf.Round(findGold * ratio * 1000) * 0.001f;
        findItem = Mathf.Round(findItem * ratio * 1000) * 0.001f;
        expBonus = Mathf.Round(expBonus * ratio * 1000) * 0.001f;
    }
}

/// <summary>
/// Damage and debuff resistances. element and harmful are umbrella values that Add can spread over
/// their members.
/// </summary>
[System.Serializable]
public class Resistance
{
    public float physical;
    public float fire;
    public float ice;
    public float lightning;
    public float light;
    public float dark;
    public float radiation;
    public float element;
    public float stun;
    public float bleed;
    public float poison;
    public float burn;
    public float frostbite;
    public float electrocute;
    public float blind;
    public float unclean;
    public float mesmerize;
    public float debuff;
    public float harmful;

    public Resistance() { }

    public void Copy(Resistance from)
    {
        physical = from.physical;
        fire = from.fire;
        ice = from.ice;
        lightning = from.lightning;
        light = from.light;
        dark = from.dark;
        radiation = from.radiation;
        element = from.element;
        stun = from.stun;
        bleed = from.bleed;
        poison = from.poison;
        burn = from.burn;
        frostbite = from.frostbite;
        electrocute = from.electrocute;
        blind = from.blind;
        unclean = from.unclean;
        mesmerize = from.mesmerize;
        debuff = from.debuff;
        harmful = from.harmful;
    }

    /// <summary>
    /// Unless isBuff is true, element is also added to fire, ice, lightning, light and dark (not
    /// physical or radiation), and harmful to each of the ten debuff resistances from stun to
    /// debuff. With element 0.1 and fire 0.05, fire gains 0.15 and element 0.1. With isBuff true
    /// only same-named fields are added.
    /// </summary>
    public void Add(Resistance from, bool isBuff = false)
    {
        physical += from.physical;
        fire += from.fire;
        ice += from.ice;
        lightning += from.lightning;
        light += from.light;
        dark += from.dark;
        radiation += from.radiation;
        element += from.element;
        stun += from.stun;
        bleed += from.bleed;
        poison += from.poison;
        burn += from.burn;
        frostbite += from.frostbite;
        electrocute += from.electrocute;
        blind += from.blind;
        unclean += from.unclean;
        mesmerize += from.mesmerize;
        debuff += from.debuff;
        harmful += from.harmful;

        if (!isBuff)
        {
            fire += from.element;
            ice += from.element;
            lightning += from.element;
            light += from.element;
            dark += from.element;
            stun += from.harmful;
            bleed += from.harmful;
            poison += from.harmful;
            burn += from.harmful;
            frostbite += from.harmful;
            electrocute += from.harmful;
            blind += from.harmful;
            unclean += from.harmful;
            mesmerize += from.harmful;
            debuff += from.harmful;
        }
    }

    /// <summary>
    /// Every resistance scales and rounds to three decimals, umbrella values included.
    /// </summary>
    public void Multiply(float ratio)
    {
        physical = Mathf.Round(physical * ratio * 1000) * 0.001f;
        fire = Mathf.Round(fire * ratio * 1000) * 0.001f;
        ice = Mathf.Round(ice * ratio * 1000) * 0.001f;
        lightning = Mathf.Round(lightning * ratio * 1000) * 0.001f;
        light = Mathf.Round(light * ratio * 1000) * 0.001f;
        dark = Mathf.Round(dark * ratio * 1000) * 0.001f;
        radiation = Mathf.Round(radiation * ratio * 1000) * 0.001f;
        element = Mathf.Round(element * ratio * 1000) * 0.001f;
        stun = Mathf.Round(stun * ratio * 1000) * 0.001f;
        bleed = Mathf.Round(bleed * ratio * 1000) * 0.001f;
        poison = Mathf.Round(poison * ratio * 1000) * 0.001f;
        burn = Mathf.Round(burn * ratio * 1000) * 0.001f;
        frostbite = Mathf.Round(frostbite * ratio * 1000) * 0.001f;
        electrocute = Mathf.Round(electrocute * ratio * 1000) * 0.001f;
        blind = Mathf.Round(blind * ratio * 1000) * 0.001f;
        unclean = Mathf.Round(unclean * ratio * 1000) * 0.001f;
        mesmerize = Mathf.Round(mesmerize * ratio * 1000) * 0.001f;
        debuff = Mathf.Round(debuff * ratio * 1000) * 0.001f;
        harmful = Mathf.Round(harmful * ratio * 1000) * 0.001f;
    }
}
