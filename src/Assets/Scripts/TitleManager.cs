/*
 * Runs the title screen: on start it resets the game, fills the profile slots and spawns a
 * background forest, then shows the logo, profile list and credits in timed steps before giving
 * navigation to the first profile. Buttons switch between the profile, difficulty and continue
 * grids, and selectedProfile holds the slot picked for the continue grid, which loading, deleting
 * and the checkpoint list all read. A new game builds a two-hero party, plays the opening event
 * and dialog, then moves to the Dungeon scene. Quitting through the confirm window stores a flag
 * that the next start checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class TitleManager : Singleton<TitleManager>
{
    public GameObject forest;
    public QuestData openingQuest;
    public TweenAlpha titleTween;
    public TweenAlpha logoTween;
    public UISprite logoFont;
    public TweenAlpha profileTween;
    public TweenAlpha continueTween;
    public TweenAlpha difficultyTween;
    public TweenAlpha creditTween;
    public ItemData tilaShield;
    public List<ProfileSlot> profiles;
    public ProfileSlot selectedProfile;
    public UILabel label_profile;

    public GameObject checkPointWindow;
    public List<CheckPointSlot> checkPointSlots;
    public UILabel label_noCheckPoint;

    public UILabel buildIDLabel;

    private GameObject forestObj;

    private GameManager GM;
    private UIManager UM;

    // Use this for initialization
    IEnumerator Start()
    {
        // brief data
        GM = GameManager.Instance;
        UM = UIManager.Instance;
        GM.ResetGame();

        // objects
        InitializeProfiles();
        forestObj = Instantiate(forest);
        forestObj.transform.position = new Vector3(0, 0, 20);

        SetLogoFont();

        // UI animations
        logoTween.gameObject.SetActive(false);
        profileTween.gameObject.SetActive(false);
        continueTween.gameObject.SetActive(false);
        creditTween.gameObject.SetActive(false);
        checkPointWindow.SetActive(false);

        yield return null;
        yield return null;
        yield return null;

        // The fade-in lasts 1.5 seconds, and the logo, profile list and credits then appear at
        // about 1.0, 2.0 and 2.5 seconds after it begins.
        UM.FadeInOut(true, 1.5F, 0f);

        yield return new WaitForSeconds(1.0f);
        
        logoTween.gameObject.SetActive(true);

        yield return new WaitForSeconds(1.0f);
        
        profileTween.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        creditTween.gameObject.SetActive(true);
        // Navigation starts on profiles[0], so the list must not be empty; InitializeProfiles
        // already needs at least three entries.
        UIManager.Instance.SetNavigation(profiles[0].gameObject, false, null);

        // The help window opens only when the key exists and holds 0; QuitApplication writes 1, so
        // a quit through the confirm window does not trigger it on the next start.
        if (PlayerPrefs.HasKey("QuitGameSuccessfully") && PlayerPrefs.GetInt("QuitGameSuccessfully") == 0)
        {
            UM.OpenHelpWindow("Help_ETC_QuitGameUnsuccessful");
        }

        buildIDLabel.text = "ver 1.0.0.0";
    }

    #region GRID BUTTON
    public void StartNewGame()
    {
        SoundManager.Instance.PlaySound("BattleLost");
        StartCoroutine(IE_StartNewGame());
    }

    public IEnumerator IE_StartNewGame()
    {
        difficultyTween.gameObject.SetActive(false);
        UIManager.Instance.difficultyTooltip.window.SetActive(false);

        SoundManager.Instance.PlaySound("BattleLost");
        // The code below reads heroDB[0] and [1] and ownHeroList[0] and [1], so both lists need at
        // least two entries.
        GM.CreateHero(GM.heroDB[0], 1, 0, "Aria", false);
        GM.CreateHero(GM.heroDB[1], 1, 0, "Tila", false);
        GM.playingQuest = openingQuest;

        GM.entryHero.Add(GM.ownHeroList[0]);
        GM.entryHero.Add(GM.ownHeroList[1]);

        GM.entryHero[0].stats.exp += 25;
        GM.entryHero[1].stats.exp += 25;

        ItemManager.Instance.MakeItem(tilaShield, false);
        // The first offhand item is equipped on the second owned hero, so this expects that slot
        // to hold the shield made by the line above.
        ItemManager.Instance.offhandItem[0].Equip(GM.ownHeroList[1].stats, 1);

        titleTween.enabled = true;

        yield return new WaitForSeconds(1.0f);
        UM.FadeInOut(false, 1.5f, 0f);

        yield return new WaitForSeconds(1.5f);
        // The forest is destroyed 2.5 seconds after the fade-out call, after its 1.5-second
        // duration has run out, so it disappears while the screen is dark.
        Destroy(forestObj);
        SoundManager.Instance.PlayMusic(GameFlow.Dungeon);

        Instantiate(GM.ReturnEventPrefab("OpeningForest"));

        yield return new WaitForSeconds(1.0f);

        UM.dialog.nameLabel.text = string.Empty;
        yield return null;
        UM.FadeInOut(true, 1.5f, 0f);

        yield return new WaitForSeconds(3f);

        UM.StartDialog(GM.GetDialog("Dialog_Dungeon_Opening", true));
        // Checked every frame, so the scene changes only after the dialog has ended and any help
        // window has closed.
        while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
        {
            yield return null;
        }
        
        GM.ChangeScene("Dungeon", true, true, true);

        // After one frame the stats are adjusted, and only then are both heroes set to full
        // status, so the full values come from the adjusted stats.
        yield return null;

        foreach (HeroControl ho in GM.ownHeroList)
        {
            GM.AdjustStats(ho.data, ho.stats, false);
        }

        GM.ownHeroList[0].stats.MakeMaxStatus();
        GM.ownHeroList[1].stats.MakeMaxStatus();
    }

    public void OpenOptionWindow()
    {
        UIManager.Instance.OpenMainMenu(UIManager.Instance.mainMenus[4], false);
    }
    #endregion
    #region PROFILE BUTTON

    /// <summary>
    /// The slot count is fixed at three, whatever the length of the profiles list.
    /// </summary>
    public void InitializeProfiles()
    {
        for (int i = 0; i < 3; i++)
        {
            profiles[i].SetSlot();
        }
    }

    public void ShowDifficultyGrid()
    {
        profileTween.gameObject.SetActive(false);
        difficultyTween.gameObject.SetActive(true);

        // The tween is rewound before it plays, so the grid animates from the start each time it
        // is shown.
        difficultyTween.ResetToBeginning();
        difficultyTween.PlayForward();
    }

    public void ShowProfiles()
    {
        selectedProfile = null;
        difficultyTween.gameObject.SetActive(false);
        continueTween.gameObject.SetActive(false);
        profileTween.gameObject.SetActive(true);

        profileTween.ResetToBeginning();
        profileTween.PlayForward();
    }

    public void ShowContinueGrid(ProfileSlot slot)
    {
        // This is the only method that sets a profile; ShowProfiles clears it, which is why the
        // continue buttons check for null.
        selectedProfile = slot;
        profileTween.gameObject.SetActive(false);
        continueTween.gameObject.SetActive(true);

        continueTween.ResetToBeginning();
        continueTween.PlayForward();

        label_profile.text = slot.profileName.text;
    }

    #region CONTINUE GRID BUTTON
    public void NGUI_ContinueGame()
    {
        if (selectedProfile != null)
        {
            GameManager.Instance.LoadGame(selectedProfile.name, false, false);
            SoundManager.Instance.PlaySound("BattleLost");
        }
    }
    public void NGUI_DeleteProfile()
    {
        if (selectedProfile != null)
        {
            selectedProfile.ConfirmDeleteProfile();
        }
    }
    public void NGUI_OpenCheckPointWindow()
    {
        continueTween.gameObject.SetActive(false);
        UM.OpenWindow(checkPointWindow, true);
        foreach (CheckPointSlot cps in checkPointSlots)
        {
            cps.gameObject.SetActive(false);
        }

        List<SaveDate> times = new List<SaveDate>();
        // Checkpoints use the keys "<profile name>_CheckPoint_0" to "_4"; missing indexes are
        // skipped, so the list can have gaps.
        for (int i = 0; i < 5; i++)
        {
            if (ES2.Exists(selectedProfile.name + "_CheckPoint_" + i))
            {
                var newSD = new SaveDate();
                newSD.index = i;
                newSD.savedTime = ES2.Load<System.DateTime>(selectedProfile.name + "_CheckPoint_" + i + "?tag=dateTime");
                times.Add(newSD);
            }
        }

        // Sorted newest first: if index 3 was saved after index 0, slot 0 shows index 3.
        times.Sort(delegate (SaveDate o1, SaveDate o2)
        {
            return o2.savedTime.CompareTo(o1.savedTime);
        });

        if (times.Count > 0)
        {
            // checkPointSlots needs as many entries as checkpoints found, up to five.
            for (int i = 0; i < times.Count; i++)
            {
                checkPointSlots[i].Initialize(times[i].index, times[i].savedTime);
            }
            label_noCheckPoint.enabled = false;
            UM.SetNavigation(checkPointSlots[0].gameObject, false, null);
        }
        else
        {
            label_noCheckPoint.enabled = true;
        }
    }

    #endregion
    #endregion

    public void NGUI_CloseCheckPointWindow()
    {
        UM.CloseWindowByButton(checkPointWindow);
        // Closing goes back to the continue grid of the same profile and sets it as selected
        // again.
        ShowContinueGrid(selectedProfile);
    }

    #region EXTRA CONTENTS
    public void NGUI_ShowEndingCredit()
    {
        UM.ShowEndingCredit();
    }
    public void NGUI_QuitApplication()
    {
        // The confirm window receives this object and the method name QuitApplication.
        UIManager.Instance.OpenConfirmWindow("ConfirmQuitApplication", this, "QuitApplication", null);
    }
    public void QuitApplication()
    {
        PlayerPrefs.SetInt("QuitGameSuccessfully", 1);
        Application.Quit();
    }
    #endregion

    public void SetLogoFont()
    {
        // Any language other than Korean gets the Japanese logo sprite.
        if (Localization.language == "Korean")
        {
            logoFont.spriteName = "NewLogo_Korean";
        }
        else
        {
            logoFont.spriteName = "NewLogo_Japanese";
        }
        logoFont.MakePixelPerfect();

        // The scale is set after MakePixelPerfect, so the 0.8 shrink applies to the sprite at its
        // native size.
        logoFont.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
    }
}
