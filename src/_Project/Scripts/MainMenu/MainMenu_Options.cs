/*
 * Options screen for volume, dialog and battle speed, help, auto-dialog, controller vibration,
 * language, difficulty and resolution. OnEnable loads the current values into the widgets and
 * snapshots them into the recent* fields. OnDisable restores that snapshot, so any change not
 * committed by ApplyOptionWindow is rolled back when the panel closes. ApplyOptionWindow copies
 * the widget values into the snapshot and into PlayerPrefs. A difficulty change can first require
 * confirmation, which leads to ApplyDifficultyChange and then back into ApplyOptionWindow. The
 * speed sliders use positions 0, 0.25, 0.5, 0.75 and 1, which the label and multiplier methods map
 * to five steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;
public class MainMenu_Options : MainMenu
{
    public UISlider soundSlider;
    public UISlider musicSlider;
    public UISlider voiceSlider;
    public UISlider dialogSpeedSlider;
    public UISlider battleSpeedSlider;
    public UISlider joypadVibSlider;

    //취소 옵션
    private float recentVolume_sound;
    private float recentVolume_music;
    private float recentVolume_voice;
    private string recentLanguage;
    private bool recentHelpOpen;
    private float recentJoypadVib;
    /// <summary>
    /// Holds the last vibration value that actually triggered a rumble, so setting the same value
    /// again does not vibrate twice.
    /// </summary>
    private float vibratedJoypadVib;
    private GameDifficulty recentDifficulty;

    public UIPopupList languageList;
    public UILabel languageWarning;
    public GameObject goTitleButton;
    public UIPopupList difficultyList;
    public DifficultySlot difficultySlot;
    public GameObject difficulty;
    public UILabel difficultyWarning;
    public UIToggle helpCheckBox;
    public UIToggle autoDialogBox;

    public UIToggle fullScreenBox;
    public UIPopupList resolutionList;
    public List<Resolution> resolutions;

    private Player rewiredPlayer;

    private void Awake()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        soundSlider.value = SoundManager.Instance.sounds[0].volume;
        musicSlider.value = SoundManager.Instance.music.volume;
        voiceSlider.value = SoundManager.Instance.voices[0].volume;

        // The typewriter speed is converted back into a slider position; see GetSpeedValue for the
        // round trip.
        dialogSpeedSlider.value = GetSpeedValue(UM.dialog.talkLabel.GetComponent<TypewriterEffect>().charsPerSecond, true);
        battleSpeedSlider.value = PlayerPrefs.GetFloat("battleSpeed", 0.5f);

        joypadVibSlider.value = PlayerPrefs.GetFloat("JoypadVibration", 1f);


        //초기 설정값 저장하기
        recentVolume_sound = soundSlider.value;
        recentVolume_music = musicSlider.value;
        recentVolume_voice = voiceSlider.value;
        recentLanguage = Localization.language;
        recentDifficulty = GM.difficulty;
        recentHelpOpen = helpCheckBox.value;
        recentJoypadVib = joypadVibSlider.value;


        // Language can be changed only on the title screen, and the go-to-title button and
        // difficulty block appear only outside it; difficulty is locked during battle.
        if (GM.gameFlow == GameFlow.Title)
        {
            languageWarning.enabled = false;
            languageList.GetComponent<BoxCollider>().enabled = true;
            goTitleButton.SetActive(false);
            difficulty.SetActive(false);
        }
        else
        {
            languageWarning.enabled = true;
            languageList.GetComponent<BoxCollider>().enabled = false;
            goTitleButton.SetActive(true);
            difficulty.SetActive(true);
        }

        if (GM.gameFlow == GameFlow.Battle)
        {
            difficultyWarning.enabled = true;
            difficultyList.GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            difficultyWarning.enabled = false;
            difficultyList.GetComponent<BoxCollider>().enabled = true;
        }

        SetOptionLanguage();
        SetOptionDifficultyList();

        SetResolutions();
        UM.SetNavigation(soundSlider.gameObject);
    }

    /// <summary>
    /// Waits one frame and then hides the difficulty tooltip, so the hide runs after the rest of
    /// the current frame's UI updates.
    /// </summary>
    IEnumerator IE_TurnoffToolTip()
    {
        yield return null;
        UM.difficultyTooltip.window.SetActive(false);
    }

    public override void OnDisable()
    {
        // Dialog and battle speed are not restored here; dialog speed is applied only by
        // ApplyOptionWindow, and the battle slider is reloaded from PlayerPrefs on the next
        // enable.
        base.OnDisable();
        SoundManager.Instance.SetVolumeSound(recentVolume_sound);
        SoundManager.Instance.SetVolumeMusic(recentVolume_music);
        SoundManager.Instance.SetVolumeVoice(recentVolume_voice);
        Localization.language = recentLanguage;
        GM.difficulty = recentDifficulty;

        helpCheckBox.Set(recentHelpOpen);
        joypadVibSlider.Set(recentJoypadVib);
    }

    public void NGUI_ApplyOptionWindow()
    {
        ApplyOptionWindow();
    }

    public bool ApplyOptionWindow()
    {
        // While the confirmation window is open this returns false before anything else is
        // committed. The window receives the method names as strings, so renaming
        // ApplyDifficultyChange or SetOptionDifficultyList must be matched here. Once
        // Event_DifficultyHasChanged is set, later changes skip the confirmation.
        if (recentDifficulty != difficultySlot.difficulty)
        {
            if (GM.CheckSwitchConditions("Event_DifficultyHasChanged"))
            {
                ApplyDifficultyChange();
            }
            else
            {
                UM.OpenConfirmWindow("ConfirmChangeDifficulty", this, "ApplyDifficultyChange", "SetOptionDifficultyList");
                return false;
            }
        }
        recentVolume_sound = soundSlider.value;
        recentVolume_music = musicSlider.value;
        recentVolume_voice = voiceSlider.value;

        // LanguageSet is written only when the language differs from the snapshot taken on enable.
        if (recentLanguage != Localization.language)
        {
            PlayerPrefs.SetInt("LanguageSet", 1);
        }
        recentLanguage = Localization.language;

        recentHelpOpen = helpCheckBox.value;
        recentJoypadVib = joypadVibSlider.value;

        SetDialogTextSpeed(dialogSpeedSlider.value);

        if (GM.gameFlow == GameFlow.Battle)
        {
            // During a battle the time scale is set again, so a changed battle speed can take
            // effect without leaving the battle.
            BattleManager.Instance.AC.SetTimeScale();
        }

        PlayerPrefs.SetFloat("volume_sound", soundSlider.value);
        PlayerPrefs.SetFloat("volume_music", musicSlider.value);
        PlayerPrefs.SetFloat("volume_voice", voiceSlider.value);

        PlayerPrefs.SetFloat("dialogSpeed", dialogSpeedSlider.value);
        PlayerPrefs.SetFloat("battleSpeed", battleSpeedSlider.value);

        PlayerPrefs.SetInt("helpOpen", helpCheckBox.value ? 1 : 0);

        PlayerPrefs.SetFloat("JoypadVibration", joypadVibSlider.value);

        // PlayerPrefs.Save writes the preferences to disk now rather than waiting for the
        // application to quit.
        PlayerPrefs.Save();

        // On the title screen, the profile slots and logo font are refreshed so they match the
        // current language.
        if (GM.gameFlow == GameFlow.Title)
        {
            foreach (ProfileSlot slot in TitleManager.Instance.profiles)
            {
                slot.SetSlot();
            }
            TitleManager.Instance.SetLogoFont();
        }
        return true;
    }
    public void NGUI_ReturnToDefalut(string subName)
    {
        ReturnToDefalut(subName);
    }
    public void ReturnToDefalut(string subName, bool returnAll = false)
    {
        // Sections are chosen by substring match on subName, and returnAll resets both. Only
        // widgets and SoundManager change here; nothing is saved until the window is applied, and
        // closing without applying restores the snapshot volumes.
        if (subName.Contains("GamePlay") || returnAll)
        {
            battleSpeedSlider.value = 0.5f;
            helpCheckBox.value = true;
            joypadVibSlider.value = 1f;
        }
        if (subName.Contains("Sound") || returnAll)
        {
            SoundManager.Instance.SetDefalutVolume();

            soundSlider.value = SoundManager.Instance.sounds[0].volume;
            musicSlider.value = SoundManager.Instance.music.volume;
            voiceSlider.value = SoundManager.Instance.voices[0].volume;
            dialogSpeedSlider.value = 0.5f;
        }
    }

    /// <summary>
    /// Sets the switch so later difficulty changes skip the confirmation, and updates the snapshot
    /// so that the re-entered ApplyOptionWindow sees no pending difficulty change and goes on to
    /// save the rest.
    /// </summary>
    void ApplyDifficultyChange()
    {
        GM.AdjustSwitch("Event_DifficultyHasChanged");
        GM.difficulty = difficultySlot.difficulty;
        recentDifficulty = difficultySlot.difficulty;
        ApplyOptionWindow();
    }

    public void NGUI_ConfirmSaveAndQuit()
    {
        UM.OpenConfirmWindow("ConfirmGoTitle", GM, "SaveAndQuit");
    }

    public void ChangeLanguage()
    {
        // UIPopupList.current is the popup whose change callback is running.
        Localization.language = UIPopupList.current.value;
        UM.fontDB.ChangeFont();
    }

    private void SetOptionLanguage()
    {
        languageList.Clear();

        // The list takes the first five known languages, so Localization.knownLanguages must hold
        // at least five entries.
        languageList.items.Add(Localization.knownLanguages[0]);
        languageList.items.Add(Localization.knownLanguages[1]);
        languageList.items.Add(Localization.knownLanguages[2]);
        languageList.items.Add(Localization.knownLanguages[3]);
        languageList.items.Add(Localization.knownLanguages[4]);

        languageList.value = Localization.language;

    }

    public void SetOptionDifficultyList()
    {
        difficultyList.Clear();

        // Three entries are listed when the current difficulty is Hard and two otherwise. Entries
        // are built from enum values 0 upward, so a list index equals the GameDifficulty value,
        // which ChangeDifficultyList relies on.
        int max = 3;
        if (GM.difficulty != GameDifficulty.Hard)
        {
            max = 2;
        }

        for (int i = 0; i < max; i++)
        {
            string key = "Difficulty_" + ((GameDifficulty)i).ToString();
            difficultyList.items.Add(key);
        }

        difficultyList.value = "Difficulty_" + GM.difficulty.ToString();
        difficultySlot.difficulty = GM.difficulty;
        StartCoroutine(IE_TurnoffToolTip());
    }

    public void ChangeDifficultyList()
    {
        int tempDifficulty = 0;
        // The loop has no break, so the last matching entry wins; when nothing matches, the value
        // falls back to 0.
        for (int i = 0; i < difficultyList.items.Count; i++)
        {
            if (difficultyList.value == difficultyList.items[i])
            {
                tempDifficulty = i;
            }
        }
        difficultySlot.difficulty = (GameDifficulty)tempDifficulty;
        difficultySlot.OnHover(true);
    }
    private void SetResolutions()
    {
        resolutions = Screen.resolutions.ToList();
        resolutionList.Clear();
        for (int i = 0; i < resolutions.Count; i++)
        {
            // The height shown is derived from the width at 16:9 rather than taken from the
            // reported resolution; for example 1920 gives Mathf.RoundToInt(1080.0) = 1080.
            // Distinct then removes entries repeated for different refresh rates.
            resolutionList.AddItem(resolutions[i].width + " x " + Mathf.RoundToInt(resolutions[i].width * 0.5625f));
        }
        resolutionList.items = resolutionList.items.Distinct().ToList();
        resolutionList.value = Screen.width + " x " + Screen.height;
        fullScreenBox.value = Screen.fullScreen;
    }
    public void ChangeResolution()
    {
        // Reads the width from text such as "1920 x 1080": IndexOf("x") is 5, minus 1 is 4, and
        // Remove(4) leaves "1920"; the height is recomputed at 16:9.
        int width = int.Parse(resolutionList.value.Remove(resolutionList.value.IndexOf("x") - 1));
        Screen.SetResolution(width, Mathf.RoundToInt(width * 0.5625f), fullScreenBox.value);
    }
    public void SetDialogTextSpeed(float value)
    {
        TypewriterEffect typewriter = UM.dialog.talkLabel.GetComponent<TypewriterEffect>();
        // For example, a slider value of 0.75 gives 135 characters per second, which is above 60,
        // so the pause after a period drops to 0.01.
        typewriter.charsPerSecond = Mathf.RoundToInt(GetSpeedValue(value, false));

        if (typewriter.charsPerSecond > 60)
        {
            typewriter.delayOnPeriod = 0.01f;
        }
        else
        {
            typewriter.delayOnPeriod = 0.1f;
        }
    }

    public void SetJoypadVib(float value)
    {
        // A rumble needs a controllerID of 2 or more, a nonzero value and a value different from
        // the last rumble. It drives Rewired motor 0 at 0.2 times the value for 0.5 seconds.
        if (UIManager.Instance.controllerID >= 2 && value != 0 && vibratedJoypadVib != value)
        {
            rewiredPlayer.SetVibration(0, 0.2f * value, 0.5f);
        }

        joypadVibSlider.value = value;
        vibratedJoypadVib = value;
    }

    public void SetBattleSpeed(float value)
    {
        battleSpeedSlider.value = value;
    }
    public float GetSpeedValue(float value, bool reverse)
    {
        // Forward, slider position to characters per second: the value is doubled, 0 becomes
        // 0.125, and results of 1 or more are squared before multiplying by 60. This gives 0→7.5,
        // 0.25→30, 0.5→60, 0.75→135 and 1→240. Reverse undoes it: divide by 60, take the square
        // root when 1 or more, clamp below 0.25 to 0, then halve. So 135→2.25→1.5→0.75, and the
        // slowest step's 7.5 maps back to 0.
        if (!reverse)
        {
            value *= 2;

            if (value == 0)
            {
                value = 0.125f;
            }
            if (value >= 1)
            {
                value = Mathf.Pow(value, 2);
            }

            return 60 * value;

        }
        else
        {
            value = value / 60f;
            if (value >= 1f)
            {
                value = Mathf.Sqrt(value);

            }
            else if (value < 0.25f)
            {
                value = 0;

            }
            return value / 2;
        }
    }
    public void SetSpeedLabel(UILabel label, float value)
    {
        string key = string.Empty;

        // Equality is exact, so any value other than exactly 0, 0.25, 0.5 or 0.75 shows
        // Speed_VeryFast.
        if (value == 0)
        {
            key = "Speed_VerySlow";
        }
        else if (value == 0.25f)
        {
            key = "Speed_Slow";
        }
        else if (value == 0.5f)
        {
            key = "Speed_Normal";
        }
        else if (value == 0.75f)
        {
            key = "Speed_Fast";
        }
        else
        {
            key = "Speed_VeryFast";
        }

        UM.ChangeLocalizeKey(label, key);
    }
    public float GetBattleSpeed()
    {
        // Maps the slider to a battle speed multiplier: 0→0.5, 0.25→0.75, 0.5→1, 0.75→1.5, and
        // anything else →2.
        float value = battleSpeedSlider.value;
        if (value == 0)
        {
            return 0.5f;
        }
        else if (value == 0.25)
        {
            return 0.75f;
        }
        else if (value == 0.5)
        {
            return 1f;
        }
        else if (value == 0.75)
        {
            return 1.5f;
        }
        else
        {
            return 2f;
        }
    }

    public override float GetFloat(string option)
    {
        // Checkbox options come back as 1 or 0, and an unknown option name returns 0, the same as
        // the base class.
        switch (option)
        {
            case "Help":
                return helpCheckBox.value? 1f: 0f;
            case "JoypadVib":
                return joypadVibSlider.value;
            case "AutoDialog":
                return autoDialogBox.value ? 1f : 0f;
            default:
                return 0f;
        }
    }
}
