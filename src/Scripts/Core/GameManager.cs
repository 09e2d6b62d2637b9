using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Anima2D;

public class GameManager : MonoBehaviour
{
	private static GameManager instance = null;

	// PlayerData
	public Dictionary<string, int> gameRecord = new Dictionary<string, int>();
	public Dictionary<string, bool> helps     = new Dictionary<string, bool>(); // bool isWatched
	public Dictionary<string, bool> pictures  = new Dictionary<string, bool>(); // bool isWatched;
	public Dictionary<string, bool> foundItems = new Dictionary<string, bool>(); // bool isWatched;

	[Header("<PlayerData>")]
	public int profileIndex;  // Set at Title (plus SaveManager, too)
	public GameFlow gameFlow; // Title, Town, Dungeon, Battle, Result
	public int ownGold;
	public float playedTime;
	public TownLevel level;
	public List<Switches> switches;
	public List<HeroControl> ownHeroList; // includes battleHero too
	public List<HeroControl> entryHero;   // belongs to ownHeroList, especially for battlePhase
	public QuestData playingQuest;
	public List<AcceptedQuest> quests;
	public List<int> invenSlot; // inven / exchange / equipment / quest
	public GameTime gameTime;
	public float questStartTime;
	public List<TavernHeroes> tavernHeroes;
	public int blessCount;
	public Codex codex;
	public GameDifficulty difficulty;
	public int maxEntry = 5;

	public int ownHeroMax = 10;
	public int ownHeroUpgrade = 5;
	public int staminaMax = 70;
	public int staminaUpgrade = 5;

	public int maxWinStreak;
	public int maxChallengeWin = 0;
	public bool hasQuestCompleted;

	public MonsterEntryData eventMonster;
	public QuestEventData questEvent;
	[SerializeField]
	int m_ultimate;
	public int ultimate
	{
		get
		{
			return m_ultimate;
		}

		set
		{
			m_ultimate = value;
			if (m_ultimate > 100)
			{
				m_ultimate = 100;
			}
		}
	}

	public bool wasAnnihilated; // Whether hero party was annihilated in last battle. Used for calculating achievement
	public bool wasRetried; // Whether player retried the battle after defeat. Used for calculating achievement
	public int startingHeroCount; // Number of heroes when player started quest. Used for calculating achievement


	[Header("<Heroes>")]
	public GameObject heroSlotPrefab;

	[Header("<Dungeon>")]
	public CommandControl CmC;
	public List<CharacterStats> targetList;

	[Header("<Event>")]
	public List<GameObject> eventPrefabs;
	public List<EventSwitchCheck> eventSwitches;

	[Header("<Misc>")]
	public List<SkillParameter> basicAttacks; // Header + Futter
	public BuffDebuff levelUpEffect;
	public List<Projectile> projectiles;
	public CharacterStats GMstats;
	public List<PassiveData> gameTimePassive;

	public Anima2D.SpriteMeshAnimation tileMesh;

	// gameTile support demon girl
	public bool wasLoaded;
	[System.Serializable]
	public class AnimatorList
	{
		public RuntimeAnimatorController[] list;
	}

	[System.Serializable]
	public class EventSwitchCheck
	{
		public List<Switches> needSwitches;
		public List<Switches> adjustSwitches;
	}

	public List<AnimatorList> ariaAniCon;
	public GameObject[] ariaTilaPrefab;
	public PassiveData[] ariaPassives;
	public LightControl lightCon;
	public PassiveData[] mentalPassive;

	[SerializeField]
	int m_ariaJobChangeInt;
	public int ariaJobChangeInt
	{
		get
		{
			m_ariaJobChangeInt++;
			if (m_ariaJobChangeInt >= heroDB.Count)
			{
				m_ariaJobChangeInt = 0;
			}
			return m_ariaJobChangeInt;
		}

		set
		{
			m_ariaJobChangeInt = value;
			if (value >= heroDB.Count)
			{
				m_ariaJobChangeInt = 0;
			}
		}
	}


	public List<SkillParameter> specialSkills;


	[Header("<DB>")]
	public List<CharacterData>  heroDB;      // Data of Ally The size of each list should never be subtracted
	public List<MonsterEntryData> monsterDB; // Data of Monster
	public List<CharacterData> monChaDB;
	public List<GameObject>     summonDB;    // This List has only Prebs
	public List<BuffDebuff>     buffDB;
	public List<PassiveData>    passiveDB;
	public List<QuestData>      questDB;
	public List<QuestEventData>      questEventDB;
	public List<DialogData> dialogDB; // normal dialog will be inactivated when talk is done
	public string[][] dialogCSV;

	public int arenaWinStreak;

	private UIManager UM;
	private ItemManager IM;

	public static GameManager Instance
	{
		get
		{
			return instance;
		}

		private set
		{

		}
	}

	public bool hasInvokerDLC;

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

