/*
 * Runs the battle-time UI. Awake hides every panel and fills a test popup with monster names.
 * CreateCharacterUI gives each character an HP bar, five turn icons, select and target brackets,
 * and two coroutines that animate the bar until the character dies. GetCharacterData stores the
 * clicked character and fills an inspector; in the TARGET phase it marks targets by
 * BM.CmC.targetNumber, otherwise it shows a select bracket. Other methods list the turn order by
 * speed, switch the buff and status views, handle retry, retreat and return to town while
 * resetting dialog switches, and Update keeps the gradient covers in line with the phase and
 * target range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// UIのうち、バトル中機能しているものを管理する
// ターゲットの決定、選択情報表示、テキスト表示、信頼度ゲージの表示は
// ここから管理する

public class BattleUI : MonoBehaviour {

    /// <summary>
    /// GetCharacterData fills chaInspector for HUMAN characters and enemyInspector for every other
    /// race.
    /// </summary>
    [Header("<Inspector Data>")]
    public CharacterInspector chaInspector;
    public CharacterInspector enemyInspector;

    public GameObject inspectorWindow;

    [Header("<UI>")]
    public UIPanel uiPanel;
    public GameObject commandButtons;
    public CommandWindow commandWindow;
    /// <summary>
    /// Navigation falls back to this menu whenever lastMenu is null.
    /// </summary>
    public CommandMenu commandMenu_attack;

    /// <summary>
    /// CoverGradientBlack shows the right cover for MELEE or RANGED and the left one for the other
    /// ranges except ALL; Update hides both outside the TARGET phase.
    /// </summary>
    public UISprite coverGradientBlackL;
    public UISprite coverGradientBlackR;
    public UILabel battleStateText;

    public UIPanel HPMPPanel;
    public GameObject HPBar;
    public GameObject turnIcon;
    public UIPanel numberPanel;
    public GameObject popupNumber;
    /// <summary>
    /// Prefabs; CreateCharacterUI makes one copy of each per character and stores it in the
    /// character's ChaBUI.
    /// </summary>
    public GameObject selectBracket;
    public GameObject targetBracket;
    public GameObject enemySkillInfo;
    public UILabel enemySkillName;
    public UISprite enemySkillIcon;
    public UILabel enemySkillDescription;

    public GameObject turnOrder;
    public UIGrid turnOrderGrid;
    /// <summary>
    /// SetTurnOrderIcon shows at most as many entries as this list holds; extra entries are
    /// dropped.
    /// </summary>
    public List<TurnOrderIcon> turnOrderIcons;

    /// <summary>
    /// A boss reuses this one scene bar instead of getting a new instance.
    /// </summary>
    public HP_Bar bossHPbar;

    /// <summary>
    /// ResetCommandMenuNavigation puts gamepad focus back on this menu when it is set.
    /// </summary>
    public CommandMenu lastMenu;
    public Transform buffContainer;
    /// <summary>
    /// Index 0 is always shown by SetLostButtons; index 1 is shown only when the quest switch check
    /// passes.
    /// </summary>
    public List<BlackButton> lostButtons;
    public UILabel retryCountLabel;

    /// <summary>
    /// SwitchCharacterView swaps indices 0 and 1 and SwitchBuffShow swaps 2 and 3, so the list
    /// needs at least four entries.
    /// </summary>
    public List<GamePadIcon> gamePadIcons;
    public GameObject bossVictoryText;

    [Header("<Effect>")]
    public GameObject selectEffectA;
    public GameObject selectEffectB;
    public GameObject textEffect;


    [Header("<Cash>")]
    public BattleManager BM;
    private GameManager m_GM;
    /// <summary>
    /// Reads GameManager.Instance on first use and keeps it, so later reads skip the lookup; the
    /// setter can replace the cached value.
    /// </summary>
    private GameManager GM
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

    [Header("<Test>")]
    public UIPopupList monsterEntrySelect;
    /// <summary>
    /// Set by GetCharacterData; ShowPlayableEffect reads both, so it can only run after a character
    /// has been clicked.
    /// </summary>
    Transform clickedCharacterPosition;
    CharacterStats clickedStats;
    public UIPanel testPanel;

    // Use this for initialization
    void Awake()
    {

        // All battle UI starts hidden; TurnOnUI and the popup methods bring parts back.
        uiPanel.gameObject.SetActive(false);
        commandButtons.SetActive(false);
        inspectorWindow.gameObject.SetActive(false);
        chaInspector.gameObject.SetActive(false);
        enemyInspector.gameObject.SetActive(false);
        HPMPPanel.gameObject.SetActive(false);
        commandWindow.gameObject.SetActive(false);
        bossHPbar.gameObject.SetActive(false);
        turnOrder.SetActive(false);
        bossVictoryText.SetActive(false);

        foreach (BlackButton b in lostButtons)
        {
            b.gameObject.SetActive(false);
        }

        // The popup holds the names in database order; ChangeMonsterEntry finds the entry again by
        // matching that name.
        for (int i = 0; i < GM.monsterDB.Count; i++)
        {
            monsterEntrySelect.AddItem(GameManager.Instance.monsterDB[i].name);
        }
    }

    /// <summary>
    /// キャラクターのUIを生成する
    /// </summary>
    /// <param name="cha">対象となるステータス</param>
    public void CreateCharacterUI(CharacterStats cha)
    {
        // A non-boss gets its own bar from the prefab, placed at the x and y of barPosition with z
        // set to 0.
        if (!cha.statsDB.isBoss)
        {
            GameObject instance = Instantiate(HPBar, HPMPPanel.transform);
            cha.ChaBUI.HPbar = instance.GetComponent<HP_Bar>();
            cha.ChaBUI.HPbar.transform.position = new Vector3(cha.ChaBUI.barPosition.transform.position.x, cha.ChaBUI.barPosition.transform.position.y, 0f);
        }
        else
        {
            cha.ChaBUI.HPbar = bossHPbar;
            bossHPbar.transform.SetParent(HPMPPanel.transform);
            bossHPbar.gameObject.SetActive(true);
            // The shared boss bar may still hold turn icons from an earlier setup, so they are
            // destroyed from last to first before new ones are made below.
            for (int i = cha.ChaBUI.HPbar.turnIcon.Length - 1; i >= 0; i--)
            {
                if (cha.ChaBUI.HPbar.turnIcon[i] != null) { Destroy(cha.ChaBUI.HPbar.turnIcon[i].gameObject); }
            }
        }

        cha.ChaBUI.HPbar.cha = cha;
        cha.ChaBUI.HPbar.BUI = this;
        cha.ChaBUI.HPbar.BM = BM;
        // Every bar gets a new array of exactly five turn icons, whether it is a boss bar or not.
        cha.ChaBUI.HPbar.turnIcon = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            cha.ChaBUI.HPbar.turnIcon[i] = Instantiate(turnIcon, cha.ChaBUI.HPbar.turnGrid.transform);
        }

        // For non-humans the MP bar is hidden, the select light's bottom anchor is set to -14 and
        // the icon row goes back to local zero.
        if (cha.race != RACE.HUMAN)
        {
            if (cha.ChaBUI.HPbar.mpBar != null) { cha.ChaBUI.HPbar.mpBar.gameObject.SetActive(false); }
            cha.ChaBUI.HPbar.selectLight.bottomAnchor.absolute = -14;
            cha.ChaBUI.HPbar.icons.transform.localPosition = Vector3.zero;
        }
        cha.ChaBUI.HPbar.conditionIcon.cha = cha;
        cha.ChaBUI.HPbar.Initialize();
        // Both coroutines loop until the character is DEAD, one for falling HP and one for rising
        // HP.
        StartCoroutine(AdjustDamageBar(cha));
        StartCoroutine(AdjustHealBar(cha));

        // Only HUMAN characters who are not FAMILIAR keep a condition icon.
        if (cha.race != RACE.HUMAN || cha.job == JOB.FAMILIAR)
        {
            cha.ChaBUI.HPbar.conditionIcon.gameObject.SetActive(false);
        }

        //インスタンスを身体の上に作り、CharacterStatに入れておく
        GameObject Selectbracket = Instantiate(selectBracket);
        // Both brackets are parented to the body's hitPosition at local z -10 and start hidden, so
        // they follow the character.
        Selectbracket.transform.parent = cha.ChaAni.hitPosition;
        cha.ChaBUI.selectBracket = Selectbracket;
        cha.ChaBUI.selectBracket.transform.localPosition = new Vector3(0f, 0f, -10f);

        cha.ChaBUI.selectBracket.SetActive(false);

        GameObject targetbracket = Instantiate(targetBracket);
        targetbracket.transform.parent = cha.ChaAni.hitPosition;
        cha.ChaBUI.targetBracket = targetbracket;
        cha.ChaBUI.targetBracket.transform.localPosition = new Vector3(0f, 0f, -10f);
        cha.ChaBUI.targetBracket.SetActive(false);
    }



    // キャラクターをクリックしたときに実行される
    public void GetCharacterData(CharacterStats cha)
    {
        // Only one select bracket is shown at a time: the one from the last click is hidden first.
        if (clickedStats)
        {
            clickedStats.ChaBUI.selectBracket.SetActive(false);
        }
        clickedCharacterPosition = cha.transform;//ここから下はクリックされたものを取る。
        clickedStats = cha;

        CharacterInspector inspector;
        if (cha.race == RACE.HUMAN)
        {
            inspector = this.chaInspector;
        }
        else
        {
            inspector = this.enemyInspector;
        }
        inspector.SetInspector(cha);

        // Outside the TARGET phase a click just highlights the character; in the TARGET phase it
        // marks the skill's targets.
        if (BM.playerPhase != PLAYERPHASE.TARGET)
        {
            ShowSelectBracket(clickedStats);
        }
        else
        {
            MakeTargetBracket(clickedStats);
        }
    }

    //　TargetRangeにしたがってターゲットをマーキングする。
    public void MakeTargetBracket(CharacterStats stats)
    {

        // Each case marks characters with ShowTargetBracket, and most of them skip DEAD
        // characters. CompareTag keeps a range on the clicked character's side.
        switch (BM.CmC.targetNumber)
        {

            case TARGETNUMBER.ONE:
                ShowTargetBracket(stats);
                break;

            case TARGETNUMBER.SELF:
                // Compares with clickedStats, not with the argument; when called from
                // GetCharacterData the two are the same character.
                if (BM.playableStats == clickedStats)
                {
                    ShowTargetBracket(stats);
                }
                break;

            // Marks every living character on the same side whose cha_Position (front or back)
            // matches the clicked one.
            case TARGETNUMBER.ONELINE:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_Position == stats.cha_Position && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                    {
                        ShowTargetBracket(BM.chaList[i]);
                    }
                }
                break;

            case TARGETNUMBER.FRONTLINE:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_Position == CHA_POSITION.FRONTLINE && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                    {
                        ShowTargetBracket(BM.chaList[i]);
                    }
                }
                break;

            case TARGETNUMBER.BACKLINE:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_Position == CHA_POSITION.BACKLINE && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                    {
                        ShowTargetBracket(BM.chaList[i]);
                    }
                }
                break;

            // Marks the clicked character plus any living same-side character whose positionNumber
            // is 10 more or 10 less. For example, clicking position 12 also marks positions 22 and
            // 2. && binds tighter than ||, so each half is a full test.
            case TARGETNUMBER.PIERCE:
                ShowTargetBracket(stats);
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].positionNumber == stats.positionNumber + 10 && BM.chaList[i].cha_State != CHA_STATE.DEAD
                        || BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].positionNumber == stats.positionNumber - 10 && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                    {
                        ShowTargetBracket(BM.chaList[i]);
                    }
                }
                break;

            // When targetRange is ALL, every living character on both sides is marked; otherwise
            // only living characters on the clicked side.
            case TARGETNUMBER.ALL:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.CmC.targetRange != TARGETRANGE.ALL)
                    {
                        if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                    else
                    {
                        if (BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                }
                break;

            // RANDOM and RANDOMONE mark the same candidate set that ALL marks.
            case TARGETNUMBER.RANDOM:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.CmC.targetRange != TARGETRANGE.ALL)
                    {
                        if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                    else
                    {
                        if (BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                }
                break;

            // NOSELF marks only the clicked character, the same as ONE.
            case TARGETNUMBER.NOSELF:
                ShowTargetBracket(stats);
                break;

            case TARGETNUMBER.RANDOMONE:
                for (int i = 0; i < BM.chaList.Count; i++)
                {
                    if (BM.CmC.targetRange != TARGETRANGE.ALL)
                    {
                        if (BM.chaList[i].CompareTag(stats.tag) && BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                    else
                    {
                        if (BM.chaList[i].cha_State != CHA_STATE.DEAD)
                        {
                            ShowTargetBracket(BM.chaList[i]);
                        }
                    }
                }
                break;
        }

        //ターゲットに成れないキャラのターゲットブラケットを非表示にする
        for (int i = 0; i < BM.chaList.Count; i++)
        {
            if (!BM.CmC.CheckClickable(BM.chaList[i], BM.playableStats))
            {
                BM.chaList[i].ChaBUI.targetBracket.SetActive(false);
            }
        }
    }

    /// <summary>
    /// UIを全て非表示にし、アニメーション用の調整を行う。アニメーションはBattleAnimationで行う。
    /// </summary>
    public void TurnOffUI()
    {
        // Also clears the enemy skill panel and the brackets of every character in chaList.
        uiPanel.gameObject.SetActive(false);
        commandButtons.SetActive(false);
        selectEffectA.SetActive(false);
        selectEffectB.SetActive(false);

        HPMPPanel.gameObject.SetActive(false);
        ActiveEnemySkillInfo(false, BM.CmC.skill);
        turnOrder.SetActive(false);

        for (int i = 0; i < BM.chaList.Count; i++)
        {
            BM.chaList[i].ChaBUI.targetBracket.SetActive(false);
            BM.chaList[i].ChaBUI.selectBracket.SetActive(false);
        }
    }

    /// <summary>
    /// The inspector window is shown here, but TurnOffUI does not hide it.
    /// </summary>
    public void TurnOnUI()
    {
        uiPanel.gameObject.SetActive(true);
        inspectorWindow.gameObject.SetActive(true);
        HPMPPanel.gameObject.SetActive(true);
        turnOrder.SetActive(true);
    }

    public void ShowSelectBracket(CharacterStats selected)
    {
        if (selected.race != RACE.SUMMON && selected.ChaBUI != null)
        {
            // Turning it off and back on restarts the object before the Replay trigger plays.
            // Summons and characters without ChaBUI are skipped.
            selected.ChaBUI.selectBracket.SetActive(false);
            selected.ChaBUI.selectBracket.SetActive(true);
            selected.ChaBUI.selectBracket.GetComponent<Animator>().SetTrigger("Replay");
        }
    }

    public void ShowTargetBracket(CharacterStats targeted)
    {
        if (targeted.ChaBUI != null)
        {
            // Turning it off and back on restarts the bracket even if it was already on.
            targeted.ChaBUI.targetBracket.SetActive(false);
            targeted.ChaBUI.targetBracket.SetActive(true);
        }
    }

    public void ShowPlayableEffect()
    {
        // The effect copies the clicked character's scale so it faces the same way, and is placed
        // at that character's x and y with z -10.
        if (clickedStats.race == RACE.HUMAN)
        {
            selectEffectA.SetActive(true);
            selectEffectB.SetActive(false);
            //敵に合わせて向きを合わせる
            selectEffectA.transform.localScale = clickedCharacterPosition.transform.localScale;
            //敵の位置に合わせて変更
            selectEffectA.transform.position = new Vector3(clickedCharacterPosition.transform.position.x, clickedCharacterPosition.transform.position.y, -10f);
        }
        else
        {
            selectEffectA.SetActive(false);
            selectEffectB.SetActive(true);
            //敵に合わせて向きを合わせる
            selectEffectB.transform.localScale = clickedCharacterPosition.transform.localScale;
            //敵の位置に合わせて変更
            selectEffectB.transform.position = new Vector3(clickedCharacterPosition.transform.position.x, clickedCharacterPosition.transform.position.y, -10f);
        }

    }


    //任意のUILabelをポップアップさせる。
    public void BattleTextPopup(UILabel btext)
    {
        btext.gameObject.SetActive(true);
        // The label needs a TweenScale; rewinding before playing lets the popup play again each
        // time.
        TweenScale TS = btext.GetComponent<TweenScale>();
        TS.ResetToBeginning();
        TS.PlayForward();
    }

    //バトルコマンドをポップアップさせる。
    public void CommandButtonsPopup()
    {
        // The command window closes while the buttons scale in from the start, and gamepad focus
        // goes back to the last menu.
        commandWindow.gameObject.SetActive(false);
        commandButtons.SetActive(true);
        TweenScale TS = commandButtons.GetComponent<TweenScale>();
        TS.ResetToBeginning();
        TS.PlayForward();
        ResetCommandMenuNavigation();
    }

    public void ResetCommandMenuNavigation()
    {
        if (lastMenu != null)
        {
            UIManager.Instance.SetNavigation(lastMenu.gameObject, false);
        }
        else
        {
            UIManager.Instance.SetNavigation(commandMenu_attack.gameObject, false);
        }
    }

    //ターゲットレンジが指定された際のカバー絵を呼び出す。
    public void CoverGradientBlack()
    {
        // MELEE or RANGED shows the right cover; ALL shows none; any other range shows the left
        // cover.
        if (BM.CmC.targetRange == TARGETRANGE.MELEE || BM.CmC.targetRange == TARGETRANGE.RANGED)
        {
            coverGradientBlackR.gameObject.SetActive(true);
        }
        else if (BM.CmC.targetRange != TARGETRANGE.ALL)//残りは味方と自分自身
        {
            coverGradientBlackL.gameObject.SetActive(true);
        }
    }

    //スキル表示窓を消してスキル表示画面に省く
    public void SkillGridOn()
    {
        CommandButtonsPopup();
        // Goes back to the command buttons, sets the phase to WAIT and hands the acting character
        // to GM.SetCommandPhase with null as the first argument.
        BM.playerPhase = PLAYERPHASE.WAIT;
        GM.SetCommandPhase(null, BM.playableStats);
    }

    public void OpenOptionWindow_NGUI()
    {
        // Opens the main menu entry at index 4.
        UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[4]);
    }

    /// <summary>
    /// 敵が選択したスキルの説明文を表示する
    /// </summary>
    /// <param name="on">表示非表示</param>
    /// <param name="skill">スキルポインタ</param>
    public void ActiveEnemySkillInfo(bool on, SkillParameter skill)
    {
        if (on)
        {
            enemySkillInfo.SetActive(true);
            // The name and the sprite name come from BM.CmC.skill, while the description comes
            // from the skill argument. Turning it off clears all three.
            enemySkillName.text = Localization.Get(BM.CmC.skill.skillName, true);
            enemySkillIcon.spriteName = BM.CmC.skill.skillName;
            enemySkillDescription.text = UIManager.Instance.MakeSkillDescription(skill, BM.playableStats, true);
        }
        else
        {
            enemySkillInfo.SetActive(false);
            enemySkillName.text = null;
            enemySkillIcon.spriteName = null;
            enemySkillDescription.text = null;
        }
    }

    public void OpenRetreat()
    {
        // Quest names containing "Arena_" ask to quit the arena (with a separate text for
        // Conquest); event battles refuse to retreat; all other battles ask to retreat. Each
        // confirm window calls the named method on BM.
        if (GameManager.Instance.playingQuest.name.Contains("Arena_"))
        {
            if (GameManager.Instance.playingQuest.name.Contains("Conquest"))
            {
                UIManager.Instance.OpenConfirmWindow("AskQuitArena", BM, "QuitArena");
            }
            else
            {
                UIManager.Instance.OpenConfirmWindow("AskQuitChallengeArena", BM, "QuitArena");
            }
        }
        else if (BM.monsterDB.isEventBattle)
        {
            UIManager.Instance.ShowErrorMessage("RetreatBanned");
        }
        else
        {
            UIManager.Instance.OpenConfirmWindow("AskRetreat", BM, "Retreat");
        }
    }

    public void SetLostButtons()
    {
        // isForced is true when the "Quest_Main_SearchTotem" switch check fails. Then button 0
        // gets a count of 0 and button 1 stays hidden; otherwise Hard difficulty also passes 0,
        // and other difficulties pass the retry item count.
        bool isForced = !GameManager.Instance.CheckSwitchConditions("Quest_Main_SearchTotem", false);
        lostButtons[0].gameObject.SetActive(true);
        if (isForced)
        {
            lostButtons[0].SetEnable(true, 0);
        }
        else
        {
            if(GM.difficulty == GameDifficulty.Hard) lostButtons[0].SetEnable(false, 0);
            else lostButtons[0].SetEnable(false, ItemManager.Instance.CheckInventoryItem(BM.retryItem, false));
            lostButtons[1].gameObject.SetActive(true);
        }
    }

    public void NGUI_RetryBattle()
    {
        // Only when not forced is retry blocked: on Hard difficulty, or when the inventory holds
        // none of the retry item.
        bool isForced = !GameManager.Instance.CheckSwitchConditions("Quest_Main_SearchTotem", false);
        if (!isForced)
        {
            if (GM.difficulty == GameDifficulty.Hard)
            {
                UIManager.Instance.ShowErrorMessage("CannotRetryBattleThisOption");
                return;
            }
            else if (ItemManager.Instance.CheckInventoryItem(BM.retryItem, false) == 0)
            {
                UIManager.Instance.ShowErrorMessage("ThereIsNoRetryItem");
                return;
            }
        }

        // Resets this battle's dialog switches but keeps the goal dialogs, spends one retry item,
        // flags the retry and reloads the Battle scene.
        ResetDialogSwitches(false);
        ItemManager.Instance.SpendMatchedItem(BM.retryItem, 1);
        GM.wasRetried = true;
        GM.ChangeScene("Battle", false, true, false);
    }

    public void NGUI_ReturnToTown()
    {
        foreach (CharacterStats cha in BM.playerList)
        {
            cha.CopyParameterAfterBattle();
        }
        ResetDialogSwitches(true);

        foreach(CharacterStats cha in BM.playerList)
        {
            cha.CopyParameterAfterBattle();
            // Aria's second passive is removed from her saved hero slot unless the
            // "Event_AriaGetsPower" switch check passes.
            if (cha.passives.Contains(GM.ariaPassives[1]) && cha.characterName == "Aria" && !GM.CheckSwitchConditions("Event_AriaGetsPower", true))
            {
                cha.heroSlotStats.passives.Remove(GM.ariaPassives[1]);//アリアのパラメータ引き継ぐとき、パッシブ引継ぎの状態が残るので繊維イベントを展開していないとき消す。
            }
        }

        // wasAnnihilated is true when RemoveDeadorFleeHero returns false.
        GM.wasAnnihilated = !GM.RemoveDeadorFleeHero();
        GM.ReturnToTown(false);
    }

    public void ResetDialogSwitches(bool resetLastRoom)
    {
        // Arena quests skip the monster dialog reset. The event monster's dialogs are reset only
        // when it is a different entry from BM.monsterDB, so the same list is not reset twice.
        if (!GM.playingQuest.name.Contains("Arena_"))
        {
            for (int i = 0; i < BM.monsterDB.battleDialogs.Count; i++)
            {
                ResetBattleDialogs(BM.monsterDB.battleDialogs[i]);
            }

            if (GM.eventMonster != null && GM.eventMonster != BM.monsterDB)
            {
                for (int i = 0; i < GM.eventMonster.battleDialogs.Count; i++)
                {
                    ResetBattleDialogs(GM.eventMonster.battleDialogs[i]);
                }
            }
        }

        // The goal dialogs are reset only when returning to town; a retry passes false.
        if (resetLastRoom)
        {
            ResetBattleDialogs(GM.playingQuest.goal_Dialog);
            ResetBattleDialogs(GM.playingQuest.goal_FinishDialog);
        }
    }

    private void ResetBattleDialogs(DialogData dialog)
    {
        if(dialog != null)
        {
            // The dialog's switch is set to false only if GM.switches already has a key with the
            // dialog's name; every end switch is then removed from the list.
            Switches s = GM.switches.Find(x => x.key == dialog.name);
            if (s != null)
            {
                GM.AdjustSwitch(dialog.name, false);
            }
            foreach (Switches sw in dialog.endSwitches)
            {
                GM.switches.Remove(sw);
            }
        }
        
    }

    //アイコンの位置を調べる
    private class chaOrder
    {
        public CharacterStats cha;
        public int speed;
    }

    public void SetTurnOrderIcon()
    {
        foreach (TurnOrderIcon t in turnOrderIcons)
        {
            t.gameObject.SetActive(false);
        }

        //行動ポイントが複数あるときはその回数分リストに入れて並べる。
        List<chaOrder> order = new List<chaOrder>();
        for (int i = 0; i < BM.turnList.Count; i++)
        {
            // Summons, DEAD characters and characters in a coma get no turn icons.
            if (BM.turnList[i].race != RACE.SUMMON && BM.turnList[i].cha_State != CHA_STATE.DEAD && !BM.turnList[i].CheckComa())
            {
                for (int j = 0; j < BM.turnList[i].actionPoint; j++)
                {
                    chaOrder o = new chaOrder();
                    o.cha = BM.turnList[i];
                    o.speed = o.cha.status.speed;
                    if (BM.turnList[i].race != RACE.HUMAN)
                    {
                        // For non-humans each later action ranks slower: speed times remaining
                        // points over max points. With speed 100 and 3 of 3 points, j=0 keeps 100,
                        // j=1 gives 67 (2/3) and j=2 gives 33. Humans keep full speed for every
                        // entry.
                        if (o.cha.actionPoint - j < o.cha.maxActionPoint)
                        {
                            o.speed = Mathf.RoundToInt((o.cha.status.speed * ((float)(o.cha.actionPoint - j) / o.cha.maxActionPoint)));
                        }
                    }
                    order.Add(o);
                }
            }
        }

        // Fastest first; when there are more entries than icons, the slowest ones are dropped. The
        // first icon is flagged as the current turn.
        order.Sort(ComparerRank);
        for (int i = 0; i < order.Count; i++)
        {
            if (i > turnOrderIcons.Count - 1)
            {
                break;
            }
            turnOrderIcons[i].gameObject.SetActive(true);
            turnOrderIcons[i].SetIcon(order[i].cha, i == 0);
        }
        turnOrderGrid.Reposition();
    }
    

    private int ComparerRank(chaOrder lhs, chaOrder rhs)
    {
        // Sorts by speed from high to low; equal speeds are ordered by instance ID from high to
        // low, so the order stays the same each time.
        var comparer = rhs.speed.CompareTo(lhs.speed);
        if (comparer == 0)
        {
            var l = lhs.cha.GetInstanceID();
            var r = rhs.cha.GetInstanceID();
            return r.CompareTo(l);
        }
        else
        {
            return comparer;
        }
    }

    //バフ・デバフの詳細表示を始める
    public void SwitchBuffShow(bool isShow)
    {
        // Opening is allowed only in PLAYERTURN; closing is always allowed.
        if(isShow && BM.battlePhase != BATTLEPHASE.PLAYERTURN)
        {
            return;
        }
        UIManager.Instance.CloseCommandBG(!isShow);
        foreach (CharacterStats cha in BM.chaList)
        {
            // Null buff slots are skipped when keyboard navigation is switched.
            foreach (BuffIcon buff in cha.ChaBUI.HPbar.buffIcons)
            {
                if (buff != null)
                {
                    buff.keyNav.enabled = isShow;
                }
            }

            if(cha.ChaBUI.HPbar.conditionIcon.keyNav != null)
            {
                cha.ChaBUI.HPbar.conditionIcon.keyNav.enabled = isShow;
            }
        }

        gamePadIcons[2].gameObject.SetActive(!isShow);
        gamePadIcons[3].gameObject.SetActive(isShow);

        if (isShow)
        {
            commandButtons.gameObject.SetActive(false);

            // Sorts a copy by cha_Position and focuses the first active buff icon. With no active
            // buff, focus goes to the first human's condition icon. List.Sort is not stable, so
            // characters with the same position may come in any order.
            List<CharacterStats> charaList = new List<CharacterStats>(BM.chaList);
            charaList.Sort(delegate (CharacterStats o1, CharacterStats o2)
            {
                return o1.cha_Position.CompareTo(o2.cha_Position);
            });

            for (int cs = 0; cs < charaList.Count; cs++)
            {
                for (int i = 0; i < charaList[cs].ChaBUI.HPbar.buffIcons.Count; i++)
                {
                    if (charaList[cs].ChaBUI.HPbar.buffIcons[i].gameObject.activeInHierarchy)
                    {
                        UIManager.Instance.SetNavigation(charaList[cs].ChaBUI.HPbar.buffIcons[i].gameObject, false);
                        return;
                    }
                }
            }

            for (int i = 0; i < charaList.Count; i++)
            {
                if (charaList[i].race == RACE.HUMAN)
                {
                    UIManager.Instance.SetNavigation(charaList[i].ChaBUI.HPbar.conditionIcon.gameObject, false);
                    return;
                }
            }
        }
        else
        {
            foreach (CharacterStats cha in BM.chaList)
            {
                foreach (BuffIcon buff in cha.ChaBUI.HPbar.buffIcons)
                {
                    // Closing calls OnDisable on every buff icon and then hides the buff and skill
                    // tooltip windows.
                    buff.OnDisable();
                }
            }
            UIManager.Instance.buffToolTip.window.SetActive(false);
            UIManager.Instance.skillInfo.window.SetActive(false);
        }
    }

    public void NGUI_Cancel()
    {
        // Closes both detail views, because the same cancel input serves both.
        SwitchBuffShow(false);
        SwitchCharacterView(false);
    }

    //キャラステータスの詳細表示を始める
    public void SwitchCharacterView(bool isShow)
    {
        if (isShow && BM.battlePhase != BATTLEPHASE.PLAYERTURN)
        {
            return;
        }
        UIManager.Instance.CloseCommandBG(!isShow);
        foreach(CharacterStats cha in BM.chaList)
        {
            // Key navigation of DEAD characters is left as it is.
            if(cha.cha_State != CHA_STATE.DEAD)
            {
                cha.ChaBUI.HPbar.TurnOnOffKeyNav(isShow);
            }
        }

        if (isShow)
        {
            commandButtons.gameObject.SetActive(false);
            // Focus starts on the acting character's HP bar.
            UIManager.Instance.SetNavigation(BM.playableStats.ChaBUI.HPbar.gameObject, false);

            gamePadIcons[0].gameObject.SetActive(false);
            gamePadIcons[1].gameObject.SetActive(true);
            // Both inspectors' gamepad icons copy the depth of the icon now shown, so they stay at
            // the same depth.
            chaInspector.GetComponentInChildren<GamePadIcon>().icon.depth = gamePadIcons[1].icon.depth;
            enemyInspector.GetComponentInChildren<GamePadIcon>().icon.depth = gamePadIcons[1].icon.depth;
        }
        else
        {
            gamePadIcons[1].gameObject.SetActive(false);
            gamePadIcons[0].gameObject.SetActive(true);
            chaInspector.GetComponentInChildren<GamePadIcon>().icon.depth = gamePadIcons[0].icon.depth;
            enemyInspector.GetComponentInChildren<GamePadIcon>().icon.depth = gamePadIcons[0].icon.depth;
        }
    }

    public IEnumerator AdjustDamageBar(CharacterStats cha)
    {
        HP_Bar hpBar = cha.ChaBUI.HPbar;
        // Each frame, if the HP ratio has dropped below the bar while the panel is active, the HP
        // and heal fills snap to the new ratio. After 0.5 s the damage fill shrinks at 1.5 times
        // the gap per second. For example, going from 0.8 to 0.5 gives a gap of 0.3, shrinks at
        // 0.45 per second and takes about 0.67 s.
        while (cha.cha_State != CHA_STATE.DEAD)
        {
            if((float)cha.HP / cha.maxHP < hpBar.hpSlider.fillAmount && HPMPPanel.isActiveAndEnabled)
            {
                hpBar.hpSlider.fillAmount = (float)cha.HP / cha.maxHP;
                hpBar.healSlider.fillAmount = hpBar.hpSlider.fillAmount;
                float barGap = hpBar.damageSlider.fillAmount - hpBar.hpSlider.fillAmount;
                yield return new WaitForSeconds(0.5f);
                while (hpBar.damageSlider.fillAmount > hpBar.hpSlider.fillAmount)
                {
                    hpBar.damageSlider.fillAmount -= Time.deltaTime * barGap * 1.5f;
                    yield return null;
                }
            }
            yield return null;
        }
    }

    public IEnumerator AdjustHealBar(CharacterStats cha)
    {
        HP_Bar hpBar = cha.ChaBUI.HPbar;
        while (cha.cha_State != CHA_STATE.DEAD)
        {
            // Summons and bars without an HP slider are skipped. A rise in HP sets the heal fill
            // at once, then after 0.5 s the HP and damage fills grow at 1.5 times the gap per
            // second until the HP fill reaches it.
            if (cha.race != RACE.SUMMON && hpBar.hpSlider != null)
            {
                if ((float)cha.HP / cha.maxHP > hpBar.hpSlider.fillAmount && HPMPPanel.isActiveAndEnabled)
                {
                    hpBar.healSlider.fillAmount = (float)cha.HP / cha.maxHP;
                    float barGap = hpBar.healSlider.fillAmount - hpBar.hpSlider.fillAmount;
                    yield return new WaitForSeconds(0.5f);
                    while (hpBar.hpSlider.fillAmount < hpBar.healSlider.fillAmount)
                    {
                        hpBar.hpSlider.fillAmount += Time.deltaTime * barGap * 1.5f;
                        hpBar.damageSlider.fillAmount += Time.deltaTime * barGap * 1.5f;
                        yield return null;
                    }
                }
            }
            yield return null;
        }
    }

    //ヘルプ画面を開く
    public void NGUI_OpenHelp()
    {
        // Opens main menu 3 and clicks the first sub-menu button whose name contains "Help".
        UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[3]);
        UIManager.Instance.mainMenus[3].subMenuButtons.Find(x => x.name.Contains("Help")).OnClick();
    }

    // Update is called once per frame
    void Update()
    {

        // Runs every frame, so it overrides CoverGradientBlack: outside the TARGET phase both
        // covers go off; MELEE or RANGED clears the left cover, FRIENDLY clears the right, and ALL
        // clears both.
        if (BM.playerPhase != PLAYERPHASE.TARGET)
        {
            coverGradientBlackR.gameObject.SetActive(false);
            coverGradientBlackL.gameObject.SetActive(false);
        }

        if (BM.CmC != null)
        {
            if (BM.CmC.targetRange == TARGETRANGE.MELEE || BM.CmC.targetRange == TARGETRANGE.RANGED)
            {
                coverGradientBlackL.gameObject.SetActive(false);

            }

            if (BM.CmC.targetRange == TARGETRANGE.FRIENDLY)
            {
                coverGradientBlackR.gameObject.SetActive(false);
            }

            if (BM.CmC.targetRange == TARGETRANGE.ALL)
            {
                coverGradientBlackL.gameObject.SetActive(false);
                coverGradientBlackR.gameObject.SetActive(false);
            }
        }
    }

    //テストメソッド

    public void CloseBattleStart()
    {
        // Hides the test panel.
        testPanel.gameObject.SetActive(false);
    }

    public MonsterEntryData ChangeMonsterEntry()
    {
        // Returns the database entry whose name equals the popup's current value, or null if none
        // matches.
        for (int i = 0; i < GM.monsterDB.Count; i++)
        {
            if (GameManager.Instance.monsterDB[i].name == monsterEntrySelect.value)
            {
                return GM.monsterDB[i];
            }
        }
        return null;
    }
}
