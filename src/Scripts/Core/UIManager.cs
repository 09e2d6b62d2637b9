/*
 * Drives the game's interface from one object that is kept across scene loads and reached through
 * Instance, which the first Awake sets. Update watches the active scene's name and, when it
 * changes, closes the loading window, fades in and plays the music of the current flow. Windows
 * opened through OpenWindow remember the hovered object in openedWindows, and CloseWindowByButton,
 * which is also wired to the confirm buttons by name, restores it; the main menu keeps its own
 * saved navigation in mainMenuNav. Dialogs run as a coroutine that shows lines and portraits, then
 * applies the end events and gives the interface back to the dungeon or the town. Text helpers
 * turn skills, passives and equipment into colored NGUI markup by reflecting over their numeric
 * fields, and popup numbers and speech bubbles are taken from ObjectPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

// The interface manager: fades, windows and their navigation, confirm/help/dialog windows, tooltips, popups and speech bubbles.
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// Set only by Awake; unlike Singleton&lt;T&gt;, Instance never searches for or creates one, so
	/// it stays null until a UIManager has woken.
	/// </summary>
	private static UIManager instance = null;

	[System.Serializable]
	public class InfoWindow
	{
		public GameObject window;
		public UILabel name;
		public UILabel description;
	}

	[System.Serializable]
	public class QuestInfo : InfoWindow
	{
		public GameObject expeditionButton; // the world map's quest spots offer the expedition, the quest menu does not
	}

	[System.Serializable]
	public class BuffToolTip : InfoWindow
	{
		public BuffDebuff openedBuff;
	}

	[System.Serializable]
	public class HeroInfo : InfoWindow
	{
		public List<TraitSlot> traits;
		public UISprite exploreSkillIcon;
		public UILabel exploreSkillName;
		public UIButton fireButton;
		public UIButton successionButton;
	}

	[System.Serializable]
	public class Loading
	{
		public GameObject window;
		public UISprite illust;
		public UISlider bar;
		public UILabel label;
		public UILabel tip;
	}

	[System.Serializable]
	public class SaveLoad
	{
		public bool isSaving;
		public GameObject nowSaving;
		public List<SaveSlot> slots;
	}

	[System.Serializable]
	public class Dialog
	{
		public GameObject window;
		public UILabel nameLabel;
		public UILabel talkLabel;
		public List<CharacterIllust> illusts; // loaded from Resources "Illust/<character>"
		/// <summary>
		/// StartDialog sets this to true before its coroutine runs, and the coroutine clears it at
		/// the end; NPCSlot polls it to know when to bring the town interface back.
		/// </summary>
		public bool isDialogPlaying;
	}

	[System.Serializable]
	public class Inventory
	{
		public GameObject window;
		/// <summary>
		/// The last tab passed to ActivateInventoryTab.
		/// </summary>
		public ITEMTYPE openedTab;
		public GRIDSORT sortType;
	}

	[System.Serializable]
	public class LootItem
	{
		public GameObject window;
		public List<GainedItemIcon> icons;
	}

	[System.Serializable]
	public class MerchantShop
	{
		public GameObject window;
		public List<ShopItemSlot> slots;
	}

	[System.Serializable]
	public class PopupText
	{
		public UILabel mouseOver;
		public UILabel error;
		public UILabel interaction;
		public UILabel selectTarget;
		public UISprite commandIcon;
		public UILabel commandName;
		public UILabel commandDescription;
		public GameObject number; // prefab: a UILabel with a UISprite child for the icon
	}

	[Header("<Screen>")]
	public GameObject gameUI;
	public TweenAlpha blackOutTween;
	public float fadeInTime;
	public TweenAlpha flashTween;
	public Blur bgBlur;
	public GameObject inputBlock;
	/// <summary>
	/// SetNavigation moves the hover along with the selection only when this is not 0, so a mouse
	/// pointer keeps its own hover.
	/// </summary>
	public int controllerID; // 0 mouse, 1 keyboard, 2+ joypad
	public GameObject lastHoveredObj;
	public FontData fontDB;

	[Header("<Windows>")]
	public GameObject mainMenuWindow;
	public List<MainMenu> mainMenus;
	public UIPanel gameMenuPanel;
	public PartyControl party;
	public GameObject commandBG;
	public Confirm confirm;
	public Help help;
	public ItemInformation itemInfo;
	public ItemSell itemSell;
	public SelectFunction selectFunction;
	public PressButton pressButton;
	public EndingCredit endingCredit; // prefab
	public GameObject battleResult;
	public GameObject developButtonWindow;
	[HideInInspector] public GameObject ariaJobSelectWindow; // made when the job book is used
	public UILabel invenGoldLabel;
	public TweenScale invenGoldTween;
	public Loading loading;
	public SaveLoad saveLoad;
	public Dialog dialog;
	public Inventory inventory;
	public PopupText popupText;
	public InfoWindow skillInfo;
	public InfoWindow traitToolTip;
	public InfoWindow difficultyTooltip;
	public InfoWindow traitGet;
	public InfoWindow codexGet;
	public HeroInfo heroInfo;
	public BuffToolTip buffToolTip;
	public QuestInfo questInfo;
	public LootItem lootItem;
	public MerchantShop merchantShop;
	/// <summary>
	/// Called by CloseWindowByButton right after the merchant shop window closes, if it is set.
	/// </summary>
	public Action merchantSpeech;

	[Header("<Heroes>")]
	public GameObject heroContainer;
	public Transform previewContainer;
	public List<CharacterStats> previewCharacters;
	public HeroControl selectedHero;
	public OwnItem cashItem;

	[Header("<Speech>")]
	public GameObject speechBubblePrefab;
	/// <summary>
	/// PopupSpeechBubble adds each bubble that it pops to this list.
	/// </summary>
	public List<SpeechBubble> speechBubble;

	/// <summary>
	/// OpenWindow writes the entries, CloseWindowByButton removes one as it restores it, and
	/// CloseAllWindow clears them all.
	/// </summary>
	Dictionary<GameObject, GameObject> openedWindows = new Dictionary<GameObject, GameObject>(); // window, navigation to restore
	/// <summary>
	/// The hovered object from when the main menu window was last opened from closed; switching
	/// between menus while the window is open keeps it.
	/// </summary>
	GameObject mainMenuNav;
	/// <summary>
	/// Compared by Update every frame against the active scene's name to notice that a new scene
	/// has loaded.
	/// </summary>
	string scene;

	public static UIManager Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// Shorthand for the game state that flows, heroes, helps and pictures are read from.
	/// </summary>
	GameManager GM { get { return GameManager.Instance; } }

	/// <summary>
	/// The first UIManager becomes Instance and is kept across scene loads.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);
		// Recorded here so that Update does not treat the starting scene as a newly loaded one.
		scene = SceneManager.GetActiveScene().name;
	}

	void Start()
	{
		// Plays the music of the first scene; the music of later scenes is started by Update.
		SoundManager.Instance.PlayMusic(GM.gameFlow);
	}

	// A new scene has been built: the loading window goes, the screen fades in and the scene's music plays; the title has no party bar
	void Update()
	{
		if (scene != SceneManager.GetActiveScene().name)
		{
			scene = SceneManager.GetActiveScene().name;
			// The loading window stays up until the new scene is the active one.
			loading.window.SetActive(false);
			FadeInOut(true, fadeInTime);
			SoundManager.Instance.PlayMusic(GM.gameFlow);
			party.gameObject.SetActive(GM.gameFlow != GameFlow.Title);
		}
	}

	#region Screen
	/// <summary>
	/// Fading in runs the black overlay's alpha from 1 to 0, fading out from 0 to 1; for example,
	/// FadeInOut(false, 0.5f, 1f) waits one second and then blacks out over half a second.
	/// </summary>
	public void FadeInOut(bool isFadeIn, float time, float delay = 0f)
	{
		blackOutTween.from = isFadeIn ? 1f : 0f;
		blackOutTween.to = isFadeIn ? 0f : 1f;
		blackOutTween.duration = time;
		blackOutTween.delay = delay;
		// Resetting first makes a tween that is still running start again from its new from value.
		blackOutTween.ResetToBeginning();
		blackOutTween.PlayForward();
	}

	/// <summary>
	/// The flash starts at the color's own alpha and fades to 0; for example, white with alpha 0.8
	/// and a time of 0.2 begins at 0.8 opacity and is gone after 0.2 seconds.
	/// </summary>
	public void FlashScreen(Color color, float time)
	{
		flashTween.GetComponent<UISprite>().color = color;
		flashTween.from = color.a;
		flashTween.to = 0f;
		flashTween.duration = time;
		flashTween.ResetToBeginning();
		flashTween.PlayForward();
	}

	public void ShakeCamera(float amount, float time, GameObject cam)
	{
		// Shakes only on x and y, each by amount, and leaves z alone.
		iTween.ShakePosition(cam, iTween.Hash("amount", new Vector3(amount, amount, 0f), "time", time));
	}

	public void TurnOnOffBGBlur(bool isOn)
	{
		bgBlur.enabled = isOn;
	}

	public void PreventInput(bool isPrevent)
	{
		// The blocking object stays active until this is called again with false.
		inputBlock.SetActive(isPrevent);
	}

	/// <summary>
	/// Counts the consecutive keys GameTip_0, GameTip_1 and so on, stopping at the first one the
	/// localization does not know, that is, the first one that comes back unchanged.
	/// </summary>
	public void PrintGameTip()
	{
		int count = 0;
		while (Localization.Get("GameTip_" + count) != "GameTip_" + count)
		{
			count++;
		}
		// With five tips, count is 5 and the integer Random.Range(0, 5) picks 0 to 4; with none,
		// count is 0 and Range(0, 0) gives 0.
		loading.tip.text = Localization.Get("GameTip_" + UnityEngine.Random.Range(0, count));
	}

	/// <summary>
	/// Stores the key on the label's UILocalize, adding one if the label has none, and sets the
	/// localized text at once.
	/// </summary>
	public void ChangeLocalizeKey(UILabel label, string key)
	{
		UILocalize localize = label.GetComponent<UILocalize>();
		if (localize == null)
		{
			localize = label.gameObject.AddComponent<UILocalize>();
		}
		localize.key = key;
		label.text = Localization.Get(key);
	}
	#endregion

	#region Navigation / Windows
	/// <summary>
	/// alternative is selected only when obj is null; isHover false restores the selection without
	/// moving the hover, which is how windows that close hand their navigation back.
	/// </summary>
	public void SetNavigation(GameObject obj, bool isHover = true, GameObject alternative = null)
	{
		UICamera.selectedObject = obj != null ? obj : alternative;
		if (isHover && controllerID != 0)
		{
			UICamera.hoveredObject = UICamera.selectedObject;
		}
	}

	// Without a list: turns off the key navigation of every active object and returns them; with it: turns them on again
	public List<UIKeyNavigation> TurnOnOffUINavList(List<UIKeyNavigation> list = null)
	{
		bool isOn = list != null;
		if (!isOn)
		{
			// Only navigations that are enabled now are collected, so ones that were already off
			// stay off after the list is handed back.
			list = new List<UIKeyNavigation>(FindObjectsOfType<UIKeyNavigation>()).FindAll(x => x.enabled);
		}
		foreach (UIKeyNavigation nav in list)
		{
			nav.enabled = isOn;
		}
		return list;
	}

	/// <summary>
	/// Opening a window that is already open overwrites its saved navigation with the object
	/// hovered now; with isSaveNav false no entry is made, so closing the window does not move the
	/// navigation.
	/// </summary>
	public void OpenWindow(GameObject window, bool isSaveNav = true)
	{
		if (isSaveNav)
		{
			openedWindows[window] = UICamera.hoveredObject;
		}
		window.SetActive(true);
	}

	/// <summary>
	/// Also the target of CloseDelegate, which finds it by its name, so renaming it breaks the
	/// confirm buttons.
	/// </summary>
	public void CloseWindowByButton(GameObject window)
	{
		window.SetActive(false);
		GameObject nav;
		// Windows that were not opened through OpenWindow have no entry, so closing them leaves
		// the navigation where it is.
		if (openedWindows.TryGetValue(window, out nav))
		{
			openedWindows.Remove(window);
			SetNavigation(nav, false);
		}
		if (window == merchantShop.window && merchantSpeech != null)
		{
			merchantSpeech();
		}
	}

	/// <summary>
	/// The navigations saved for the open windows are dropped; navigation ends at mainMenuNav
	/// through CloseMainMenu.
	/// </summary>
	public void CloseAllWindow()
	{
		foreach (GameObject window in openedWindows.Keys)
		{
			// A window that has been destroyed since it was opened is skipped.
			if (window != null)
			{
				window.SetActive(false);
			}
		}
		openedWindows.Clear();

		// Popups that are switched on directly rather than through OpenWindow, so they are not in
		// openedWindows and are closed here by name.
		foreach (GameObject window in new GameObject[] { confirm.gameObject, help.gameObject, itemInfo.gameObject, selectFunction.gameObject, skillInfo.window,
			buffToolTip.window, traitToolTip.window, lootItem.window, traitGet.window, codexGet.window })
		{
			window.SetActive(false);
		}
		CloseMainMenu();
	}

	// optional: the menu's selection mode (choosing an item for a slot or for a command), set once the menu is on (its OnEnable finds no mode)
	public void OpenMainMenu(MainMenu menu, bool optional = true)
	{
		// Navigation is saved only when the main menu window is opened from closed, so moving from
		// one menu to another keeps the place to return to.
		if (!mainMenuWindow.activeSelf)
		{
			mainMenuNav = UICamera.hoveredObject;
		}
		foreach (MainMenu m in mainMenus)
		{
			m.gameObject.SetActive(false);
		}
		mainMenuWindow.SetActive(true);
		menu.gameObject.SetActive(true);
		// Initialize runs after the menu has been activated, so the mode it sets is not reset by
		// the menu's OnEnable.
		menu.Initialize(optional);
	}

	public void CloseMainMenu()
	{
		mainMenuWindow.SetActive(false);
		// Returns to the object that was hovered before the main menu opened, without moving the
		// hover.
		SetNavigation(mainMenuNav, false);
	}

	public void ClosePartyWindow()
	{
		// Slides the party window out by playing its tween backwards.
		party.tween.PlayReverse();
	}

	// Every caller ends the choice of a command, so the target text goes with the background
	public void CloseCommandBG(bool closeTargetText)
	{
		commandBG.SetActive(false);
		popupText.selectTarget.gameObject.SetActive(false);
	}

	public void SetNavAfterMakeDungeonCommand()
	{
		// Selects the indicator of the hero whose turn is active once a dungeon command has been
		// made.
		SetNavigation(party.GetActivatedHeroIndicator().gameObject);
	}

	/// <summary>
	/// method and cancelMethod are names of methods on target that NGUI's EventDelegate calls; the
	/// close delegate is added before each of them, so the window closes before the chosen method
	/// runs.
	/// </summary>
	public void OpenConfirmWindow(string key, MonoBehaviour target, string method, string cancelMethod = null)
	{
		confirm.lastHoveredObj = UICamera.hoveredObject;
		confirm.warning.text = Localization.Get(key);

		confirm.accept.onClick.Clear();
		confirm.accept.onClick.Add(CloseDelegate(confirm.gameObject));
		confirm.accept.onClick.Add(new EventDelegate(target, method));

		confirm.cancel.onClick.Clear();
		confirm.cancel.onClick.Add(CloseDelegate(confirm.gameObject));
		// Without cancelMethod, cancel only closes the window.
		if (cancelMethod != null)
		{
			confirm.cancel.onClick.Add(new EventDelegate(target, cancelMethod));
		}

		confirm.gameObject.SetActive(true);
		// The cancel button is selected, so a key pressed out of habit declines rather than
		// accepts.
		SetNavigation(confirm.cancel.gameObject);
	}

	/// <summary>
	/// parameters[0] is CloseWindowByButton's window argument, so the delegate closes exactly that
	/// window.
	/// </summary>
	EventDelegate CloseDelegate(GameObject window)
	{
		EventDelegate close = new EventDelegate(this, "CloseWindowByButton");
		close.parameters[0].value = window;
		return close;
	}

	// Tutorials show once: a key already in GameManager.helps has been shown
	public void OpenHelpWindow(string key)
	{
		// Returns before touching the window or lastHoveredObj.
		if (GM.helps.ContainsKey(key))
		{
			return;
		}
		help.lastHoveredObj = UICamera.hoveredObject;
		help.SetHelp(key);
		help.gameObject.SetActive(true);
	}

	/// <summary>
	/// Unlike OpenHelpWindow, it shows every time; no help key is checked.
	/// </summary>
	public void OpenDeadHeroWindow(HeroControl hero)
	{
		help.lastHoveredObj = UICamera.hoveredObject;
		help.SetDeadHero(hero.stats.job, hero.stats.characterName);
		help.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only unequipped items are listed; every slot is reset and given the tab's type, then filled
	/// in order. With 3 items and 10 slots, slots 0 to 2 get items and 3 to 9 stay empty; items
	/// beyond the slot count are not shown.
	/// </summary>
	public void ActivateInventoryTab(ITEMTYPE type)
	{
		inventory.openedTab = type;
		List<OwnItem> items = ItemManager.Instance.ReturnItemList(type).FindAll(x => x.equipedCha == null);
		for (int i = 0; i < ItemManager.Instance.itemSlots.Count; i++)
		{
			ItemSlot slot = ItemManager.Instance.itemSlots[i];
			slot.Reset();
			slot.slotType = type;
			if (i < items.Count)
			{
				slot.SetItem(items[i]);
			}
		}
	}

	/// <summary>
	/// The loop keeps filling the next icon with the same item while its quantity is above zero and
	/// icons remain; once the icons run out, the remaining quantities are left as they are.
	/// </summary>
	public void SetOpenLootWindow(List<GainedItem> items, Vector3 position)
	{
		foreach (GainedItemIcon icon in lootItem.icons)
		{
			icon.ResetState();
		}
		int n = 0;
		foreach (GainedItem item in items)
		{
			while (item.quantity > 0 && n < lootItem.icons.Count)
			{
				lootItem.icons[n++].SetItem(item);
			}
		}
		// Items whose quantity reached zero are dropped from the caller's list, so the list keeps
		// only what did not fit in the window.
		items.RemoveAll(x => x.quantity == 0);

		lootItem.window.transform.position = position;
		OpenWindow(lootItem.window);
		// The first icon is selected even when no item reached it.
		SetNavigation(lootItem.icons[0].gameObject);
	}

	public void ShowBattleResult()
	{
		// Opened without saving navigation, so closing it through CloseWindowByButton does not
		// restore anything.
		OpenWindow(battleResult, false);
		SetNavigation(battleResult);
	}

	public void ShowEndingCredit()
	{
		// Each call makes a new credit window under gameUI.
		Instantiate(endingCredit, gameUI.transform);
	}
	#endregion

	#region Hero
	/// <summary>
	/// Previews are cached by the stats they were made from; the one for selectedHero is made the
	/// first time and reused afterwards, and its item meshes are refreshed on every call while all
	/// other previews are hidden.
	/// </summary>
	public void ShowPreviewCharacter()
	{
		foreach (CharacterStats cha in previewCharacters)
		{
			cha.gameObject.SetActive(false);
		}
		// selectedHero must be set before this is called.
		CharacterStats preview = previewCharacters.Find(x => x.heroSlotStats == selectedHero.stats);
		if (preview == null)
		{
			preview = selectedHero.stats.CreatePreviewCharacter(previewContainer, 1f, 0).GetComponent<CharacterStats>();
			previewCharacters.Add(preview);
		}
		ItemManager.Instance.ChangeItemMesh(selectedHero.stats, preview);
		preview.gameObject.SetActive(true);
	}

	public void SetTrait(CharacterStats stats)
	{
		// Only passives with a trait type count as traits; the slots beyond their number are
		// initialized with null.
		List<PassiveData> traits = stats.passives.FindAll(x => x.traitType != TRAITTYPE.NONE);
		for (int i = 0; i < heroInfo.traits.Count; i++)
		{
			heroInfo.traits[i].Initialize(i < traits.Count ? traits[i] : null);
		}
	}

	// A job-change item (its coroutine): Aria's job selection, loaded by name, spends UM.cashItem when it is confirmed
	IEnumerator IE_SelectAriaJob()
	{
		// The game menu is hidden while the job window is up; a window that is still up also keeps
		// IE_StartDialog from turning the dungeon interface back on.
		gameMenuPanel.gameObject.SetActive(false);
		ariaJobSelectWindow = Instantiate(Resources.Load<GameObject>("SelectAriaJob"), gameUI.transform);
		ariaJobSelectWindow.GetComponent<SelectAriaJob>().item = cashItem;
		yield break;
	}

	public void SetExploreSkill(CharacterStats stats)
	{
		// The skill's enum name is both the sprite name and the localization key.
		heroInfo.exploreSkillIcon.spriteName = stats.exploreSkill.ToString();
		heroInfo.exploreSkillName.text = Localization.Get(stats.exploreSkill.ToString());
	}

	// Only heroes other than the two main characters can be fired or pass on their traits, and only in town
	public void ActivateFireSuccesionButtons()
	{
		// An index above 1 excludes the first two heroes of ownHeroList; a selected hero not in
		// the list gives -1, which also disables both buttons.
		bool isActive = GM.gameFlow == GameFlow.Town && GM.ownHeroList.IndexOf(selectedHero) > 1;
		heroInfo.fireButton.isEnabled = isActive;
		heroInfo.successionButton.isEnabled = isActive;
	}
	#endregion

	#region Dialog
	public void StartDialog(DialogData data)
	{
		// Set before the coroutine starts, so a caller that polls in the same frame already sees
		// the dialog playing.
		dialog.isDialogPlaying = true;
		StartCoroutine(IE_StartDialog(data));
	}

	// Each line stays for the time the typewriter needs to write it, plus a second to read it
	IEnumerator IE_StartDialog(DialogData data)
	{
		dialog.window.SetActive(true);
		TypewriterEffect typewriter = dialog.talkLabel.GetComponent<TypewriterEffect>();
		foreach (Talk talk in data.talk)
		{
			// Talks that carry an event are not shown as lines; the events that run are the ones
			// in endEvents, after the lines.
			if (talk.dialogEvent != DialogEvent.Null)
			{
				continue;
			}
			// The line's key is the dialog's name, an underscore and the talk's index, as in
			// Intro_3.
			string line = Localization.Get(data.name + "_" + talk.index);
			dialog.nameLabel.text = Localization.Get(talk.chaName);
			// When CutName gives null, the full line is shown.
			dialog.talkLabel.text = data.CutName(line, false) ?? line;
			LoadIllust(talk.chaName);
			ShowCharacterIllust(talk.chaName, talk.emotion, talk.chaPosition);
			// For example, 40 characters at 20 characters per second stay for 2 + 1 = 3 seconds.
			yield return new WaitForSeconds(dialog.talkLabel.text.Length / (float)typewriter.charsPerSecond + 1f);
		}

		// The dialog is recorded as a picture and its end switches are set before the end events
		// run.
		RegisterPicture(data);
		data.SetEndSwitches();
		foreach (Talk talk in data.endEvents)
		{
			if (talk.dialogEvent == DialogEvent.GainItem)
			{
				// The item is looked up in the item database by the name in the talk's text.
				ItemManager.Instance.MakeItem(ItemManager.Instance.itemDB.Find(x => x.name == talk.text), true);
			}
			else if (talk.dialogEvent == DialogEvent.StartQuest)
			{
				GM.StartQuest(talk.text);
			}
			else if (talk.dialogEvent == DialogEvent.EndingCredit)
			{
				ShowEndingCredit(); // the story's end, played in town; its close finds Quest_Main_OMEGA done
			}
		}
		foreach (CharacterIllust illust in dialog.illusts)
		{
			illust.SetDeactive();
		}
		dialog.window.SetActive(false);
		dialog.isDialogPlaying = false;
		// The dungeon interface comes back only if no Aria job window was made during the dialog.
		if (GM.gameFlow == GameFlow.Dungeon && ariaJobSelectWindow == null)
		{
			DungeonManager.Instance.TurnOnOffDungeonUI(true); // the dungeon hides its interface for a dialogue
		}
		else if (GM.gameFlow == GameFlow.Town)
		{
			Singleton<TownManager>.Instance.TurnOnTownUIWhenDialogisFinished(); // so does the town
		}
	}

	/// <summary>
	/// Portraits are cached under the character's id, so each prefab is loaded once; when Resources
	/// has no prefab, nothing is added and ShowCharacterIllust finds no portrait for that
	/// character.
	/// </summary>
	public void LoadIllust(string characterID)
	{
		if (dialog.illusts.Find(x => x.name == characterID) != null)
		{
			return;
		}
		GameObject prefab = Resources.Load<GameObject>("Illust/" + characterID);
		if (prefab != null)
		{
			// Made inactive under the dialog window; ShowCharacterIllust brings it forward when
			// its character speaks.
			CharacterIllust illust = Instantiate(prefab, dialog.window.transform).GetComponent<CharacterIllust>();
			illust.name = characterID;
			illust.gameObject.SetActive(false);
			dialog.illusts.Add(illust);
		}
	}

	// The speaker comes forward on its side, the others step back
	public void ShowCharacterIllust(string characterID, Emotion emotion, PortraitPosition position)
	{
		foreach (CharacterIllust illust in dialog.illusts)
		{
			if (illust.name == characterID)
			{
				// LEFT places the speaker 500 units left of the dialog window's center; any other
				// position places it 500 units right.
				illust.transform.localPosition = new Vector3(position == PortraitPosition.LEFT ? -500f : 500f, 0f, 0f);
				illust.GoForward(emotion);
			}
			else if (illust.gameObject.activeSelf)
			{
				illust.GoBack();
			}
		}
	}

	/// <summary>
	/// An existing entry is left as it is; a new one starts as false.
	/// </summary>
	public void RegisterPicture(DialogData data)
	{
		if (!GM.pictures.ContainsKey(data.name))
		{
			GM.pictures.Add(data.name, false);
		}
	}
	#endregion

	#region Information
	/// <summary>
	/// Puts a tooltip at the world position of trans and shows it.
	/// </summary>
	void Place(GameObject window, Transform trans)
	{
		window.transform.position = trans.position;
		window.SetActive(true);
	}

	/// <summary>
	/// Moves the item window to trans and lets the item window fill itself, as an unfound item or
	/// as a known item with 0 as its second value.
	/// </summary>
	public void OpenItemInfo(ItemData data, Transform trans, ItemIcon icon, bool isUnfound)
	{
		itemInfo.transform.position = trans.position;
		if (isUnfound)
		{
			itemInfo.SetUnfoundItemInfo(data, icon);
		}
		else
		{
			itemInfo.SetItemInfo(data, 0, icon);
		}
	}

	/// <summary>
	/// showCost false describes the skill as an enemy's, without costs; showLevel appends the
	/// required level, as in "Fireball (Level 3)".
	/// </summary>
	public void OpenSkillInfo(SkillParameter skill, bool showLevel, Transform trans, GameObject hovered, CharacterStats cha, bool showCost)
	{
		skillInfo.name.text = Localization.Get(skill.skillName);
		if (showLevel)
		{
			skillInfo.name.text += " (" + Localization.Get("Level") + " " + skill.levelCondition + ")";
		}
		skillInfo.description.text = MakeSkillDescription(skill, cha, !showCost);
		Place(skillInfo.window, trans);
	}

	public void OpenPassiveInfo(PassiveData passive, Transform trans, GameObject hovered)
	{
		skillInfo.name.text = passive.ReturnPassiveName();
		skillInfo.description.text = MakePassiveDescription(passive);
		Place(skillInfo.window, trans);
	}

	public void OpenTraitToolTip(PassiveData trait, Transform trans)
	{
		traitToolTip.name.text = trait.ReturnPassiveName();
		traitToolTip.description.text = MakePassiveDescription(trait);
		Place(traitToolTip.window, trans);
	}

	/// <summary>
	/// Without trans, the tooltip appears at the buff's own transform.
	/// </summary>
	public void ShowBuffTooltip(BuffDebuff buff, string description, Transform trans = null)
	{
		buffToolTip.openedBuff = buff;
		buffToolTip.name.text = Localization.Get(buff.buffName);
		buffToolTip.description.text = description;
		Place(buffToolTip.window, trans != null ? trans : buff.transform);
	}

	public void ShowDifficultyTooltip(GameDifficulty difficulty, Transform trans)
	{
		difficultyTooltip.name.text = Localization.Get(difficulty.ToString());
		// The description key is the difficulty's name with "_Description", as in
		// Hard_Description.
		difficultyTooltip.description.text = Localization.Get(difficulty + "_Description");
		Place(difficultyTooltip.window, trans);
	}

	/// <summary>
	/// The caller passes the window to fill, and position is a world position.
	/// </summary>
	public void OpenQuestInfo(QuestData quest, Vector3 position, QuestInfo info)
	{
		info.name.text = quest.ReturnQuestName();
		info.description.text = quest.ReturnGoalLabel();
		info.window.transform.position = position;
		info.window.SetActive(true);
	}

	public void ShowGainedTrait(PassiveData trait, CharacterStats cha)
	{
		if (trait == null) return; // AddRandomTrait finds none of a type the hero lacks
		traitGet.name.text = Localization.Get(cha.characterName) + " : " + trait.ReturnPassiveName();
		traitGet.description.text = MakePassiveDescription(trait);
		traitGet.window.SetActive(true);
	}

	/// <summary>
	/// Reuses the trait window for quest events.
	/// </summary>
	public void ShowQuestEvent(QuestEventData questEvent)
	{
		traitGet.name.text = Localization.Get(questEvent.name);
		traitGet.description.text = questEvent.MakeDescription();
		traitGet.window.SetActive(true);
	}

	/// <summary>
	/// index is zero-based: RUMOR with index 0 shows "#1" and reads the key Codex_RUMOR_0.
	/// </summary>
	public void OpenNewCodexWindow(CodexType type, int index)
	{
		codexGet.name.text = Localization.Get(type.ToString()) + " #" + (index + 1);
		codexGet.description.text = Localization.Get("Codex_" + type + "_" + index);
		codexGet.window.SetActive(true);
	}

	public void SetSelectTargetTexts(SkillParameter skill, string skillName, CharacterStats cha)
	{
		// skillName is also the command icon's sprite name; the description includes the costs.
		popupText.selectTarget.text = Localization.Get("SelectTarget");
		popupText.commandIcon.spriteName = skillName;
		popupText.commandName.text = Localization.Get(skillName);
		popupText.commandDescription.text = MakeSkillDescription(skill, cha, false);
	}
	#endregion

	#region Text
	// isEnemy: the player sees the skill of a monster, without its costs
	public string MakeSkillDescription(SkillParameter skill, CharacterStats cha, bool isEnemy)
	{
		// Appends one cost line for each of HP, MP and Armor that is above zero; the cost is
		// negated so that it shows in red with a minus, as in "Cost MP [FF0000]-5[-]" for 5 MP.
		string text = Localization.Get(skill.skillName + "_Description");
		if (!isEnemy)
		{
			string[] keys = { "HP", "MP", "Armor" };
			int[] costs = { skill.GetCostHP(cha), skill.GetCostMP(cha), skill.GetCostArmor(cha) };
			for (int i = 0; i < costs.Length; i++)
			{
				if (costs[i] > 0)
				{
					text += "\n" + Localization.Get("Cost") + " " + MakeStatustoText(keys[i], -costs[i], false);
				}
			}
		}
		// Each buff of the skill adds its own description line, whether or not the skill is an
		// enemy's.
		foreach (BuffDebuff buff in skill.buffs)
		{
			text += "\n" + buff.MakeDescription();
		}
		return text;
	}

	public string MakePassiveDescription(PassiveData passive)
	{
		// The "(target)" placeholder in the description is replaced by the passive's range text.
		string text = passive.SetRangeTextByTargetRange("(target)", Localization.Get(passive.name + "_Description"));
		string adjust = ReturnStatusAdjustResistText(passive.status, passive.adjust, passive.resist, true);
		// The adjust text is built one line per stat, so its last newline is trimmed before it is
		// appended.
		if (adjust.Length > 0)
		{
			text += "\n" + adjust.TrimEnd('\n');
		}
		if (passive.buff != null)
		{
			text += "\n" + passive.buff.MakeDescription();
		}
		return text;
	}

	// "Name +value" (or "+min~+max" when maxValue is above value), green when positive, red otherwise
	public string MakeStatustoText(string key, float value, bool isPercent, float maxValue = -9999999f, float ratio = 1f, bool newLine = false)
	{
		string text = Localization.Get(key) + " " + StatValue(value * ratio, isPercent);
		// The default maxValue lies far below any real value, so a range is shown only when a
		// larger maximum is passed; ratio scales both ends. For example, Attack with 3 and a
		// maximum of 5 gives "Attack [00FF00]+3[-]~[00FF00]+5[-]".
		if (maxValue > value)
		{
			text += "~" + StatValue(maxValue * ratio, isPercent);
		}
		return newLine ? text + "\n" : text;
	}

	/// <summary>
	/// Zero and negative values are red without a plus, and negatives carry their own minus; as a
	/// percent, 0.25 becomes "+25%".
	/// </summary>
	string StatValue(float value, bool isPercent)
	{
		return (value > 0f ? "[00FF00]+" : "[FF0000]") + (isPercent ? Mathf.RoundToInt(value * 100f) + "%" : Mathf.RoundToInt(value).ToString()) + "[-]";
	}

	public string ReturnStatusAdjustResistText(Status status, AdjustAttribute adjust, Resistance resist, bool newLine)
	{
		string text = string.Empty;
		foreach (var stat in Stats(status, adjust, resist))
		{
			// Only non-zero stats are listed, in the order Stats returns them.
			if (stat.value != 0f)
			{
				text += MakeStatustoText(stat.key, stat.value, stat.isPercent, -9999999f, 1f, newLine);
			}
		}
		return text;
	}

	// Every number of the objects, by field name (floats are ratios, shown as percent), into Status/AdjustAttribute/Resistance too
	List<(string key, float value, bool isPercent)> Stats(params object[] objs)
	{
		var list = new List<(string key, float value, bool isPercent)>();
		foreach (object obj in objs)
		{
			// ints are flat values, floats are ratios; fields of other types are skipped, apart
			// from the three nested types.
			foreach (FieldInfo field in obj.GetType().GetFields())
			{
				object value = field.GetValue(obj);
				if (value is int i)
				{
					list.Add((field.Name, i, false));
				}
				else if (value is float f)
				{
					list.Add((field.Name, f, true));
				}
				else if (field.FieldType == typeof(Status) || field.FieldType == typeof(AdjustAttribute) || field.FieldType == typeof(Resistance))
				{
					// A null nested object is replaced by a default one, so the list has the same
					// entries whether or not it is set; ShowEquipItemStatus depends on this to
					// pair the entries by index.
					list.AddRange(Stats(value ?? Activator.CreateInstance(field.FieldType)));
				}
			}
		}
		return list;
	}

	// The equipment's numbers, each with its difference to the compared item
	public string ShowEquipItemStatus(ItemData item, ItemData compare)
	{
		var stats = Stats(item.equipment);
		// Without a compared item, before is the same list, so no difference is shown.
		var before = compare != null ? Stats(compare.equipment) : stats;
		string text = string.Empty;
		// Entry i of both lists names the same field, since both are read from equipment of the
		// same type.
		for (int i = 0; i < stats.Count; i++)
		{
			// A stat that is zero on both items is left out; for example, Attack 5 against 3 gives
			// "Attack +5 (+2)".
			if (stats[i].value == 0f && before[i].value == 0f)
			{
				continue;
			}
			text += MakeStatustoText(stats[i].key, stats[i].value, stats[i].isPercent);
			if (stats[i].value != before[i].value)
			{
				text += " (" + StatValue(stats[i].value - before[i].value, stats[i].isPercent) + ")";
			}
			text += "\n";
		}
		return text.TrimEnd('\n');
	}

	// The value against its base: green above, red below, with the difference when showBonus
	public void ShowStatBonus(UILabel label, float value, float baseValue, bool showBonus = true)
	{
		// The values are shown as percent when either one is not a whole number: 1.5 against a
		// base of 1 shows "150% (+50%)".
		bool isPercent = value != Mathf.Round(value) || baseValue != Mathf.Round(baseValue);
		label.text = (value > baseValue ? "[00FF00]" : value < baseValue ? "[FF0000]" : "[FFFFFF]") + (isPercent ? Mathf.RoundToInt(value * 100f) + "%" : value.ToString()) + "[-]";
		if (showBonus && value != baseValue)
		{
			label.text += " (" + StatValue(value - baseValue, isPercent) + ")";
		}
	}
	#endregion

	#region Popup
	/// <summary>
	/// Hides obj after time seconds; a pooled object that is hidden this way can be reused by
	/// PopFromPool.
	/// </summary>
	IEnumerator IE_Hide(GameObject obj, float time)
	{
		yield return new WaitForSeconds(time);
		obj.SetActive(false);
	}

	/// <summary>
	/// The hide coroutine that is running for each message label.
	/// </summary>
	readonly Dictionary<UILabel, Coroutine> messageHides = new Dictionary<UILabel, Coroutine>();

	// a message shown again restarts its two seconds: the earlier hide is stopped
	void ShowMessage(UILabel label, string text)
	{
		label.text = text;
		label.gameObject.SetActive(true);
		if (messageHides.TryGetValue(label, out Coroutine hide)) StopCoroutine(hide);
		messageHides[label] = StartCoroutine(IE_Hide(label.gameObject, 2f));
	}

	public void ShowErrorMessage(string key)
	{
		ShowMessage(popupText.error, Localization.Get(key));
	}

	public void ShowInteractionMessage(string text)
	{
		ShowMessage(popupText.interaction, text);
	}

	public void ShowSlotisFulled(ItemData data)
	{
		ShowErrorMessage("SlotIsFulled_" + data.itemType);
	}

	/// <summary>
	/// This label is not hidden by a timer here.
	/// </summary>
	public void PopupMouseOverText(string key, Vector3 position)
	{
		popupText.mouseOver.text = Localization.Get(key);
		popupText.mouseOver.transform.position = position;
		popupText.mouseOver.gameObject.SetActive(true);
	}

	// line: the row above the target, so that numbers popping at once do not cover each other
	public void PopupNumber(string text, Transform trans, TEXTCOLOR color, int line = 1, string icon = "", bool showIcon = true)
	{
		GameObject obj = Singleton<ObjectPool>.Instance.PopFromPool(popupText.number, gameUI.transform);
		obj.transform.position = trans.position + new Vector3(0f, 0.3f * line, 0f);
		UILabel label = obj.GetComponent<UILabel>();
		label.text = text;
		label.color = ToColor(color);
		UISprite sprite = obj.GetComponentInChildren<UISprite>();
		sprite.spriteName = icon;
		// The icon is hidden when no sprite name is given.
		sprite.enabled = showIcon && icon != string.Empty;
		StartCoroutine(IE_Hide(obj, 1.5f));
	}

	/// <summary>
	/// WHITE and any value without a case are white.
	/// </summary>
	static Color ToColor(TEXTCOLOR color)
	{
		switch (color)
		{
			case TEXTCOLOR.BLACK: return Color.black;
			case TEXTCOLOR.BLUE: return Color.blue;
			case TEXTCOLOR.CYAN: return Color.cyan;
			case TEXTCOLOR.GREEN: return Color.green;
			case TEXTCOLOR.ORANGE: return new Color(1f, 0.5f, 0f);
			case TEXTCOLOR.PURPLE: return new Color(0.6f, 0.2f, 1f);
			case TEXTCOLOR.RED: return Color.red;
			case TEXTCOLOR.YELLOW: return Color.yellow;
			default: return Color.white;
		}
	}
	#endregion

	#region Speech
	/// <summary>
	/// The bubble comes from the pool under gameUI, and the other arguments are passed on unchanged
	/// to Activate.
	/// </summary>
	public GameObject PopupSpeechBubble(bool isSpeech, int direction, TEXTCOLOR color, string key, Transform trans, float xAdj = 0f, float yAdj = 0f, float scale = 1f, float destroyTime = 1.5f)
	{
		SpeechBubble bubble = Singleton<ObjectPool>.Instance.PopFromPool(speechBubblePrefab, gameUI.transform).GetComponent<SpeechBubble>();
		bubble.Activate(isSpeech, direction, color, key, trans, xAdj, yAdj, scale, destroyTime);
		speechBubble.Add(bubble);
		return bubble.gameObject;
	}

	// A character's line: "<characterName><suffix>", else "<job><suffix>"; count > 1 picks one of the numbered variants
	public string ReturnSpeechKey(int count, CharacterStats cha, string suffix)
	{
		string key = cha.characterName + suffix;
		// Localization.Get returns the key itself when it has no text for it; then the job's name
		// is tried, as in MAGE_Speech_Kill instead of Hero_Speech_Kill.
		if (Localization.Get(key) == key)
		{
			key = cha.job + suffix;
		}
		// The number is appended after the check, so only the key without a number is tested; a
		// count of 3 adds 0, 1 or 2.
		return count > 1 ? key + UnityEngine.Random.Range(0, count) : key;
	}

	public string ReturnSpeechKey(REACTION reaction, CharacterStats cha)
	{
		return ReturnSpeechKey(1, cha, "_Speech_" + reaction);
	}

	// Pops the line above the character only when the localization has it
	GameObject PopupSpeech(string key, Transform trans, bool isSpeech = true, TEXTCOLOR color = TEXTCOLOR.WHITE, float scale = 1f, float time = 1.5f)
	{
		// The bubble opens in the POPUP direction, 0.3 above the target; null is returned when the
		// line has no text.
		return Localization.Get(key) == key ? null : PopupSpeechBubble(isSpeech, EXTEND.POPUP, color, key, trans, 0f, 0.3f, scale, time);
	}

	public GameObject PopupBattleSpeech(CharacterStats cha, Transform trans, string situation, TEXTCOLOR color = TEXTCOLOR.WHITE, float scale = 1f, float time = 1.5f)
	{
		return PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_" + situation), trans, true, color, scale, time);
	}

	public void PopupReactionSpeech(CharacterStats cha, Transform trans, string situation, bool isSpeech)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_" + situation), trans, isSpeech);
	}

	// key: the room's interactive stuff, which has its own line; isFinished: the room has already been dealt with
	public void PopupDungeonSpeech(CharacterStats cha, Transform trans, DUNGEONEVENT dungeonEvent, bool isFinished = false, string key = "")
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_" + (key != string.Empty ? key : dungeonEvent.ToString()) + (isFinished ? "_Finished" : string.Empty)), trans);
	}

	public void PopupAttackSpeech(CharacterStats cha, Transform trans, string key)
	{
		// A given key is used as it is, with no fallback to the character's name or job.
		PopupSpeech(key == string.Empty ? ReturnSpeechKey(1, cha, "_Speech_Attack") : key, trans);
	}

	public void PopupAidSpeech(CharacterStats cha, Transform trans, bool isSpeech)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Aid"), trans, isSpeech);
	}

	public void PopupHitSpeech(CharacterStats cha, Transform trans, bool isSpeech)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Hit"), trans, isSpeech);
	}

	public void PopupDeadSpeech(CharacterStats cha, Transform trans, bool isSpeech)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Dead"), trans, isSpeech);
	}

	public void PopupFearSpeech(CharacterStats cha, Transform trans)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Fear"), trans, false);
	}

	public void PopupHealplzSpeech(CharacterStats cha, Transform trans)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Healplz"), trans);
	}

	public void PopupKillSpeech(CharacterStats cha, Transform trans)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Kill"), trans);
	}

	public void PopupTurnSpeech(CharacterStats cha, Transform trans)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Turn"), trans);
	}

	public void PopupDogmaticSpeech(CharacterStats cha, Transform trans)
	{
		PopupSpeech(ReturnSpeechKey(1, cha, "_Speech_Dogmatic"), trans);
	}

	public void PopupQuestRefuseSpeech(CharacterStats cha, Transform trans, string key = null)
	{
		// Only null falls back to the refusal key; an empty string is used as given.
		PopupSpeech(key ?? ReturnSpeechKey(1, cha, "_Speech_QuestRefuse"), trans);
	}

	/// <summary>
	/// Needs at least one entry hero, and heroIndicaters must line up with entryHero by index,
	/// since the indicator at the same index is used.
	/// </summary>
	public void PopupIdleSpeeches()
	{
		int i = UnityEngine.Random.Range(0, GM.entryHero.Count);
		PopupSpeech(ReturnSpeechKey(1, GM.entryHero[i].stats, "_Speech_Idle"), party.heroIndicaters[i].transform);
	}
	#endregion
}
