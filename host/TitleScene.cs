// The Title scene: the persistent managers, then TitleManager with its profile slots, difficulty slots,
// continue grid, check point window and buttons.
using UnityEngine;

public static partial class Scenes
{
	static void BuildTitle()
	{
		// The persistent managers come first, since the Title manager's fields read from Content.
		BuildPersistent();
		GameObject root = Build.Obj("Title", null, false);
		TitleManager tm = Build.Make<TitleManager>("TitleManager", root.transform);
		tm.forest = Build.Prefab("Forest");
		tm.openingQuest = Content.OpeningQuest;
		tm.tilaShield = Content.TilaShield;

		GameObject profiles = tm.profileTween.gameObject;
		// Three profile slots.
		for (int i = 0; i < 3; i++) tm.profiles.Add(Build.Make<ProfileSlot>("Profile" + i, profiles.transform));

		GameObject difficulty = tm.difficultyTween.gameObject;
		// One slot per GameDifficulty value, each starting the game at its own difficulty; the
		// slots are not kept in a list.
		foreach (GameDifficulty d in System.Enum.GetValues(typeof(GameDifficulty)))
		{
			DifficultySlot slot = Build.Make<DifficultySlot>("Difficulty_" + d, difficulty.transform);
			slot.difficulty = d;
			Build.Button(slot.gameObject, slot, "StartGame");
		}
		Build.Button(Build.Obj("BackButton", difficulty.transform), tm, "ShowProfiles");
		difficulty.SetActive(false); // shown when an empty profile asks for it

		Transform cont = tm.continueTween.transform;
		// The profile label moves into the continue panel, next to its four buttons.
		tm.label_profile.transform.SetParent(cont, false);
		Build.Button(Build.Obj("ContinueButton", cont), tm, "NGUI_ContinueGame");
		Build.Button(Build.Obj("DeleteButton", cont), tm, "NGUI_DeleteProfile");
		Build.Button(Build.Obj("CheckPointButton", cont), tm, "NGUI_OpenCheckPointWindow");
		Build.Button(Build.Obj("BackButton", cont), tm, "ShowProfiles");

		Transform window = tm.checkPointWindow.transform;
		// Five check point slots; clicking one asks for confirmation before that check point
		// loads.
		for (int i = 0; i < 5; i++)
		{
			CheckPointSlot slot = Build.Make<CheckPointSlot>("CheckPoint" + i, window, false);
			Build.Button(slot.gameObject, slot, "NGUI_ConfirmLoadCheckPoint");
			tm.checkPointSlots.Add(slot);
		}
		tm.label_noCheckPoint.transform.SetParent(window, false);
		tm.label_noCheckPoint.gameObject.AddComponent<UILocalize>().key = "NoCheckPoint";
		Build.Button(Build.Obj("CloseButton", window), tm, "NGUI_CloseCheckPointWindow");

		// The option, credit and quit buttons all sit under the credit tween.
		Transform credit = tm.creditTween.transform;
		Build.Button(Build.Obj("OptionButton", credit), tm, "OpenOptionWindow");
		Build.Button(Build.Obj("CreditButton", credit), tm, "NGUI_ShowEndingCredit");
		Build.Button(Build.Obj("QuitButton", credit), tm, "NGUI_QuitApplication");
		root.SetActive(true);
	}
}
