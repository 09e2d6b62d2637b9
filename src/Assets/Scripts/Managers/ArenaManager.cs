/*
 * Runs the arena lobby scene. On entry it plays any pending arena dialog, then settles the
 * finished conquest run and the challenge progress before showing the first menu. A win streak
 * stored in GameManager is turned into experience, level-ups, traits and a loot table. Rewards are
 * then granted for every streak or challenge threshold newly passed, the records are raised, and
 * the streak is reset to zero. The other methods are button handlers for switching menus, choosing
 * a challenge in the center slot, starting a battle, returning to town and confirming the reward
 * window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ArenaManager : MonoBehaviour
{
    private GameManager GM;
    private UIManager UM;
    private ItemManager IM;
    
    /// <summary>
    /// Singleton: the first ArenaManager to wake becomes the instance, and any later one destroys
    /// its game object.
    /// </summary>
    static ArenaManager instance = null;
    public static ArenaManager Instance { get { return instance; } private set { } }

    [Header("<Menu>")]
    public GameObject arenaUI;
    public GameObject[] menus;

    public UILabel label_newRecord;
    public UILabel label_exp;

    [Header("<Conquest>")]
    public List<GainedItem> gainedItem = new List<GainedItem>();
    public UILabel label_streakRecord;
    public List<ArenaRewardIcon> rewardIcons;

    [Header("<Challenge>")]
    public ChallengeSlot centerSlot;
    public UIButton[] challengeButtons;
    public List<ChallengeSlot> challengeSlots;
    public List<ArenaRewardIcon> challengeRewards;
    public UILabel label_challengeRecord;

    [Header("<Reward>")]
    public GameObject rewardGetWindow;
    public UILabel label_rewardGet;
    public UISprite rewardGetIcon;
    public UILabel label_rewardGetDescription;
    public ItemData rewardGetItemData;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else if(instance != this)
        {
            Destroy(gameObject);
        }

        GM = GameManager.Instance;
        UM = UIManager.Instance;
        IM = ItemManager.Instance;

        // Every menu and the reward window start hidden; Start opens menus[0] at its end.
        foreach (var m in menus)
        {
            m.SetActive(false);
        }
        rewardGetWindow.SetActive(false);
        label_newRecord.gameObject.SetActive(false);
    }

    IEnumerator Start()
    {
        DialogData dialog = GM.GetDialog("Dialog_Arena_", false);
        if(dialog != null)
        {
            yield return new WaitForSeconds(0.5f);
            UM.StartDialog(dialog);
        }

        // Waits for both the dialog and the help window to close, even when no dialog was started.
        while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        if (GM.arenaWinStreak > 0)
        {
            UM.PreventInput(true);

            int win = GM.arenaWinStreak;
            // Level rises every five wins: 7 wins gives ceil(1.4) = 2, 10 wins gives 2, and 11
            // wins gives 3.
            int level = Mathf.CeilToInt(win / 5f);

            // new record for Conquest
            label_newRecord.gameObject.SetActive(true);
            label_newRecord.text = Localization.Get("WinStreak", true).Replace("(n)", GM.arenaWinStreak.ToString());
            if (GM.arenaWinStreak > GM.maxWinStreak)
            {
                label_newRecord.text += "\n " + Localization.Get("ArenaNewRecord", true);

                GameManager.Instance.hasQuestCompleted = true;
            }

            // exp for Conquest
            yield return new WaitForSeconds(0.5f);
            // With 7 wins and level 2, each hero's base is (6 + 2) * 7 * 3 = 168, plus round(168 *
            // expBonus); an expBonus of 0.1 adds 17, for 185.
            int exp = (6 + level) * win * 3;
            label_exp.text = Localization.Get("GainedExp", true) + " : " + exp;
            for (int i=0; i<GameManager.Instance.entryHero.Count; i++)
            {
                GM.entryHero[i].stats.exp += exp + 
                    Mathf.RoundToInt(exp * GM.entryHero[i].stats.adjust.expBonus);
                // On a level-up, the hero's indicator tween, effect and speech bubble play, with a
                // one-second wait per hero; a learnable trait adds a random trait and keeps its
                // window open for three seconds before hiding it.
                if (GM.entryHero[i].stats.CheckLevelUp())
                {
                    UM.party.heroIndicaters[i].tween.Play(false);
                    GameObject go = GameManager.Instance.PopEffect(GM.levelUpEffect.effect, UM.party.heroIndicaters[i].transform, new Vector3(2f, 2f, 2f), false);
                    go.transform.SetParent(transform);
                    string speech = UM.ReturnSpeechKey(1, GM.entryHero[i].stats, "_Speech_LevelUp");
                    UM.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.WHITE, speech, UM.party.heroIndicaters[i].transform);
                    yield return new WaitForSeconds(1f);

                    if (GM.entryHero[i].stats.CheckTraitLearnable())
                    {
                        UM.ShowGainedTrait(GM.entryHero[i].stats.AddRandomTrait(), GM.entryHero[i].stats);
                        yield return new WaitForSeconds(3f);
                        UM.traitGet.window.SetActive(false);
                    }
                }
            }

            // loot for Conquest
            yield return new WaitForSeconds(0.5f);
            // The first two arguments scale with the streak, giving 700 and 2100 at 7 wins; the
            // results fill gainedItem for the loot window.
            IM.SetLootTable(100 * win, 300 * win, 6 + level, RACE.TREASURE, level, 0.5f, RARITY.NORMAL, 4 + level, 0.75f, RARITY.NORMAL, gainedItem);
            UM.SetOpenLootWindow(gainedItem, Vector3.zero);

            UM.PreventInput(false);
            // Input is restored so the loot window can be closed, and Start waits until it is
            // gone.
            while (UM.lootItem.window.activeInHierarchy)
            {
                yield return null;
            }
        }

        // reward for Conquest
        if (GM.arenaWinStreak > GM.maxWinStreak)
        {
            // maxWinStreak is raised only after this call, so the old record serves as the lower
            // bound for which rewards count as new.
            yield return IE_CheckWinReward(rewardIcons, GM.maxWinStreak, GM.arenaWinStreak, true);

            GM.maxWinStreak = GM.arenaWinStreak;
            // The achievement needs a streak of at least 20 and is checked only when the record is
            // beaten.
            if (GM.arenaWinStreak >= 20)
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.ARENA_ConquestClear);
        }

        // reward for Challenge
        int challengeCleared = CheckChallengeCleared();
        // Challenge rewards follow the same rule, comparing the count of cleared challenge slots
        // against maxChallengeWin.
        if (challengeCleared > GM.maxChallengeWin)
        {
            yield return IE_CheckWinReward(challengeRewards, GM.maxChallengeWin, challengeCleared, false);

            GM.maxChallengeWin = challengeCleared;
            GameManager.Instance.hasQuestCompleted = true;
            if (challengeCleared >= 50)
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.ARENA_ChallengeClear);
        }

        // clear Arena counts
        label_newRecord.gameObject.SetActive(false);
        // With the streak back at zero, a later Start finds no run to settle.
        GM.arenaWinStreak = 0;
        label_streakRecord.text = Localization.Get("MaxRecord", true) + " : " + GM.maxWinStreak;
        label_challengeRecord.text = Localization.Get("MaxRecord", true) + " : " + GM.maxChallengeWin;

        // Clears any stored reward so NGUI_RewardOK has no item to create until a new reward
        // window opens.
        rewardGetItemData = null;
        OpenMenu(menus[0]);
        GM.wasLoaded = false;
    }

    /// <summary>
    /// Grants each entry whose streak lies in maxWin &lt; streak &lt;= currentWin; with maxWin 5,
    /// currentWin 12 and thresholds 5, 10 and 15, only the reward for 10 is given. Entries with
    /// item data give that item on confirm; the others use their icon and key and turn their switch
    /// on. After every entry, the loop waits while the reward window is active, so the windows
    /// appear one at a time.
    /// </summary>
    IEnumerator IE_CheckWinReward(List<ArenaRewardIcon> list, int maxWin, int currentWin, bool isConquest)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (currentWin >= list[i].streak && maxWin < list[i].streak)
            {
                if (list[i].data != null)
                {
                    OpenRewardWindow(list[i].streak, list[i].data.itemIconName, list[i].data.itemName,
                        list[i].data, isConquest);
                }
                else
                {
                    OpenRewardWindow(list[i].streak, list[i].icon.spriteName, list[i].rewardKey, null, isConquest);
                    GM.AdjustSwitch(list[i].getSwitch.key, true);
                }
            }

            while (rewardGetWindow.activeInHierarchy)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Hides all menus and resets the challenge selection, then shows the chosen menu and replays
    /// its TweenPosition from the start, so the menu must carry a TweenPosition. Navigation then
    /// goes to the first challenge slot that is active in the hierarchy, if there is one.
    /// </summary>
    public void OpenMenu(GameObject menu)
    {
        foreach (var m in menus)
        {
            m.SetActive(false);
        }

        ResetChallengeMode();
        menu.SetActive(true);
        menu.GetComponent<TweenPosition>().ResetToBeginning();
        menu.GetComponent<TweenPosition>().PlayForward();

        for (int i = 0; i < challengeSlots.Count; i++)
        {
            if (challengeSlots[i].gameObject.activeInHierarchy)
            {
                UM.SetNavigation(challengeSlots[i].gameObject, false);
                break;
            }
        }
    }

    public void NGUI_OpenMenu(GameObject menu)
    {
        OpenMenu(menu);
    }

    public void NGUI_ReturnToTown()
    {
        GM.DestroyAllBuffs();
        // The welcome dialog switch is turned off only while the Arena_Writer switch conditions
        // fail.
        if(GM.CheckSwitchConditions("Arena_Writer", true) == false)
        {
            GM.AdjustSwitch("Dialog_Arena_WelcomeArena", false);
        }
        GameManager.Instance.ChangeScene("Town", true, true, true);
    }

    public void NGUI_StartBattle(QuestData arenaType)
    {
        GameManager.Instance.playingQuest = arenaType;

        // A challenge picked in the center slot becomes the battle's eventMonster; with none
        // picked, eventMonster is left as it was.
        if(centerSlot.entry != null)
        {
            GameManager.Instance.eventMonster = centerSlot.entry;
        }
            
        GameManager.Instance.ChangeScene("Battle", false, true, true);
    }

    /// <summary>
    /// The header uses the Conquest or Challenge label followed by localized text with (n) replaced
    /// by the threshold; itemData is kept for NGUI_RewardOK and is null for switch rewards.
    /// </summary>
    public void OpenRewardWindow(int win, string spriteName, string descriptionKey, ItemData itemData, bool isConquest)
    {
        UIManager.Instance.OpenWindow(rewardGetWindow, false);
        SoundManager.Instance.PlaySound("Fanfare");

        if(isConquest)
            label_rewardGet.text = Localization.Get("Arena_Conquest", true) + " " + Localization.Get("ArenaStreakRecordRewardGet", true).Replace("(n)", win.ToString());
        else
            label_rewardGet.text = Localization.Get("Arena_Challenge", true) + " " + Localization.Get("ArenaStreakRecordRewardGet", true).Replace("(n)", win.ToString());

        rewardGetIcon.spriteName = spriteName;
        label_rewardGetDescription.text = Localization.Get(descriptionKey, true);
        rewardGetItemData = itemData;
    }

    /// <summary>
    /// Creates the stored item only when one was given, then closes the reward window;
    /// IE_CheckWinReward resumes once that window is no longer active.
    /// </summary>
    public void NGUI_RewardOK()
    {
        if(rewardGetItemData != null)
        {
            ItemManager.Instance.MakeItem(rewardGetItemData, true);
        }

        UIManager.Instance.CloseWindowByButton(rewardGetWindow);
    }

    /// <summary>
    /// Clears the center slot's entry and gray scale, hides both challenge buttons and hides every
    /// slot's selection background.
    /// </summary>
    public void ResetChallengeMode()
    {
        centerSlot.icon.GrayScale(false);
        centerSlot.entry = null;
        centerSlot.Initialize();

        foreach(var b in challengeButtons)
        {
            b.gameObject.SetActive(false);
        }

        foreach(var s in challengeSlots)
        {
            s.selectBG.enabled = false;
        }
    }

    /// <summary>
    /// Fills the center slot with the chosen challenge, then shows challengeButtons[0] for normal
    /// mode or challengeButtons[1] for hard mode.
    /// </summary>
    public void SetChallengeButton(Switches unlockSwitch, MonsterEntryData entry, bool isHardMode)
    {
        ResetChallengeMode();
        centerSlot.unlockSwitch = unlockSwitch;
        centerSlot.entry = entry;
        centerSlot.isHardMode = isHardMode;
        centerSlot.Initialize();
        centerSlot.check.enabled = false;

        if(isHardMode == false)
        {
            challengeButtons[0].gameObject.SetActive(true);
        }
        else
        {
            challengeButtons[1].gameObject.SetActive(true);
        }

        SoundManager.Instance.PlaySound("ItemPutDown");
    }

    /// <summary>
    /// Counts the challenge slots whose CheckCleared returns true; Start compares this total with
    /// maxChallengeWin.
    /// </summary>
    public int CheckChallengeCleared()
    {        
        int cleared = 0;

        for(int i=0; i<challengeSlots.Count; i++)
        {
            if (challengeSlots[i].CheckCleared())
            {
                cleared++;
            }
        }

        return cleared;
    }
}
