// The objects that the Title scene holds and that live on across scenes (DontDestroyOnLoad): the managers and the
// game's interface, built once, as Unity loads them with the first scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	static void BuildPersistent()
	{
		// When a GameManager already exists nothing is built again, so the managers are made only
		// once, however often the Title scene loads.
		if (GameManager.Instance != null) return;

		// The managers are switched on only after the interface, the sound and the content are
		// filled in, and the dialogues are read after that.
		var itemManager = Build.Make<ItemManager>("ItemManager", null, false);
		var ui = Build.Make<UIManager>("UIManager", null, false);
		var gm = Build.Make<GameManager>("GameManager", null, false);
		var record = Build.Make<RecordManager>("RecordManager", null, false);
		var sound = Build.Make<SoundManager>("SoundManager", null, false);

		BuildInterface(ui);
		BuildSound(sound);
		Content.Fill(gm, itemManager);

		foreach (Component c in new Component[] { itemManager, ui, gm, record, sound }) c.gameObject.SetActive(true);
		Content.ReadDialogues();
	}

	static void BuildInterface(UIManager ui)
	{
		Transform root = ui.gameUI.transform;
		// The black out sprite starts fully opaque.
		ui.blackOutTween.gameObject.AddComponent<UISprite>().alpha = 1f;
		ui.flashTween.gameObject.AddComponent<UISprite>();
		// The input block starts off; while it is active, GameHost.Click sends OnClick to nothing.
		ui.inputBlock.SetActive(false);
		ui.dialog.talkLabel.gameObject.AddComponent<TypewriterEffect>().charsPerSecond = 60; // the options' Normal
		ui.commandBG.SetActive(false);
		// The command popup's icon, name and description are moved under the command background,
		// which starts hidden.
		foreach (Component part in new Component[] { ui.popupText.commandIcon, ui.popupText.commandName, ui.popupText.commandDescription })
			part.transform.SetParent(ui.commandBG.transform, false);
		ui.confirm = Build.Make<Confirm>("Confirm", root, false);
		ui.help = Build.Make<Help>("Help", root, false);
		Build.Button(ui.help.gameObject, ui, "CloseWindowByButton", ui.help.gameObject);
		Build.Button(ui.codexGet.window, ui, "CloseWindowByButton", ui.codexGet.window);
		SpeechBubble bubble = Build.Prefab<SpeechBubble>("SpeechBubble");
		// When the bubble's fade tween ends, the bubble goes back to its pool.
		bubble.tweenAlpha.onFinished.Add(new EventDelegate(bubble, "ReturnToPool"));
		ui.speechBubblePrefab = bubble.gameObject;
		GameObject number = Build.Prefab("PopupNumber");
		number.AddComponent<UILabel>();
		Build.Obj("Icon", number.transform).AddComponent<UISprite>();
		ui.popupText.number = number;
		BuildMainMenus(ui);
		BuildCredits(ui);
		BuildInterfaceTown(ui);
		BuildInterfaceDungeon(ui);
		BuildInterfaceBattle(ui);
	}

	static void BuildSound(SoundManager sound)
	{
		// Five sound effect sources, one music source and one voice source.
		for (int i = 0; i < 5; i++) sound.sounds.Add(Build.Obj("Sound" + i, sound.transform).AddComponent<AudioSource>());
		sound.music = Build.Obj("Music", sound.transform).AddComponent<AudioSource>();
		sound.voices.Add(Build.Obj("Voice", sound.transform).AddComponent<AudioSource>());
		sound.voiceData = Build.Data<VoiceData>("VoiceData");
		// Six fixed music keys plus "Dungeon_" and each REGION name, ARENA included.
		foreach (string key in new[] { "Title", "Town", "Battle", "BattleBoss", "Arena", "Victory" }.Concat(Enum.GetNames(typeof(REGION)).Select(r => "Dungeon_" + r)))
			sound.musicClips.Add(new SoundManager.AudioClipContainer { key = key, clip = new AudioClip { name = key } });
		foreach (string key in new[] { "BattleLost", "ButtonClick", "ItemPickUp", "ItemPutDown", "ItemReturn", "SellItem" })
			sound.soundClips.Add(new SoundManager.AudioClipContainer { key = key, clip = new AudioClip { name = key } });
		// Three default volumes, each set to 1.
		sound.defaultVolumes.AddRange(new[] { 1f, 1f, 1f });
	}
}
