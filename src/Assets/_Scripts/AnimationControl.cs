/*
 * Stages the battle presentation around each action: the per-quest background, camera zoom,
 * time-scale slow-downs, speech popups, and moving and scaling the acting and targeted characters
 * into a close-up. ActionStart builds the close-up and ActionEnd (directly or through
 * DelayedActionEnd) takes it apart, waits for boss death animations, and then hands control back
 * through BM.TurnPass. The timeScale field is shared state: SetTimeScale stores the chosen battle
 * speed there, and every slow-down (hit, ultimate, boss death) drops Time.timeScale to 0.1 and
 * relies on the ReturnTimeScale coroutine to ramp back up to it. ReturnCameraSize likewise grows
 * both cameras back to an orthographic size of 5.4.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class AnimationControl : MonoBehaviour
{
    Animator animator;

    //Camera
    public Camera mainCamera;
    public Camera focusCamera;
    /// <summary>
    /// Scale factor applied to the caster and targets in ActionStart; it drops by 10% (1.6 becomes
    /// 1.44) when a large character is involved.
    /// </summary>
    public float zoomSize = 1.6f;

    //BattleScene
    public BattleManager BM;
    public BattleUI BUI;

    //Effect
    public GameObject actionBG;
    public GameObject actionLine;
    public GameObject ultLine;
    public GameObject startLight;
    public GameObject startParticle;
    public Blur blur;
    public GameObject[] BG;
    public GameObject[] background;
    public EffectControl[] attackElementEffects;
    public GameObject ultimateGainer;
    public GameObject[] bossDeadEffects;
    /// <summary>
    /// Stays true from the start of IE_ShowBossDead until its freeze frame has passed.
    /// </summary>
    public bool isBossDying = false;

    //Position
    public Transform enemyActionPosition1A;
    /// <summary>
    /// Each List of action positions below is indexed by the target's position in
    /// BM.targetedStatsList, so a list must hold at least as many entries as the target count it is
    /// used for.
    /// </summary>
    public Transform enemyActionPositionRanged;
    public Transform enemyActionPositionPierced;
    public List<Transform> enemyActionPosition2;
    public List<Transform> enemyActionPosition3;
    public List<Transform> enemyActionPosition4;
    public List<Transform> enemyActionPosition5;
    public List<Transform> enemyActionPosition6;
    public Transform playerActionPosition1A;
    public Transform playerActionPositionRanged;
    public Transform playerActionPositionPierced;
    public List<Transform> playerActionPosition2;
    public List<Transform> playerActionPosition3;
    public List<Transform> playerActionPosition4;
    public List<Transform> playerActionPosition5;
    public List<Transform> playerActionPosition6;

    /// <summary>
    /// Target battle speed that ReturnTimeScale ramps Time.timeScale back to after every slow-down.
    /// </summary>
    public float timeScale = 1.0f;

    void Awake()
    {
        // Every region backdrop is switched off first, so only the one chosen below stays visible.
        foreach (GameObject go in BG)
            go.SetActive(false);

        if (GameManager.Instance.playingQuest != null)
        {
            // The region's hash code is used directly as the index into BG.
            BG[GameManager.Instance.playingQuest.region.GetHashCode()].SetActive(true);

            foreach (GameObject go in background)
                go.SetActive(false);

            // background holds two entries per region, one for each gameTime value; for example, a
            // region hash of 3 with a gameTime hash of 1 selects index 7.
            background[GameManager.Instance.playingQuest.region.GetHashCode() * 2 +
                GameManager.Instance.gameTime.GetHashCode()].SetActive(true);
        }
    }

    public void StartBattleEffect()
    {
        startLight.SetActive(true);
        startParticle.SetActive(true);
    }

    public void SetTimeScale()
    {
        // Reads the speed from the fifth main menu's options component, so that menu must carry
        // MainMenu_Options.
        timeScale = UIManager.Instance.mainMenus[4].GetComponent<MainMenu_Options>().GetBattleSpeed();
        Time.timeScale = timeScale;
    }

    public void HitTimeScale()
    {
        // Snaps both cameras to 5.0, which is tighter than the 5.4 resting size that
        // ReturnCameraSize restores, and slows time to 10%.
        mainCamera.orthographicSize = 5.0f;
        focusCamera.orthographicSize = 5.0f;
        Time.timeScale = 0.1f;
        // Started by name so that IE_ShowBossDead can halt the time-scale ramp with
        // StopCoroutine("ReturnTimeScale").
        StartCoroutine("ReturnTimeScale");
        StartCoroutine("ReturnCameraSize");
    }

    public void ShowUltimateEffect()
    {
        StartCoroutine(IE_ShowUltimateEffect());
    }

    IEnumerator IE_ShowUltimateEffect()
    {
        // WaitForSeconds counts scaled time, so the 0.05 s wait below lasts about 0.5 real seconds
        // at a time scale of 0.1.
        yield return new WaitForSeconds(0.1f);

        Time.timeScale = 0.1f;
        GameManager.Instance.PopEffect(ultimateGainer, BM.CmC.commandExecuter.ChaAni.hitPosition, BM.CmC.commandExecuter.transform.localScale, true);

        yield return new WaitForSeconds(0.05f);

        StartCoroutine("ReturnTimeScale");
        StartCoroutine("ReturnCameraSize");
    }

    public void ShowBossDead(CharacterStats cha)
    {
        StartCoroutine(IE_ShowBossDead(cha));
    }

    IEnumerator IE_ShowBossDead(CharacterStats cha)
    {
        isBossDying = true;
        // The first effect is the default; undead bosses use the second and elemental or cryptid
        // bosses use the third.
        GameObject effect = bossDeadEffects[0];

        switch (cha.race)
        {
            case RACE.UNDEAD:
                effect = bossDeadEffects[1];
                break;
            case RACE.ELEMENTAL:
            case RACE.CRYPTID:
                effect = bossDeadEffects[2];
                break;
        }

        GameManager.Instance.PopEffect(effect, cha.ChaAni.hitPosition, cha.transform.localScale, true);

        // Stops any ramp already running so it cannot raise the time scale during the freeze
        // frame.
        StopCoroutine("ReturnTimeScale");
        Time.timeScale = 0.1f;
        UIManager.Instance.ShakeCamera(0.2f, 0.1f, mainCamera.gameObject);
        UIManager.Instance.ShakeCamera(0.2f, 0.1f, focusCamera.gameObject);

        // At a time scale of 0.1, this scaled wait lasts about one real second.
        yield return new WaitForSeconds(0.1f);

        StartCoroutine("ReturnTimeScale");
        StartCoroutine("ReturnCameraSize");
        isBossDying = false;
    }

    /// <summary>
    /// Raises Time.timeScale each frame by timeScale * 3.5 * Time.deltaTime. Because deltaTime is
    /// itself scaled, the climb is slow at first and speeds up as it goes. An overshoot snaps to
    /// the target, and a starting value above the target snaps down at once.
    /// </summary>
    IEnumerator ReturnTimeScale()
    {
        while (Time.timeScale != timeScale)
        {
            if (Time.timeScale < timeScale)
                Time.timeScale += timeScale * 3.5f * Time.deltaTime;
            if (Time.timeScale > timeScale)
            {
                Time.timeScale = timeScale;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Grows both cameras by timeScale units per scaled second until the main camera passes 5.4.
    /// Both are then clamped to 5.4, so the focus camera only mirrors the main camera and is never
    /// checked on its own.
    /// </summary>
    IEnumerator ReturnCameraSize()
    {
        while (mainCamera.orthographicSize != 5.4)
        {
            if (mainCamera.orthographicSize < 5.4)
            {
                mainCamera.orthographicSize += timeScale * 1.0f * Time.deltaTime;
                focusCamera.orthographicSize += timeScale * 1.0f * Time.deltaTime;
            }
            if (mainCamera.orthographicSize > 5.4)
            {
                focusCamera.orthographicSize = 5.4f;
                mainCamera.orthographicSize = 5.4f;
                break;
            }
            yield return null;
        }
    }

    //시작하기 전 카메라 줌
    public void ActionStart()
    {
        // Hides any open speech bubbles for the duration of the action; ActionEndCoroutine tweens
        // them back in.
        foreach (SpeechBubble speech in UIManager.Instance.speechBubble)
            speech.gameObject.SetActive(false);

        // A free action costs no action point and does not tick down buffs whose duration counts
        // actions.
        if (!BM.CmC.freeAction)
        {
            foreach (BuffDebuff buff in BM.playableStats.buffs)
            {
                if (buff.durationReduceType == DURATIONTYPE.AFTERACTION)
                    buff.duration--;
            }
            BM.playableStats.actionPoint--;
        }

        if (BM.playableStats.race == RACE.HUMAN || BM.CmC.hasExtraSpeech)
        {
            //attack speeches
            if (BM.CmC.hasExtraSpeech)
            {
                // Non-human executers, and humans holding the first aria passive, use a speech key
                // built from their character name; other humans use their job. The key has the
                // form name + "_Speech_Skill_" + skillName.
                if (BM.CmC.commandExecuter.race != RACE.HUMAN || BM.CmC.commandExecuter.passives.Contains(GameManager.Instance.ariaPassives[0]))
                    UIManager.Instance.PopupAttackSpeech(BM.playableStats, BM.playableStats.ChaBUI.barPosition, BM.CmC.commandExecuter.characterName + "_Speech_Skill_" + BM.CmC.skill.skillName);
                else
                    UIManager.Instance.PopupAttackSpeech(BM.playableStats, BM.playableStats.ChaBUI.barPosition, BM.CmC.commandExecuter.job + "_Speech_Skill_" + BM.CmC.skill.skillName);
            }
            else if (BM.CmC.attackType == ATTACKTYPE.DAMAGE || BM.CmC.attackType == ATTACKTYPE.DAMAGEDEBUFF || BM.CmC.attackType == ATTACKTYPE.DEBUFF)
                UIManager.Instance.PopupAttackSpeech(BM.playableStats, BM.playableStats.ChaBUI.barPosition, string.Empty);
            else if (BM.CmC.attackType == ATTACKTYPE.HEAL || BM.CmC.attackType == ATTACKTYPE.HEALBUFF)
            {
                // No aid speech is shown when the only target is the executer itself.
                if (BM.targetedStatsList.Count != 1 || BM.targetedStats != BM.CmC.commandExecuter)
                {
                    if (BM.CmC.targetRange != TARGETRANGE.ALL && !BM.CmC.chainReaction)
                        UIManager.Instance.PopupAidSpeech(BM.playableStats, BM.playableStats.ChaBUI.barPosition, true);
                    else
                        UIManager.Instance.PopupAidSpeech(BM.playableStats, BM.playableStats.ChaBUI.barPosition, false);
                }
            }
        }

        actionBG.SetActive(true);

        // A skill with any ultimate cost shows the ultimate line in place of the normal action
        // line.
        if (BM.CmC.costUlt == 0)
            actionLine.SetActive(true);
        else
            ultLine.SetActive(true);

        UIManager.Instance.buffToolTip.window.SetActive(false);

        // If any of the executer's buffs is friendlyFire, the targets below are placed on the
        // opposite side's action positions.
        bool friendlyAction = false;
        for(int i = 0; i < BM.CmC.commandExecuter.buffs.Count; i++)
        {
            if (BM.CmC.commandExecuter.buffs[i].friendlyFire)
                friendlyAction = true;
        }

        // Summons and all-target or chain-reaction actions keep the whole field in view. They only
        // pull the overlays forward in z and move, scale and blur nothing, so their z values are
        // later reset to -10 and -11 by ActionEndCoroutine.
        if (BM.playableStats.race == RACE.SUMMON || BM.CmC.targetRange == TARGETRANGE.ALL || BM.CmC.chainReaction)
        {
            //All moves the whole picture
            actionBG.transform.position = new Vector3(actionBG.transform.position.x, actionBG.transform.position.y, 1);
            actionLine.transform.position = new Vector3(actionLine.transform.position.x, actionLine.transform.position.y, 0);
            ultLine.transform.position = new Vector3(ultLine.transform.position.x, ultLine.transform.position.y, 0);
        }
        else
        {
            //caster pos
            if (BM.CmC.targetRange == TARGETRANGE.FRIENDLY)
            {
                if(BM.playableStats.race == RACE.HUMAN)
                    MoveTo(BM.playableStats, new Vector3(0f, -2.5f, -26f));
                else
                    MoveTo(BM.playableStats, new Vector3(0f, -2.5f, -26f));
            }
            else if (BM.playableStats.race == RACE.HUMAN)
            {
                // The caster is placed one unit nearer in z than the matching action position, so
                // it draws in front of targets placed exactly on that spot.
                if (BM.CmC.targetRange == TARGETRANGE.RANGED)
                    MoveTo(BM.playableStats, new Vector3(playerActionPositionRanged.position.x, playerActionPositionRanged.position.y, playerActionPositionRanged.position.z - 1));
                else
                    MoveTo(BM.playableStats, new Vector3(playerActionPosition1A.position.x, playerActionPosition1A.position.y, playerActionPosition1A.position.z - 1));
            }
            else
            {
                if (BM.CmC.targetRange == TARGETRANGE.RANGED)
                    MoveTo(BM.playableStats, new Vector3(enemyActionPositionRanged.position.x, enemyActionPositionRanged.position.y, enemyActionPositionRanged.position.z - 1));
                else
                    MoveTo(BM.playableStats, new Vector3(enemyActionPosition1A.position.x, enemyActionPosition1A.position.y, enemyActionPosition1A.position.z - 1));
            }

            //caster pos - scale
            float bigSizeZoom = zoomSize;
            // One large target or a large executer is enough to shrink the zoom for everyone in
            // the shot.
            for(int i = 0; i < BM.targetedStatsList.Count; i++)
            {
                if(BM.targetedStatsList[i].size == SIZE.LARGE || BM.CmC.commandExecuter.size == SIZE.LARGE)
                {
                    bigSizeZoom = zoomSize * 0.9f;
                    break;
                }
            }
            // ScaleBy multiplies the current scale; ActionEndCoroutine undoes it with ScaleTo back
            // to originalScale rather than dividing.
            ScaleBy(BM.playableStats, bigSizeZoom);

            //targeted pos
            if (BM.targetedStatsList.Count == 1)
            {
                // 0: player, 1: enemy
                if (BM.targetedStatsList[0].race == RACE.HUMAN)
                {
                    if (!friendlyAction)
                        MoveTo(BM.targetedStatsList[0], playerActionPosition1A.position);
                    else
                        MoveTo(BM.targetedStatsList[0], enemyActionPosition1A.position);
                }
                else
                {
                    if (!friendlyAction)
                        MoveTo(BM.targetedStatsList[0], enemyActionPosition1A.position);
                    else
                        MoveTo(BM.targetedStatsList[0], playerActionPosition1A.position);
                }
            }

            // Pierce attacks on two targets place the first at the pierced spot and the second at
            // the ranged spot behind it.
            if (BM.targetedStatsList.Count == 2)
            {
                if (BM.CmC.targetNumber == TARGETNUMBER.PIERCE)
                {
                    // 0: player, 1: enemy
                    if (BM.targetedStatsList[0].race == RACE.HUMAN)
                    {
                        MoveTo(BM.targetedStatsList[0], playerActionPositionPierced.position);
                        MoveTo(BM.targetedStatsList[1], playerActionPositionRanged.position);
                    }
                    else
                    {
                        MoveTo(BM.targetedStatsList[0], enemyActionPositionPierced.position);
                        MoveTo(BM.targetedStatsList[1], enemyActionPositionRanged.position);
                    }
                }
                else
                {
                    // 0: player, 1: enemy
                    if (BM.targetedStatsList[0].race == RACE.HUMAN)
                    {
                        if (!friendlyAction)
                        {
                            MoveTo(BM.targetedStatsList[0], playerActionPosition2[0].position);
                            MoveTo(BM.targetedStatsList[1], playerActionPosition2[1].position);
                        }
                        else
                        {
                            MoveTo(BM.targetedStatsList[0], enemyActionPosition2[0].position);
                            MoveTo(BM.targetedStatsList[1], enemyActionPosition2[1].position);
                        }
                        
                    }
                    else
                    {
                        if (!friendlyAction)
                        {
                            MoveTo(BM.targetedStatsList[0], enemyActionPosition2[0].position);
                            MoveTo(BM.targetedStatsList[1], enemyActionPosition2[1].position);
                        }
                        else
                        {
                            MoveTo(BM.targetedStatsList[0], playerActionPosition2[0].position);
                            MoveTo(BM.targetedStatsList[1], playerActionPosition2[1].position);
                        }
                    }
                }
            }

            // Counts above six, or zero targets, get no repositioning, though the layer, scale and
            // bracket changes below still run.
            if (BM.targetedStatsList.Count == 3)
            {
                // 0: player, 1: enemy
                if (BM.targetedStatsList[0].race == RACE.HUMAN)
                {
                    MoveTo(BM.targetedStatsList[0], playerActionPosition3[0].position);
                    MoveTo(BM.targetedStatsList[1], playerActionPosition3[1].position);
                    MoveTo(BM.targetedStatsList[2], playerActionPosition3[2].position);
                }
                else
                {
                    MoveTo(BM.targetedStatsList[0], enemyActionPosition3[0].position);
                    MoveTo(BM.targetedStatsList[1], enemyActionPosition3[1].position);
                    MoveTo(BM.targetedStatsList[2], enemyActionPosition3[2].position);
                }
            }

            if (BM.targetedStatsList.Count == 4)
            {
                // 0: player, 1: enemy
                if (BM.targetedStatsList[0].race == RACE.HUMAN)
                {
                    MoveTo(BM.targetedStatsList[0], playerActionPosition4[0].position);
                    MoveTo(BM.targetedStatsList[1], playerActionPosition4[1].position);
                    MoveTo(BM.targetedStatsList[2], playerActionPosition4[2].position);
                    MoveTo(BM.targetedStatsList[3], playerActionPosition4[3].position);
                }
                else
                {
                    MoveTo(BM.targetedStatsList[0], enemyActionPosition4[0].position);
                    MoveTo(BM.targetedStatsList[1], enemyActionPosition4[1].position);
                    MoveTo(BM.targetedStatsList[2], enemyActionPosition4[2].position);
                    MoveTo(BM.targetedStatsList[3], enemyActionPosition4[3].position);
                }
            }

            if (BM.targetedStatsList.Count == 5)
            {
                // 0: player, 1: enemy
                if (BM.targetedStatsList[0].race == RACE.HUMAN)
                {
                    MoveTo(BM.targetedStatsList[0], playerActionPosition5[0].position);
                    MoveTo(BM.targetedStatsList[1], playerActionPosition5[1].position);
                    MoveTo(BM.targetedStatsList[2], playerActionPosition5[2].position);
                    MoveTo(BM.targetedStatsList[3], playerActionPosition5[3].position);
                    MoveTo(BM.targetedStatsList[4], playerActionPosition5[4].position);
                }
                else
                {
                    MoveTo(BM.targetedStatsList[0], enemyActionPosition5[0].position);
                    MoveTo(BM.targetedStatsList[1], enemyActionPosition5[1].position);
                    MoveTo(BM.targetedStatsList[2], enemyActionPosition5[2].position);
                    MoveTo(BM.targetedStatsList[3], enemyActionPosition5[3].position);
                    MoveTo(BM.targetedStatsList[4], enemyActionPosition5[4].position);
                }
            }

            if (BM.targetedStatsList.Count == 6)
            {
                // 0: player, 1: enemy
                if (BM.targetedStatsList[0].race == RACE.HUMAN)
                {
                    for (int i = 0; i < BM.targetedStatsList.Count; i++)
                        MoveTo(BM.targetedStatsList[i], playerActionPosition6[i].position);
                }
                else
                {
                    for (int i = 0; i < BM.targetedStatsList.Count; i++)
                        MoveTo(BM.targetedStatsList[i], enemyActionPosition6[i].position);
                }
            }
            // The blur and the "FocusCharacter" layer are applied only in this close-up branch,
            // and ActionEndCoroutine sets every character back to "Character".
            blur.enabled = true;
            ChangeLayersRecursively(BM.playableStats.transform, "FocusCharacter");
            for (int i = 0; i < BM.targetedStatsList.Count; i++)
            {
                ChangeLayersRecursively(BM.targetedStatsList[i].transform, "FocusCharacter");
                ScaleBy(BM.targetedStatsList[i], bigSizeZoom);
                BM.targetedStatsList[i].ChaBUI.selectBracket.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Walks the whole child hierarchy depth-first, so every sub-object of the character ends up on
    /// the named layer.
    /// </summary>
    public void ChangeLayersRecursively(Transform trans, string name)
    {
        trans.gameObject.layer =  LayerMask.NameToLayer(name);
        foreach (Transform child in trans)
        {
            ChangeLayersRecursively(child, name);
        }
    }

    public void MoveTo(CharacterStats cha, Vector3 position)
    {
        // Tweens over 0.1 s; the spring-bone call is given the same duration.
        iTween.MoveTo(cha.gameObject, iTween.Hash("position", position, "time", 0.1f));
        cha.ChaAni.TurnOnOffSpringBone(0.1f);
    }

    public void ScaleBy(CharacterStats cha, float ratio)
    {
        iTween.ScaleBy(cha.gameObject, iTween.Hash("x", ratio, "y", ratio, "z", ratio, "time", 0.1f));
    }

    public void ActionEnd()
    {
        StartCoroutine(ActionEndCoroutine());
    }

    public IEnumerator ActionEndCoroutine()
    {

        // A summon that has run out of MP is removed from the summon list and plays its death
        // animation.
        if(BM.playableStats.MP <= 0 && BM.playableStats.race == RACE.SUMMON)
        {
            BM.summonList.Remove(BM.playableStats);

            BM.playableStats.ChaAni.animator.SetTrigger("Dead");
        }

        // The turn order is re-sorted before anything else is restored.
        BM.SortTurnbySpeed();

        //Camera
        for (int i = 0; i < BM.chaList.Count; i++)
        {
            //give back scale to the character
            iTween.ScaleTo(BM.chaList[i].gameObject, iTween.Hash("scale", BM.chaList[i].ChaAni.originalScale, "time", 0.1f));
            //give back pos to the character
            MoveTo(BM.chaList[i], BM.chaList[i].ChaAni.originalPosition);
            // Every character is restored, not only those moved in ActionStart, so this also
            // clears any leftover close-up state.
            ChangeLayersRecursively(BM.chaList[i].transform, "Character");
        }

        blur.enabled = false;

        GameManager.Instance.DestroyProjectile();

        //BG
        foreach (SpeechBubble speech in UIManager.Instance.speechBubble)
            speech.StartTween();

        actionBG.SetActive(false);
        actionLine.SetActive(false);
        ultLine.SetActive(false);

        // These z values are the resting depths that ActionStart's whole-field branch overrides.
        actionBG.transform.position = new Vector3(actionBG.transform.position.x, actionBG.transform.position.y, -10f);
        actionLine.transform.position = new Vector3(actionLine.transform.position.x, actionLine.transform.position.y, -11f);
        ultLine.transform.position = new Vector3(ultLine.transform.position.x, ultLine.transform.position.y, -11f);

        yield return new WaitForSeconds(0.1f);

        // Repeats once per frame while any active boss is in its "Dead" state with normalizedTime
        // still below 1. The break restarts the scan on the next frame, so the turn does not
        // continue until the boss death animation has fully played.
        bool aniPlaying = true;
        while (aniPlaying)
        {
            aniPlaying = false;
            for (int i = 0; i < BM.chaList.Count; i++)
            {
                if (BM.chaList[i].gameObject.activeSelf)
                    if (BM.chaList[i].statsDB.isBoss)
                        if (BM.chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"))
                        {
                            if (BM.chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                            {
                                aniPlaying = false;
                                continue;
                            }
                            else
                            {
                                aniPlaying = true;
                                yield return null;
                                break;
                            }
                        }
            }
        }

        // Counts human characters whose revive event fired during this action; four or more at
        // once unlocks an achievement.
        int revivedAtOnce = 0;
        for (int i = 0; i < BM.chaList.Count; i++)
        {
            BM.chaList[i].CheckFellInto();

            if (BM.chaList[i].CheckActionEvent(ACTOR.Self, true, HAPPEN.Kill))
            {
                if(BM.chaList[i].HP > 0)
                    UIManager.Instance.PopupKillSpeech(BM.chaList[i], BM.chaList[i].ChaBUI.barPosition);
            }

            if (BM.chaList[i].CheckActionEvent(ACTOR.Self, false, HAPPEN.Revive))
            {
                if (BM.chaList[i].race == RACE.HUMAN)
                {
                    UIManager.Instance.PopupBattleSpeech(BM.chaList[i], BM.chaList[i].ChaBUI.barPosition, "Revive", TEXTCOLOR.WHITE);
                    revivedAtOnce++;
                }
            }
        }

        if(revivedAtOnce >= 4)
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Revive4Hero);

        // The float cast makes the ratio fractional: for example, 50 HP of 200 gives 0.25 and
        // qualifies. Targets that are reviving, in a coma or frozen get no heal request.
        for (int i = 0; i < BM.targetedStatsList.Count; i++)
            if (BM.targetedStatsList[i].race == RACE.HUMAN && (float)BM.targetedStatsList[i].HP / BM.targetedStatsList[i].maxHP <= 0.25f &&
                !BM.targetedStatsList[i].CheckActionEvent(ACTOR.Self, false, HAPPEN.Revive) && !BM.targetedStatsList[i].CheckComa() && !BM.targetedStatsList[i].CheckFREEZE())
            {
                UIManager.Instance.PopupHealplzSpeech(BM.targetedStatsList[i], BM.targetedStatsList[i].ChaBUI.barPosition);
            }

        // The normal path settles the actor's state from its remaining action points before
        // passing the turn.
        if (!BM.CmC.freeAction)
        {
            BM.MakeRangerChase();

            BM.DeleteBuffAfterAction();

            if (BM.playableStats.cha_State != CHA_STATE.DEAD)
            {
                // Action points are clamped at zero; with any left the character stays PLAYYET and
                // can act again.
                if (BM.playableStats.actionPoint <= 0)
                {
                    BM.playableStats.actionPoint = 0;
                    BM.playableStats.cha_State = CHA_STATE.PLAYDONE;
                }
                else
                    BM.playableStats.cha_State = CHA_STATE.PLAYYET;
            }

            // Check Buff Debuff - Explosion Check
            BM.CheckBuffDebuff();

            // TurnPass runs one frame after CheckBuffDebuff.
            yield return null;

            // Next Turn
            BM.TurnPass();
        }

        else
        {
            // For a free action, a true DeadCount ends the coroutine here without passing the
            // turn.
            if (BM.DeadCount())
            {
                yield break;
            }

            BM.CheckBuffDebuff();

            yield return null;

            // The actor's speed is set to 500 before the turn passes.
            BM.playableStats.status.speed = 500;
            BM.TurnPass();
        }
    }

    public void DelayedActionEnd(float delay = 0.5f)
    {
        // CancelInvoke drops every pending Invoke on this component, so repeated calls leave only
        // the latest scheduled ActionEnd. The delay is counted in scaled time.
        CancelInvoke();
        Invoke("ActionEnd", delay);
    }
}
