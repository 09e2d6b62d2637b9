/*
 * Shows one arena challenge: its boss portrait, greyed while locked, and a check when cleared. It
 * unlocks when an entry is set and either the unlock key is empty or GameManager's switch is met.
 * Clicking an unlocked slot passes its switch, entry and mode to ArenaManager and lights the slot.
 */
using UnityEngine;

// A fight of the arena's challenge mode: its boss, locked until unlockSwitch, checked once won (switch "Arena_" + boss).
public class ChallengeSlot : MonoBehaviour
{
    public MonsterEntryData entry;
    public Switches unlockSwitch;
    public bool isHardMode;
    public UISprite icon;
    public UISprite check;
    public UISprite selectBG;

    private bool isUnlocked;

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        isUnlocked = entry != null && (unlockSwitch.key == string.Empty || GameManager.Instance.CheckSwitchConditions(unlockSwitch.key, unlockSwitch.isDone));
        // Without an entry the icon has no sprite and the slot stays locked.
        icon.spriteName = entry == null ? string.Empty : entry.GetBossChaDB().portraitImg;
        icon.GrayScale(!isUnlocked);
        check.enabled = CheckCleared();
    }

    public bool CheckCleared()
    {
        // The cleared switch is "Arena_" plus the boss's name, with "_Hard" added in hard mode.
        return entry != null && GameManager.Instance.CheckSwitchConditions("Arena_" + entry.GetBossChaDB().name + (isHardMode ? "_Hard" : string.Empty), true);
    }

    void OnClick()
    {
        if (isUnlocked)
        {
            ArenaManager.Instance.SetChallengeButton(unlockSwitch, entry, isHardMode);
            selectBG.enabled = true;
        }
    }
}
