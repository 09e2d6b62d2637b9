// The Arena scene: ArenaManager with its three menus (the first, Conquest's win streak with its rewards, the
// challenges with their slots, locked until their switches), the new record and exp labels, the reward window,
// and the buttons that start a fight or go back to town.
using UnityEngine;
public static partial class Scenes
{
	static partial void BuildArena()
	{
		// The root is built inactive and switched on only at the end, so the scene's objects go
		// live after every reference below has been set.
		GameObject root = Build.Obj("Arena", null, false);
		GameManager.Instance.lightCon = Build.Make<LightControl>("LightControl", root.transform);
		ArenaManager am = Build.Obj("ArenaManager", root.transform).AddComponent<ArenaManager>();
		// Index 0 is the first menu, 1 Conquest and 2 Challenge; the buttons below open menus by
		// these indices.
		am.menus = new[] { Build.Obj("MainMenu", root.transform), Build.Obj("ConquestMenu", root.transform), Build.Obj("ChallengeMenu", root.transform) };
		foreach (GameObject menu in am.menus) menu.AddComponent<TweenPosition>();
		// Wire gives each still-empty label, icon and window field of the manager a child object;
		// rewardGetWindow, whose name contains "window", starts hidden.
		Build.Wire(am, am.transform);
		am.label_exp.transform.SetParent(am.label_newRecord.transform, false); // shown and hidden with the record
		Transform main = am.menus[0].transform, conquest = am.menus[1].transform, challenge = am.menus[2].transform;

		// Each open-menu button passes the menu's GameObject as the argument of NGUI_OpenMenu.
		ArenaButton("ConquestButton", main, am, "NGUI_OpenMenu", "Arena_Conquest", am.menus[1]);
		ArenaButton("ChallengeButton", main, am, "NGUI_OpenMenu", "Arena_Challenge", am.menus[2]);
		ArenaButton("ReturnToTownButton", main, am, "NGUI_ReturnToTown", "ReturnToTown");

		am.label_streakRecord.transform.SetParent(conquest, false);
		// The start buttons pass the quest to fight as StartBattle's argument: Conquest here, the
		// normal or hard challenge further down.
		ArenaButton("StartConquestButton", conquest, am, "NGUI_StartBattle", "StartBattle", Content.ArenaConquest);
		ArenaButton("BackButton", conquest, am, "NGUI_OpenMenu", "Back", am.menus[0]);
		// The streak-1 icon gives the medal item; the streak-3 icon gives a title key and no item.
		am.rewardIcons.Add(RewardIcon("ConquestReward1", conquest, 1, true, Content.ArenaMedal, null));
		am.rewardIcons.Add(RewardIcon("ConquestReward3", conquest, 3, true, null, "Arena_ConquestTitle"));

		am.label_challengeRecord.transform.SetParent(challenge, false);
		am.centerSlot = Slot("CenterSlot", challenge, null, null, false);
		// The Ogre slot has no unlock key, while Goblins carries "Arena_Ogre" and the hard Ogre
		// "Arena_Goblin" as their switch keys.
		am.challengeSlots.Add(Slot("Challenge_Ogre", challenge, Content.Ogre, null, false));
		am.challengeSlots.Add(Slot("Challenge_Goblins", challenge, Content.Goblins, "Arena_Ogre", false));
		am.challengeSlots.Add(Slot("Challenge_Ogre_Hard", challenge, Content.Ogre, "Arena_Goblin", true));
		// Index 0 starts the normal challenge, index 1 the hard one.
		am.challengeButtons = new[]
		{
			ArenaButton("StartChallengeButton", challenge, am, "NGUI_StartBattle", "StartBattle", Content.ArenaChallenge),
			ArenaButton("StartHardChallengeButton", challenge, am, "NGUI_StartBattle", "StartHardBattle", Content.ArenaChallengeHard),
		};
		ArenaButton("BackButton", challenge, am, "NGUI_OpenMenu", "Back", am.menus[0]);
		am.challengeRewards.Add(RewardIcon("ChallengeReward1", challenge, 1, false, Content.ArenaMedal, null));

		Transform window = am.rewardGetWindow.transform;
		// The reward window's label, icon and description become its children, so they show and
		// hide with it.
		foreach (Component c in new Component[] { am.label_rewardGet, am.rewardGetIcon, am.label_rewardGetDescription }) c.transform.SetParent(window, false);
		ArenaButton("RewardOKButton", window, am, "NGUI_RewardOK", "OK");
		root.SetActive(true);
	}

	static UIButton ArenaButton(string name, Transform parent, ArenaManager am, string method, string key, params object[] args)
	{
		UILabel label = Label(name, parent, key);
		return Build.Button(label.gameObject, am, method, args);
	}

	/// <summary>
	/// The slot is made inactive, filled, then switched on, so it is enabled with its entry and
	/// switch already set; a null unlock key becomes an empty string.
	/// </summary>
	static ChallengeSlot Slot(string name, Transform parent, MonsterEntryData entry, string unlockKey, bool isHardMode)
	{
		ChallengeSlot slot = Build.Make<ChallengeSlot>(name, parent, false);
		slot.entry = entry;
		slot.unlockSwitch.key = unlockKey ?? string.Empty;
		slot.unlockSwitch.isDone = true;
		slot.isHardMode = isHardMode;
		slot.gameObject.SetActive(true);
		return slot;
	}

	/// <summary>
	/// Built like Slot. The reward key doubles as the get switch's key, so an icon with no reward
	/// key, such as the streak-1 one, has an empty key in both.
	/// </summary>
	static ArenaRewardIcon RewardIcon(string name, Transform parent, int streak, bool isConquest, ItemData data, string rewardKey)
	{
		ArenaRewardIcon icon = Build.Make<ArenaRewardIcon>(name, parent, false);
		icon.streak = streak;
		icon.isConquest = isConquest;
		icon.data = data;
		icon.rewardKey = rewardKey ?? string.Empty;
		icon.getSwitch.key = rewardKey ?? string.Empty;
		icon.getSwitch.isDone = true;
		icon.gameObject.SetActive(true);
		return icon;
	}
}