		UM = UIManager.Instance;
		IM = ItemManager.Instance;

		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 120;
	}

	void Start()
	{
		TextAsset text = Resources.Load("Dialogue") as TextAsset;
		dialogCSV = CsvParser2.Parse(text.text);

		hasInvokerDLC = RecordManager.Instance.CheckDLCInstalled();
	}

	public void ChangeScene(string sceneName, bool isLoading = false, bool isAutoSaveWhileLoad = true, bool isFadeIn = true)
	{
		StartCoroutine(IE_ChangeScene(sceneName, isLoading, isAutoSaveWhileLoad, isFadeIn));
	}

	IEnumerator IE_ChangeScene(string sceneName, bool isLoading, bool isAutoSaveWhileLoad, bool isFadeIn)
	{
		UM.PreventInput(true);

		UM.gameUI.transform.parent = transform;
		UM.CloseAllWindow();
		UM.ClosePartyWindow();
		UM.StopAllCoroutines();

		if (UM.blackOutTween.GetComponent<UISprite>().alpha != 1)
			UM.FadeInOut(false, 0.3f);

		Time.timeScale = 1f;

		switch (sceneName)
		{
			case "Town":
				gameFlow = GameFlow.Town;
				break;

			case "Battle":
				ES2.Delete("Profile" + instance.profileIndex + "?tag=battle_manager");
				gameFlow = GameFlow.Battle;
				break;

			case "Dungeon":
				gameFlow = GameFlow.Dungeon;
				break;

			case "Arena":
				gameFlow = GameFlow.Arena;
				break;
		}

		PlayerPrefs.SetInt("QuitGameSuccessfully", 0);
		yield return new WaitForSeconds(0.3f);
		yield return null;

		if (isLoading)
		{
			UM.FadeInOut(true, 0.3f);

			if (gameFlow == GameFlow.Town || gameFlow == GameFlow.Title)
			{
				UM.loading.illust.spriteName = "Loading";
			}
			else
			{
				UM.loading.illust.spriteName = "Loading2";
			}

			UM.loading.window.SetActive(true);
			UM.PrintGameTip();
			UM.loading.bar.value = 0f;
			UM.SetNavigation(UM.loading.window);
			yield return new WaitForSeconds(0.3f);
		}

		if (isAutoSaveWhileLoad)
		{
			SaveGame();

			if (sceneName == "Town" && playingQuest != null && playingQuest.type == QUESTTYPE.MAIN && hasQuestCompleted)
			{
				while (UM.saveLoad.isSaving)
				{
					yield return null;
				}
				SaveCheckPoint();
			}
		}
		
		if (sceneName == "Title")
		{
			gameFlow = GameFlow.Title;
			PlayerPrefs.SetInt("QuitGameSuccessfully", 1);
		}
		AsyncOperation async = SceneManager.LoadSceneAsync(gameFlow.ToString());

		if (isLoading)
		{
			async.allowSceneActivation = false;

			bool anyKey = false;
			while (!anyKey)
			{
				if (UM.loading.bar.value >= 1f && async.progress >= 0.9f && !UM.saveLoad.isSaving)
				{
					UM.loading.label.text = Localization.Get("PressAnyKey", true);

					UM.PreventInput(false);
					if (Input.anyKeyDown)
					{
						async.allowSceneActivation = true;

						anyKey = true;
					}
				}
				else
				{
					UM.loading.bar.value += Time.deltaTime;
				}

				yield return null;
			}
		}
		else
		{
			while (UM.saveLoad.isSaving)
			{
				yield return null;
			}

			async.allowSceneActivation = true;
		}

		if (isFadeIn == true)
		{
			UM.fadeInTime = 1.5f;
		}
		else
		{
			UM.fadeInTime = 0.5f;
		}
	}


	#region Unit

	public HeroControl CreateHero(CharacterData data, int level, int nameIndex, string chaName, bool hasRescued = false)
	{
		HeroControl hero;

		GameObject obj = Instantiate(heroSlotPrefab, UM.heroContainer.transform);
		obj.transform.localPosition = Vector3.zero;
		hero = obj.GetComponent<HeroControl>();
		hero.data = data;

		hero.stats.job = hero.data.job;

		hero.stats.skills = new List<SkillParameter>(data.skills);

		// Initial Passives
		data.passiveTree[0].list[0].AddPassive(hero.stats);

		AdjustStats(hero.data, hero.stats);

		if(CheckImportantCharacterName(chaName))
		{
			hero.stats.characterName = chaName;
			hero.portrait.spriteName = "Portrait_" + chaName;

			ariaPassives[0].AddPassive(hero.stats);

			if (hero.stats.characterName == "Colin")
			{
				hero.stats.skills.Add(specialSkills[0]);
			}
		}
		else
		{
			hero.stats.characterName = hero.data.job.ToString() + "_Name_" + nameIndex;
			hero.portrait.spriteName = hero.data.portraitImg;

		}

		if (hasRescued)
		{
			ariaPassives[2].AddPassive(hero.stats);
		}

		UM.ChangeLocalizeKey(hero.heroName, hero.stats.characterName);
		hero.name = hero.stats.characterName;

		hero.stats.statsDB = hero.data;
		hero.stats.heroSlotStats = null;
		hero.stats.level = level;
		hero.stats.condition.AdjustCondition(100, hero.stats, true, false);
		if (level >= 2)
		{
			hero.stats.exp = hero.data.levelUp.cap[level - 2];
		}

		ownHeroList.Add(hero);

		hero.stats.ID = hero.GetInstanceID();
		while (CheckHeroIDExist(hero))
		{
			hero.stats.ID++;
		}

		// Get Invoker
		if(hero.stats.job == JOB.INVOKER)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_GetInvoker);
		}

		// Get At All 13 Job
		if (CheckHaveEveryJob(false))
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_GetEveryJob);
		}

		return hero;
	}

	public bool CheckHaveEveryJob(bool includeHiddenHero)
	{
		int maxCount = Enum.GetValues(typeof(JOB)).Length;
		if (!includeHiddenHero)
		{
			maxCount--;
		}
		for (int i = 1; i < maxCount; i++)
		{
			if (ownHeroList.Find(x => x.stats.cha_State != CHA_STATE.DEAD && (int)x.stats.job == i) != null)
			{
				if (i == maxCount - 1)
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		return false;
	}

	public bool CheckImportantCharacterName(string name)
	{
		for(int i =0; i<ariaTilaPrefab.Length; i++)
		{
			if(name == ariaTilaPrefab[i].name)
			{
				return true;
			}
		}
		return false;
	}

	public int ReturnHeroNameIndex(JOB job)
	{
		List<int> indexList = new List<int>();
		int heroMaxNameVarient = 10;
		for (int i = 0; i < heroMaxNameVarient; i++)
		{
			indexList.Add(i);
		}
		for (int i = 0; i < ownHeroList.Count; i++)
		{
			if (ownHeroList[i].stats.job == job && !CheckImportantCharacterName(ownHeroList[i].stats.characterName))
			{
				int index = int.Parse(ownHeroList[i].stats.characterName[ownHeroList[i].stats.characterName.Length-1].ToString());
				indexList.Remove(index);
			}
		}
		if (indexList.Count > 0)
		{
			return indexList[UnityEngine.Random.Range(0, indexList.Count)];
		}
		else
		{
			return UnityEngine.Random.Range(0, heroMaxNameVarient);
		}
	}

	public int ReturnEntryPositionNumber(CHA_POSITION position)
	{
		int number = 0;
		for (int i = 0; i < entryHero.Count; i++)
		{
			if (position == entryHero[i].stats.cha_Position)
			{
				number++;
			}
		}
		return number;
	}

	public bool CheckHeroIDExist(HeroControl hero)
	{
		for (int i = 0; i < ownHeroList.Count; i++)
		{
			if (hero != ownHeroList[i] && hero.stats.ID == ownHeroList[i].stats.ID)
			{
				return true;
			}
		}
		return false;
	}

	public void ChangeAriaAnicon(CharacterStats cha, CharacterStats meshCha = null)
	{
		if(meshCha == null)
		{
			meshCha = cha;
		}
		if (meshCha.ChaAni != null)
		{
			meshCha.ChaAni.animator.Rebind();
			meshCha.ChaAni.animator.runtimeAnimatorController = ariaAniCon[cha.job.GetHashCode()-1].list[0];
			meshCha.ChaAni.animators = ariaAniCon[cha.job.GetHashCode()-1].list;
		}
	}

	public void ChangeAriaJob(int jobIndex)
	{
		for (int i = 0; i < ownHeroList[0].stats.equippedItem.Length; i++)
		{
			if (ownHeroList[0].stats.equippedItem[i].data != null)
			{
				IM.ReturnToInventory(ownHeroList[0].stats.equippedItem[i]);

				if (ownHeroList[0].previewCharacter != null)
				{
					IM.ChangeItemMesh(ownHeroList[0].stats, ownHeroList[0].previewCharacter.GetComponent<CharacterStats>());
				}
			}
		}

		ownHeroList[0].data = heroDB[jobIndex];
		ownHeroList[0].stats.statsDB = heroDB[jobIndex];
		ownHeroList[0].stats.job = (JOB)(jobIndex + 1);
		ownHeroList[0].stats.skills = new List<SkillParameter>(ownHeroList[0].data.skills);

		for (int i = ownHeroList[0].stats.passives.Count-1; i >= 0 ; i--)
		{
			if(ownHeroList[0].stats.passives[i].traitType == TRAITTYPE.GROWTH && ownHeroList[0].stats.passives[i].isPermanent == false)
			{
				ownHeroList[0].stats.passives[i].RemovePassive(ownHeroList[0].stats);
			}
		}

		ownHeroList[0].stats.statsDB.passiveTree[0].list[0].AddPassive(ownHeroList[0].stats);

		if (ownHeroList[0].previewCharacter != null)
		{
			ownHeroList[0].stats.ChaAni.animator.Rebind();

			ownHeroList[0].previewCharacter.SetActive(false);

			ChangeAriaAnicon(ownHeroList[0].stats);
			IM.ChangeItemMesh(ownHeroList[0].stats, ownHeroList[0].previewCharacter.GetComponent<CharacterStats>());

			ownHeroList[0].previewCharacter.SetActive(true);
		}
	}

	public void ApplyMonsterSkillDB(CharacterData data, CharacterStats stats)
	{
		stats.skills = new List<SkillParameter>(data.skills);
		stats.passives = data.passives;
		stats.buffs = new List<BuffDebuff>(data.buffs);
	}

	public void AdjustStats(CharacterData data, CharacterStats stats, bool isBattleHero = false)
	{
		stats.ApplyCharacterDB(data);

		if(stats.race == RACE.HUMAN)
		{
			IM.CalculateEquippedStat(stats);
		}

		if (!isBattleHero)
		{
			for (int i = 0; i < stats.buffs.Count; i++)
			{
				stats.buffs[i].ApplyBuffAttribute(stats);
			}

			for (int i = stats.passives.Count - 1; i >= 0; i--)
			{
				if(stats.passives[i].isItemPassive == true && stats.passives[i].CheckPassiveEquipped(stats) == false)
				{
					stats.passives[i].RemovePassive(stats);
				}
				else
				{
					if (stats.passives[i].passiveRange == TARGETRANGE.MELEE)
					{
						stats.passives[i].ApplyAttributes(stats);
					}
					else if (stats.passives[i].passiveRange == TARGETRANGE.FRIENDLY || stats.passives[i].passiveRange == TARGETRANGE.ALL)
					{
						foreach (HeroControl entryHeroControl in entryHero)
						{
							stats.passives[i].ApplyAttributes(entryHeroControl.stats);
						}
					}
				}
			}
		}

		if (gameTime == GameTime.Night)
		{
			if (gameFlow == GameFlow.Dungeon || gameFlow == GameFlow.Battle && playingQuest.region != REGION.ARENA)
			{
				gameTimePassive[1].ApplyAttributes(stats);
			}
		}

		if (questEvent != null && questEvent.passive != null)
		{
			switch (questEvent.passive.passiveRange)
			{
				case TARGETRANGE.RANGED:
					if (stats.race != RACE.HUMAN && stats.race != RACE.SUMMON)
					{
						questEvent.passive.ApplyAttributes(stats);
					}
					break;

				case TARGETRANGE.FRIENDLY:
					if (stats.race == RACE.HUMAN)
					{
						questEvent.passive.ApplyAttributes(stats);
					}
					break;

				default:
					if (stats.race != RACE.SUMMON)
					{
						questEvent.passive.ApplyAttributes(stats);
					}
					break;
			}
		}

		if (stats.cha_Position == CHA_POSITION.FRONTLINE)
		{
			stats.status.aggro *= 2;
		}

		if(stats.job == JOB.WARRIOR)
		{
			IM.ChangeWarriorAniController(stats, null);
		}

		if (gameFlow == GameFlow.Town || gameFlow == GameFlow.Arena)
		{
			stats.MakeMaxStatus();
		}
	}

	#endregion

	#region Party Manage
	public void RemoveHeroFromEntry(HeroControl hero)
	{
		entryHero.Remove(hero);
		maxEntry--;
		UM.party.InitializeHeroIndicaters();
	}

	public void ConfirmStartExpedition()
	{
		if (entryHero.Contains(ownHeroList[1]) && !entryHero.Contains(ownHeroList[0]))
		{
			UM.ShowErrorMessage("SomeHeroRefusesQuest");
			
			Transform ariaTrans = null;

			for (int i = 0; i < UM.party.heroIndicaters.Count; i++)
			{
				if(UM.party.heroIndicaters[i].hero == ownHeroList[1])
				{
					ariaTrans = UM.party.heroIndicaters[i].transform;
				}
			}

			UM.PopupQuestRefuseSpeech(null, ariaTrans, "Tila_Speech_WithoutAria_Town");
			return;
		}

		for (int i = 0; i < entryHero.Count; i++)
		{
			if (playingQuest.level + 2 < entryHero[i].stats.level && playingQuest.type != QUESTTYPE.MAIN)
			{
				UM.ShowErrorMessage("SomeHeroRefusesQuest");
				UM.PopupQuestRefuseSpeech(UM.party.heroIndicaters[i].hero.stats, UM.party.heroIndicaters[i].transform);
				return;
			}
		}

		if (playingQuest.type == QUESTTYPE.MAIN && !entryHero.Contains(ownHeroList[0]))
		{
			UM.ShowErrorMessage("MustContainMainCharacter");
			return;
		}

		if (maxEntry > entryHero.Count)
		{
			UM.OpenConfirmWindow("EntryHeroCountIsNotMaximum", this, "StartExpedition");
			return;
		}

		if(playingQuest.needHero != string.Empty)
		{ 
			for (int i = 0; i < entryHero.Count; i++)
			{
				if (entryHero[i].stats.characterName == playingQuest.needHero)
				{
					break;
				}
				else
				{
					if (i == entryHero.Count - 1)
					{
						UM.ShowErrorMessage("NoNeedHeroInEntry");
						UM.popupText.error.text = (UM.popupText.error.text.Replace("(heroName)", Localization.Get(playingQuest.needHero, true)));
						return;
					}
				}
			}
		}

		StartExpedition();
	}

	public void StartExpedition()
	{
		startingHeroCount = entryHero.Count;
		if (playingQuest.goal != QUESTGOAL.DIRECTBOSS)
		{
			StartCoroutine(IE_StartExpedition());
		}
		else
		{
			StartCoroutine(IE_StartDirectBossBattle());
		}
	}

	IEnumerator IE_StartExpedition()
	{
		UM.PreventInput(true);
		UM.confirm.gameObject.SetActive(false);

		UM.FadeInOut(false, 0.3f);
		yield return new WaitForSeconds(0.3f);

		ES2.Delete("Profile" + profileIndex + "?tag=dungeon_manager");
		ChangeScene("Dungeon", true, true, true);
	}

	IEnumerator IE_StartDirectBossBattle()
	{
		UM.CloseAllWindow();
		UM.ClosePartyWindow();
		UM.StopAllCoroutines();

		Singleton<TownManager>.Instance.townUI.SetActive(false);
		if (playingQuest.goal_Dialog != null)
		{
			UM.StartDialog(playingQuest.goal_Dialog);
		}
		while (UM.dialog.window.activeInHierarchy)
		{
			yield return null;
		}
		Singleton<TownManager>.Instance.townUI.SetActive(false);
		eventMonster = playingQuest.boss;
		ChangeScene("Battle", false, true, true);
	}
	#endregion

	#region Town
	public void AdjustConditionWhenFinishQuest()
	{
		foreach (HeroControl hero in entryHero)
		{
			if (hero.stats.condition.percent > 100)
			{
				hero.stats.condition.AdjustCondition(100, hero.stats, true, true);
			}
		}

		foreach (HeroControl hero in ownHeroList)
		{
			if (!entryHero.Contains(hero))
			{
				hero.stats.condition.AdjustCondition(25 + level.church, hero.stats, false, false);
			}
		}
	}

	public void SetNewHeroInsertEntryProperPosition(HeroControl hero)
	{
		if (entryHero.Count < 5)
		{
			if (ReturnEntryPositionNumber(CHA_POSITION.FRONTLINE) < 3)
			{
				hero.stats.cha_Position = CHA_POSITION.FRONTLINE;
				for (int j = 0; j < entryHero.Count; j++)
				{
					if (entryHero[j].stats.cha_Position == CHA_POSITION.BACKLINE)
					{
						entryHero.Insert(j, hero);
						break;
					}
					else
					{
						if (j == entryHero.Count - 1)
						{
							entryHero.Add(hero);
							break;
						}
					}
				}
				if (entryHero.Count == 0)
				{
					entryHero.Add(hero);
				}
			}
			else
			{
				hero.stats.cha_Position = CHA_POSITION.BACKLINE;
				entryHero.Add(hero);
			}
			UIManager.Instance.party.InitializeHeroIndicaters();
		}
	}

	public List<CharacterData> MakeHireableHeroList()
	{
		List<CharacterData> list = new List<CharacterData>();

		for (int i=0; i < 12; i++)
			list.Add(heroDB[i]);

		if (CheckSwitchConditions("Event_Chapter3", true))
			list.Add(heroDB.Find(x => x.name == "Apparitor"));

		if(hasInvokerDLC)
			list.Add(heroDB.Find(x => x.name == "Invoker"));

		return list;
	}

	public void FireHero(HeroControl hero, bool isDestroyItem = false)
	{
		StartCoroutine(IE_FireHero(hero, isDestroyItem));
	}

	public void FireSelectedHero()
	{
		RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_FireHero);
		StartCoroutine(IE_FireHero(UM.selectedHero));
		UM.confirm.gameObject.SetActive(false);
	}

	IEnumerator IE_FireHero(HeroControl hero, bool isDestroyItem = false)
	{
		if(isDestroyItem)
		{
			for (int i = 0; i < hero.stats.equippedItem.Length; i++)
			{
				if (hero.stats.equippedItem[i].data != null)
				{
					IM.RemoveItem(hero.stats.equippedItem[i]);
				}
			}
		}
		else
		{
			for (int i = 0; i < hero.stats.equippedItem.Length; i++)
			{
				if (hero.stats.equippedItem[i].data != null)
				{
					IM.ReturnToInventory(hero.stats.equippedItem[i]);
				}
			}
		}

		ownHeroList.Remove(hero);
		entryHero.Remove(hero);
		Destroy(hero.gameObject);
		yield return null;
		UM.party.InitializeHeroIndicaters();
		if(UM.mainMenus[0].gameObject.activeInHierarchy)
		{
			UM.OpenMainMenu(UM.mainMenus[0], false);
		}
	}



	public void AdjustOwnGold(int amount)
	{
		ownGold += amount;
		UM.invenGoldTween.ResetToBeginning();
		UM.invenGoldTween.PlayForward();
		if (amount > 0)
		{
			SoundManager.Instance.PlaySound("SellItem");
			SetGameRecord("EarnedGold", amount);
		}
		else
		{
			SoundManager.Instance.PlaySound("BuyItem");
		}
		UM.invenGoldLabel.text = ownGold + " " + Localization.Get("Gold", true);
	}

	public void SetHeroControlPositionNumber()
	{
		List<HeroControl> frontLine = new List<HeroControl>();
		List<HeroControl> backLine  = new List<HeroControl>();
		for (int i = 0; i < entryHero.Count; i++)
		{
			if (entryHero[i].stats.cha_Position == CHA_POSITION.FRONTLINE)
			{
				frontLine.Add(entryHero[i]);
			}
			else
			{
				backLine.Add(entryHero[i]);
			}
		}

		if (frontLine.Count == 3)
		{
			frontLine[0].stats.positionNumber = 0;
			frontLine[1].stats.positionNumber = 2;
			frontLine[2].stats.positionNumber = 4;

			if (backLine.Count == 0)
			{
				frontLine[0].stats.positionNumber = 5;
				frontLine[1].stats.positionNumber = 7;
				frontLine[2].stats.positionNumber = 9;
			}

		}

		if (frontLine.Count == 2)
		{
			frontLine[0].stats.positionNumber = 1;
			frontLine[1].stats.positionNumber = 3;

			if (backLine.Count == 0)
			{
				frontLine[0].stats.positionNumber = 6;
				frontLine[1].stats.positionNumber = 8;
			}
		}

		if (frontLine.Count == 1)
		{
			frontLine[0].stats.positionNumber = 2;

			if (backLine.Count == 0)
			{
				frontLine[0].stats.positionNumber = 7;
			}
		}

		if (backLine.Count == 3)
		{
			backLine[0].stats.positionNumber = 10;
			backLine[1].stats.positionNumber = 12;
			backLine[2].stats.positionNumber = 14;
			
			if(frontLine.Count == 0)
			{
				backLine[0].stats.positionNumber = 5;
				backLine[1].stats.positionNumber = 7;
				backLine[2].stats.positionNumber = 9;
			}
		}

		if (backLine.Count == 2)
		{
			backLine[0].stats.positionNumber = 11;
			backLine[1].stats.positionNumber = 13;

			if (frontLine.Count == 0)
			{
				backLine[0].stats.positionNumber = 6;
				backLine[1].stats.positionNumber = 8;
			}

		}

		if (backLine.Count == 1)
		{
			backLine[0].stats.positionNumber = 12;
			
			if (frontLine.Count == 0)
			{
				backLine[0].stats.positionNumber = 7;
			}
		}
	}

	public List<CharacterStats> ReturnTraitAvailableList()
	{
		List<CharacterStats> list = new List<CharacterStats>();

		for (int i = 0; i < entryHero.Count; i++)
		{
			if (entryHero[i].stats.CheckTraitLearnable() == true)
			{
				list.Add(entryHero[i].stats);
			}
		}

		return list;
	}

	public bool RemoveDeadorFleeHero()
	{
		bool hasDeadHero = false;
		for (int i = entryHero.Count - 1; i >= 0; i--)
		{
			if (entryHero[i].stats.cha_State == CHA_STATE.DEAD)
			{
				if (entryHero[i].stats.HP > 0)
				{
					entryHero[i].stats.cha_State = CHA_STATE.NONE;
				}
				else
				{
					hasDeadHero = true;
				}
				RemoveHeroFromEntry(entryHero[i]);
			}
		}
		return hasDeadHero;
	}

	public int GetLiveHeroCount()
	{
		int count = 0;
		for (int i = 0; i < ownHeroList.Count; i++)
		{
			if (ownHeroList[i].stats.cha_State != CHA_STATE.DEAD)
			{
				count++;
			}
		}
		return count;
	}

	public bool JudgeHeroHireable()
	{
		return GetLiveHeroCount() < ownHeroMax + (level.town - 1) * ownHeroUpgrade;
	}
	#endregion

	#region Command

	public void SetCommandPhase(SkillParameter skill, CharacterStats cha)
	{
		UM.commandBG.SetActive(true);
		UM.heroInfo.window.SetActive(false);
		UM.popupText.selectTarget.gameObject.SetActive(true);

		TweenScale tween = UM.popupText.selectTarget.GetComponent<TweenScale>();
		tween.ResetToBeginning();
		tween.PlayForward();
		UM.popupText.selectTarget.enabled = false;
		UM.popupText.selectTarget.enabled = true;

		if (skill != null)
		{
			UM.SetSelectTargetTexts(skill, skill.skillName, cha);
			UM.skillInfo.window.SetActive(false);
		}
		else
		{
			UM.popupText.selectTarget.text = Localization.Get("SelectSkill", true);
			UM.popupText.commandIcon.spriteName = string.Empty;
			UM.popupText.commandName.text = string.Empty;
			UM.popupText.commandDescription.text = string.Empty;
		}
	}

	public void CalculateDungeonCommand()
	{
		CmC.SpendCost();
		CmC.ConsumeItem();

		for (int i = 0; i < targetList.Count; i++)
		{
			targetList[i].CalculateImpact(CmC, i);
			targetList[i].SettleDamageHeal();

			if (targetList[i].HP <= 0)
			{
				targetList[i].HP = 1;
				targetList[i].condition.AdjustCondition(-5, targetList[i], false, true);
			}
		}

		foreach (HeroIndicater indicater in UM.party.heroIndicaters)
		{
			if (indicater.selectLight.isActiveAndEnabled)
			{
				indicater.SetDungeonSkillGrid();
			}
		}

		for (int i = 0; i < UM.party.heroIndicaters.Count; i++)
		{
			if (UM.party.heroIndicaters[i].hero != null && CmC.commandExecuter == UM.party.heroIndicaters[i].hero.stats)
			{
				UM.party.heroIndicaters[i].SetDungeonSkillGrid();

				if (UM.party.gamePadIcons[1].gameObject.activeInHierarchy)
				{
					CommandButton commandButton = UM.party.dungeonSkillButtons.Find(x => x.skill != null && x.skill.skillName == CmC.skill.skillName);
					if (commandButton != null)
					{
						UM.SetNavigation(commandButton.gameObject);
					}
				}
				break;
			}
		}
	}

	public void UseItemInDungeon(OwnItem item)
	{
		UM.CloseMainMenu();

		if (item.data.coroutine != string.Empty)
		{
			UM.cashItem = item;
			UM.StartCoroutine(item.data.coroutine);
		}
		else
		{
			HeroControl commandExecuter = UM.party.GetActivatedHeroIndicator().hero;
			if (commandExecuter == null)
			{
				commandExecuter = entryHero[0];
			}
			CmC = item.data.itemSkill.SetCommand(commandExecuter.stats);
			CmC.item = item;
			SetCommandPhase(item.data.itemSkill, commandExecuter.stats);
			UM.SetNavAfterMakeDungeonCommand();
			if (UM.controllerID >= 2)
			{
				UM.party.SwitchHeroSelect(true);
			}
		}
	}
#endregion

	#region Buff
	public void DestroyAllBuffs()
	{
		for (int i = 0; i < entryHero.Count; i++)
		{
			for (int j = entryHero[i].stats.buffs.Count - 1; j >= 0; j--)
			{
				entryHero[i].stats.buffs[j].DestroyBuff();
			}
		}
	}
	#endregion

	#region Explore
	public HeroControl CheckExploreSkill(EXPLORESKILL exSkill)
	{
		for (int i = 0; i < entryHero.Count; i++)
		{
			if(entryHero[i].stats.exploreSkill == exSkill)
			{
				return entryHero[i];
			}
		}
		return null;
	}
	#endregion

	#region Save 
	public void CalculateBuffWhenMove()
	{
		for (int j = 0; j < entryHero.Count; j++)
		{
			CharacterStats cha = entryHero[j].stats;
			cha.CalculateBuffDebuff(false, false);
			cha.SettleDamageHeal();
			if (cha.HP <= 0) // revive by magic or equipment
			{
				cha.HP = 1;
				cha.condition.AdjustCondition(-5, cha, false, true);
			}
		}
	}

	public void SaveGame(string fileName = "")
	{
		if (UM.saveLoad.isSaving)
			return;

		if (fileName == string.Empty)
		{
			fileName = "Profile" + profileIndex;
		}

		StartCoroutine(IE_SaveGame(fileName));
	}

	IEnumerator IE_SaveGame(string fileName)
	{
		string thisScene = SceneManager.GetActiveScene().name;
		float timeSpend = playedTime;
		bool isBattle = thisScene == "Battle" && gameFlow == GameFlow.Battle;

		if (fileName.Contains("Save"))
			isBattle = false;

		UM.saveLoad.isSaving = true;
		UM.saveLoad.nowSaving.SetActive(true);

		using (ES2Writer writer = ES2Writer.Create(fileName))
		{
			// GameManager
			SaveGameInfo(fileName, isBattle, writer);

			// OwnHeroes
			if (!isBattle)
			{
				SaveAllOwnHero(fileName, writer);
			}

			// Items
			IM.SaveAllItems(fileName, isBattle, writer);
			yield return null;

			// Scene
			switch (thisScene)
			{
				case "Dungeon":
					if(DungeonManager.Instance != null)
					{
						DungeonManager.Instance.SaveDungeon(fileName, writer);
						yield return null;
					}
					break;

				case "Battle":
					if(BattleManager.Instance != null)
					{
						BattleManager.Instance.SaveBattle(fileName, writer);
						yield return null;
					}
					break;
			}

			writer.Save();
		}

		UM.saveLoad.nowSaving.SetActive(false);
		UM.saveLoad.isSaving = false;
		DebugLog(thisScene + " Save Complete. (" + (playedTime - timeSpend) + "ms) next scene is " + gameFlow + ", battleManager saved : " + isBattle);
	}

	public void LoadGame(string fileName, bool isCheckPoint = false, bool isCheatSave = false)
	{
		StartCoroutine(IE_LoadGame(fileName, isCheckPoint, isCheatSave));
	}

	IEnumerator IE_LoadGame(string fileName, bool isCheckPoint = false, bool isCheatSave = false)
	{
		if (gameFlow == GameFlow.Dungeon)
		{
			for (int i = 0; i < entryHero.Count; i++)
			{
				Destroy(entryHero[i].previewCharacter);
			}
		}

		UM.PreventInput(true);
		UM.CloseAllWindow();
		ChangeScene(string.Empty, true, false, true);

		yield return new WaitForSeconds(0.3f);

		ResetGame();
		LoadGameInfo(fileName, isCheatSave);
		if(isCheckPoint == true)
		{
			AdjustSwitch("Event_CheckPointLoaded", true);
		}

		IM.RegisterCraftItemsByLevel();
		IM.RegistShopDBToList(level.smithy, IM.equipShopDB, IM.smithyShopItems);
		IM.RegistShopDBToList(level.alchemyLab, IM.itemShopDB, IM.alchemyShopItems);

		IM.LoadAllItems(fileName);

		LoadAllOwnHero(fileName);
		wasLoaded = true;
	}

	void SaveGameInfo(string fileName, bool isBattle = false, ES2Writer writer = null)
	{
		writer.Write(this, "GM");
		writer.Write(System.DateTime.Now, "dateTime");

		string monsterName = eventMonster == null ? string.Empty : eventMonster.name;
		writer.Write(monsterName, "eventMonster");

		writer.Write(gameRecord, "gameRecord");
		writer.Write(helps, "help");
		writer.Write(pictures, "pictures");
		writer.Write(foundItems, "foundItems");

		writer.Write(codex, "codex");

		writer.Write(switches, "switches");

		string questName = playingQuest == null ? string.Empty : playingQuest.name;
		writer.Write(questName, "playingQuest");

		writer.Write(quests.Count, "questCount");
		for (int i = 0; i < quests.Count; i++)
		{
			writer.Write(quests[i].data.name, "quest_" + i);
			writer.Write(quests[i].bonus, "questBonus_" + i);
			writer.Write(quests[i].job, "questJob_" + i);
		}

		questName = questEvent == null ? string.Empty : questEvent.name;
		writer.Write(questName, "questEvent");

		if (!isBattle)
		{
			writer.Write(tavernHeroes.Count, "tavernHeroCount");
			for (int i = 0; i < tavernHeroes.Count; i++)
			{
				writer.Write(tavernHeroes[i], "tavernHero_" + i);
				writer.Write(tavernHeroes[i].data.job.GetHashCode() - 1, "tavernHeroDataIndex_" + i);
				writer.Write(tavernHeroes[i].trait.Count, "tavernHeroTraitCount_" + i);
				for (int j = 0; j < tavernHeroes[i].trait.Count; j++)
				{
					writer.Write(tavernHeroes[i].trait[j].name, "tavernHeroTrait_" + j + "_" + i);
				}
			}
		}

		writer.Write(UM.inventory.sortType, "invenSortType");
	}

	public void LoadGameInfo(string fileName, bool cheatSave = false)
	{
		using (ES2Reader reader = ES2Reader.Create(fileName))
		{
			GameManager savedGM = reader.Read<GameManager>("GM");
			if (cheatSave == true)
			{
				profileIndex = savedGM.profileIndex;
			}
			gameFlow = savedGM.gameFlow;
			ownGold = savedGM.ownGold;
			playedTime = savedGM.playedTime;
			questStartTime = savedGM.questStartTime;
			gameTime = savedGM.gameTime;
			level = savedGM.level;
			maxEntry = savedGM.maxEntry;
			invenSlot = savedGM.invenSlot;
			hasQuestCompleted = savedGM.hasQuestCompleted;
			blessCount = savedGM.blessCount;
			difficulty = savedGM.difficulty;
			maxWinStreak = savedGM.maxWinStreak;
			maxChallengeWin = savedGM.maxChallengeWin;
			ultimate = savedGM.ultimate;
			wasAnnihilated = savedGM.wasAnnihilated;
			wasRetried = savedGM.wasRetried;
			playingQuest = null;

			eventMonster = monsterDB.Find(x => x.name == reader.Read<string>("eventMonster"));

			gameRecord = reader.ReadDictionary<string, int>("gameRecord");
			helps = reader.ReadDictionary<string, bool>("help");
			pictures = reader.ReadDictionary<string, bool>("pictures");
			if (reader.TagExists("foundItems"))
				foundItems = reader.ReadDictionary<string, bool>("foundItems");

			//Quest
			string questName = reader.Read<string>("playingQuest");
			for (int j = 0; j < questDB.Count; j++)
			{
				if (questDB[j].name == questName)
				{
					playingQuest = questDB[j];
					break;
				}
			}

			if (savedGM.gameFlow == GameFlow.Battle || savedGM.gameFlow == GameFlow.Dungeon)
			{
				if (playingQuest == null)
				{
					DebugLog("Quest DB has missing! return to town.", true);
					gameFlow = GameFlow.Town;
				}
			}

			int questCount = reader.Read<int>("questCount");

			for (int j = 0; j < questCount; j++)
			{
				questName = reader.Read<string>("quest_" + j);
				for (int k = 0; k < questDB.Count; k++)
				{
					if (questDB[k].name == questName)
					{
						AcceptedQuest acceptedQuest = new AcceptedQuest(questDB[k]);
						if (questDB[k].questBonus == QUESTBONUS.Random)
						{
							acceptedQuest.bonus = reader.Read<QUESTBONUS>("questBonus_" + j);
							acceptedQuest.job = reader.Read<JOB>("questJob_" + j);
						}
						quests.Add(acceptedQuest);
						break;
					}
				}
			}

			if (reader.TagExists("questEvent"))
			{
				questEvent = questEventDB.Find(x => x.name == reader.Read<string>("questEvent"));
			}

			UM.invenGoldLabel.text = ownGold + " " + Localization.Get("Gold", true);

			switches = reader.ReadList<Switches>("switches");

			// Codex
			List<int> origin = new List<int>();
			origin.Add(codex.history.Count);
			origin.Add(codex.geography.Count);
			origin.Add(codex.trivia.Count);
			origin.Add(codex.rumor.Count);
			codex = reader.Read<Codex>("codex");
			SetCodexCount(codex.history, origin[0]);
			SetCodexCount(codex.geography, origin[1]);
			SetCodexCount(codex.trivia, origin[2]);
			SetCodexCount(codex.rumor, origin[3]);

			tavernHeroes = new List<TavernHeroes>();
			int tavernHeroCount = reader.Read<int>("tavernHeroCount");
			for (int i = 0; i < tavernHeroCount; i++)
			{
				TavernHeroes tavernHero = reader.Read<TavernHeroes>("tavernHero_" + i);
				tavernHero.data = heroDB[reader.Read<int>("tavernHeroDataIndex_" + i)];

				int passiveCount = reader.Read<int>("tavernHeroTraitCount_" + i);
				for (int j = 0; j < passiveCount; j++)
				{
					string name = reader.Read<string>("tavernHeroTrait_" + j + "_" + i);
					for (int k = 0; k < passiveDB.Count; k++)
					{
						if (passiveDB[k].name == name)
						{
							tavernHero.trait.Add(passiveDB[k]);
							break;
						}
					}
				}

				tavernHeroes.Add(tavernHero);
			}

			if(reader.TagExists("invenSortType"))
			{
				UM.inventory.sortType = reader.Read<GRIDSORT>("invenSortType");
			}
		}
	}

	public void SetCodexCount(List<bool> list, int codexCount)
	{
		while (list.Count != codexCount)
		{
			if (list.Count < codexCount)
			{
				list.Add(false);
			}
			else
			{
				list.RemoveAt(list.Count - 1);
			}
		}
	}

	public void SaveAllOwnHero(string fileName, ES2Writer writer = null)
	{
		writer.Write(ownHeroList.Count, "heroCount");

		for (int i = 0; i < ownHeroList.Count; i++)
		{
			writer.Write(ownHeroList[i].stats.ID, "heroID_" + i);

			writer.Write(ownHeroList[i].stats, "cha_" + i);
			writer.Write(ownHeroList[i].stats.records, "chaRecord_" + i);

			for (int j = 0; j < ownHeroList[i].stats.equippedItem.Length; j++)
			{
				if (ownHeroList[i].stats.equippedItem[j].data != null)
				{
					List<OwnItem> list = IM.ReturnItemList(ownHeroList[i].stats.equippedItem[j].data.itemType);
					for (int k = 0; k < list.Count; k++)
					{
						if (list[k] == ownHeroList[i].stats.equippedItem[j])
						{
							writer.Write(k, "equippedItemIndex_" + j + "_" + i);
							writer.Write(ownHeroList[i].stats.equippedItem[j].data.itemType, "equippedType_" + j + "_" + i);
							break;
						}
					}
				}
				else
				{
					writer.Write(-1, "equippedItemIndex_" + j + "_" + i);
				}
			}

			List<string> passiveNameList = new List<string>();
			for (int j = 0; j < ownHeroList[i].stats.passives.Count; j++)
			{
				passiveNameList.Add(ownHeroList[i].stats.passives[j].name);
			}
			writer.Write(passiveNameList, "passiveNames_" + i);

			writer.Write(ownHeroList[i].stats.buffs.Count, "buffCount_" + i);
			for (int j = 0; j < ownHeroList[i].stats.buffs.Count; j++)
			{
				BuffDebuff buff = ownHeroList[i].stats.buffs[j];
				writer.Write(buff, "buff_" + j + "_" + i);

				for (int k = 0; k < ownHeroList.Count; k++)
				{
					if (buff.maker == ownHeroList[k].stats)
					{
						writer.Write(ownHeroList[k].stats.ID, "buffMakerID_" + j + "_" + i);
						break;
					}
					else
					{
						if (k == ownHeroList.Count - 1)
						{
							writer.Write(0, "buffMakerID_" + j + "_" + i);
						}
					}
				}
			}
		}

		writer.Write(entryHero.Count, "entryCount");
		for (int i = 0; i < entryHero.Count; i++)
		{
			for (int j = 0; j < ownHeroList.Count; j++)
			{
				if (entryHero[i] == ownHeroList[j])
				{
					writer.Write(j, "entryHeroIndex_" + i);
					break;
				}
			}
		}
	}

	public void LoadAllOwnHero(string fileName)
	{
		using (ES2Reader reader = ES2Reader.Create(fileName))
		{
			int heroCount = reader.Read<int>("heroCount");

			for (int i = 0; i < heroCount; i++)
			{
				CharacterStats loadedHero = reader.Read<CharacterStats>("cha_" + i);

				int index = 0;

				if (!CheckImportantCharacterName(loadedHero.characterName))
				{
					index = int.Parse(loadedHero.characterName[loadedHero.characterName.Length-1].ToString());
				}

				HeroControl hero = CreateHero(heroDB[loadedHero.job.GetHashCode() - 1], loadedHero.level, index, loadedHero.characterName);
				hero.stats.ID = reader.Read<int>("heroID_" + i);
				hero.stats.race = loadedHero.race;
				hero.stats.job = loadedHero.job;
				hero.stats.size = loadedHero.size;
				hero.stats.cha_State = loadedHero.cha_State;
				hero.stats.cha_Position = loadedHero.cha_Position;
				hero.stats.positionNumber = loadedHero.positionNumber;
				hero.stats.level = loadedHero.level;
				hero.stats.exp = loadedHero.exp;
				hero.stats.maxActionPoint = loadedHero.maxActionPoint;
				hero.stats.actionPoint = loadedHero.actionPoint;

				hero.stats.maxHP = loadedHero.maxHP;
				hero.stats.beforeMaxHP = loadedHero.maxHP;
				hero.stats.HP = loadedHero.HP;
				hero.stats.beforeHP = loadedHero.HP;

				hero.stats.maxMP = loadedHero.maxMP;
				hero.stats.beforeMaxMP = loadedHero.maxMP;
				hero.stats.MP = loadedHero.MP;
				hero.stats.beforeMP = loadedHero.MP;

				hero.stats.maxArmor = loadedHero.maxArmor;
				hero.stats.armorDamage = loadedHero.armorDamage;
				hero.stats.additionalArmor = loadedHero.additionalArmor;

				hero.stats.exploreSkill = loadedHero.exploreSkill;

				hero.stats.records = reader.ReadDictionary<string, int>("chaRecord_" + i);
				hero.stats.condition.percent = loadedHero.condition.percent;

				for (int j = 0; j < hero.stats.equippedItem.Length; j++)
				{
					int equippedItemIndex = reader.Read<int>("equippedItemIndex_" + j + "_" + i);
					if (equippedItemIndex < 0)
					{
						continue;
					}

					List<OwnItem> list = IM.ReturnItemList(reader.Read<ITEMTYPE>("equippedType_" + j + "_" + i));
					if (list.Count > equippedItemIndex)
					{
						if (list[equippedItemIndex] != null)
						{
							list[equippedItemIndex].Equip(hero.stats, j);
						}
					}
				}

				List<string> passiveNames;
				hero.stats.passives.Clear();
				passiveNames = reader.ReadList<string>("passiveNames_" + i);
				for (int j = 0; j < passiveNames.Count; j++)
				{
					PassiveData passive = passiveDB.Find(x => x.name == passiveNames[j]);
					if (passive != null)
					{
						passive.AddPassive(hero.stats);
					}
				}
				hero.stats.condition.SetPassive(hero.stats);

				// Aria keeps this passive only after Event_AriaGetsPower
				if (hero.stats.characterName == "Aria" && !CheckSwitchConditions("Event_AriaGetsPower", true))
				{
					hero.stats.passives.Remove(ariaPassives[1]);
				}

				AdjustStats(hero.stats.statsDB, hero.stats);

				// Delete Carry character at first
				Destroy(loadedHero.gameObject);
			}

			int entryCount = reader.Read<int>("entryCount");
			if (entryCount >= 6)
				entryCount = 5;
			for (int i = 0; i < entryCount; i++)
			{
				int heroIndex = reader.Read<int>("entryHeroIndex_" + i);
				entryHero.Add(ownHeroList[heroIndex]);
			}

			for (int i = 0; i < ownHeroList.Count; i++)
			{
				int buffCount = reader.Read<int>("buffCount_" + i);
				for (int j = 0; j < buffCount; j++)
				{
					BuffDebuff loadedBuff = reader.Read<BuffDebuff>("buff_" + j + "_" + i);

					BuffDebuff buffDebuffDB = buffDB.Find(x => x.name == loadedBuff.name);
					if (buffDebuffDB == null)
					{
						DebugLog("Cannot find buff be loaded in buffDB", true);
						continue;
					}

					HeroControl maker = ownHeroList.Find(x => x.stats.ID == reader.Read<int>("buffMakerID_" + j + "_" + i));

					buffDebuffDB = buffDebuffDB.InstantBuff(ownHeroList[i].stats, maker == null ? GMstats : maker.stats, 0, ownHeroList[i].buffGrid.transform, true, loadedBuff.stack, false);

					buffDebuffDB.LoadBuff(loadedBuff);
					Destroy(loadedBuff.gameObject);
				}
			}
		}
	}

	public void SaveToNewFile()
	{
		for (int i = 0; i < UM.saveLoad.slots.Count; i++)
		{
			if(!UM.saveLoad.slots[i].gameObject.activeSelf)
			{
				UM.saveLoad.slots[i].gameObject.SetActive(true);
				UM.saveLoad.slots[i].SaveGame();
				break;
			}
		}
	}

	public void SaveAndQuit()
	{
		ChangeScene("Title", true, true, true);
	}

	void SaveCheckPoint()
	{
		List<SaveDate> saveDates = new List<SaveDate>();
		for (int i = 0; i < 5; i++)
		{
			if (ES2.Exists("Profile" + profileIndex + "_CheckPoint_" + i))
			{
				SaveDate saveDate = new SaveDate();
				saveDate.index = i;
				saveDate.savedTime = ES2.Load<System.DateTime>("Profile" + profileIndex + "_CheckPoint_" + i + "?tag=" + "dateTime");
				saveDates.Add(saveDate);
			}
		}
		saveDates.Sort(delegate (SaveDate o1, SaveDate o2)
		{ return o1.savedTime.CompareTo(o2.savedTime); });

		int index = 0;
		if (saveDates.Count > 0)
		{
			if (saveDates.Count < 5)
			{
				index = saveDates.Count;
			}
			else
			{
				index = saveDates[0].index;
			}
		}

		SaveGame("Profile" + profileIndex + "_CheckPoint_" + index);
	}
	#endregion

	#region Reset
	public void ReturnToTown(bool isGiveUp = false)
	{
		if (isGiveUp)
		{
			if (!CheckExploreSkill(EXPLORESKILL.Quash))
			{
				for (int i = 0; i < entryHero.Count; i++)
				{
					entryHero[i].stats.condition.AdjustCondition(-10, entryHero[i].stats, false, true);
				}
			}
			else
			{
				for (int i = 0; i < entryHero.Count; i++)
				{
					entryHero[i].stats.condition.AdjustCondition(-5, entryHero[i].stats, false, true);
				}
			}

		}

		if (gameFlow != GameFlow.Battle)
		{
			for (int i = 0; i < entryHero.Count; i++)
			{
				entryHero[i].ResetPreviewCharacterParent();
			}
		}

		DestroyAllBuffs();

		// remove sub quest items
		for (int i = IM.questItem.Count - 1; i >= 0; i--)
		{
			if(IM.questItem[i].data.questType == QUESTTYPE.SUB)
			{
				IM.RemoveItem(IM.questItem[i]);
			}
		}
		ChangeScene("Town", true, true, true);
	}

	public void FinishBattle()
	{
		if (playingQuest.name.Contains("Arena_")) // Instant Arena
		{
			string arenaName = "Arena_" + eventMonster.GetBossChaDB().name;
			AdjustSwitch(arenaName, true);

			if (playingQuest.name.Contains("_Hard"))
			{
				arenaName += "_Hard";
				AdjustSwitch(arenaName, true);
			}
			BattleManager.Instance.QuitArena(true);
		}
		else
		{
			RemoveDeadorFleeHero();

			if (playingQuest.goal == QUESTGOAL.DIRECTBOSS)
			{
				AdjustSwitch(playingQuest.name, true);

				UnlockAchievementWhenQuestClear();

				AdjustConditionWhenFinishQuest();
				hasQuestCompleted = true;
				SetGameRecord("CompletedQuest", 1);

				foreach (HeroControl hero in entryHero)
				{
					hero.stats.SetRecord("CompletedQuest", 1);
				}

				DestroyAllBuffs();

				if (gameTime == GameTime.Day)
				{
					gameTime = GameTime.Night;
				}
				else
				{
					gameTime = GameTime.Day;
				}
				ChangeScene("Town", true, true, true);
			}
			else
			{
				wasLoaded = true;
				ChangeScene("Dungeon", false, true, true);
			}
		}
	}

	void ResetCodex()
	{
		for (int i = 0; i < codex.geography.Count; i++)
		{
			codex.geography[i] = false;
		}

		for (int i = 0; i < codex.history.Count; i++)
		{
			codex.history[i] = false;
		}

		for (int i = 0; i < codex.rumor.Count; i++)
		{
			codex.rumor[i] = false;
		}

		for (int i = 0; i < codex.trivia.Count; i++)
		{
			codex.trivia[i] = false;
		}
	}

	public void ResetGame()
	{
		Time.timeScale = 1;
		ownGold = 2000;
		UM.invenGoldLabel.text = string.Empty;
		playedTime = 0f;
		wasLoaded = false;
		level.Reset();
		gameRecord = new Dictionary<string, int>();
		helps = new Dictionary<string, bool>();
		pictures = new Dictionary<string, bool>();
		foundItems = new Dictionary<string, bool>();
		ResetCodex();
		switches.Clear();
		gameTime = GameTime.Day;
		gameFlow = GameFlow.Title;

		for (int i = 0; i < ownHeroList.Count; i++)
		{
			Destroy(ownHeroList[i].gameObject);
		}

		ownHeroList.Clear();
		entryHero.Clear();
		playingQuest = null;
		quests.Clear();
		maxEntry = 5;
		ownHeroMax = 10;
		staminaMax = 70;

		for (int i = 0; i < (int)ITEMTYPE.NONE; i++)
		{
			IM.ReturnItemList((ITEMTYPE)i).Clear();
		}

		IM.lostItem.Clear();
		IM.throwItem.Clear();

		for (int i = 0; i < IM.itemSlots.Count; i++) // ItemManager
		{
			IM.itemSlots[i].Reset();
		}

		for (int i = 0; i < invenSlot.Count; i++) // Inventory max slot
		{
			invenSlot[i] = 14;
			if (i == invenSlot.Count - 1)
				invenSlot[i] = 42; // Magic
		}

		IM.smithyShopItems.Clear();
		IM.smithyCraftItems.Clear();
		IM.alchemyShopItems.Clear();
		IM.alchemyCraftItems.Clear();
		IM.marketShopItems.Clear();
		IM.marketCraftItems.Clear();

		tavernHeroes.Clear();

		maxWinStreak = 0;
		maxChallengeWin = 0;
		eventMonster = null;
		questEvent = null;
		ultimate = 0;
		hasQuestCompleted = false;
		wasAnnihilated = false;
		wasRetried = false;
		startingHeroCount = 0;

		MainMenu_Options options = UM.mainMenus[4].GetComponent<MainMenu_Options>();
		options.ReturnToDefalut(string.Empty, true);

		// inherite player pref
		if(PlayerPrefs.HasKey("volume_sound"))
		{
			float soundVolume = PlayerPrefs.GetFloat("volume_sound");
			SoundManager.Instance.SetVolumeSound(soundVolume);
		}
		if (PlayerPrefs.HasKey("volume_music"))
		{
			float musicVolume = PlayerPrefs.GetFloat("volume_music");
			SoundManager.Instance.SetVolumeMusic(musicVolume);
		}

		if (PlayerPrefs.HasKey("volume_voice"))
		{
			float voiceVolume = PlayerPrefs.GetFloat("volume_voice");
			SoundManager.Instance.SetVolumeVoice(voiceVolume);
		}

		if (PlayerPrefs.HasKey("dialogSpeed"))
		{
			float dialogSpeed = PlayerPrefs.GetFloat("dialogSpeed");
			options.SetDialogTextSpeed(dialogSpeed);
		}

		if (PlayerPrefs.HasKey("battleSpeed"))
		{
			float battleSpeed = PlayerPrefs.GetFloat("battleSpeed");
			options.SetBattleSpeed(battleSpeed);
		}

		if (PlayerPrefs.HasKey("helpOpen"))
		{
			int value = PlayerPrefs.GetInt("helpOpen");
			bool helpOn = value == 0 ? false : true;
			options.helpCheckBox.Set(helpOn, true);
		}

		if (PlayerPrefs.HasKey("JoypadVibration"))
		{
			float value = PlayerPrefs.GetFloat("JoypadVibration");
			options.joypadVibSlider.Set(value, true);
		}
	}
	#endregion

	#region GetData
	public void SetGameRecord(string key, int value, bool absolute = false)
	{
		if(!gameRecord.ContainsKey(key))
		{
			gameRecord.Add(key, 0);
		}

		if(absolute)
		{
			gameRecord[key] = value;
		}
		else
		{
			gameRecord[key] += value;
		}

		RecordManager.Instance.AddStats("SUM_" + key, value);
	}

	public int GetGameRecord(string key)
	{
		if (gameRecord.ContainsKey(key))
		{
			return gameRecord[key];
		}

		return 0;
	}

	public void AdjustSwitch(string key, bool isDone = true)
	{
		Switches sw = ReturnSwitch(key);

		if (sw != null)
		{
			sw.isDone = isDone;
		}
		else
		{
			sw = new Switches();
			sw.key = key;
			sw.isDone = isDone;
			switches.Add(sw);
		}
	}

	public Switches ReturnSwitch(string key)
	{
		for (int i = 0; i < switches.Count; i++)
		{
			if (switches[i].key == key)
			{
				return switches[i];
			}
		}
		return null;
	}

	public DialogData GetDialog(string key, bool isExclusive = true)
	{
		for (int i = 0; i < dialogDB.Count; i++)
		{
			if (isExclusive)
			{
				if (dialogDB[i].name == key)
				{
					if (dialogDB[i].CheckStartable())
					{
						return dialogDB[i];
					}
					else
					{
						continue;
					}
				}
			}
			else
			{
				if (dialogDB[i].name.Contains(key))
				{
					if (dialogDB[i].CheckStartable())
					{
						return dialogDB[i];
					}
					else
					{
						continue;
					}
				}
			}
		}

		return null;
	}

	public bool CheckSwitchConditions(string key, bool isDone = true)
	{
		Switches sw = ReturnSwitch(key);

		if (sw == null)
		{
			return false;
		}
		else
		{
			if (isDone && sw.isDone == false)
			{
				return false;
			}
		}

		return true;
	}

	public bool GetRandomCodex()
	{
		List<int> historyList = new List<int>();
		List<int> geographyList = new List<int>();
		List<int> triviaList = new List<int>();
		List<int> rumorList = new List<int>();

		for (int i = 0; i < codex.history.Count; i++)
		{
			if (codex.history[i] == false)
			{
				historyList.Add(i);
			}
		}

		for (int i = 0; i < codex.geography.Count; i++)
		{
			if (codex.geography[i] == false)
			{
				geographyList.Add(i);
			}
		}

		for (int i = 0; i < codex.trivia.Count; i++)
		{
			if (codex.trivia[i] == false)
			{
				triviaList.Add(i);
			}
		}


		for (int i = 0; i < codex.rumor.Count; i++)
		{
			if (codex.rumor[i] == false)
			{
				rumorList.Add(i);
			}
		}

		List<int> chanceIndex = new List<int>();
		if (historyList.Count > 0)
		{
			chanceIndex.Add(0);
		}

		if (geographyList.Count > 0)
		{
			chanceIndex.Add(1);
		}

		if (triviaList.Count > 0)
		{
			chanceIndex.Add(2);
		}

		if (rumorList.Count > 0)
		{
			chanceIndex.Add(3);
		}

		if (chanceIndex.Count == 0)
		{
			return false;
		}
		int index = UnityEngine.Random.Range(0, chanceIndex.Count);

		List<int> targetList = null;
		CodexType codexType = CodexType.HISTORY;
		if (chanceIndex[index] == 0)
		{
			targetList = historyList;
		}
		else if (chanceIndex[index] == 1)
		{
			targetList = geographyList;
		}
		else if (chanceIndex[index] == 2)
		{
			targetList = triviaList;
		}

		else
		{
			targetList = rumorList;
		}

		codexType = (CodexType)chanceIndex[index];

		index = UnityEngine.Random.Range(0, targetList.Count);

		switch (codexType)
		{
			case CodexType.HISTORY:
				codex.history[targetList[index]] = true;
				break;

			case CodexType.GEOGRAPHY:
				codex.geography[targetList[index]] = true;
				break;

			case CodexType.TRIVIA:
				codex.trivia[targetList[index]] = true;
				break;

			case CodexType.RUMOR:
				codex.rumor[targetList[index]] = true;
				break;
		}

		UM.OpenNewCodexWindow(codexType, targetList[index]);

		if(codex.CheckUncharted() == false)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.TOWN_CollectAllCodex);
		}

		return true;
	}
	#endregion

	public void CheckEventSwitches() // loop, adjust switch for event
	{
		for (int i = 0; i < eventSwitches.Count; i++)
		{
			if (CheckSwitchConditions(eventSwitches[i].adjustSwitches[0].key, eventSwitches[i].adjustSwitches[0].isDone) == false)
			{
				for (int j = 0; j < eventSwitches[i].needSwitches.Count; j++)
				{
					if (CheckSwitchConditions(eventSwitches[i].needSwitches[j].key, eventSwitches[i].needSwitches[j].isDone) == false)
					{
						break;
					}
					else
					{
						if (j == eventSwitches[i].needSwitches.Count - 1)
						{
							foreach (Switches adjustSwitch in eventSwitches[i].adjustSwitches)
							{
								AdjustSwitch(adjustSwitch.key, adjustSwitch.isDone);
							}
						}
					}
				}
			}
		}
	}

	public void UnlockAchievementWhenQuestClear()
	{
		RecordManager.Instance.UnlockAchievementByKey(playingQuest.name);

		// Complete Quest By Not five
		if (entryHero.Count < 5 && GameManager.Instance.CheckSwitchConditions("Quest_Main_SearchTotem", false))
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_CompleteQuestByNotFive);
		}

		// Complete Quest By One
		if (startingHeroCount == 1)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_CompleteQuestByOne);
		}

		// Complete Quest By Low Condition
		if (entryHero.Count == 5)
		{
			if (entryHero.Find(x => x.stats.condition.percent > 50) == null)
			{
				RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.DUNGEON_CompleteQuestLowCondition);
			}
		}

		// Clear All
		bool clearAll = true;

		// Clear All Bounty
		bool clearAllBounty = true;

		for (int i = 0; i < questDB.Count; i++)
		{
			if (!CheckSwitchConditions(questDB[i].name, true))
			{
				clearAll = false;
			}

			if (questDB[i].name.Contains("Bounty"))
			{
				if (!CheckSwitchConditions(questDB[i].name, true))
				{
					clearAllBounty = false;
				}
			}
		}

		if (clearAll)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.Quest_ClearAllQuest);
		}

		if(clearAllBounty)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.Quest_BountyHunter);
		}
	}

	#region Battle
	public void FireProjectile(CommandControl CmC, List<CharacterStats> targetList, CharacterStats cha)
	{
		projectiles = new List<Projectile>();

		GameObject projectileObj = null;
		Projectile projectile = null;
		for (int j = 0; j < targetList.Count; j++)
		{
			if (CmC.projectile == null)
			{
				if (cha.race == RACE.HUMAN)
				{
					projectileObj = Singleton<ObjectPool>.Instance.PopFromPool(cha.ChaAni.projectile[cha.job.GetHashCode()]);
				}
				else
				{
					projectileObj = Singleton<ObjectPool>.Instance.PopFromPool(cha.ChaAni.projectile[0]);
				}
			}
			else
			{
				projectileObj = Singleton<ObjectPool>.Instance.PopFromPool(CmC.projectile);
			}

			projectileObj.transform.position = cha.ChaAni.firePoint.transform.position;
			projectileObj.transform.localScale = new Vector3(Mathf.Abs(cha.transform.localScale.x), cha.transform.localScale.y, cha.transform.localScale.z);

			projectile = projectileObj.GetComponent<Projectile>();
			projectiles.Add(projectile);
			projectiles[j].Shoot(targetList[j].ChaAni.hitPosition);

			if (targetList[j].CheckActionEvent(ACTOR.Self, true, HAPPEN.Decoy) == true)
			{
				projectiles[j].gameObject.SetActive(false);
			}
		}
		StartCoroutine(IE_ImpactProjectile(projectile.flyTime, cha));
	}

	IEnumerator IE_ImpactProjectile(float time, CharacterStats cha)
	{
		yield return new WaitForSeconds(time);
		yield return null;

		cha.ChaAni.Impact();
	}

	public void DestroyProjectile()
	{
		if (projectiles != null)
		{
			for (int i = projectiles.Count - 1; i >= 0; i--)
			{
				if (projectiles[i] != null)
				{
					projectiles[i].ReturnToPool();
				}
			}
		}
	}
	#endregion

	#region Event Skill
	public GameObject ReturnEventPrefab(string key)
	{
		for (int i = 0; i < eventPrefabs.Count; i++)
		{
			if (eventPrefabs[i].name == key)
			{
				return eventPrefabs[i];
			}
		}
		return null;
	}
	#endregion

	public GameObject PopEffect(GameObject effect, Transform transform, Vector3 originalScale, bool isAttach = true)
	{
		GameObject obj = Singleton<ObjectPool>.Instance.PopFromPool(effect);
		obj.SetActive(false);

		if (originalScale.y > 0)
		{
			obj.transform.localScale = new Vector3(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z));
		}
		else
		{
			obj.transform.localScale = new Vector3(-Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z));
		}

		if (isAttach)
		{
			obj.transform.SetParent(transform);
			obj.transform.localPosition = new Vector3(0, 0, -1);
		}
		else
		{
			obj.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 1f);
		}

		obj.SetActive(true);

		ChangeLayersRecursively(obj.transform, transform);

		return obj;
	}

	public void ChangeLayersRecursively(Transform trans, Transform parentTrans)
	{
		trans.gameObject.layer = parentTrans.gameObject.layer;
		foreach (Transform child in trans)
		{
			ChangeLayersRecursively(child, trans);
		}
	}



	#region Quest
	public void StartQuest(string questName)
	{
		if (CheckSwitchConditions(questName, true) == false)
		{
			for (int i = 0; i < questDB.Count; i++)
			{
				if (questName == questDB[i].name)
				{
					for (int j = 0; j < quests.Count; j++)
					{
						if(quests[j].data == questDB[i])
						{
							return;
						}
					}

					AdjustSwitch(questName, false);
					AcceptedQuest quest = new AcceptedQuest(questDB[i]);
					quests.Add(quest);
					UM.ShowInteractionMessage(Localization.Get("QuestStart", true) + " : <" + questDB[i].ReturnQuestName() + ">");
					SoundManager.Instance.PlaySound("Fanfare");

					if(questDB[i].type == QUESTTYPE.REPEAT)
					{
						AdjustSwitch("Event_RepeatQuestAccepted", true);
					}
				}
			}
		}
	}

	#endregion

	void Update()
	{
		playedTime += Time.deltaTime;

		if (gameFlow == GameFlow.Town)
		{
			foreach (HeroControl hero in ownHeroList)
			{
				AdjustStats(hero.data, hero.stats);
			}
		}
		else if (gameFlow == GameFlow.Dungeon || gameFlow == GameFlow.Arena)
		{
			foreach (HeroControl hero in entryHero)
			{
				AdjustStats(hero.data, hero.stats);
			}
		}
	}

	[ContextMenu ("SortDB")]
	public void SortDB()
	{
		for (int i = dialogDB.Count - 1; i >= 0 ; i--)
		{
			if(dialogDB[i] == null)
			{
				dialogDB.Remove(dialogDB[i]);
			}
		}

		monsterDB.Sort(delegate (MonsterEntryData o1, MonsterEntryData o2)
		{ return o1.name.CompareTo(o2.name); });

		monChaDB.Sort(delegate (CharacterData o1, CharacterData o2)
		{ return o1.name.CompareTo(o2.name); });

		buffDB.Sort(delegate (BuffDebuff o1, BuffDebuff o2)
		{ return o1.name.CompareTo(o2.name); });

		passiveDB.Sort(ComparerPassiveData);
		questDB.Sort(ComparerQuestData);

		questEventDB.Sort(delegate (QuestEventData o1, QuestEventData o2)
		{ return o1.eventType.CompareTo(o2.eventType); });

		dialogDB.Sort(delegate (DialogData o1, DialogData o2)
		{ return o1.name.CompareTo(o2.name); });
	}

	public void HireAllHero()
	{
		for (int i = 0; i < heroDB.Count; i++)
		{
			if(heroDB[i].name == "Writer" || heroDB[i].name == "FAMILIAR")
			{
				continue;
			}

			if (ownHeroList.Count < 30)
			{
				HeroControl hero = CreateHero(heroDB[i], 1, ReturnHeroNameIndex(heroDB[i].job), string.Empty);
				hero.stats.AddRandomTrait();
				hero.stats.AddRandomTrait();
				hero.stats.AddRandomTrait();
				AdjustStats(heroDB[i], hero.stats);
			}
		}
	}

	public int[] MakeRandomIntArray(int length)
	{
		int[] array = Enumerable.Range(0, length).ToArray();
		int randomIndex = 0;
		int temp = 0;
		for (int i = 0; i < length; i++)
		{
			randomIndex = UnityEngine.Random.Range(i, length);
			temp = array[randomIndex];
			array[randomIndex] = array[i];
			array[i] = temp;
		}
		return array;
	}

	[ContextMenu("SetBuffLinkedType")]
	public void SetBuffLinkedType()
	{
		foreach (BuffDebuff buff in buffDB)
		{
			if(buff.linkedBuff != null && buff.linkType != BuffLinkType.NONE)
			{
				Debug.Log(buff.name);
				switch (buff.linkType)
				{
					case BuffLinkType.MOTHER:
						buff.linkedBuff.linkType = BuffLinkType.CHILD;
						break;

					case BuffLinkType.CHILD:
						buff.linkedBuff.linkType = BuffLinkType.MOTHER;
						break;

					case BuffLinkType.FREIND:
						buff.linkedBuff.linkType = BuffLinkType.FREIND;
						break;
				}
			}
		}
	}

	int ComparerQuestData(QuestData lhs, QuestData rhs)
	{
		int ret = 0;

		ret = lhs.type.CompareTo(rhs.type);
		if (ret == 0)
		{
			int left = lhs.level;
			int right = rhs.level;
			ret = right.CompareTo(left);
		}

		return ret;
	}

	int ComparerPassiveData(PassiveData lhs, PassiveData rhs)
	{
		int ret = 0;

		ret = lhs.traitType.CompareTo(rhs.traitType);
		if (ret == 0)
		{
			string left = lhs.name;
			string right = rhs.name;
			ret = left.CompareTo(right);
		}

		return ret;
	}

	[ContextMenu("ExportCSV")]
	public void ExportCSV()
	{
		using (CsvFileWriter writer = new CsvFileWriter("Assets/Resources/Dialog/Dialog.csv"))
		{
			List<string> row = new List<string>();
			row.Add("Key");
			row.Add("Name");
			row.Add("Emotion");
			row.Add("Position");
			row.Add("Korean");
			writer.WriteRow(row);
			row.Clear();

			for (int i = 0; i < dialogDB.Count; i++)
			{
				for (int j = 0; j < dialogDB[i].talk.Count; j++)
				{
					if(dialogDB[i].talk[j].chaName == "Event")
					{
						continue;
					}

					row.Add(dialogDB[i].name + "_" + dialogDB[i].talk[j].index);
					row.Add(dialogDB[i].talk[j].chaName);
					row.Add(dialogDB[i].talk[j].emotion.ToString());
					row.Add(dialogDB[i].talk[j].chaPosition.ToString());
					row.Add(dialogDB[i].CutName(Localization.Get(dialogDB[i].name + "_" + dialogDB[i].talk[j].index, true), false));
					writer.WriteRow(row);
					row.Clear();
				}
			}
		}
	}

	[ContextMenu("SetMonsterRegion")]
	public void SetMonsterRegion()
	{
		foreach(MonsterEntryData monster in monsterDB)
		{
			for (int i = 0; i < monster.frontLine.Count; i++)
			{
				if(monster.region.Count > 0)
				{
					for (int j = 0; j < monster.region.Count; j++)
					{
						if (!monster.frontLine[i].regions.Contains(monster.region[j]))
						{
							monster.frontLine[i].regions.Add(monster.region[j]);
						}
					}
				}
				else
				{
					for (int j = 0; j < 5; j++)
					{
						if (!monster.frontLine[i].regions.Contains((REGION)j))
						{
							monster.frontLine[i].regions.Add((REGION)j);
						}
					}
				}
			}

			for (int i = 0; i < monster.backLine.Count; i++)
			{
				if (monster.region.Count > 0)
				{
					for (int j = 0; j < monster.region.Count; j++)
					{
						if (!monster.backLine[i].regions.Contains(monster.region[j]))
						{
							monster.backLine[i].regions.Add(monster.region[j]);
						}
					}
				}
				else
				{
					for (int j = 0; j < 5; j++)
					{
						if (!monster.backLine[i].regions.Contains((REGION)j))
						{
							monster.backLine[i].regions.Add((REGION)j);
						}
					}
				}
			}
		}
	}

	[ContextMenu("Test_RegisterAllPicture")]
	public void Test_RegisterAllPicture()
	{
		for (int i = 0; i < dialogDB.Count; i++)
		{
			UIManager.Instance.RegisterPicture(dialogDB[i]);
		}
	}

	[ContextMenu("ShowDebugLogEndSwitches")]
	public void ShowDebugLogEndSwitches()
	{
		for (int i = 0; i < dialogDB.Count; i++)
		{
			foreach (Switches sw in dialogDB[i].endSwitches)
			{
				DebugLog(dialogDB[i].name + " : " + sw.key + " " + sw.isDone, true);
			}
		}
	}

	[ContextMenu("ShowDebugLogGainItems")]
	public void ShowDebugLogGainItems()
	{
		for (int i = 0; i < dialogDB.Count; i++)
		{
			foreach (Talk talk in dialogDB[i].endEvents)
			{
				if (talk.dialogEvent == DialogEvent.GainItem)
				{
					DebugLog(dialogDB[i].name + " : " + talk.text, true);
				}
			}
		}
	}

	public static void DebugLog(string message, bool onlyInUnityEditor = true)
	{
		if (onlyInUnityEditor)
		{
#if UNITY_EDITOR
			Debug.Log(message);
#endif
		}
	}
}
