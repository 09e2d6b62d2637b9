using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Backing store for Instance. Awake keeps the first BattleManager that reaches it and destroys
    /// the GameObject of any later one, so Instance keeps pointing at the first. The property's
    /// setter is empty, so assigning to Instance has no effect.
    /// </summary>
    private static BattleManager instance = null;
    public static BattleManager Instance
    {
        get { return instance; }
        private set { }
    }

    /// <summary>
    /// Registers the singleton, puts the battle in BATTLEENTER, and caches GameManager.Instance,
    /// UIManager.Instance and ItemManager.Instance into GM, UM and IM. Awake runs before Start, so
    /// these references are ready when Start and the turn coroutines read them.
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

        battlePhase = BATTLEPHASE.BATTLEENTER;
        GM = GameManager.Instance;
        UM = UIManager.Instance;
        IM = ItemManager.Instance;
    }

    /// <summary>
    /// SaveBattle writes the whole manager, and LoadBattle copies back the scalar fields below one
    /// by one. battlePhase tracks where the round is (TURNSTART, PLAYERTURN, ENEMYTURN, TURNEND,
    /// BATTLEEND). playerPhase tracks a hero's turn (NONE, WAIT, TARGET, EXECUTE).
    /// </summary>
    [Header("<Should be Saved Data>")]
    public BATTLEPHASE battlePhase;
    public PLAYERPHASE playerPhase;
    /// <summary>
    /// The encounter being fought. InstantMonster reads its front and back lines, IE_TurnStart
    /// reads its ambush and surprise chances and its dialogs, and IE_Victory follows its
    /// chainBattle link to the next encounter.
    /// </summary>
    public MonsterEntryData monsterDB;
    /// <summary>
    /// Level given to every monster that SetMonster creates. For arena runs it comes from
    /// SetMonsterDBLevelByStreak; summoned monsters later overwrite it with the summoner's level.
    /// </summary>
    public int battleLevel = 0;
    /// <summary>
    /// Counts monsters summoned in this battle. CalculateSkillCondition refuses a monster summon
    /// once the count reaches maxSummonedMonster, and the count also offsets each new summon's ID
    /// (100, 101, ...) so every summon gets a distinct ID and name.
    /// </summary>
    public int summonedMonster = 0;
    public int maxSummonedMonster = 10;
    /// <summary>
    /// Gates the start-of-turn processing in IE_TurnPass. It is set to true just before an
    /// auto-save and cleared while a hero waits for input. SaveBattle writes it with the manager
    /// and LoadBattle restores it, so a battle saved during a hero's wait resumes without
    /// re-running that processing.
    /// </summary>
    public bool autoSaved = true;

    /// <summary>
    /// Battle-wide counters that MakeComaDead raises when a monster dies overkilled or to a single
    /// hit.
    /// </summary>
    public int overkill = 0;
    public int oneShotOneKill = 0;
    public float battleStartTime;
    /// <summary>
    /// Arena wins in the current run. It selects the arena tier and battle level, is shown in the
    /// chained-fight banner, and is handed to GM by QuitArena.
    /// </summary>
    public int winStreak = 0;
    /// <summary>
    /// Rounds started so far, raised by IE_TurnStart. It indexes the turn dialogs, limits round-one
    /// effects, and stamps reversal snapshots, which are pruned and read relative to it.
    /// </summary>
    public int battleTurn = 0;

    /// <summary>
    /// Per-round snapshots of characters that own reversal skills. IE_TurnStart adds them,
    /// RemoveOldStoredCha drops those more than two rounds old, and CalculateImpact restores one
    /// for a reversal command.
    /// </summary>
    public List<ReversalContainer> reversalContainer;
    /// <summary>
    /// The command being built or executed. RunAI, UseInventoryItem and ExecuteAction replace it
    /// with a fresh CommandControl from SkillParameter.SetCommand. MakeTargetList, CalculateImpact
    /// and SetTargetPhase read its targeting, cost and summon settings.
    /// </summary>
    public CommandControl CmC = new CommandControl();
    public CommandControl CmCCounter = new CommandControl();

    /// <summary>
    /// Uniform scale for monsters made by SetMonster, also passed to CreatePreviewCharacter for
    /// heroes.
    /// </summary>
    public float characterSize = 0.45f;

    [Header("<Cash>")]
    public CharacterStats playableStats;
    public BattleUI BUI;
    public AnimationControl AC;
    /// <summary>
    /// Template buff that MakeComaDead instances on a hero who falls into coma.
    /// </summary>
    public BuffDebuff coma;
    private List<string> helpList = new List<string>();
    public GameObject heroFolder;
    public GameObject enemyFolder;
    public ItemData retryItem;

    /// <summary>
    /// Template buff that the first-round surprise roll puts on every member of the surprised side.
    /// </summary>
    public BuffDebuff surprisedBuff;
    /// <summary>
    /// Arena tiers indexed by winStreak. Each tier's entries list holds the encounters that tier
    /// can draw.
    /// </summary>
    public List<ArenaEntry> arenaEntry;

    private GameManager GM;
    private UIManager UM;
    private ItemManager IM;

    /// <summary>
    /// Prefab that CastEventSkill instantiates as a one-skill summon.
    /// </summary>
    public GameObject eventSkillCaster;
    /// <summary>
    /// The previous actor. IE_TurnPass compares it with the new actor and plays a turn speech only
    /// when they differ; TurnEnd clears it.
    /// </summary>
    public CharacterStats lastPlayedCha;

    /// <summary>
    /// Monsters on the field, including corpses and summoned or transformed monsters. SetMonster is
    /// the method that adds them.
    /// </summary>
    public List<CharacterStats> enemyList;
    /// <summary>
    /// Heroes and familiars on the field, including fallen ones. InstantHero is the method that
    /// adds them.
    /// </summary>
    public List<CharacterStats> playerList;
    /// <summary>
    /// This pass's actors, fastest first. SortTurnbySpeed rebuilds it from chaList and summonList
    /// without null, DEAD and PLAYDONE entries, and IE_TurnPass takes its first entry as the actor.
    /// </summary>
    public List<CharacterStats> turnList;
    /// <summary>
    /// enemyList followed by playerList, rebuilt by SortTurnbySpeed. Summons in summonList are not
    /// part of it, so loops over chaList skip them.
    /// </summary>
    public List<CharacterStats> chaList;
    /// <summary>
    /// Summoned casters and helpers that act from turnList but do not stand in the lines.
    /// CalculateImpact and CastEventSkill add to it.
    /// </summary>
    public List<CharacterStats> summonList;
    /// <summary>
    /// Scratch list that is refilled by MakeBuffTargetList before each use in CheckBuffDebuff and
    /// IE_TurnStart.
    /// </summary>
    public List<CharacterStats> buffTargetList;

    /// <summary>
    /// Targets of the current command, built by MakeTargetList around targetedStats.
    /// </summary>
    public List<CharacterStats> targetedStatsList = new List<CharacterStats>();
    /// <summary>
    /// The chosen main target, set by ExecuteCommand or RunAI before MakeTargetList runs.
    /// </summary>
    public CharacterStats targetedStats;
    /// <summary>
    /// Scratch lists that RunAI clears at the start of each decision.
    /// </summary>
    public List<CharacterStats> possibleTarget = new List<CharacterStats>();
    public List<SkillParameter> possibleSkill = new List<SkillParameter>();
    public int playerAttackMissed = 0;
    private int finalPhysical;
    private int finalFire;
    private int finalIce;
    private int finalLightning;
    private int finalLight;
    private int finalDark;
    private int finalNone;
    private int finalHeal;
    private int finalDamage;
    private int offsetDamage;
    /// <summary>
    /// The last target picked on each side. SetTargetPhase puts the cursor on one of them when it
    /// is still clickable.
    /// </summary>
    public CharacterStats lastTarget_enemy;
    public CharacterStats lastTarget_player;
    /// <summary>
    /// Slot anchors that SortBattleLine indexes by positionNumber from 0 to 14, so each list needs
    /// at least fifteen entries.
    /// </summary>
    public List<Transform> enemyIdlePosition;
    public List<Transform> playerIdlePosition;

    /// <summary>
    /// Living members of each line, sorted by depth, rebuilt on every SortBattleLine call and null
    /// until its first call.
    /// </summary>
    private List<CharacterStats> frontEnemyList;
    private List<CharacterStats> backEnemyList;
    private List<CharacterStats> frontPlayerList;
    private List<CharacterStats> backPlayerList;

    /// <summary>
    /// Cleared at the start of IE_TurnStart and checked after the turn's dialog. If something
    /// raises it while the dialog plays, the round stops before the tutorial, the buff check and
    /// TurnPass.
    /// </summary>
    public bool isBattleEnding = false;

    /// <summary>
    /// Draws the next arena encounter. arenaEntry[winStreak] is the tier, clamped to the last tier
    /// once the streak runs past the list, and one of the tier's entries is drawn at random; the
    /// int overload of Random.Range excludes its upper bound, so every index in the list can come
    /// up.
    /// </summary>
    private void SetMonsterDBLevelByStreak()
    {
        if (winStreak < arenaEntry.Count)
        {
            monsterDB = arenaEntry[winStreak].entries[Random.Range(0, arenaEntry[winStreak].entries.Count)];
        }
        else
        {
            monsterDB = arenaEntry[arenaEntry.Count - 1].entries[Random.Range(0, arenaEntry[arenaEntry.Count - 1].entries.Count)];
        }
        // Integer division runs before FloorToInt, so the level rises once every four wins:
        // streaks 0 to 3 give 6, 4 to 7 give 7, and 9 gives 6 + 2 = 8.
        battleLevel = 6 + Mathf.FloorToInt((winStreak / 4));
    }

    /// <summary>
    /// Builds a hero from a template. CreatePreviewCharacter makes the object under folder, and the
    /// object stays inactive while its line, resting point and scale, name, ground tile, skills and
    /// stats are set. It is then activated and added to playerList. pos only feeds the
    /// CreatePreviewCharacter call and the name suffix, since SortBattleLine later places the hero.
    /// chaList picks the hero up only when SortTurnbySpeed rebuilds it from enemyList and
    /// playerList.
    /// </summary>
    public CharacterStats InstantHero(GameObject folder, CharacterStats hero, int pos, CHA_POSITION line)
    {
        var newCha = hero.CreatePreviewCharacter(folder.transform, characterSize, pos);
        newCha.SetActive(false);
        var heroStats = newCha.GetComponent<CharacterStats>();

        heroStats.cha_Position = line;
        // The resting point and scale are taken from the fresh object. SortBattleLine later
        // replaces originalPosition with a slot position, while originalScale is kept.
        heroStats.ChaAni.originalPosition = newCha.transform.position;
        heroStats.ChaAni.originalScale = newCha.transform.localScale;
        heroStats.name = hero.characterName + "_" + pos;
        heroStats.ChaAni.tileMesh.frames = GM.tileMesh.frames;
        // Characters made here and in SetMonster take their ground-tile frames from GM.tileMesh
        // and use the same frame index, the region's hash code plus one, so they show the same
        // tile.
        heroStats.ChaAni.tileMesh.frame = GM.playingQuest.region.GetHashCode() + 1;

        // Drops skills the hero has not reached: a skill stays only when its levelCondition is at
        // most the hero's level, so a level 3 hero with skills needing 1, 3 and 5 keeps the first
        // two. The loop walks backward so each removal does not shift entries still to be checked.
        for (int i = heroStats.skills.Count - 1; i >= 0; i--)
        {
            if (heroStats.skills[i].levelCondition > heroStats.level)
            {
                heroStats.skills.Remove(heroStats.skills[i]);
            }
        }

        // Sorting by asset name gives an order that does not depend on how the skills were listed.
        // It runs before the basic attack is inserted, so that attack stays at index 0.
        heroStats.skills.Sort(delegate (SkillParameter o1, SkillParameter o2) { return o1.name.CompareTo(o2.name); });

        // RANGER gets GM.basicAttacks[1] at the front of its skill list, TIMETRAVELER gets [2],
        // FAMILIAR gets no basic attack, and every other job gets [0].
        switch (heroStats.job)
        {
            case JOB.RANGER:
                heroStats.skills.Insert(0, GM.basicAttacks[1]);
                break;
            case JOB.TIMETRAVELER:
                heroStats.skills.Insert(0, GM.basicAttacks[2]);
                break;
            case JOB.FAMILIAR:
                break;
            default:
                heroStats.skills.Insert(0, GM.basicAttacks[0]);
                break;
        }

        GM.AdjustStats(heroStats.statsDB, heroStats);

        newCha.SetActive(true);

        playerList.Add(heroStats);

        return heroStats;
    }

    /// <summary>
    /// Spawns the encounter through SetMonster, giving front-line entries IDs 10, 11, ... and
    /// back-line entries 20, 21, ...; two front monsters and one back monster become 10, 11 and 20.
    /// The same number sets spawn depth, so list order becomes slot order when SortBattleLine sorts
    /// each line by depth.
    /// </summary>
    void InstantMonster(MonsterEntryData entry)
    {
        for (int i = 0; i < entry.frontLine.Count; i++)
        {
            SetMonster(entry.frontLine[i], CHA_POSITION.FRONTLINE, 10 + i);
        }
        for (int i = 0; i < entry.backLine.Count; i++)
        {
            SetMonster(entry.backLine[i], CHA_POSITION.BACKLINE, 20 + i);
        }
    }

    /// <summary>
    /// Sets the time scale and a light preset whose key is the region's ToString, an underscore,
    /// and the game time's ToString. Event battles and quests whose name contains Arena_ close the
    /// start screen and begin at once; any other battle waits until BattleStart is called.
    /// </summary>
    void Start()
    {
        AC.SetTimeScale();
        GM.lightCon.ChangeLightColor(GM.playingQuest.region.ToString() + "_" + GM.gameTime.ToString());

        if (GM.eventMonster != null || GM.playingQuest.name.Contains("Arena_"))
        {
            BUI.CloseBattleStart();
            BattleStart();
        }
    }

    /// <summary>
    /// Creates one monster from its CharacterData: it instantiates the prefab, tags it Monster (the
    /// tag that CompareTag uses throughout to tell the sides apart), and fills its stats at
    /// battleLevel. The value i becomes its ID, its name suffix and its spawn depth z = -i. The
    /// monster goes into enemyList only, and its UI and skill instances come from separate
    /// BUI.CreateCharacterUI and InstantSkillList calls.
    /// </summary>
    public CharacterStats SetMonster(CharacterData data, CHA_POSITION chaPosition, int i)
    {
        GameObject monster = Instantiate(data.chaPrefab);
        monster.tag = "Monster";
        // A negative Y scale combined with the 180-degree Z rotation below amounts to a mirror
        // along X. At the default size, a model point (1, 1, 0) ends up at (-0.45, 0.45, 0).
        monster.transform.localScale = new Vector3(characterSize, -characterSize, characterSize);
        monster.transform.Rotate(0, 0, 180);
        monster.transform.SetParent(enemyFolder.transform);
        monster.transform.position = new Vector3(0, 0, -i);
        var monStats = monster.GetComponent<CharacterStats>();

        // Level is set before ApplyCharacterDB and GM.ApplyMonsterSkillDB run, so both calls see
        // battleLevel. The summon paths in CalculateImpact overwrite it afterwards with the
        // summoner's level.
        monStats.level = battleLevel;
        monStats.ApplyCharacterDB(data);
        GM.ApplyMonsterSkillDB(data, monStats);
        monStats.characterName = data.name;
        monStats.name = monStats.characterName + "_" + i;
        monStats.race = data.race;
        monStats.HP = monStats.maxHP;
        monStats.MP = monStats.maxMP;
        monStats.armorDamage = 0;
        monStats.cha_Position = chaPosition;
        monStats.ChaAni = monster.GetComponent<CharacterAnimation>();
        monStats.ChaBUI = monster.GetComponent<CharacterBattleUI>();
        monStats.ChaAni.originalScale = monster.transform.localScale;
        // originalPosition starts at the spawn point (0, 0, -i). SortBattleLine sorts each line by
        // this z, highest first, so ID 10 at z -10 comes before ID 11 at z -11, and it then
        // replaces the value with the slot position.
        monStats.ChaAni.originalPosition = monster.transform.position;
        monStats.statsDB = data;
        monStats.ChaAni.tileMesh.frames = GM.tileMesh.frames;
        monStats.ChaAni.tileMesh.frame = GM.playingQuest.region.GetHashCode() + 1;
        monStats.ID = i;

        enemyList.Add(monStats);

        return monStats;
    }

    public void BattleStart()
    {
        StartCoroutine(IE_BattleStart());
    }

    /// <summary>
    /// Gives a character its own copies of its skills and, unless loading, of its pre-made buffs.
    /// Each skill asset is replaced by a clone parented to the character, so cooldown changes stay
    /// per character. Members of each skillSet are cloned and appended; the second loop reads
    /// skills.Count as it grows, so appended skills are visited too and their own sets expanded.
    /// Run it once per character, because a second call would clone the clones and append every set
    /// again.
    /// </summary>
    public void InstantSkillList(CharacterStats cha, bool isLoaded = false)
    {
        //Instant Skills
        for (int i = 0; i < cha.skills.Count; i++)
        {
            var instantSkill = Instantiate(cha.skills[i], cha.transform);
            cha.skills[i] = instantSkill;
        }
        for (int i = 0; i < cha.skills.Count; i++)
        {
            if (cha.skills[i].skillSet.Count > 0)
            {
                for (int s = 0; s < cha.skills[i].skillSet.Count; s++)
                {
                    var newSkill = Instantiate<SkillParameter>(cha.skills[i].skillSet[s], cha.transform);
                    cha.skills.Add(newSkill);
                }
            }
        }
        //SKill set Root skill link
        for (int i = 0; i < cha.skills.Count; i++)
        {
            // rootSkill still points at the shared asset after cloning. The first list entry with
            // the same skillName replaces it, so the link ends at this character's own clone.
            if (cha.skills[i].rootSkill != null)
            {
                for (int r = 0; r < cha.skills.Count; r++)
                {
                    if (cha.skills[r].skillName == cha.skills[i].rootSkill.skillName)
                    {
                        cha.skills[i].rootSkill = cha.skills[r];
                        break;
                    }
                }
            }
        }

        //Stat buffs - Buff list will be loaded later
        if (!isLoaded)
        {
            // Buffs whose maker is not HUMAN are cloned under ChaBUI with their icon and collider
            // turned off and, when an effect is set, get a looping effect at the enchant points
            // (ENCHANT) or at the hit position. Buffs made by a HUMAN are dropped. The loop walks
            // backward because it removes entries in place.
            for (int i = cha.buffs.Count - 1; i >= 0; i--)
            {
                if (cha.buffs[i].maker.race != RACE.HUMAN)
                {
                    var makerStats = cha.buffs[i].maker;
                    var instantBuff = Instantiate<BuffDebuff>(cha.buffs[i], cha.ChaBUI.transform);
                    instantBuff.name = cha.buffs[i].name;
                    instantBuff.cha = cha;
                    instantBuff.maker = makerStats;
                    instantBuff.icon.enabled = false;
                    instantBuff.GetComponent<BoxCollider>().enabled = false;
                    if (cha.buffs[i].effect != null)
                    {
                        if (cha.buffs[i].buffType == BUFFTYPE.ENCHANT)
                        {
                            // An enchant effect plays on the main enchant point and, when the
                            // character has an off-hand point, a second copy plays there. Both
                            // effects are kept in the clone's loopEffects.
                            instantBuff.loopEffects.Add(GM.PopEffect(cha.buffs[i].effect, cha.ChaAni.enchantPoint.transform, cha.transform.localScale, true));
                            if (cha.ChaAni.enchantPointOffHand != null)
                            {
                                instantBuff.loopEffects.Add(GM.PopEffect(cha.buffs[i].effect, cha.ChaAni.enchantPointOffHand.transform, cha.transform.localScale, true));
                            }
                        }
                        else
                        {
                            instantBuff.loopEffects.Add(GM.PopEffect(cha.buffs[i].effect, cha.ChaAni.hitPosition, cha.transform.localScale, true));
                        }
                    }
                    cha.buffs[i] = instantBuff;
                }
                else
                {
                    cha.buffs.Remove(cha.buffs[i]);
                }
            }
        }
        else
        {
            // A loaded battle starts with an empty buff list here because LoadBattle re-creates
            // every buff from the save afterwards.
            cha.buffs.Clear();
        }
    }

    /// <summary>
    /// Rebuilds chaList as enemyList followed by playerList. turnList is then chaList plus
    /// summonList, without null, DEAD and PLAYDONE entries, sorted fastest first by ComparerRank.
    /// IE_TurnStart leaves comatose characters in PLAYYET, so they still enter turnList and have
    /// their turn passed in IE_TurnPass.
    /// </summary>
    public void SortTurnbySpeed()
    {
        chaList = enemyList.Concat(playerList).ToList();
        turnList = chaList.Concat(summonList).ToList();

        // Walks backward so that Remove does not skip the entry that slides into the freed index.
        for (int i = turnList.Count - 1; i >= 0; i--)
        {
            if (turnList[i] == null || turnList[i].cha_State == CHA_STATE.DEAD || turnList[i].cha_State == CHA_STATE.PLAYDONE)
            {
                turnList.Remove(turnList[i]);
            }
        }
        turnList.Sort(ComparerRank);
    }

    /// <summary>
    /// Orders two characters by status.speed, higher first. On equal speed the larger GetInstanceID
    /// goes first: two characters at speed 12 with IDs -500 and -300 sort as -300, then -500. The
    /// tie-break gives a fixed order within one run, because List.Sort is not stable.
    /// </summary>
    int ComparerRank(CharacterStats lhs, CharacterStats rhs)
    {
        int comp = rhs.status.speed.CompareTo(lhs.status.speed);
        if (comp == 0)
        {
            int lhsID = lhs.GetInstanceID();
            return rhs.GetInstanceID().CompareTo(lhsID);
        }
        return comp;
    }

    /// <summary>
    /// Entry point for a new round. TurnEnd reaches it through Invoke by name after one second, so
    /// renaming it would break the round loop.
    /// </summary>
    public void TurnStart()
    {
        StartCoroutine(IE_TurnStart());
    }

    /// <summary>
    /// Opens a round: it shows the turn banner, refreshes every character for play, applies the
    /// round-one effects, stores reversal snapshots, plays any dialog set for this round, and then
    /// hands over to TurnPass. Everything before the one-second wait happens in the frame the
    /// banner appears.
    /// </summary>
    IEnumerator IE_TurnStart()
    {
        BUI.uiPanel.gameObject.SetActive(true);
        BUI.HPMPPanel.gameObject.SetActive(true);
        battlePhase = BATTLEPHASE.TURNSTART;
        // battleTurn counts from 1. It indexes monsterDB.battleDialogs, limits the BATTLESTART
        // passives and the surprise roll to round one, and stamps the reversal snapshots.
        battleTurn++;

        BUI.battleStateText.fontSize = 60;
        BUI.battleStateText.text = battleTurn + " " + Localization.Get("Turn");
        BUI.BattleTextPopup(BUI.battleStateText);

        isBattleEnding = false;

        //Turn Effects
        for (int i = 0; i < chaList.Count; i++)
        {
            // Dead characters get nothing. A comatose one becomes PLAYYET without a refill, so it
            // enters turnList with no action points and its turn is passed in IE_TurnPass.
            // Everyone else is refilled to maxActionPoint.
            if (chaList[i].cha_State == CHA_STATE.DEAD)
            {
            }
            else if (chaList[i].CheckComa())
            {
                chaList[i].cha_State = CHA_STATE.PLAYYET;
            }
            else
            {
                chaList[i].actionPoint = chaList[i].maxActionPoint;
                chaList[i].cha_State = CHA_STATE.PLAYYET;
            }

            for (int b = 0; b < chaList[i].buffs.Count; b++)
            {
                // Only ENDOFTURN buffs lose a turn here, at the start of the new round.
                if (chaList[i].buffs[b].durationReduceType == DURATIONTYPE.ENDOFTURN)
                {
                    chaList[i].buffs[b].duration--;
                }
            }

            for (int s = 0; s < chaList[i].skills.Count; s++)
            {
                // Cooldowns fall by one per round for every character in chaList; summons in
                // summonList are not part of this loop.
                chaList[i].skills[s].cooldownLeft--;
            }

            if (battleTurn == 1)
            {
                //TurnStart passive
                for (int p = 0; p < chaList[i].passives.Count; p++)
                {
                    // BATTLESTART passives fire in round one only. When JudgeChance passes, the
                    // passive's buff goes to each target in its range at buffPowerRatio, and each
                    // target also gains actionPointBonus action points.
                    if (chaList[i].passives[p].passiveType == PASSIVETYPE.BATTLESTART)
                    {
                        if (chaList[i].passives[p].JudgeChance())
                        {
                            buffTargetList = chaList[i].MakeBuffTargetList(chaList[i].passives[p].passiveRange, chaList[i]);
                            for (int b = 0; b < buffTargetList.Count; b++)
                            {
                                chaList[i].passives[p].buff.InstantBuff(buffTargetList[b], chaList[i], chaList[i].passives[p].buffPowerRatio, buffTargetList[b].ChaBUI.barPosition, false, 1);
                                buffTargetList[b].GetActionPoint(chaList[i].passives[p].actionPointBonus, true);
                            }
                        }
                    }
                }
            }

            // turnPassives resets each round. isPlayedOnce is cleared so that IE_TurnPass raises
            // the FirstTurn action event again on each character's first pass of the new round.
            chaList[i].turnPassives.Clear();
            chaList[i].isPlayedOnce = false;
        }

        //Remove stored characters
        RemoveOldStoredCha();

        // Round one of a normal battle rolls once for a surprise. With ambushChance 0.1 and
        // surpriseChance 0.2, an r below 0.1 applies surprisedBuff to every hero, an r from 0.1 up
        // to 0.3 applies it to every enemy, and any higher r applies nothing. Event battles and
        // quests whose name contains Arena skip the roll.
        if (battleTurn == 1 && !monsterDB.isEventBattle && !GM.playingQuest.name.Contains("Arena"))
        {
            float r = Random.Range(0f, 1f);
            if (r < monsterDB.ambushChance)
            {
                foreach (CharacterStats p in playerList)
                {
                    surprisedBuff.InstantBuff(p, p, 0, p.ChaBUI.barPosition, false, 1);
                }
            }
            else if (r < monsterDB.ambushChance + monsterDB.surpriseChance)
            {
                foreach (CharacterStats e in enemyList)
                {
                    surprisedBuff.InstantBuff(e, e, 0, e.ChaBUI.barPosition, false, 1);
                }
            }
        }

        // Snapshots are taken after RemoveOldStoredCha has pruned the old ones, one for each
        // reversal skill a character owns. A reversal in a later round can then restore the state
        // from two rounds before it.
        for (int i = 0; i < chaList.Count; i++)
        {
            for (int s = 0; s < chaList[i].skills.Count; s++)
            {
                if (chaList[i].skills[s].isReversal)
                {
                    StoreReversibleCha(chaList[i]);
                }
            }
        }
        //Turn Effects End

        for (int i = 0; i < summonList.Count; i++)
        {
            // Summons are not in chaList, so their action points and PLAYYET state are refreshed
            // separately here.
            summonList[i].actionPoint = summonList[i].maxActionPoint;
            summonList[i].cha_State = CHA_STATE.PLAYYET;
        }

        // The banner stays up for one second before it is hidden and the round continues.
        yield return new WaitForSeconds(1f);
        BUI.battleStateText.enabled = false;


        //Not Only Boss Dialog but Others Color Text can be here
        if (monsterDB.battleDialogs.Count > battleTurn && monsterDB.battleDialogs[battleTurn] != null)
        {
            // battleDialogs is indexed by round, so entry n plays at the start of round n and
            // entry 0 belongs to IE_StartChainBattle. The battle UI is hidden and the coroutine
            // waits while the dialog plays or a help window stays open.
            if (GM.GetDialog(monsterDB.battleDialogs[battleTurn].name, true) != null)
            {
                BUI.TurnOffUI();
                UM.StartDialog(GM.GetDialog(monsterDB.battleDialogs[battleTurn].name, true));
                while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
                {
                    yield return null;
                }
                BUI.TurnOnUI();
                yield return new WaitForSeconds(0.5f);
            }
        }

        if (isBattleEnding)
        {
            yield break;
        }

        // The ultimate tutorial dialog plays once any hero has reached level 4 and
        // GM.CheckSwitchConditions reports its switch as not met. It uses the same
        // wait-for-dialog-and-help loop as above.
        if (CheckHeroLevel(4) && !GM.CheckSwitchConditions("Dialog_Battle_UltimateTutorial", true))
        {
            BUI.TurnOffUI();
            UM.StartDialog(GM.GetDialog("Dialog_Battle_UltimateTutorial", true));
            while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            BUI.TurnOnUI();
            yield return new WaitForSeconds(0.5f);

        }

        // Stats are recomputed with firstTime false, so the SERENITY and CHANNELING ticks do not
        // fire here; they fire from IE_TurnPass at the start of each actor's turn.
        CheckBuffDebuff(false);
        TurnPass();
    }

    /// <summary>
    /// Returns true as soon as one member of playerList has a level of heroLevel or higher. An
    /// empty party returns false.
    /// </summary>
    public bool CheckHeroLevel(int heroLevel)
    {

        for (int p = 0; p < playerList.Count; p++)
        {
            if (playerList[p].level >= heroLevel)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts one pass that picks the next actor. isLoaded skips the auto-save, for a battle that
    /// was just restored from a save.
    /// </summary>
    public void TurnPass(bool isLoaded = false)
    {
        StartCoroutine(IE_TurnPass(isLoaded));
    }

    /// <summary>
    /// Chooses and prepares the next actor. It waits for blocking animations, hides finished
    /// corpses, re-sorts turnList, shows queued help, auto-saves, and checks whether the battle is
    /// over. It then makes turnList[0] the actor and sends it to RunAI, to a forced pass, or to
    /// player input. Both DeadCount checks stop the pass once the battle has been decided.
    /// </summary>
    IEnumerator IE_TurnPass(bool isLoaded = false)
    {
        // Waits one frame at a time while an active character is in PoseChange or StunStart, or a
        // boss is in an unfinished Dead state. Each yield breaks out of the scan, so it starts
        // again from the first character next frame. A dead character in PoseChange or StunStart
        // ends the wait, and so does a boss whose Dead state has reached normalizedTime 1.
        bool aniPlaying = true;

        while (aniPlaying)
        {
            aniPlaying = false;
            for (int i = 0; i < chaList.Count; i++)
            {
                if (chaList[i].gameObject.activeSelf == true)
                {
                    if (chaList[i].statsDB.isBoss)//For DEAD can be overiden by StunStart Boss
                    {
                        if (chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"))
                        {
                            aniPlaying = false;
                            if (chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                            {
                                aniPlaying = true;
                                yield return null;
                                break;
                            }
                            break;
                        }
                    }

                    if (chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("PoseChange") || chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("StunStart"))
                    {
                        if (chaList[i].cha_State == CHA_STATE.DEAD)
                        {
                            aniPlaying = false;
                            break;
                        }

                        aniPlaying = true;
                        yield return null;
                        break;
                    }
                }
            }
        }

        
        // Dead, still-active characters whose current state reports a normalizedTime of exactly 1
        // are rebound and deactivated. A dead character that does not meet the test stays visible
        // and is checked again on a later pass.
        foreach (CharacterStats ch in chaList)
        {
            if (ch != null && ch.gameObject.activeSelf == true && (ch.cha_State == CHA_STATE.DEAD))
            {
                if (ch.ChaAni.animator.GetCurrentAnimatorStateInfo(0).normalizedTime == 1)
                {
                    ch.ChaAni.animator.Rebind();
                    ch.gameObject.SetActive(false);
                }
            }
        }

        // Monsters that have spent part of their action points are slowed for the sort below, in
        // proportion to the points left: speed 10 with 1 of 2 points becomes round(10 * 0.5) = 5.
        // Heroes keep their speed, and so does anyone at full or zero points. The scaled value
        // stays in status.speed until the next CheckBuffDebuff resets the stats.
        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].actionPoint < chaList[i].maxActionPoint && chaList[i].actionPoint != 0 && chaList[i].race != RACE.HUMAN)
            {
                chaList[i].status.speed = Mathf.RoundToInt(chaList[i].status.speed * ((float)chaList[i].actionPoint / chaList[i].maxActionPoint));
            }
        }

        SortTurnbySpeed();

        if (!CmC.freeAction)
        {
            BUI.lastMenu = null;
        }

        // helpList already holds the keys queued by SetKillConditionRecord; the help keys of
        // current buffs are added to it. Each key opens the window Help_Battle_ plus that key, one
        // at a time, and the pass waits for each window to close. The list is then emptied so the
        // same queue does not play again.
        helpList.AddRange(GetHelpBuffsName());
        for (int i = 0; i < helpList.Count; i++)
        {
            UM.OpenHelpWindow("Help_Battle_" + helpList[i]);
            while (UM.help.gameObject.activeInHierarchy)
            {
                yield return null;
            }
        }
        helpList.Clear();

        // Auto-saves before a non-summon actor's turn, except right after a load or while the
        // loading window is up, and waits until UM.saveLoad.isSaving clears. autoSaved is set to
        // true first, which turns the start-of-turn processing below back on.
        if (turnList.Count > 0 && turnList[0].race != RACE.SUMMON && !isLoaded && !UM.loading.window.activeInHierarchy)
        {
            autoSaved = true;
            GM.SaveGame();
            while (UM.saveLoad.isSaving)
            {
                yield return null;
            }
        }

        if (DeadCount())
        {
            yield break;
        }

        if (turnList.Count == 0)//If All target IDLE, StateChange to True even animation is not Idle at this moment due to the return on deadcount
        {
            TurnEnd();
            yield break;
        }

        // The previous actor is remembered before playableStats changes, so a character that acts
        // again straight away does not repeat its turn speech.
        if (playableStats != null)
        {
            lastPlayedCha = playableStats;
        }
        playableStats = turnList[0];

        // Summons act at once through RunAI and skip the phase change, the start-of-turn
        // processing and the UI refresh that other actors get.
        if (playableStats.race == RACE.SUMMON)
        {
            SortBattleLine(1);
            RunAI();
            yield break;
        }

        if (playableStats.race == RACE.HUMAN)
        {
            battlePhase = BATTLEPHASE.PLAYERTURN;
            playerPhase = PLAYERPHASE.NONE;
        }
        else
        {
            battlePhase = BATTLEPHASE.ENEMYTURN;
            playerPhase = PLAYERPHASE.NONE;
        }

        //SetBattlePhase
        if (autoSaved)
        {
            // CheckBuffDebuff runs with firstTime true unless the command in CmC grants a free
            // action, which applies the SERENITY and CHANNELING ticks. FirstTurn fires once per
            // character per round, buffs are recalculated, and pending damage and healing are
            // settled for everyone. That settlement can put characters into coma or death before
            // the actor moves.
            CheckBuffDebuff(!CmC.freeAction);
            if (!playableStats.isPlayedOnce)
            {
                playableStats.SetActionEvent(ACTOR.Self, false, HAPPEN.FirstTurn, CATEGORY.NONE);
            }
            playableStats.isPlayedOnce = true;
            playableStats.CalculateBuffDebuff();

            SettleDamageHealAllCha();
            yield return null;
        }

        BUI.GetCharacterData(playableStats);
        BUI.SetTurnOrderIcon();
        BUI.TurnOnUI();

        if (playableStats.race == RACE.HUMAN)
        {
            BUI.CommandButtonsPopup();
        }
        //Can't Move
        bool isOvercome = false;
        // A hero who could act normally and whose condition percent is 0 rolls
        // condition.JudgeOvercome. A success suppresses the turn speech further down.
        if (playableStats.race == RACE.HUMAN && !playableStats.CheckComa() && !playableStats.freezed
            && playableStats.cha_State != CHA_STATE.DEAD && playableStats.condition.percent == 0 && !playableStats.confused)
        {
            isOvercome = playableStats.condition.JudgeOvercome(playableStats);
        }
        CheckBuffDebuff(false);//Once again for Overcomeable
        // A comatose, frozen or dead actor cannot move: its line is laid out again, the command
        // buttons are hidden, and IE_PassTurnNothingCouldDo spends one action point and starts the
        // next pass.
        if (playableStats.CheckComa() || playableStats.freezed || playableStats.cha_State == CHA_STATE.DEAD)
        {
            SortBattleLine(1);
            BUI.commandButtons.SetActive(false);
            StartCoroutine(IE_PassTurnNothingCouldDo());
            yield break;
        }
        // A confused hero keeps the turn but loses its buttons, because RunAI chooses its action
        // further down.
        if (playableStats.confused)
        {
            BUI.commandButtons.SetActive(false);
        }

        //If player can move
        playableStats.cha_State = CHA_STATE.PLAYABLE;
        BUI.ShowPlayableEffect();

        // After a short pause the battle is checked again, since the settlement above may have
        // decided it.
        yield return new WaitForSeconds(0.3f);
        if (DeadCount())
        {
            yield break;
        }

        SortBattleLine(1);

        yield return null;

        while (playableStats.ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"))
        {
            yield return null;
        }

        // Monsters run RunAI and show a turn speech when the actor has changed. A confused hero
        // shows a dogmatic speech with a half-second pause, or a turn speech outside a free
        // action, and then goes straight to EXECUTE and RunAI. Any other hero waits for input in
        // WAIT, with autoSaved cleared until the next auto-save.
        if (battlePhase == BATTLEPHASE.ENEMYTURN)
        {
            RunAI();
            if (lastPlayedCha == null || playableStats != lastPlayedCha)
            {
                UM.PopupTurnSpeech(playableStats, playableStats.ChaBUI.barPosition);
            }
        }
        else if (playableStats.confused)
        {
            if (playableStats.isDogmatic)//Dogmatic target is set on Applybuff
            {
                UM.PopupDogmaticSpeech(playableStats, playableStats.ChaBUI.barPosition);
                yield return new WaitForSeconds(0.5f);
            }
            else if (!CmC.freeAction)
            {
                if (lastPlayedCha == null || playableStats != lastPlayedCha)
                {
                    UM.PopupTurnSpeech(playableStats, playableStats.ChaBUI.barPosition);
                }
            }
            playerPhase = PLAYERPHASE.EXECUTE;
            RunAI();
        }
        else
        {
            playerPhase = PLAYERPHASE.WAIT;
            autoSaved = false; //Save Game can be available only left-time after this process

            if (!isOvercome && !CmC.freeAction)
            {
                if (lastPlayedCha == null || playableStats != lastPlayedCha)
                {
                    UM.PopupTurnSpeech(playableStats, playableStats.ChaBUI.barPosition);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes every character's attributes from scratch. Each stats block is reset through
    /// GM.AdjustStats and killCharacters is emptied. Buff attributes and passive effects are then
    /// applied to their targets, followed by per-turn buff effects, broken guard pairs and links,
    /// and freezes. Finally the stun animation is synced, a dead boss sends the other enemies
    /// fleeing, and two achievements are checked. IE_TurnPass's start-of-turn call passes firstTime
    /// true outside a free action; the other calls in this file pass false.
    /// </summary>
    public void CheckBuffDebuff(bool firstTime = false)
    {
        //set Attributes to original
        foreach (CharacterStats cha in chaList)
        {
            GM.AdjustStats(cha.statsDB, cha, true);
            // killCharacters is emptied on every check, so MakeComaDead only sees entries added
            // since the last check.
            cha.killCharacters.Clear();
        }

        //PhysicalUpdate - Can Stackable, Ignorable
        for (int i = 0; i < chaList.Count; i++)
        {
            // Inactive characters, meaning hidden corpses, are skipped. A buff is applied from its
            // owner's point of view: MakeBuffTargetList turns its buffRange into the characters it
            // affects, which may include characters other than the owner.
            if (chaList[i].gameObject.activeSelf == false)
                continue;
            for (int b = chaList[i].buffs.Count - 1; b >= 0; b--)
            {
                buffTargetList = chaList[i].MakeBuffTargetList(chaList[i].buffs[b].buffRange, chaList[i]);
                for (int j = 0; j < buffTargetList.Count; j++)
                {
                    chaList[i].buffs[b].ApplyBuffAttribute(buffTargetList[j]);
                }
            }

            //Passive Buff Setting
            for (int p = 0; p < chaList[i].passives.Count; p++)
            {
                // Passives of a dead or comatose owner contribute nothing. The test sits inside
                // the loop, so it is made once for each passive.
                if (chaList[i].cha_State == CHA_STATE.DEAD || chaList[i].CheckComa())
                {
                    continue;
                }
                buffTargetList = chaList[i].MakeBuffTargetList(chaList[i].passives[p].passiveRange, chaList[i]);
                for (int b = 0; b < buffTargetList.Count; b++)
                {
                    chaList[i].passives[p].ApplyAttributes(buffTargetList[b]);

                    switch (chaList[i].passives[p].passiveType)
                    {
                        // An APPENDAGE passive ties its targets to a parent character found by
                        // statsDB. While the parent is frozen the targets are stunned, and once
                        // the parent is dead they are killed through MakeComaDead, as long as the
                        // passive's owner is still alive.
                        case PASSIVETYPE.APPENDAGE:
                            for (int c = 0; c < chaList.Count; c++)
                            {
                                if (chaList[c].statsDB == chaList[i].passives[p].parentCha)
                                {
                                    if (chaList[c].CheckFREEZE() && chaList[i].cha_State != CHA_STATE.DEAD)
                                    {
                                        buffTargetList[b].ChaAni.stunned = true;
                                        buffTargetList[b].ChaAni.animator.SetBool("StunBool", true);
                                    }
                                    if (chaList[c].cha_State == CHA_STATE.DEAD && chaList[i].cha_State != CHA_STATE.DEAD)
                                    {
                                        MakeComaDead(buffTargetList[b], "Dead");
                                    }
                                }
                            }
                            break;
                        // From round one on, a SENSE passive gives its buff to a target that lacks
                        // it whenever at least one living character of the passive's race exists.
                        // The inner loop stops at the first such character, so the buff is granted
                        // once.
                        case PASSIVETYPE.SENSE:
                            if (battleTurn > 0)
                            {
                                if (!buffTargetList[b].buffs.Exists(x => x.buffName == chaList[i].passives[p].buff.buffName))
                                {
                                    for (int t = 0; t < chaList.Count; t++)
                                    {
                                        if (chaList[t].race == chaList[i].passives[p].race)
                                        {
                                            if (chaList[t].cha_State != CHA_STATE.DEAD)
                                            {
                                                chaList[i].passives[p].buff.InstantBuff(buffTargetList[b], buffTargetList[b], chaList[i].passives[p].buffPowerRatio, buffTargetList[b].ChaBUI.barPosition, false, 1);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        //Debuff Update - Cannot be Stacked, can be ignorable. Lasting for a turn
        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].gameObject.activeSelf == false)
                continue;
            if (chaList[i] == null)
                continue;

            // Second pass over each owner's buffs. It walks backward, the usual pattern when the
            // loop body can remove entries. shed gathers every reason for the buff to end, and the
            // buff is dispelled once at the bottom.
            for (int b = chaList[i].buffs.Count - 1; b >= 0; b--)
            {
                bool shed = false;
                buffTargetList = chaList[i].MakeBuffTargetList(chaList[i].buffs[b].buffRange, chaList[i]);
                for (int j = 0; j < buffTargetList.Count; j++)
                {
                    switch (chaList[i].buffs[b].buffType)
                    {
                        // SERENITY passes its power to each target's HP through SetDeal and plays
                        // its turn effect. This happens only on a firstTime check and only when
                        // the current actor, not the target, is out of coma.
                        case BUFFTYPE.SERENITY:
                            if (firstTime && !playableStats.CheckComa())
                            {
                                buffTargetList[j].SetDeal(PARAMETER.HP, chaList[i].buffs[b].power, chaList[i].buffs[b].maker);
                                GM.PopEffect(chaList[i].buffs[b].turnEffect, buffTargetList[j].ChaAni.hitPosition, buffTargetList[j].transform.localScale, true);
                            }
                            break;
                        // SECURED and DECOY are the two halves of a guard pair; either half is
                        // shed once its partner is dead or in coma.
                        case BUFFTYPE.SECURED:
                            if (chaList[i].buffs[b].decoy.cha_State == CHA_STATE.DEAD || chaList[i].buffs[b].decoy.CheckComa())
                            {
                                shed = true;
                            }
                            break;
                        case BUFFTYPE.DECOY:
                            if (chaList[i].buffs[b].secured.cha_State == CHA_STATE.DEAD || chaList[i].buffs[b].secured.CheckComa())
                            {
                                shed = true;
                            }
                            break;
                        // CHANNELING on HP ticks on each firstTime check. For MELEE or FRIENDLY
                        // range the amount is power plus power times the target's healRecieved,
                        // rounded, e.g. 10 + round(10 * 0.2) = 12. Any other range passes the
                        // result of CalculateDamage to SetDeal instead.
                        case BUFFTYPE.CHANNELING:
                            if (firstTime && !playableStats.CheckComa())
                            {
                                if (chaList[i].buffs[b].parameter == PARAMETER.HP)
                                {
                                    if (chaList[i].buffs[b].buffRange == TARGETRANGE.MELEE || chaList[i].buffs[b].buffRange == TARGETRANGE.FRIENDLY)
                                    {
                                        buffTargetList[j].SetDeal(PARAMETER.HP, chaList[i].buffs[b].power + Mathf.RoundToInt(chaList[i].buffs[b].power * buffTargetList[j].adjust.healRecieved), chaList[i].buffs[b].maker);
                                    }
                                    else
                                    {
                                        buffTargetList[j].SetDeal(chaList[i].buffs[b].CalculateDamage(buffTargetList[j]));
                                    }
                                }
                                if (chaList[i].buffs[b].turnEffect != null)
                                {
                                    GM.PopEffect(chaList[i].buffs[b].turnEffect, buffTargetList[j].ChaAni.hitPosition, buffTargetList[j].transform.localScale, true);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    switch (chaList[i].buffs[b].debuffType)
                    {
                        // FREEZE stuns every target in range through the stunned flag and
                        // StunBool; the animator pass below fires the Stun trigger when it is
                        // needed.
                        case DEBUFFTYPE.FREEZE:
                            buffTargetList[j].ChaAni.stunned = true;
                            buffTargetList[j].ChaAni.animator.SetBool("StunBool", true);
                            break;
                        default:
                            break;
                    }
                }

                //Chainlinked Debuff processs
                if (chaList[i].buffs[b].linkType == BuffLinkType.CHILD || chaList[i].buffs[b].linkType == BuffLinkType.FREIND)
                {
                    //If chain was destroyed, link is destroyed.
                    if (chaList[i].buffs[b].maker.cha_State == CHA_STATE.DEAD || chaList[i].buffs[b].linkedBuff == null)
                    {
                        shed = true;
                    }
                }

                if (shed)
                {
                    chaList[i].buffs[b].Dispel(chaList[i], chaList[i]);
                }
            }
        }

        //Animator Stunned false continue
        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].gameObject.activeSelf == false)
                continue;

            // Brings each animator in line with ChaAni.stunned. A stunned character that is not
            // already in Stun or StunStart gets the Stun trigger. An unstunned character in Stun
            // with StunBool still set has its triggers reset, and StunBool is then cleared.
            if (chaList[i].ChaAni.stunned)
            {
                if (!chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Stun") &&
                    !chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("StunStart"))
                {
                    chaList[i].ChaAni.animator.SetTrigger("Stun");
                    chaList[i].ChaAni.animator.SetBool("StunBool", true);
                }
            }
            else
            {
                if (chaList[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Stun") &&
                   chaList[i].ChaAni.animator.GetBool("StunBool"))
                {
                    chaList[i].ChaAni.ResetTriggers();
                }
                chaList[i].ChaAni.animator.SetBool("StunBool", false);
            }
        }

        // When the first dead boss in enemyList is found, every other enemy goes through
        // MakeComaDead with the Flee animation key; enemies that are already dead return early
        // there.
        for (int i = 0; i < enemyList.Count; i++)
        {
            if (enemyList[i].cha_State == CHA_STATE.DEAD && enemyList[i].statsDB.isBoss)
            {
                foreach(CharacterStats ce in enemyList)
                {
                    if (ce != enemyList[i])
                    {
                        MakeComaDead(ce, "Flee");
                    }
                }
                break;
            }
        }

        // Over10Buffs needs a hero holding more than ten buffs, at least ten of them in
        // CATEGORY.BUFF. Once it unlocks, the loop over heroes ends, so the armor check is not
        // made for that hero or later ones in this call. Gain20Armor needs armor plus
        // additionalArmor of 20 or more, e.g. 15 + 5.
        for(int i = 0; i < playerList.Count; i++)
        {
            //RecordManager(BATTLE_Over10Buffs)
            if (playerList[i].buffs.Count > 10)
            {
                int count = 0;
                for (int j = 0; j < playerList[i].buffs.Count; j++)
                {
                    if (playerList[i].buffs[j].category == CATEGORY.BUFF)
                    {
                        count++;
                    }
                }
                if (count >= 10)
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Over10Buffs);
                    break;
                }
            }


            //RecordManager(BATTLE_Gain20Armor)
            if (playerList[i].armor + playerList[i].additionalArmor >= 20)
            {
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Gain20Armor);
            }
        }
    }

    /// <summary>
    /// Settles pending damage and healing for each member of chaList in list order. Anyone at 0 HP
    /// or flagged for coma or death goes through MakeComaDead. With isEnd, used when leaving a
    /// battle, such characters stay alive at 1 HP instead, unless they are already DEAD. Summons in
    /// summonList are not settled here.
    /// </summary>
    public void SettleDamageHealAllCha(bool isEnd = false)
    {
        for (int i = 0; i < chaList.Count; i++)
        {
            chaList[i].SettleDamageHeal();
            if (chaList[i].HP <= 0 || chaList[i].triggerDead || chaList[i].triggerComa)
            {
                if (isEnd)
                {
                    if (chaList[i].cha_State != CHA_STATE.DEAD)
                    {
                        chaList[i].HP = 1;
                    }
                }
                else
                {
                    MakeComaDead(chaList[i], "Dead");
                }
            }
        }
        for (int i = 0; i < chaList.Count; i++)
        {
            chaList[i].CheckFellInto();
            if (chaList[i].CheckComa())
            {
                chaList[i].HP = 0;//Safe from overheal
            }
        }
        //This should be after above Hp touch. DB in Overkill Contains Another Monster Serving as Evolution
        for (int i = 0; i < chaList.Count; i++)
        {
            chaList[i].CheckFellInto();
        }
    }

    /// <summary>
    /// Closes a round: it recomputes stats, lays out the lines again, clears the actor and the
    /// selection, sets TURNEND, and shows either the round-end text or, for a chained fight, the
    /// new-enemy text. Clearing lastPlayedCha makes the next round's first actor count as a new
    /// actor for the turn speech check.
    /// </summary>
    public void TurnEnd(bool isChainBattle = false)
    {
        CheckBuffDebuff(false);
        SortBattleLine(1);
        BUI.TurnOnUI();
        BUI.turnOrder.SetActive(false);
        BUI.inspectorWindow.gameObject.SetActive(false);
        playableStats = null;
        lastPlayedCha = null;
        battlePhase = BATTLEPHASE.TURNEND;
        playerPhase = PLAYERPHASE.NONE;
        BUI.selectEffectA.SetActive(false);
        BUI.selectEffectB.SetActive(false);
        BUI.battleStateText.enabled = true;
        if (!isChainBattle)
        {
            BUI.battleStateText.text = battleTurn + " " + Localization.Get("TurnEnd") + "!";
        }
        else
        {
            BUI.battleStateText.text = Localization.Get("HereComesNewEnemy");
        }
        BUI.BattleTextPopup(BUI.battleStateText);//Rarely Does not Work if done at the same time(opening DeadBattle Shop Menu)

        // TurnStart runs through Invoke by name one second later, so the round-end banner stays on
        // screen in the meantime.
        Invoke("TurnStart", 1.0f);
    }

    /// <summary>
    /// Runs after DeadCount finds every enemy dead. After 1.5 seconds it records the win and any
    /// boss achievements and credits the surviving heroes. It then does one of three things: moves
    /// on to a chained encounter, continues an Arena_Conquest run, or plays the victory sequence
    /// and opens the result screen.
    /// </summary>
    IEnumerator IE_Victory()
    {
        yield return new WaitForSeconds(1.5f);
        GM.SetGameRecord("Victory", 1);
        var boss = enemyList.Find(x => x.statsDB.isBoss);
        if (boss != null)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.KILL_AnyBoss);
            // The boss-specific achievement key is KILL_ followed by the boss's statsDB asset
            // name.
            RecordManager.Instance.UnlockAchievementByKey("KILL_" + boss.statsDB.name);
        }

        foreach (CharacterStats cha in playerList)
        {
            if(cha.cha_State != CHA_STATE.DEAD)
            {
                cha.SetRecord("Victory", 1);
            }
        }

        // A chained encounter replaces monsterDB and returns here. IE_StartChainBattle then swaps
        // the enemy side while the heroes keep their state.
        if (monsterDB.chainBattle != null)
        {
            monsterDB = monsterDB.chainBattle;
            StartCoroutine(IE_StartChainBattle());
            yield break;
        }


        //랭킹 결산
        if (GM.playingQuest.name == "Arena_Conquest")
        {
            // Arena_Conquest continues up to 20 wins. The streak is raised first, so a win at
            // streak 19 makes it 20 and ends the run through IE_FinishArenaBattle, while any lower
            // streak draws the next fight.
            winStreak += 1;
            if (winStreak < 20)
            {
                SetMonsterDBLevelByStreak();
                StartCoroutine(IE_StartChainBattle());
                yield break;
            }
            else
            {
                StartCoroutine(IE_FinishArenaBattle(true));
                yield break;
            }
        }

        //Victory
        SetBattleEnd("Victory");
        SoundManager.Instance.PlayMusic("Victory");
        BUI.TurnOffUI();

        // The boss victory banner shows for two seconds when monsterDB.GetBossChaDB reports a
        // boss, before the switches and hero animations.
        if (monsterDB.GetBossChaDB().isBoss)
        {
            BUI.battleStateText.enabled = false;

            BUI.bossVictoryText.SetActive(true);
            yield return new WaitForSeconds(2f);
        }

        // A victory switch with a non-empty key is set in GM to its isDone value.
        if (monsterDB.victorySwitch.key != string.Empty)
        {
            GM.AdjustSwitch(monsterDB.victorySwitch.key, monsterDB.victorySwitch.isDone);
        }

        // liveHero starts as a copy of playerList, so removing entries from it leaves the party
        // list intact. Heroes holding a CHANNELING buff switch back to their first animator, and a
        // frame passes before the Victory triggers below.
        List<CharacterStats> liveHero = new List<CharacterStats>(playerList);
        for (int i = liveHero.Count - 1; i >= 0; i--)
        {
            for(int b = 0; b < liveHero[i].buffs.Count; b++)
            {
                if(liveHero[i].buffs[b].buffType == BUFFTYPE.CHANNELING)
                {
                    liveHero[i].ChaAni.ChangeAnimator(0);
                    break;
                }
            }
        }

        yield return null;
        // Heroes at 0 HP or DEAD are dropped from liveHero. The rest lose StunBool, a druid idling
        // in Idle2 has its animator rebound, and each gets the Victory trigger. One of them is
        // then picked at random for the victory speech.
        for (int i = liveHero.Count - 1; i >= 0; i--)
        {
            if (liveHero[i].HP == 0 || liveHero[i].cha_State == CHA_STATE.DEAD)
            {
                liveHero.Remove(liveHero[i]);
                continue;
            }
            //Remove Freeze state
            liveHero[i].ChaAni.animator.SetBool("StunBool", false);

            if (liveHero[i].job == JOB.DRUID)
            {
                if (liveHero[i].ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle2"))
                {
                    liveHero[i].ChaAni.animator.Rebind();
                }
            }

            liveHero[i].ChaAni.animator.SetTrigger("Victory");
        }

        int rand = Random.Range(0, liveHero.Count);
        UM.PopupBattleSpeech(liveHero[rand], liveHero[rand].ChaBUI.barPosition, "Victory", TEXTCOLOR.WHITE, 1, 3);

        // survived counts heroes that are not dead, not in coma and not familiars. LoneSurvivor
        // unlocks when the count is exactly 1 and GM.CheckSwitchConditions for
        // Quest_Main_SearchTotem returns true.
        int survived = 0;
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].cha_State != CHA_STATE.DEAD && !playerList[i].CheckComa() && playerList[i].job != JOB.FAMILIAR)
            {
                survived++;
            }
        }
        if (GameManager.Instance.CheckSwitchConditions("Quest_Main_SearchTotem", false) && survived == 1)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_LoneSurvivor);
        }

        // Coma is dispelled from every hero before settlement. A hero lifted out of coma at 0 HP
        // then reaches SettleDamageHealAllCha(true) and leaves the battle with 1 HP.
        List<CATEGORY> cateList = new List<CATEGORY>();
        cateList.Add(CATEGORY.COMA);
        foreach (var cha in playerList)
        {
            cha.DispelBuff(cateList, cha.ChaBUI.barPosition);
        }

        //Move buffs to hero slot
        CopyBattleBuffDurationToEntry(true);
        // Battle buffs have already been copied out. isEnd keeps anyone who would fall at this
        // point at 1 HP instead of sending them into coma.
        SettleDamageHealAllCha(true);
        UM.ShowBattleResult();
        if (GM.wasRetried)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_RetryWin);
        }
    }

    /// <summary>
    /// Handles a lost battle: arena quests go to IE_FinishArenaBattle(false) and every other quest
    /// goes to IE_BattleLost. DeadCount reaches this method through Invoke by name.
    /// </summary>
    public void BattleLost()
    {
        if (GM.playingQuest.name.Contains("Arena"))
        {
            StartCoroutine(IE_FinishArenaBattle(false));
        }
        else
        {
            StartCoroutine(IE_BattleLost());
        }
        RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_BattleLost);
    }

    /// <summary>
    /// Shows the ArenaFinished text, waits 1.5 seconds, then leaves through QuitArena with the
    /// result.
    /// </summary>
    IEnumerator IE_FinishArenaBattle(bool isVictory)
    {
        SetBattleEnd("ArenaFinished");
        yield return new WaitForSeconds(1.5f);
        QuitArena(isVictory);
    }

    /// <summary>
    /// Shows the loss text and sound and writes 0 to each enemy's Killed_ game record. After 1.5
    /// seconds it plays the defeat dialog on any difficulty except Hard, then shows the lost-battle
    /// buttons.
    /// </summary>
    IEnumerator IE_BattleLost()
    {
        SetBattleEnd("BattleLost");
        SoundManager.Instance.PlaySound("BattleLost");
        foreach (var enemy in enemyList)
        {
            GM.SetGameRecord("Killed_" + enemy.characterName, 0);
        }
        yield return new WaitForSeconds(1.5f);
        if (GM.difficulty != GameDifficulty.Hard)
        {
            var dialog = GM.GetDialog("Dialog_Battle_Defeat", true);
            if (dialog != null)
            {
                BUI.TurnOffUI();
                BUI.battleStateText.enabled = false;
                UM.StartDialog(dialog);
                while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
                {
                    yield return null;
                }
                BUI.TurnOnUI();
                BUI.battleStateText.enabled = true;
                yield return new WaitForSeconds(0.5f);
            }
        }

        BUI.SetLostButtons();
    }

    /// <summary>
    /// End-of-battle state shared by wins and losses: it hides the turn order, inspector, command
    /// buttons and selection effects, clears the actor, sets BATTLEEND, shows the localized text at
    /// size 120, and stops the music.
    /// </summary>
    void SetBattleEnd(string text)
    {
        BUI.TurnOnUI();
        BUI.turnOrder.SetActive(false);
        BUI.inspectorWindow.gameObject.SetActive(false);
        BUI.commandButtons.SetActive(false);
        playableStats = null;
        battlePhase = BATTLEPHASE.BATTLEEND;
        playerPhase = PLAYERPHASE.NONE;
        BUI.selectEffectA.SetActive(false);
        BUI.selectEffectB.SetActive(false);
        BUI.battleStateText.enabled = true;
        BUI.battleStateText.fontSize = 120;
        BUI.battleStateText.text = Localization.Get(text);
        BUI.BattleTextPopup(BUI.battleStateText);
        SoundManager.Instance.music.Stop();
    }

    /// <summary>
    /// Decides whether the battle is over; when it is, it starts the outcome and returns true. A
    /// hero-made summon that still has speed above 0 in turnList postpones the decision. Heroes are
    /// checked first: when every hero is dead or in coma, BattleLost runs after 1.5 seconds, so a
    /// wipe on both sides counts as a loss, and an empty playerList counts as all heroes down.
    /// Victory needs every enemy to be DEAD; coma does not count.
    /// </summary>
    public bool DeadCount()
    {
        if (turnList.Exists (x => x.race == RACE.SUMMON && x.summonMaker != null && x.summonMaker.race == RACE.HUMAN && x.status.speed > 0))//Wait until Summon is off
        {
            return false;
        }
        else
        {
            int downHeroes = 0;
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].cha_State == CHA_STATE.DEAD || playerList[i].CheckComa())
                {
                    downHeroes++;
                }
            }
            if (downHeroes >= playerList.Count)
            {
                SortBattleLine(1);
                Invoke("BattleLost", 1.5f);
                return true;
            }

            int deadEnemies = 0;
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].cha_State == CHA_STATE.DEAD)
                {
                    deadEnemies++;
                }
            }
            if (deadEnemies >= enemyList.Count)
            {
                SortBattleLine(1);
                StartCoroutine(IE_Victory());
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Replaces the enemy side for a chained or arena fight. It destroys the non-summon enemies and
    /// removes them from chaList, then plays the encounter's opening dialog (battleDialogs[0]) or
    /// the win-streak text. The new lines are spawned with their UI and skills, marked PLAYDONE so
    /// they do not act in the current round, and the round is closed with TurnEnd(true).
    /// </summary>
    IEnumerator IE_StartChainBattle()
    {
        foreach (var cha in enemyList)
        {
            if (cha.race != RACE.SUMMON)
            {
                Destroy(cha.gameObject);
                chaList.Remove(cha);
            }
        }

        enemyList.Clear();
        BUI.commandWindow.gameObject.SetActive(false);
        BUI.enemyInspector.gameObject.SetActive(false);

        if (monsterDB.battleDialogs.Count > 0 && monsterDB.battleDialogs[0] != null)//Not Only Boss Dialog but Others Color Text can be here
        {
            if (GM.GetDialog(monsterDB.battleDialogs[0].name, true) != null)
            {
                BUI.TurnOffUI();
                UM.StartDialog(GM.GetDialog(monsterDB.battleDialogs[0].name, true));
                while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
                {
                    yield return null;
                }
                BUI.TurnOnUI();
                yield return new WaitForSeconds(0.5f);
            }
        }
        else
        {
            // The WinStreak text carries an (n) placeholder that is replaced by the streak, so a
            // streak of 3 shows 3 in its place.
            BUI.battleStateText.enabled = true;
            BUI.battleStateText.text = Localization.Get("WinStreak");
            BUI.battleStateText.text = BUI.battleStateText.text.Replace("(n)", winStreak.ToString());
            BUI.BattleTextPopup(BUI.battleStateText);
            yield return new WaitForSeconds(1);
            BUI.battleStateText.enabled = false;
        }

        // The new encounter spawns with IDs from 10 and 20 again, the same as the first fight,
        // because the old enemies were destroyed above.
        InstantMonster(monsterDB);
        SortTurnbySpeed();

        //Create enemy UIs
        foreach (var mon in enemyList)
        {
            if (mon.cha_State != CHA_STATE.DEAD)
            {
                BUI.CreateCharacterUI(mon);
                InstantSkillList(mon);
                mon.ChaAni.animator.SetTrigger("Awake");
                mon.cha_State = CHA_STATE.PLAYDONE;
            }
        }

        CheckBuffDebuff(false);
        BUI.SetTurnOrderIcon();
        TurnEnd(true);
    }

    /// <summary>
    /// Decides whether playableStats may use skill now. It checks, in order, the cost,
    /// basic-attack-only buffs, the actor's line, line targets, ally count for NOSELF, room for
    /// summons, revive and merge partners, buff or dispel targets, living-count limits, target race
    /// and required job. The first failed check returns false; when a CommandButton is given, most
    /// failures also write the reason (BANNED, FRONT, BACK or TARGET) into its cost. RunAI passes
    /// null.
    /// </summary>
    public bool CalculateSkillCondition(SkillParameter skill, CommandButton cmb)//Unusable commands in current situation
    {

        if (!skill.CalculateCost(playableStats, cmb))
        {
            return false;//CommandButton's isNotUsed will be true if didn't have enough resource
        }

        // A CONFUSE debuff with onlyBasicAttack bans every non-basic skill, ultimates included.
        // Any other buff with onlyBasicAttack bans only non-basic skills with no ultimate cost
        // (costUlt 0), so ultimates stay usable.
        for (int i = 0; i < playableStats.buffs.Count; i++)
        {
            if (playableStats.buffs[i].debuffType == DEBUFFTYPE.CONFUSE)
            {
                if (playableStats.buffs[i].onlyBasicAttack && !skill.basicAttack)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.BANNED;
                    }
                    return false;
                }
            }
            else if (playableStats.buffs[i].onlyBasicAttack && !skill.basicAttack && skill.costUlt == 0)
            {
                if (cmb != null)
                {
                    cmb.cost = COST.BANNED;
                }
                return false;
            }
        }

        // FRONTONLY skills need the actor on the front line, and BACKONLY skills need it on the
        // back line.
        if (skill.skillPosition == SKILLPOSITION.FRONTONLY && playableStats.cha_Position == CHA_POSITION.BACKLINE)
        {
            if (cmb != null)
            {
                cmb.cost = COST.FRONT;
            }
            return false;
        }
        if (skill.skillPosition == SKILLPOSITION.BACKONLY && playableStats.cha_Position == CHA_POSITION.FRONTLINE)
        {
            if (cmb != null)
            {
                cmb.cost = COST.BACK;
            }
            return false;
        }
        // A front-line skill aimed at the enemy and used by a non-hero needs at least one
        // front-line hero who is neither in coma nor dead. The loop breaks on the first such hero
        // and fails on reaching the last hero without one; an empty playerList runs no iterations
        // and passes. A confused hero needs at least two front-line enemies.
        if (skill.targetNumber == TARGETNUMBER.FRONTLINE && skill.targetRange != TARGETRANGE.FRIENDLY)//Range is enemy
        {
            if (playableStats.race != RACE.HUMAN)
            {
                for (int i = 0; i < playerList.Count; i++)
                {
                    if (playerList[i].cha_Position == CHA_POSITION.FRONTLINE && !playerList[i].CheckComa() && playerList[i].cha_State != CHA_STATE.DEAD)
                    {
                        break;
                    }
                    else if (i == playerList.Count - 1)//EndOfList
                    {
                        return false;
                    }
                }
            }
            else if (playableStats.confused)
            {
                if (frontEnemyList.Count < 2)//Can't allow attack monster itself
                {
                    return false;
                }
            }
        }
        // Same rule for the back line: a non-hero needs a living, conscious back-line hero, and a
        // confused hero needs at least two back-line enemies.
        if (skill.targetNumber == TARGETNUMBER.BACKLINE && skill.targetRange != TARGETRANGE.FRIENDLY)//Range is enemy
        {
            if (playableStats.race != RACE.HUMAN)
            {
                for (int i = 0; i < playerList.Count; i++)
                {
                    if (playerList[i].cha_Position == CHA_POSITION.BACKLINE && !playerList[i].CheckComa() && playerList[i].cha_State != CHA_STATE.DEAD)
                    {
                        break;
                    }
                    else if (i == playerList.Count - 1)
                    {
                        return false;
                    }
                }
            }
            else if (playableStats.confused)
            {
                if (backEnemyList.Count < 2)
                {
                    return false;
                }
            }
        }
        // A NOSELF friendly skill needs at least two candidates on the actor's side, counted by
        // CheckTargetNumber: dead ones never count, and comatose ones count only when the skill
        // dispels COMA. With three heroes, one dead and one in coma, a non-revive skill counts 1
        // and is refused.
        if (skill.targetNumber == TARGETNUMBER.NOSELF && skill.targetRange == TARGETRANGE.FRIENDLY)//Range is not Ally but Enemy because target is additional
        {
            if (playableStats.race == RACE.HUMAN)
            {
                if (CheckTargetNumber(playerList, skill.dispels.Contains(CATEGORY.COMA)) <= 1)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
            else if (CheckTargetNumber(enemyList, skill.dispels.Contains(CATEGORY.COMA)) <= 1)
            {
                if (cmb != null)
                {
                    cmb.cost = COST.TARGET;
                }
                return false;
            }
        }
        // Monster summons stop once summonedMonster reaches maxSummonedMonster, 10 by default, or
        // when the requested enemy line already holds three. Familiar summons are banned only when
        // both hero lines hold three.
        if (skill.summonType == SUMMONTYPE.MONSTER)
        {
            if (summonedMonster >= maxSummonedMonster)
            {
                return false;
            }
            if (frontEnemyList.Count >= 3 && skill.summonPosition == CHA_POSITION.FRONTLINE)
            {
                return false;
            }
            if (backEnemyList.Count >= 3 && skill.summonPosition == CHA_POSITION.BACKLINE)
            {
                return false;
            }
        }
        if (skill.summonType == SUMMONTYPE.FAMILIAR)
        {
            if (frontPlayerList.Count >= 3 && backPlayerList.Count >= 3)
            {
                if (cmb != null)
                {
                    cmb.cost = COST.BANNED;
                }
                return false;
            }
        }
        // A revive needs at least one DEAD entry in enemyList, and a MERGE by a monster needs
        // another living enemy that shares its statsDB. Both loops break on a match and fail at
        // the last index, so an empty enemyList passes.
        if (skill.summonType == SUMMONTYPE.REVIVE)
        {
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].cha_State == CHA_STATE.DEAD)
                {
                    break;
                }
                else if (i == enemyList.Count - 1)
                {
                    return false;
                }
            }
        }
        if (skill.attackType == ATTACKTYPE.MERGE && playableStats.race != RACE.HUMAN)
        {
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (!(enemyList[i] == playableStats) && enemyList[i].statsDB == playableStats.statsDB &&
                    enemyList[i].cha_State != CHA_STATE.DEAD)
                {
                    break;
                }
                else if (i == enemyList.Count - 1)
                {
                    return false;
                }
            }
        }
        // Skills tied to a buff, or limited to dispellable targets, need CheckBuffTarget or
        // CheckDispelSkillTarget to find someone. Both pick at random, so here they only answer
        // whether any target exists.
        if (skill.targetBuff != null && CheckBuffTarget(skill) == null)
        {
            if (cmb != null)
            {
                cmb.cost = COST.TARGET;
            }
            return false;
        }

        if (skill.isOnlyDispelable && CheckDispelSkillTarget(skill) == null)
        {
            if (cmb != null)
            {
                cmb.cost = COST.TARGET;
            }
            return false;
        }

        // mobLeftCondition is compared with the number of enemies not DEAD: a positive value is a
        // minimum and a negative value a maximum. With 3 enemies left, 2 passes and -2 fails; with
        // 1 left, 2 fails and -2 passes. Zero turns the check off.
        if (skill.mobLeftCondition != 0)
        {
            int left = 0;
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].cha_State != CHA_STATE.DEAD)
                {
                    left++;
                }
            }
            if (skill.mobLeftCondition > 0)
            {
                if (skill.mobLeftCondition > left)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
            else
            {
                if (Mathf.Abs(skill.mobLeftCondition) < left)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
        }

        // playerLeftCondition follows the same rule, counting heroes who are neither dead nor in
        // coma.
        if (skill.playerLeftCondition != 0)
        {
            int left = 0;
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].cha_State != CHA_STATE.DEAD && !playerList[i].CheckComa())
                {
                    left++;
                }
            }
            if (skill.playerLeftCondition > 0)
            {
                if (skill.playerLeftCondition > left)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
            else
            {
                if (Mathf.Abs(skill.playerLeftCondition) < left)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
        }

        // targetRace needs a living enemy of that race. jobExist needs a hero of that job who is
        // not DEAD, comatose heroes included. Both loops fail at the last index and pass on an
        // empty list.
        if (skill.targetRace != RACE.NONE)
        {
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].race == skill.targetRace && enemyList[i].cha_State != CHA_STATE.DEAD)
                {
                    break;
                }
                else if (i == enemyList.Count - 1)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
        }

        if (skill.jobExist != JOB.NONE)
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].job == skill.jobExist && playerList[i].cha_State != CHA_STATE.DEAD)
                {
                    break;
                }
                else if (i == playerList.Count - 1)
                {
                    if (cmb != null)
                    {
                        cmb.cost = COST.TARGET;
                    }
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Called with the chosen target. It stores the target in targetedStats and as the last target
    /// for that side, which SetTargetPhase uses as the next default selection. A hero actor moves
    /// to EXECUTE, and the action starts.
    /// </summary>
    public void ExecuteCommand(CharacterStats target)
    {
        targetedStats = target;
        if (target.race == RACE.HUMAN)
        {
            lastTarget_player = target;
        }
        else
        {
            lastTarget_enemy = target;
        }
        if (playableStats.race == RACE.HUMAN)
        {
            playerPhase = PLAYERPHASE.EXECUTE;
        }

        ExecuteAction();
        UM.CloseCommandBG(false);
    }

    /// <summary>
    /// Builds targetedStatsList for CmC around targetedStats. SELF, NOSELF and ONE start with the
    /// target itself; line, pierce and group kinds add matching members of chaList from the
    /// target's side, or from both sides when the range is ALL. Anyone dead, comatose (unless the
    /// command dispels COMA), not dispellable for a dispel-only command, of the wrong race, or
    /// holding DEATHRATTLE is removed, the original target included. Harmful commands then pull in
    /// guards and stigma holders, and the list is de-duplicated and sorted.
    /// </summary>
    public void MakeTargetList(bool isChainAttack = false)
    {
        targetedStatsList.Clear();

        if (CmC.targetNumber == TARGETNUMBER.SELF || CmC.targetNumber == TARGETNUMBER.NOSELF || CmC.targetNumber == TARGETNUMBER.ONE)
        {
            targetedStatsList.Add(targetedStats);
        }

        for (int i = 0; i < chaList.Count; i++)
        {
            // Guard flags are cleared on every character at each build, so the decoy, secured and
            // intercept steps below start from a clean state.
            chaList[i].secured = false;
            chaList[i].decoyed = false;

            //one line
            if (CmC.targetNumber == TARGETNUMBER.ONELINE && targetedStats.cha_Position == chaList[i].cha_Position && targetedStats.CompareTag(chaList[i].tag))
            {
                targetedStatsList.Add(chaList[i]);
            }
            //frontLine
            if (CmC.targetNumber == TARGETNUMBER.FRONTLINE && chaList[i].cha_Position == CHA_POSITION.FRONTLINE && targetedStats.CompareTag(chaList[i].tag))
            {
                targetedStatsList.Add(chaList[i]);
            }
            //Back Line
            if (CmC.targetNumber == TARGETNUMBER.BACKLINE && chaList[i].cha_Position == CHA_POSITION.BACKLINE && targetedStats.CompareTag(chaList[i].tag))
            {
                targetedStatsList.Add(chaList[i]);
            }
            // PIERCE hits a column. SortBattleLine gives front and back slots of one column
            // numbers that differ by 10, so targeting slot 2 also takes slot 12, and targeting 12
            // also takes 2. A middle-row slot such as 7 has no partner.
            if (CmC.targetNumber == TARGETNUMBER.PIERCE)
            {
                if (targetedStats.CompareTag(chaList[i].tag) && chaList[i].positionNumber == targetedStats.positionNumber + 10 ||
                    targetedStats.CompareTag(chaList[i].tag) && chaList[i].positionNumber == targetedStats.positionNumber ||
                    targetedStats.CompareTag(chaList[i].tag) && chaList[i].positionNumber == targetedStats.positionNumber - 10)
                {
                    targetedStatsList.Add(chaList[i]);
                }
            }
            // ALL, RANDOM and RANDOMONE gather the whole side of targetedStats, or every character
            // when targetRange is ALL.
            if (CmC.targetNumber == TARGETNUMBER.ALL || CmC.targetNumber == TARGETNUMBER.RANDOM || CmC.targetNumber == TARGETNUMBER.RANDOMONE)
            {
                if (CmC.targetRange != TARGETRANGE.ALL)
                {
                    if (targetedStats.CompareTag(chaList[i].tag))
                    {
                        targetedStatsList.Add(chaList[i]);
                    }
                }
                else
                {
                    targetedStatsList.Add(chaList[i]);
                }
            }

            // The filters run in the same loop, right after this character's own additions. The
            // target added before the loop is therefore also tested when its turn in chaList
            // comes.
            if (chaList[i].cha_State == CHA_STATE.DEAD)
            {
                targetedStatsList.Remove(chaList[i]);
            }
            if (chaList[i].CheckComa() && !CmC.dispels.Contains(CATEGORY.COMA))//cannot be target if coma unless it's for revive
            {
                targetedStatsList.Remove(chaList[i]);
            }

            if (CmC.isOnlyDispelable && !chaList[i].CheckBuffCategory(CmC.dispels))
            {
                targetedStatsList.Remove(chaList[i]);
            }

            if (CmC.targetRace != RACE.NONE && chaList[i].race != CmC.targetRace)
            {
                targetedStatsList.Remove(chaList[i]);
            }

            for (int b = 0; b < chaList[i].buffs.Count; b++)
            {
                if (chaList[i].buffs[b].buffType == BUFFTYPE.DEATHRATTLE)
                {
                    targetedStatsList.Remove(chaList[i]);
                    break;
                }
            }
        }

        // After filtering, RANDOMONE keeps one random member of the list.
        if (CmC.targetNumber == TARGETNUMBER.RANDOMONE)
        {
            int randomIndex = Random.Range(0, targetedStatsList.Count);
            CharacterStats tar = targetedStatsList[randomIndex];
            targetedStatsList.Clear();
            targetedStatsList.Add(tar);
        }

        // Guard redirections apply only to harmful commands: decoys for SECURED targets, DECOY
        // holders covering a listed partner, at most one interceptor, and stigma holders.
        if (CmC.attackType == ATTACKTYPE.DAMAGE || CmC.attackType == ATTACKTYPE.DEBUFF || CmC.attackType == ATTACKTYPE.DAMAGEDEBUFF)
        {
            AddDecoyTarget();
            AddSecuredTarget();
            AddInterceptTarget(isChainAttack);
            AddStigmaTarget();
        }



        // Distinct removes anyone the guard steps added twice. A MELEE or RANGED command never
        // hits its own executor, even when a guard step pulled it in.
        targetedStatsList = targetedStatsList.Distinct().ToList();
        if ((targetedStatsList.Contains(CmC.commandExecuter) && CmC.targetRange == TARGETRANGE.MELEE) ||
            (targetedStatsList.Contains(CmC.commandExecuter) && CmC.targetRange == TARGETRANGE.RANGED))
        {
            targetedStatsList.Remove(CmC.commandExecuter);
        }

        // Targets are ordered by z, highest first, except for PIERCE, which is ordered along x:
        // descending when the target is a monster, ascending when it is a hero.
        if (CmC.targetNumber != TARGETNUMBER.PIERCE)
        {
            targetedStatsList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.transform.position.z.CompareTo(o1.transform.position.z); });
        }
        else
        {
            if (targetedStats.race != RACE.HUMAN)
            {
                targetedStatsList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.transform.position.x.CompareTo(o1.transform.position.x); });
            }
            else
            {
                targetedStatsList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o1.transform.position.x.CompareTo(o2.transform.position.x); });
            }
        }
    }

    /// <summary>
    /// For each target holding a SECURED buff, adds its decoy partner and flags the pair (target
    /// secured, decoy decoyed), raising a Decoy action event on both. The decoy must be alive,
    /// conscious, not the actor, not already listed and not flagged, and the target must not carry
    /// stigma. The outer loop also visits the decoys it adds, but their decoyed flag stops them
    /// from calling a decoy of their own. Each target uses at most one SECURED buff.
    /// </summary>
    public void AddDecoyTarget()
    {
        for (int t = 0; t < targetedStatsList.Count; t++)
        {
            for (int b = 0; b < targetedStatsList[t].buffs.Count; b++)
            {
                if (targetedStatsList[t].buffs[b].buffType == BUFFTYPE.SECURED && !targetedStatsList[t].decoyed && !targetedStatsList[t].secured && !targetedStatsList.Contains(targetedStatsList[t].buffs[b].decoy)
                    && targetedStatsList[t].buffs[b].decoy != playableStats && !targetedStatsList[t].buffs[b].decoy.CheckComa() && !targetedStatsList[t].CheckStigma() && targetedStatsList[t].buffs[b].decoy.cha_State != CHA_STATE.DEAD
                    && !targetedStatsList[t].buffs[b].decoy.secured && !targetedStatsList[t].buffs[b].decoy.decoyed)
                {
                    targetedStatsList.Add(targetedStatsList[t].buffs[b].decoy);
                    targetedStatsList[t].SetActionEvent(ACTOR.Self, true, HAPPEN.Decoy, CATEGORY.NONE);
                    targetedStatsList[t].secured = true;
                    targetedStatsList[t].buffs[b].decoy.SetActionEvent(ACTOR.Self, false, HAPPEN.Decoy, CATEGORY.NONE);
                    targetedStatsList[t].buffs[b].decoy.decoyed = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The reverse link: a character holding a DECOY buff whose secured partner is already a target
    /// joins the list. It must be on the side opposite the executor, alive, conscious, not the
    /// actor, free of stigma, and neither it nor its partner may already be flagged.
    /// </summary>
    public void AddSecuredTarget()
    {
        for (int i = 0; i < chaList.Count; i++)
        {
            for (int b = 0; b < chaList[i].buffs.Count; b++)
            {
                if (chaList[i].buffs[b].buffType == BUFFTYPE.DECOY && targetedStatsList.Contains(chaList[i].buffs[b].secured)
                    && !chaList[i].CompareTag(CmC.commandExecuter.tag)
                    && !chaList[i].CheckStigma() && !chaList[i].decoyed && !chaList[i].secured && !targetedStatsList.Contains(chaList[i])
                    && chaList[i] != playableStats && !chaList[i].CheckComa() && chaList[i].cha_State != CHA_STATE.DEAD
                     && !chaList[i].buffs[b].secured.secured && !chaList[i].buffs[b].secured.decoyed)
                {
                    targetedStatsList.Add(chaList[i]);
                    chaList[i].SetActionEvent(ACTOR.Self, false, HAPPEN.Decoy, CATEGORY.NONE);
                    chaList[i].decoyed = true;
                    chaList[i].buffs[b].secured.SetActionEvent(ACTOR.Self, true, HAPPEN.Decoy, CATEGORY.NONE);
                    chaList[i].buffs[b].secured.secured = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Lets one interceptor step in. The first character with an INTERCEPT passive that is free
    /// (alive, conscious, not the actor, not listed, not flagged, no stigma), and whose passive
    /// accepts a same-side target through JudgeParameterRatio, joins the list, and the method
    /// returns. A normal attack rolls the passive's chance; a chain attack instead requires an
    /// earlier Decoy event. A passive with parentCha only guards characters built from that
    /// statsDB.
    /// </summary>
    public void AddInterceptTarget(bool isChainAttack=false)
    {
        for (int i = 0; i < chaList.Count; i++)
        {
            for (int p = 0; p < chaList[i].passives.Count; p++)
            {
                if (chaList[i].passives[p].passiveType == PASSIVETYPE.INTERCEPT && !chaList[i].CheckComa() && chaList[i] != playableStats && chaList[i].cha_State != CHA_STATE.DEAD
                    && !chaList[i].CheckStigma() && !targetedStatsList.Contains(chaList[i]) && !chaList[i].decoyed && !chaList[i].secured)
                {
                    for (int t = 0; t < targetedStatsList.Count; t++)
                    {
                        if (chaList[i].passives[p].JudgeParameterRatio(targetedStatsList[t]) && !targetedStatsList[t].secured && !targetedStatsList[t].decoyed
                             && targetedStatsList[t].CompareTag(chaList[i].tag) && !targetedStatsList[t].passives.Contains(chaList[i].passives[p]))
                        {
                            if ((!isChainAttack && chaList[i].passives[p].JudgeChance()) || (isChainAttack && chaList[i].CheckActionEvent(ACTOR.Self, false, HAPPEN.Decoy, CATEGORY.NONE)))
                            {
                                if (chaList[i].passives[p].parentCha != null && targetedStatsList[t].statsDB != chaList[i].passives[p].parentCha)
                                {
                                    continue;
                                }
                                targetedStatsList.Add(chaList[i]);
                                chaList[i].SetActionEvent(ACTOR.Self, false, HAPPEN.Decoy, CATEGORY.NONE);
                                chaList[i].decoyed = true;
                                targetedStatsList[t].SetActionEvent(ACTOR.Self, true, HAPPEN.Decoy, CATEGORY.NONE);
                                targetedStatsList[t].secured = true;
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every character with stigma on the side opposite the executor joins the list, unless the
    /// executor is a summon.
    /// </summary>
    public void AddStigmaTarget()
    {
        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].CheckStigma() && !chaList[i].CompareTag(CmC.commandExecuter.tag) && CmC.commandExecuter.race != RACE.SUMMON)
            {
                targetedStatsList.Add(chaList[i]);
            }
        }
    }

    /// <summary>
    /// Applies CmC to list and settles everything it caused. Each target runs its own
    /// CalculateImpact with its index. Line shuffles, the self buff and any reversal restore
    /// follow. The targets and the executor are then settled, deaths are processed and kill-chain
    /// bonuses granted. Last come summons, familiars, transformations and revives, and the summoner
    /// may change line. The executor is appended to list for settlement and removed again
    /// afterwards.
    /// </summary>
    public void CalculateImpact(List<CharacterStats> list)
    {
        AC.HitTimeScale();
        if (CmC.ConsumeItem())
        {
            CmC.commandExecuter.SetActionEvent(ACTOR.Self, true, HAPPEN.UseItem, CATEGORY.NONE);
        }

        for (int i = 0; i < list.Count; i++)
        {
            // For RANDOM, the loop variable is replaced by a random index and the loop breaks
            // after one hit, so a list of three gets exactly one impact, on whichever entry is
            // drawn.
            if (CmC.targetNumber == TARGETNUMBER.RANDOM)
            {
                i = Random.Range(0, list.Count);
            }
            list[i].CalculateImpact(CmC, i);

            if (CmC.targetNumber == TARGETNUMBER.RANDOM)
            {
                break;
            }
        }

        if (CmC.shuffleLine)
        {
            // A shuffle on ALL re-deals the whole party: everyone is set to the front line, then
            // floor(n/2) heroes picked at random move to the back, so 5 heroes end as 3 front and
            // 2 back. It uses playerList, fallen members included, whichever side was targeted.
            if (CmC.targetNumber == TARGETNUMBER.ALL)
            {
                List<CharacterStats> aliveHeroes = new List<CharacterStats>(playerList);
                foreach (var hero in aliveHeroes)
                {
                    hero.cha_Position = CHA_POSITION.FRONTLINE;
                }
                var half = Mathf.FloorToInt(aliveHeroes.Count * 0.5f);
                for (int i = 0; i < half; i++)
                {
                    int randomIndex = Random.Range(0, aliveHeroes.Count);
                    aliveHeroes[randomIndex].cha_Position = CHA_POSITION.BACKLINE;
                    aliveHeroes.Remove(aliveHeroes[randomIndex]);
                }
            }
            else if (CmC.targetNumber == TARGETNUMBER.ONE || CmC.targetNumber == TARGETNUMBER.NOSELF)
            {
                // A single-target shuffle moves each target to the other line when that line holds
                // fewer than three, using the line lists from the last SortBattleLine; if the
                // other line is full the target stays.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].cha_Position == CHA_POSITION.BACKLINE)
                    {
                        if (list[i].race == RACE.HUMAN)
                        {
                            if (frontPlayerList.Count < 3)
                            {
                                list[i].cha_Position = CHA_POSITION.FRONTLINE;
                            }
                        }
                        else
                        {
                            if (frontEnemyList.Count < 3)
                            {
                                list[i].cha_Position = CHA_POSITION.FRONTLINE;
                            }
                        }
                    }
                    else
                    {
                        if (list[i].race == RACE.HUMAN)
                        {
                            if (backPlayerList.Count < 3)
                            {
                                list[i].cha_Position = CHA_POSITION.BACKLINE;
                            }
                        }
                        else
                        {
                            if (backEnemyList.Count < 3)
                            {
                                list[i].cha_Position = CHA_POSITION.BACKLINE;
                            }
                        }
                    }
                }
            }
        }

        // The executor joins list so its own pending damage or healing is settled together with
        // the targets'; summons are left out.
        if (CmC.commandExecuter.race != RACE.SUMMON)
        {
            list.Add(CmC.commandExecuter);//Commander Damage Process
        }
        if (CmC.selfBuff != null)
        {
            // A self buff in CATEGORY.COMA is not instanced. It sets triggerComa instead, which
            // the settlement loop below hands to MakeComaDead.
            if (CmC.selfBuff.category == CATEGORY.COMA)
            {
                CmC.commandExecuter.triggerComa = true;
            }
            else
            {
                CmC.selfBuff.InstantBuff(CmC.commandExecuter, CmC.commandExecuter, CmC.buffPowerRatio, CmC.commandExecuter.ChaBUI.barPosition);
            }
        }

        // A reversal command restores the executor's snapshot from two rounds ago, clamped to
        // round 1: in round 5 it loads round 3, and in round 2 it loads round 1.
        if (CmC.isReversal)
        {
            ApplyStoredReversibleCha(CmC.commandExecuter, battleTurn - 2);
        }

        //Setting Heal Dmg
        int getSkillTotalValue = 0;
        // getSkillTotalValue sums what each SettleDamageHeal returns, with the ultimate flag set
        // when the command has an ultimate cost. A JUDGMENT summon below takes its absolute value
        // as damage.
        int enemyKilled = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (CmC.costUlt == 0)
            {
                getSkillTotalValue += list[i].SettleDamageHeal(false);
            }
            else
            {
                getSkillTotalValue += list[i].SettleDamageHeal(true);
            }

            // Characters left at 0 HP or flagged go through MakeComaDead, where LASTSTAND can
            // leave them at 1 HP, so a saved character fails the HP == 0 test. A character that
            // really fell adds killChainBonus to chainAttack, capped at defaultChainAttack (1 + 2
            // with a cap of 2 gives 2). A fallen non-hero also counts toward the three-at-once
            // achievement.
            if (list[i].HP <= 0 || list[i].triggerComa || list[i].triggerDead)
            {
                MakeComaDead(list[i], "Dead");
                if (list[i].HP == 0)
                {
                    //If Killed with commanderExecuter, it's chain kill
                    if (CmC.killChainBonus > 0)
                    {
                        CmC.chainAttack += CmC.killChainBonus;
                        if (CmC.chainAttack > CmC.defaultChainAttack)
                        {
                            CmC.chainAttack = CmC.defaultChainAttack;
                        }
                        UM.PopupNumber(Localization.Get("ChainBonus") + "!",
                            CmC.commandExecuter.ChaBUI.barPosition, TEXTCOLOR.YELLOW, 3);
                    }

                    if (list[i].race != RACE.HUMAN)
                    {
                        enemyKilled++;
                    }
                }
            }
        }
        //KillThreeMonActTogether
        if (enemyKilled >= 3)
        {
            RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Kill3atOnce);
        }

        if (list.Contains(CmC.commandExecuter))
        {
            list.Remove(CmC.commandExecuter);
        }

        //Setting Summon
        if (CmC.summonItem != null)
        {
            // A summonNumber of 0 is treated as 1, and the value is written back into CmC.
            if (CmC.summonNumber == 0)
            {
                CmC.summonNumber = 1;
            }
            for (int i = 0; i < CmC.summonNumber; i++)
            {
                switch (CmC.summonType)
                {
                    case SUMMONTYPE.MONSTER:
                        CharacterStats monster;
                        // Summoned monsters take IDs 100, 101, ... from summonedMonster. They go
                        // to the back line only when asked and it has room, and to the front
                        // otherwise. They start off-screen at x -10000 until SortBattleLine tweens
                        // them into a slot. They join at the summoner's level with HP set to
                        // maxHP, as PLAYDONE with 0 action points, so they first act next round.
                        if (CmC.summonPosition == CHA_POSITION.BACKLINE && backEnemyList.Count < 3)
                        {
                            monster = SetMonster(CmC.summonItem.GetComponent<CharacterStats>().statsDB, CHA_POSITION.BACKLINE, 100 + summonedMonster);
                            monster.ChaAni.originalPosition = new Vector3(-7, 0, 0);
                        }
                        else
                        {
                            monster = SetMonster(CmC.summonItem.GetComponent<CharacterStats>().statsDB, CHA_POSITION.FRONTLINE, 100 + summonedMonster);
                            monster.ChaAni.originalPosition = new Vector3(-4, 0, 0);
                        }
                        monster.transform.position = new Vector3(-10000, 0, 0); //As is activeSelf
                        BUI.CreateCharacterUI(monster);
                        InstantSkillList(monster);
                        monster.level = CmC.commandExecuter.level;
                        monster.HP = monster.maxHP;
                        monster.cha_State = CHA_STATE.PLAYDONE;
                        monster.actionPoint = 0;
                        monster.ChaAni.animator.SetTrigger("Awake");
                        summonedMonster++;
                        if (CmC.effect != null)
                        {
                            GM.PopEffect(CmC.effect, monster.ChaAni.hitPosition, monster.transform.localScale, true);
                        }
                        break;
                    case SUMMONTYPE.FAMILIAR:
                        // A familiar of the same name that lies DEAD on the field is revived in
                        // place, moved to the back if the front holds three. Otherwise InstantHero
                        // builds a new one on the requested front line when it has room, or on the
                        // back line, gives it a unique ID, parks it off-screen at x 10000, fills
                        // its lists from its template, and makes its UI and skill instances.
                        // Either way it becomes PLAYYET with one action point, so it can act this
                        // round.
                        var familiar = CmC.summonItem.GetComponent<CharacterStats>();
                        bool familiarDead = false;
                        for (int f = 0; f < playerList.Count; f++)
                        {
                            if (playerList[f].characterName == familiar.characterName && playerList[f].cha_State == CHA_STATE.DEAD)
                            {
                                familiar = playerList[f];
                                if (familiar.cha_Position == CHA_POSITION.FRONTLINE && frontPlayerList.Count >= 3)
                                {
                                    familiar.cha_Position = CHA_POSITION.BACKLINE;
                                }
                                ReviveMonster(familiar);
                                familiarDead = true;
                                break;
                            }
                        }
                        if (!familiarDead)
                        {
                            if (CmC.summonPosition == CHA_POSITION.FRONTLINE && frontPlayerList.Count < 3)
                            {
                                familiar = InstantHero(heroFolder, familiar, 0, CHA_POSITION.FRONTLINE);
                                familiar.ChaAni.originalPosition = new Vector3(4, 0, 0);
                            }
                            else
                            {
                                familiar = InstantHero(heroFolder, familiar, 0, CHA_POSITION.BACKLINE);
                                familiar.ChaAni.originalPosition = new Vector3(7, 0, 0);
                            }

                            // The ID starts from the instance ID and rises by one until no other
                            // member of chaList uses it.
                            familiar.ID = familiar.GetInstanceID();

                            while (CheckIDExist(familiar))
                            {
                                familiar.ID++;
                            }
                            familiar.transform.position = new Vector3(10000, 0, 0); //As is activeSelf
                            // New lists are made from the template's skills and buffs, so
                            // InstantSkillList replacing entries does not touch the template's
                            // lists; passives share the template's list object.
                            familiar.skills = new List<SkillParameter>(familiar.statsDB.skills);
                            familiar.buffs = new List<BuffDebuff>(familiar.statsDB.buffs);
                            familiar.passives = familiar.statsDB.passives;
                            BUI.CreateCharacterUI(familiar);
                            InstantSkillList(familiar);
                            familiar.level = CmC.commandExecuter.level;
                            familiar.HP = familiar.maxHP;
                            familiar.MP = familiar.maxMP;
                            familiar.condition.AdjustCondition(CONDITION.EAGER, familiar, true, true);
                            familiar.ChaAni.animator.SetTrigger("Awake");
                        }

                        familiar.cha_State = CHA_STATE.PLAYYET;
                        familiar.actionPoint = 1;
                        familiar.summonMaker = CmC.commandExecuter;
                        // Each INVOKE passive of the summoner rolls its chance and, on a success,
                        // puts its buff on the familiar with the summoner as maker.
                        for (int i2 = 0; i2 < familiar.summonMaker.passives.Count; i2++)
                        {
                            if (familiar.summonMaker.passives[i2].passiveType == PASSIVETYPE.INVOKE)
                            {
                                float chanceFamiliar = Random.Range(0f, 1f);
                                if (chanceFamiliar < familiar.summonMaker.passives[i2].chance)
                                {
                                    familiar.summonMaker.passives[i2].buff.InstantBuff(familiar, familiar.summonMaker,
                                        familiar.summonMaker.passives[i2].buffPowerRatio, familiar.ChaBUI.barPosition, false, 1);
                                }
                            }
                        }
                        if (CmC.effect != null)
                        {
                            GM.PopEffect(CmC.effect, familiar.ChaAni.hitPosition, familiar.transform.localScale, true);
                        }
                        break;
                    // CHANGE builds the new form as a monster with ID 1000 plus the executor's ID
                    // (executor 10 gives 1010), on the executor's line and with its scale, resting
                    // point, level, action points and state; at 0 action points it becomes
                    // PLAYDONE. HP keeps the executor's ratio: an executor at 30 of 60 gives a
                    // 100-HP form 50. The executor's buffs move to the form, self-made ones are
                    // re-attributed to it, and the executor's list is emptied.
                    case SUMMONTYPE.CHANGE:
                        CharacterStats newForm = SetMonster(CmC.summonItem.GetComponent<CharacterStats>().statsDB, CmC.commandExecuter.cha_Position, 1000 + CmC.commandExecuter.ID);
                        newForm.ChaAni.originalScale = newForm.transform.localScale;
                        newForm.transform.localScale = CmC.commandExecuter.transform.localScale;
                        newForm.ChaAni.originalPosition = CmC.commandExecuter.ChaAni.originalPosition;
                        newForm.transform.position = new Vector3(-10000, 0, 0); //As is activeSelf
                        BUI.CreateCharacterUI(newForm);
                        InstantSkillList(newForm);

                        newForm.level = CmC.commandExecuter.level;
                        newForm.actionPoint = CmC.commandExecuter.actionPoint;
                        newForm.cha_State = CmC.commandExecuter.cha_State;
                        if (newForm.actionPoint == 0)
                        {
                            newForm.cha_State = CHA_STATE.PLAYDONE;
                        }

                        newForm.HP = Mathf.RoundToInt(newForm.HP * ((float)CmC.commandExecuter.HP / CmC.commandExecuter.maxHP));
                        for (int b = 0; b < CmC.commandExecuter.buffs.Count; b++)
                        {
                            CmC.commandExecuter.buffs[b].cha = newForm;
                            CharacterStats maker = CmC.commandExecuter.buffs[b].maker;
                            if (maker == CmC.commandExecuter)
                            {
                                CmC.commandExecuter.buffs[b].maker = newForm;
                            }

                            CmC.commandExecuter.buffs[b].transform.SetParent(newForm.ChaBUI.HPbar.buffGrid.transform);
                            newForm.buffs.Add(CmC.commandExecuter.buffs[b]);
                        }
                        CmC.commandExecuter.buffs.Clear();

                        newForm.ChaAni.animator.SetTrigger("Awake");
                        break;
                    // REVIVE brings back the first DEAD enemy in enemyList order.
                    case SUMMONTYPE.REVIVE:
                        for (int i2 = 0; i2 < enemyList.Count; i2++)
                        {
                            if (enemyList[i2].cha_State == CHA_STATE.DEAD)
                            {
                                ReviveMonster(enemyList[i2]);
                                break;
                            }
                        }
                        break;
                    default:
                        // JUDGMENT is skipped unless the executor has a Damage action event and
                        // CheckHealSkillTarget finds a wounded ally. Summon types without a case
                        // of their own, JUDGMENT and POLLUTE included, run this generic path.
                        if (CmC.summonType == SUMMONTYPE.JUDGMENT &&
                            (!CmC.commandExecuter.CheckActionEvent(ACTOR.Self, true, HAPPEN.Damage, CATEGORY.NONE)
                            || CheckHealSkillTarget(TARGETRANGE.FRIENDLY, null) == null))
                        {
                            break;
                        }

                        GameObject newSummon = Instantiate(CmC.summonItem);
                        CharacterStats newStats = newSummon.GetComponent<CharacterStats>();
                        newSummon.name = CmC.summonItem.name;
                        newSummon.transform.position = newStats.ChaAni.originalPosition;
                        // The summon copies the executor's status and adjust blocks but keeps its
                        // own speed, so its place in turnList comes from its prefab.
                        int speed = newStats.status.speed;
                        newStats.level = CmC.commandExecuter.level;
                        newStats.status.Copy(CmC.commandExecuter.status);
                        newStats.status.speed = speed;
                        newStats.adjust.Copy(CmC.commandExecuter.adjust);
                        newStats.summonMaker = CmC.commandExecuter;

                        // JUDGMENT's damage is the absolute total this command settled, so a total
                        // of -120 gives 120, and its multiplier is reset to 1.
                        if (CmC.summonType == SUMMONTYPE.JUDGMENT)
                        {
                            newStats.status.damage = Mathf.Abs(getSkillTotalValue);
                            newStats.adjust.damageMultiplier = 1f;
                        }
                        // POLLUTE clones the summon's first skill and appends every buff that is
                        // not in CATEGORY.BUFF held by this command's targets.
                        if (CmC.summonType == SUMMONTYPE.POLLUTE)//Get Buffs from other Monsters and heal
                        {
                            SkillParameter getSkillParameter = Instantiate
                                <SkillParameter>(newSummon.GetComponent<CharacterStats>().skills[0], newSummon.transform);
                            for (int i2 = 0; i2 < list.Count; i2++)
                            {
                                for (int b = 0; b < list[i2].buffs.Count; b++)
                                {
                                    if (list[i2].buffs[b].category != CATEGORY.BUFF)
                                    {
                                        getSkillParameter.buffs.Add(list[i2].buffs[b]);
                                    }
                                }
                            }
                            newSummon.GetComponent<CharacterStats>().skills[0] = getSkillParameter;
                        }
                        // setUndesiredTarget and setPrimaryTarget point the summon at the
                        // command's target. RunAI then prefers that target or avoids it.
                        if (CmC.setUndesiredTarget)
                        {
                            newSummon.GetComponent<CharacterStats>().undesiredTarget = targetedStats;
                        }
                        if (CmC.setPrimaryTarget)
                        {
                            newSummon.GetComponent<CharacterStats>().primaryTarget = targetedStats;
                        }

                        // Summons get a unique ID the same way familiars do and join summonList,
                        // entering turnList at the next SortTurnbySpeed.
                        newStats.ID = newStats.GetInstanceID();
                        while (CheckIDExist(newStats))
                        {
                            newStats.ID++;
                        }
                        summonList.Add(newStats);
                        break;
                }
            }
            // moveSummoner 1 moves the executor to the front and -1 to the back, each only when
            // that enemy line holds fewer than three; 0 and any other value leave it where it is.
            switch (CmC.moveSummoner)
            {
                case 1:
                    if (frontEnemyList.Count < 3)
                    {
                        CmC.commandExecuter.cha_Position = CHA_POSITION.FRONTLINE;
                    }
                    break;
                case 0:
                    break;
                case -1:
                    if (backEnemyList.Count < 3)
                    {
                        CmC.commandExecuter.cha_Position = CHA_POSITION.BACKLINE;
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Returns true when another member of chaList already uses cha's ID; summonList is not
    /// searched.
    /// </summary>
    public bool CheckIDExist(CharacterStats cha)
    {
        for (int i = 0; i < chaList.Count; i++)
        {
            if (cha != chaList[i])
            {
                if(cha.ID == chaList[i].ID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Brings a fallen character back: it is reactivated as PLAYDONE with 0 action points and full
    /// HP and MP, its first animator is restored when it has alternatives, its template's starting
    /// buffs are applied again, each skill's cooldown is reset to the template value matched by
    /// skillName, and its collider and HP bar come back. It acts from the next round. The effect
    /// shown is the one in CmC.
    /// </summary>
    public void ReviveMonster(CharacterStats stats)
    {
        stats.gameObject.SetActive(true);
        stats.cha_State = CHA_STATE.PLAYDONE;
        stats.actionPoint = 0;
        stats.HP = stats.maxHP;
        stats.MP = stats.maxMP;

        if(stats.ChaAni.animators.Length > 0)
        {
            stats.ChaAni.ChangeAnimator(0);
        }
        stats.ChaAni.animator.SetTrigger("Awake");

        if (stats.statsDB.buffs.Count > 0)
        {
            for(int b = 0; b < stats.statsDB.buffs.Count; b++)
            {
                stats.statsDB.buffs[b].InstantBuff(stats, stats, 0, null);
            }
        }
        foreach (var skill in stats.skills)
        {
            for (int i = 0; i < stats.statsDB.skills.Count; i++)
            {
                if (skill.skillName == stats.statsDB.skills[i].skillName)
                {
                    skill.cooldownLeft = stats.statsDB.skills[i].cooldownLeft;
                    break;
                }
            }
        }

        stats.ChaBUI.chaCollider.enabled = true;
        stats.ChaBUI.HPbar.gameObject.SetActive(true);
        StartCoroutine(BUI.AdjustDamageBar(stats));
        StartCoroutine(BUI.AdjustHealBar(stats));
        if (CmC.effect != null)
        {
            GM.PopEffect(CmC.effect, stats.ChaAni.hitPosition, stats.transform.localScale, true);
        }
    }

    /// <summary>
    /// After a hero's action on a living monster, the first other hero holding a CHASER buff goes
    /// after the same monster: its primaryTarget is set, its chasing buff applied, and it gains one
    /// action point. At most one chaser answers per call, and none while the actor is confused.
    /// </summary>
    public void MakeRangerChase()
    {
        if (playableStats.race == RACE.HUMAN)
        {
            if (targetedStats.race != RACE.HUMAN && targetedStats.cha_State != CHA_STATE.DEAD)
            {
                for (int i = 0; i < playerList.Count; i++)
                {
                    for (int b = 0; b < playerList[i].buffs.Count; b++)
                    {
                        if (playableStats != playerList[i] && !playableStats.confused && playerList[i].buffs[b].buffType == BUFFTYPE.CHASER)
                        {
                            playerList[i].primaryTarget = targetedStats;
                            playerList[i].buffs[b].chasingBuff.InstantBuff(playerList[i], playerList[i], 0, playerList[i].ChaBUI.barPosition);
                            playerList[i].GetActionPoint(1);
                            return;
                        }
                    }
                }
            }
        }
    }

    #region "Coma, Death"
    /// <summary>
    /// Sends a character into coma (heroes) or death (others) and books the consequences. A
    /// LASTSTAND buff cancels both, leaves 1 HP and returns early unless forcedDeath is set. Coma
    /// deletes buffs, applies the coma buff, zeroes HP and action points and lowers the party's
    /// morale. Death plays the key animation (Dead or Flee) and disables the collider and HP bar.
    /// Kills are credited to opposite-side members of killCharacters. A target that is already DEAD
    /// returns at once.
    /// </summary>
    public void MakeComaDead(CharacterStats target, string key = "Dead", bool forcedDeath = false)
    {
        if (target.cha_State == CHA_STATE.DEAD)
        {
            return;
        }

        if (target.race == RACE.HUMAN)
        {
            target.triggerComa = true;
        }
        else
        {
            target.triggerDead = true;
        }

        if (!forcedDeath)
        {
            for (int i = 0; i < target.buffs.Count; i++)
            {
                if (target.buffs[i].buffType == BUFFTYPE.LASTSTAND)
                {
                    // LASTSTAND keeps the character at 1 HP. afterComa is set unless the buff has
                    // isPreventComa, and killCharacters is cleared so nobody is credited with a
                    // kill.
                    target.HP = 1;
                    target.triggerComa = false;
                    target.triggerDead = false;
                    if (!target.buffs[i].isPreventComa)
                    {
                        target.buffs[i].afterComa = true;
                    }
                    target.killCharacters.Clear();
                    return;
                }
            }
        }
        

        // Freeze, confusion and dogmatism end for anyone who falls, whether into coma or into
        // death.
        target.freezed = false;
        target.confused = false;
        target.isDogmatic = false;

        //Make Coma
        if (target.triggerComa && !target.CheckComa())
        {
            // A character already in coma is not sent into coma again. Buffs are deleted before
            // the coma buff is instanced. PLAYYET with 0 action points keeps the hero in turnList,
            // where IE_TurnPass passes its turn.
            target.DeleteBuffDebuff();
            target.ChaAni.animator.SetTrigger("Coma");
            BuffDebuff debuff = coma.InstantBuff(target, target, 0, target.ChaBUI.barPosition, true);
            target.cha_State = CHA_STATE.PLAYYET;
            target.actionPoint = 0;
            target.HP = 0;
            //Mental Damage partially
            foreach (CharacterStats cha in playerList)
            {
                // The fallen hero gets BLUES, and every other hero still standing gets
                // DEMORALIZED.
                if (cha == target)
                {
                    cha.condition.AdjustCondition(CONDITION.BLUES, cha, false, true);
                }
                else if (cha.cha_State != CHA_STATE.DEAD && !cha.CheckComa())
                {
                    cha.condition.AdjustCondition(CONDITION.DEMORALIZED, cha, false, true);
                }
            }

            target.SetActionEvent(ACTOR.Self, false, HAPPEN.Kill, CATEGORY.NONE);
            // On Normal difficulty the coma lasts 5, and a character holding GM.ariaPassives[0]
            // gets a permanent coma instead. Familiars are left out of the GotComa records.
            if (GM.difficulty == GameDifficulty.Normal)
            {
                debuff.duration = 5;
            }
            if (target.passives.Contains(GM.ariaPassives[0]))//Immortality
            {
                debuff.durationReduceType = DURATIONTYPE.PERMANENT;
            }

            if (target.race == RACE.HUMAN && target.job != JOB.FAMILIAR)
            {
                GM.SetGameRecord("GotComa", 1);
                target.SetRecord("GotComa", 1);
            }
        }

        //Make Dead
        if (target.triggerDead)
        {
            // Death causes a short hit-stop and shakes both cameras. Pending triggers are reset
            // before the key trigger is set, and the character leaves clicking and the HP bar
            // display.
            target.HP = 0;
            AC.HitTimeScale();
            UIManager.Instance.ShakeCamera(0.1f, 0.05f, AC.mainCamera.gameObject);
            UIManager.Instance.ShakeCamera(0.1f, 0.05f, AC.focusCamera.gameObject);
            target.ChaAni.ResetTriggers();
            target.DeleteBuffDebuff();
            target.ChaAni.animator.SetTrigger(key);

            target.cha_State = CHA_STATE.DEAD;
            target.ChaBUI.chaCollider.enabled = false;
            target.ChaBUI.HPbar.gameObject.SetActive(false);
            // A dead hero lowers every standing hero's condition to BLUES and counts toward
            // HeroDead. A dead monster shows its death speech and, if it is a boss, the boss death
            // sequence.
            if (target.race == RACE.HUMAN)
            {
                UM.PopupNumber(Localization.Get("Dead"), target.ChaBUI.barPosition, TEXTCOLOR.RED, 1);
                foreach (CharacterStats cha in playerList)
                {
                    if (cha.cha_State != CHA_STATE.DEAD && !cha.CheckComa())
                    {
                        cha.condition.AdjustCondition(CONDITION.BLUES, cha, false, true);
                    }
                }
                GM.SetGameRecord("HeroDead", 1);
                RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_HeroDead);
            }
            else
            {
                UIManager.Instance.PopupDeadSpeech(target, target.ChaBUI.barPosition, AC.actionBG.activeInHierarchy);
                if (target.statsDB.isBoss)
                {
                    AC.ShowBossDead(target);
                }
            }

            GM.lightCon.MainLightBlink(1, Color.red);

            if (target.race != RACE.HUMAN)
            {
                target.SetActionEvent(ACTOR.Self, false, HAPPEN.Kill, CATEGORY.NONE);
            }
        }

        // Each killer on the other side gets a Kill action event and a KilledMonster record.
        // Monster-on-monster and hero-on-hero kills unlock the friendly-fire achievements.
        foreach(var cha in target.killCharacters)
        {
            if (cha != null && cha.CompareTag(target.tag) == false)
            {
                cha.SetActionEvent(ACTOR.Self, true, HAPPEN.Kill, CATEGORY.NONE);
                cha.SetRecord("KilledMonster", 1);
            }

            if (cha != null && cha != target)
            {
                //'RecordManager'(Friendly fire)(Battle achievement)
                if (cha.CompareTag("Monster") && target.CompareTag("Monster"))
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_EnemyKillEnemy);
                }
                if (cha.CompareTag("Player") && target.CompareTag("Player"))
                {
                    RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_PlayerKillPlayer);
                }
            }
        }

        //Record monKill
        if (target.race != RACE.HUMAN)
        {
            // Monster deaths add to the global and per-name kill records. Overkilled and one-shot
            // targets raise the battle counters and go through SetKillConditionRecord.
            GM.SetGameRecord("KilledMonster", 1);
            GM.SetGameRecord("Killed_" + target.characterName, 1);
            if (target.statsDB.isBoss)
            {
                GM.SetGameRecord("BossKilled", 1);
            }

            if (target.overkilled)
            {
                overkill++;
                SetKillConditionRecord("Overkill", target);
            }

            if (target.oneShotOneKilled)
            {
                oneShotOneKill++;
                SetKillConditionRecord("OneShotOneKill", target);
            }
        }

        // Credits are used up here, so a later call for the same target cannot credit the same
        // killers again.
        target.killCharacters.Clear();
    }

    /// <summary>
    /// Pops the key's text over the target and adds the record to each killer on the other side and
    /// to the global records. The key is queued once in helpList, which IE_TurnPass opens as a
    /// Help_Battle_ window, e.g. Help_Battle_Overkill.
    /// </summary>
    private void SetKillConditionRecord(string key, CharacterStats target)
    {       
        UIManager.Instance.PopupNumber(Localization.Get(key)+"!",
            target.ChaBUI.barPosition, TEXTCOLOR.CYAN, 2);

        foreach (var cha in target.killCharacters)
        {
            if (cha != null && cha.CompareTag(target.tag) == false)
            {
                cha.SetRecord(key, 1);
            }
        }

        GM.SetGameRecord(key, 1);
        if (!helpList.Contains(key))
        {
            helpList.Add(key);
        }
    }
    #endregion

    /// <summary>
    /// Finishes the actor's AFTERACTION buffs that have run out (duration 0 or less). All of them
    /// detonate first while the list is intact; a second, backward pass then destroys them, so any
    /// removals do not disturb indices still to be visited.
    /// </summary>
    public void DeleteBuffAfterAction()
    {
        for (int i = 0; i < playableStats.buffs.Count; i++)
        {
            if (playableStats.buffs[i].durationReduceType == DURATIONTYPE.AFTERACTION && playableStats.buffs[i].duration <= 0)
            {
                playableStats.buffs[i].Detonate(playableStats);
            }
        }
        for (int i = playableStats.buffs.Count - 1; i >= 0; i--)
        {
            if (playableStats.buffs[i].durationReduceType == DURATIONTYPE.AFTERACTION && playableStats.buffs[i].duration <= 0)
            {
                playableStats.buffs[i].DestroyBuff();
            }
        }
    }

    /// <summary>
    /// Starts target selection for CmC. For anything but SELF it switches to TARGET, shows the
    /// prompt and skill texts, and enables keyboard navigation on every clickable character. The
    /// cursor goes to the last enemy target, else the last hero target, else the first clickable
    /// character after sorting by cha_Position. A SELF command executes on the actor at once. The
    /// skill info, command buttons and command window close in both cases.
    /// </summary>
    public void SetTargetPhase(SkillParameter skill)//Opened the info & SetDefaultCommand & LastCommand.yes
    {
        if (CmC.targetNumber != TARGETNUMBER.SELF)
        {
            UM.commandBG.SetActive(false);//Initalize commandBG color to gray
            playerPhase = PLAYERPHASE.TARGET;
            BUI.BattleTextPopup(UM.popupText.selectTarget);
            UM.popupText.selectTarget.enabled = false;
            UM.popupText.selectTarget.enabled = true;
            UM.SetSelectTargetTexts(skill, skill.skillName, CmC.commandExecuter);
            BUI.CoverGradientBlack();
            foreach (CharacterStats cha in chaList)
            {
                if (CmC.CheckClickable(cha, playableStats))
                {
                    cha.ChaBUI.HPbar.TurnOnOffKeyNav(true);
                }
            }
            if (lastTarget_enemy != null && CmC.CheckClickable(lastTarget_enemy, playableStats))
            {
                UM.SetNavigation(lastTarget_enemy.ChaBUI.HPbar.gameObject, false);
            }
            else if (lastTarget_player != null && CmC.CheckClickable(lastTarget_player, playableStats))
            {
                UM.SetNavigation(lastTarget_player.ChaBUI.HPbar.gameObject, false);
            }
            else
            {
                List<CharacterStats> clickables = new List<CharacterStats>(chaList);
                clickables.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o1.cha_Position.CompareTo(o2.cha_Position); });
                for (int i = 0; i < clickables.Count; i++)
                {
                    if (CmC.CheckClickable(clickables[i], playableStats))
                    {
                        UM.SetNavigation(clickables[i].ChaBUI.HPbar.gameObject, false);
                        break;
                    }
                }
            }
        }
        else //Self Target
        {
            ExecuteCommand(playableStats);
        }
        
        UM.skillInfo.window.SetActive(false);
        BUI.commandButtons.SetActive(false);
        BUI.commandWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks a skill and a target for a monster, a summon or a confused hero, then schedules
    /// ExecuteAction. Candidates are usable skills with no ultimate cost; friendly heals need
    /// someone to heal, and skills carrying a skillSet are left out. Primary skills are preferred
    /// when any qualify. If nothing is usable or no target is found, IE_PassTurnNothingCouldDo
    /// passes the turn. Summons act after 0.2 seconds; others show the target bracket and skill
    /// info and act after 1.2 seconds.
    /// </summary>
    public void RunAI() //Player node is for Targetable command
    {
        targetedStats = null;
        possibleTarget.Clear();
        possibleSkill.Clear();

        for (int i = 0; i < playableStats.skills.Count; i++)
        {
            if (CalculateSkillCondition(playableStats.skills[i], null))//It already cast single judgment as true
            {
                if (playableStats.skills[i].costUlt > 0)
                {
                    continue;
                }
                // A usable skill with targetBuff replaces everything gathered so far and ends the
                // scan, so it is the skill chosen.
                if (playableStats.skills[i].targetBuff != null)
                {
                    possibleSkill.Clear();
                    possibleSkill.Add(playableStats.skills[i]);
                    break;
                }
                if (playableStats.skills[i].ratioHeal > 0 && playableStats.skills[i].targetRange == TARGETRANGE.FRIENDLY)
                {
                    if (CheckHealSkillTarget(playableStats.skills[i].targetRange, playableStats.skills[i].dispels) != null)
                    {
                        possibleSkill.Add(playableStats.skills[i]);
                    }
                }
                else if (playableStats.skills[i].skillSet.Count == 0)
                {
                    possibleSkill.Add(playableStats.skills[i]);
                } 
            }
        }
        if (possibleSkill.Count == 0)
        {
            StartCoroutine(IE_PassTurnNothingCouldDo(false));
            return;
        }

        SkillParameter skill = possibleSkill[Random.Range(0, possibleSkill.Count)];
        List<SkillParameter> primarySkill = new List<SkillParameter>();
        for (int i = 0; i < possibleSkill.Count; i++)
        {
            if (possibleSkill[i].isPrimarySkill)
            {
                primarySkill.Add(possibleSkill[i]);
            }
        }
        if (primarySkill.Count > 0)
        {
            skill = primarySkill[Random.Range(0, primarySkill.Count)];
        }
        // confuseFriend comes from a CONFUSE debuff with friendlyFire. It keeps a hostile skill
        // out of the enemy branch below, so the actor falls through to picking among its own side.
        bool confuseFriend = false;
        for (int b = playableStats.buffs.Count - 1; b >= 0; b--)
        {
            if (playableStats.buffs[b].debuffType == DEBUFFTYPE.CONFUSE && playableStats.buffs[b].friendlyFire)
            {
                confuseFriend = true;
            }
        }

        CmC = skill.SetCommand(playableStats);

        // Targets are tried in this order: SELF skills, a living and conscious primaryTarget (used
        // once, then cleared), a FAMILIAR job requirement, then the hostile, dispel, heal, buff
        // and friendly branches.
        if (CmC.targetNumber == TARGETNUMBER.SELF)
        {
            targetedStats = playableStats;
        }
        else if(playableStats.primaryTarget != null && playableStats.primaryTarget.cha_State != CHA_STATE.DEAD && !playableStats.primaryTarget.CheckComa())
        {
            targetedStats = playableStats.primaryTarget;
            playableStats.primaryTarget = null;
        }
        else if (CmC.jobExist == JOB.FAMILIAR)
        {
            targetedStats = CheckJobTarget(CmC.jobExist);
        }
        else if (CmC.targetRange != TARGETRANGE.FRIENDLY && !confuseFriend)
        {
            if (skill.isOnlyDispelable)
            {
                targetedStats = CheckDispelSkillTarget(skill);
            }
            else if (skill.targetBuff != null)
            {
                targetedStats = CheckBuffTarget(skill);
            }
            else
            {
                for (int i = 0; i < chaList.Count; i++)
                {
                    if (!chaList[i].CompareTag(playableStats.tag) && chaList[i].cha_State != CHA_STATE.DEAD
                        && !chaList[i].CheckComa())
                    {
                        if (playableStats.race == RACE.SUMMON && chaList[i].race == RACE.HUMAN)//Only for Together mode
                        {
                            continue;
                        }
                        possibleTarget.Add(chaList[i]);
                    }
                }
                RemoveUndesiredTarget();
                if (possibleTarget.Count > 0)
                {
                    // Hostile targets are drawn by aggro weight. Negative aggro counts as 0 and a
                    // running total is built, so aggro 1, 3, 0 gives 1, 4, 4. A roll of 2.5 picks
                    // the second target and 0.5 the first, and the trailing zero-aggro target
                    // there can never be picked. When all aggro is 0 the roll is 0, and the first
                    // candidate is taken.
                    List<float> cumulativeAggro = new List<float>();
                    for (int c = 0; c < possibleTarget.Count; c++)
                    {
                        float aggro = possibleTarget[c].status.aggro;
                        if (aggro < 0)
                        {
                            aggro = 0;
                        }
                        if (c == 0)
                        {
                            cumulativeAggro.Add(aggro);
                        }
                        else
                        {
                            cumulativeAggro.Add(aggro + cumulativeAggro[c - 1]);
                        }
                    }

                    float roll = Random.Range(0, cumulativeAggro[cumulativeAggro.Count - 1]);
                    for (int k = 0; k < cumulativeAggro.Count; k++)
                    {
                        if (roll <= cumulativeAggro[k])
                        {
                            targetedStats = possibleTarget[k];
                            break;
                        }
                    }
                }
            }
                
            
        }
        
        else if (CmC.dispels.Count > 0 && CmC.targetRange == TARGETRANGE.FRIENDLY && CmC.isOnlyDispelable)
        {
            targetedStats = CheckDispelSkillTarget(skill);
        }
        else if (CmC.ratioHeal > 0 && CmC.targetRange == TARGETRANGE.FRIENDLY)
        {
            targetedStats = CheckHealSkillTarget(skill.targetRange, skill.dispels);
        }
        else if (skill.targetBuff != null || skill.isOnlyDispelable)
        {
            targetedStats = CheckBuffTarget(skill);
        }
        else
        {
            // Friendly and summon targeting. Candidates are living, conscious members of the
            // actor's side, or for a summon any living, conscious character, of which summons keep
            // only heroes. MERGE keeps only characters with the actor's statsDB, the actor
            // included. NOSELF removes the actor and passes the turn if nobody is left; otherwise
            // the target is drawn at random.
            for (int i = 0; i < chaList.Count; i++)
            {
                if ((chaList[i].CompareTag(playableStats.tag) && chaList[i].cha_State != CHA_STATE.DEAD
                    && !chaList[i].CheckComa()) || (playableStats.race == RACE.SUMMON && chaList[i].cha_State != CHA_STATE.DEAD
                    && !chaList[i].CheckComa()))
                {
                    if (playableStats.race == RACE.SUMMON && chaList[i].race != RACE.HUMAN)
                    {
                        continue;
                    }
                    if (CmC.attackType != ATTACKTYPE.MERGE)
                    {
                        possibleTarget.Add(chaList[i]);
                    }
                    else if (chaList[i].statsDB == playableStats.statsDB)
                    {
                        possibleTarget.Add(chaList[i]);
                    }
                }
            }
            RemoveUndesiredTarget();
            if (possibleTarget.Count > 0)
            {
                if (CmC.targetNumber == TARGETNUMBER.NOSELF)
                {
                    for (int i = 0; i < possibleTarget.Count; i++)
                    {
                        if (possibleTarget[i] == playableStats)
                        {
                            possibleTarget.Remove(possibleTarget[i]);
                            break;
                        }
                    }
                    if (possibleTarget.Count == 0)
                    {
                        StartCoroutine(IE_PassTurnNothingCouldDo(true));
                        return;
                    }
                }
                int randomIndex = Random.Range(0, possibleTarget.Count);
                targetedStats = possibleTarget[randomIndex];
            }
        }

        // With no target, the turn passes and confusion is removed.
        if (targetedStats == null)//CheckLackings   
        {
            StartCoroutine(IE_PassTurnNothingCouldDo(true));
            GameManager.DebugLog("There is NO Target", true);
            return;
        }

        if(playableStats.race == RACE.SUMMON)
        {
            Invoke("ExecuteAction", 0.2f);
        }
        else
        {
            BUI.MakeTargetBracket(targetedStats);
            BUI.ActiveEnemySkillInfo(true, skill);
            Invoke("ExecuteAction", 1.2f);
        }
        if(targetedStats.race == RACE.HUMAN)
        {
            BUI.chaInspector.SetInspector(targetedStats);
        }
        else
        {
            BUI.enemyInspector.SetInspector(targetedStats);
        }

        // Confusion and dogmatism last for one chosen action: both flags clear once a target has
        // been picked.
        playableStats.confused = false;
        playableStats.isDogmatic = false;
    }

    /// <summary>
    /// Spends a turn in which the actor does nothing. One action point is used; at 0 or below it is
    /// clamped to 0 and the actor becomes PLAYDONE. CONFUSE can be detonated and destroyed,
    /// AFTERACTION buffs tick down, and expired ones are finished. After 1.5 seconds stats are
    /// rechecked, freeze is lifted and the next pass starts. An actor with 2 points keeps one and
    /// stays PLAYYET, so it can come up again in the same round.
    /// </summary>
    IEnumerator IE_PassTurnNothingCouldDo(bool isDeleteConfuse = false)
    {
        if (playableStats.cha_State != CHA_STATE.DEAD)
        {
            playableStats.actionPoint--;
            //If can't attack target, also go to each action-done state
            if (playableStats.actionPoint <= 0)
            {
                playableStats.actionPoint = 0;
                playableStats.cha_State = CHA_STATE.PLAYDONE;
            }
        }

        if (isDeleteConfuse)
        {
            for (int b = playableStats.buffs.Count - 1; b >= 0; b--)
            {
                if (playableStats.buffs[b].debuffType == DEBUFFTYPE.CONFUSE)
                {
                    playableStats.buffs[b].Detonate(playableStats);
                }
            }
            for (int b = playableStats.buffs.Count - 1; b >= 0; b--)
            {
                if (playableStats.buffs[b].debuffType == DEBUFFTYPE.CONFUSE)
                {
                    playableStats.buffs[b].DestroyBuff();
                }
            }
            playableStats.confused = false;
        }
        foreach(var buff in playableStats.buffs)
        {
            if (buff.durationReduceType == DURATIONTYPE.AFTERACTION)
            {
                buff.duration--;
            }
        }
        DeleteBuffAfterAction();
        yield return new WaitForSeconds(1.5f);
        CheckBuffDebuff(false);
        if (playableStats != null)
        {
            playableStats.freezed = false;
        }
        TurnPass();
    }

    /// <summary>
    /// Drops the actor's undesiredTarget from possibleTarget, but only when there are at least two
    /// candidates, so this step never empties the list.
    /// </summary>
    public void RemoveUndesiredTarget()
    {
        if (possibleTarget.Count >= 2 && playableStats.undesiredTarget != null)
        {
            for (int r = 0; r < possibleTarget.Count; r++)
            {
                if (possibleTarget[r] == playableStats.undesiredTarget)
                {
                    possibleTarget.Remove(possibleTarget[r]);
                }
            }
        }
    }

    /// <summary>
    /// Shuffles chaList by drawing entries at random without replacement. It returns the first one
    /// on the wanted side (the actor's tag for FRIENDLY, any other tag otherwise) that the skill
    /// can dispel, or null if none qualifies.
    /// </summary>
    public CharacterStats CheckDispelSkillTarget(SkillParameter skill)
    {
        List<CharacterStats> getRandomTargets = new List<CharacterStats>();
        List<CharacterStats> chas = new List<CharacterStats>(chaList);
        int ran = 0;
        while (chas.Count > 0)
        {
            ran = UnityEngine.Random.Range(0, chas.Count);
            getRandomTargets.Add(chas[ran]);
            chas.Remove(chas[ran]);
        }

        if (skill.targetRange == TARGETRANGE.FRIENDLY)
        {
            for (int i = 0; i < getRandomTargets.Count; i++)
            {
                if (getRandomTargets[i].CompareTag(playableStats.tag) && skill.CheckDispelable(getRandomTargets[i]))
                {
                    return getRandomTargets[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < getRandomTargets.Count; i++)
            {
                if (!getRandomTargets[i].CompareTag(playableStats.tag) && skill.CheckDispelable(getRandomTargets[i]))
                {
                    return getRandomTargets[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks a heal target on one side: the actor's tag, except that summons use Player for
    /// FRIENDLY and Monster otherwise. Only characters below full HP and not DEAD qualify. With a
    /// COMA dispel it returns the first comatose one; otherwise it returns the conscious one with
    /// the lowest HP ratio, the earlier one on ties, so 40/100 (0.4) beats 30/60 (0.5). Returns
    /// null when nobody qualifies.
    /// </summary>
    public CharacterStats CheckHealSkillTarget(TARGETRANGE range, List<CATEGORY> dispels)
    {
        CharacterStats target = null;
        string tag = playableStats.tag;
        if (range == TARGETRANGE.FRIENDLY)
        {
            if (playableStats.race == RACE.SUMMON)
            {
                tag = "Player";
            }
        }
        else
        {
            if (playableStats.race == RACE.SUMMON)
            {
                tag = "Monster";
            }
        }
        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].CompareTag(tag) && (chaList[i].HP / (float)chaList[i].maxHP) < 1
                && chaList[i].cha_State != CHA_STATE.DEAD)
            {
                if (dispels != null && dispels.Contains(CATEGORY.COMA))
                {
                    if (chaList[i].CheckComa())
                    {
                        target = chaList[i];
                        return target;
                    }
                }
                else if (!chaList[i].CheckComa())
                {
                    if (target == null)
                    {
                        target = chaList[i];
                    }
                    else if (target.HP / (float)target.maxHP > chaList[i].HP / (float)chaList[i].maxHP)
                    {
                        target = chaList[i];
                    }
                }
            }
        }

        return target;
    }

    /// <summary>
    /// Returns a random living character of the given job from either side, using the same
    /// draw-without-replacement shuffle, or null.
    /// </summary>
    public CharacterStats CheckJobTarget(JOB job)
    {
        List<CharacterStats> getRandomTargets = new List<CharacterStats>();
        List<CharacterStats> chas = new List<CharacterStats>(chaList);
        int ran = 0;
        while (chas.Count > 0)
        {
            ran = UnityEngine.Random.Range(0, chas.Count);
            getRandomTargets.Add(chas[ran]);
            chas.Remove(chas[ran]);
        }

        for (int i = 0; i < getRandomTargets.Count; i++)
        {
            if (getRandomTargets[i].job == job && getRandomTargets[i].cha_State != CHA_STATE.DEAD)
            {
                return getRandomTargets[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a random character on the wanted side that holds a buff named like skill.targetBuff,
    /// or null. FRIENDLY means the actor's tag, and any other range means the other tags.
    /// </summary>
    public CharacterStats CheckBuffTarget(SkillParameter skill)
    {
        List<CharacterStats> getRandomTargets = new List<CharacterStats>();
        List<CharacterStats> chas = new List<CharacterStats>(chaList);
        int ran = 0;
        while (chas.Count > 0)
        {
            ran = UnityEngine.Random.Range(0, chas.Count);
            getRandomTargets.Add(chas[ran]);
            chas.Remove(chas[ran]);
        }

        if (skill.targetRange == TARGETRANGE.FRIENDLY)
        {
            for (int i = 0; i < getRandomTargets.Count; i++)
            {
                if (getRandomTargets[i].CompareTag(playableStats.tag) 
                    && getRandomTargets[i].CheckBuff(skill.targetBuff.buffName) != null)
                {
                    return getRandomTargets[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < getRandomTargets.Count; i++)
            {
                if (!getRandomTargets[i].CompareTag(playableStats.tag) 
                    && getRandomTargets[i].CheckBuff(skill.targetBuff.buffName) != null)
                {
                    return getRandomTargets[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts CmC: it builds the target list, sets super armor and spends the cost. A command with
    /// randomSkills then swaps CmC for one of them at random, keeping the target list built for the
    /// original. The UI is hidden, the action camera starts and the command's animation trigger
    /// plays. RunAI reaches this method through Invoke by name.
    /// </summary>
    public void ExecuteAction()
    {
        MakeTargetList();
        if (CmC.superArmor)
        {
            playableStats.ChaAni.isSuperArmored = true;
        }
        CmC.SpendCost();
        if (CmC.randomSkills.Count > 0)
        {
            int i = Random.Range(0, CmC.randomSkills.Count);
            CmC = CmC.randomSkills[i].SetCommand(CmC.commandExecuter);
        }

        BUI.TurnOffUI();
        AC.ActionStart();
        playableStats.ChaAni.animator.SetTrigger(CmC.aniTrigger);

        if (CmC.costUlt != 0)
        {
            AC.ShowUltimateEffect();
        }
    }

    /// <summary>
    /// Returns true when no front-line hero is standing: every front-line hero is in coma or dead,
    /// or there are none. Returns false at the first conscious, living one.
    /// </summary>
    public bool CheckFrontLineComa()
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].cha_Position == CHA_POSITION.FRONTLINE)
            {
                if (playerList[i].CheckComa() || playerList[i].cha_State == CHA_STATE.DEAD)
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Counts entries that are not DEAD, leaving out comatose ones unless dispelComa is true. One
    /// dead, one comatose and one healthy hero count as 1, or as 2 with dispelComa.
    /// </summary>
    public int CheckTargetNumber(List<CharacterStats> list, bool dispelComa)
    {
        int targetCount = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].cha_State != CHA_STATE.DEAD)
            {
                if (!dispelComa && list[i].CheckComa())
                {
                    continue;
                }
                else
                {
                    targetCount++;
                }
            }
        }
        return targetCount;
    }

    /// <summary>
    /// Adds a summon that casts one named event skill. The caster prefab is instantiated,
    /// GM.GMstats is set to the quest's level and refreshed, and its status and adjust blocks are
    /// copied onto the caster. Speed 9999 puts it at the head of turnList after the next
    /// SortTurnbySpeed. InstantSkillList expands the skills before the filter, so a skill reached
    /// through a skillSet can be the one kept.
    /// </summary>
    public void CastEventSkill(string skillName)
    {
        GameObject newSummon = Instantiate(eventSkillCaster);
        CharacterStats newStats = newSummon.GetComponent<CharacterStats>();
        newSummon.name = eventSkillCaster.name;
        newSummon.transform.position = newStats.ChaAni.originalPosition;
        GM.GMstats.level = GM.playingQuest.level;
        GM.GMstats.ApplyCharacterDB(GM.GMstats.statsDB);
        newStats.level = GM.GMstats.level;
        newStats.status.Copy(GM.GMstats.status);
        newStats.status.speed = 9999;
        newStats.adjust.Copy(GM.GMstats.adjust);
        newStats.summonMaker = GM.GMstats;
        InstantSkillList(newStats);
        for (int i = newStats.skills.Count - 1; i >= 0; i--)
        {
            if (newStats.skills[i].skillName != skillName)
            {
                newStats.skills.Remove(newStats.skills[i]);
            }
        }

        summonList.Add(newStats);
    }

    /// <summary>
    /// Uses an inventory item. An item naming a coroutine has that coroutine started by name on UM,
    /// with the item stored in UM.cashItem. Otherwise the item's skill becomes CmC, with the item
    /// attached, and target selection opens as it would for a skill.
    /// </summary>
    public void UseInventoryItem(OwnItem item)
    {
        UM.CloseMainMenu();
        if (item.data.coroutine != string.Empty)
        {
            UM.cashItem = item;
            UM.StartCoroutine(item.data.coroutine);
        }
        else
        {
            CmC = item.data.itemSkill.SetCommand(playableStats);
            CmC.item = item;
            SetTargetPhase(item.data.itemSkill);
        }
    }

    //For Summon
    public void SortBattleLine(float aniTime)
    {
        // The four line lists are replaced on every call. They are null until the first call, and
        // CalculateSkillCondition and CalculateImpact read them.
        frontEnemyList = new List<CharacterStats>();
        backEnemyList = new List<CharacterStats>();
        frontPlayerList = new List<CharacterStats>();
        backPlayerList = new List<CharacterStats>();

        for (int i = 0; i < chaList.Count; i++)
        {
            if (chaList[i].race == RACE.HUMAN && chaList[i].cha_Position == CHA_POSITION.FRONTLINE)
            {
                frontPlayerList.Add(chaList[i]);
            }
            else if (chaList[i].race == RACE.HUMAN && chaList[i].cha_Position == CHA_POSITION.BACKLINE)
            {
                backPlayerList.Add(chaList[i]);
            }
            else if (chaList[i].race != RACE.HUMAN && chaList[i].cha_Position == CHA_POSITION.FRONTLINE)
            {
                frontEnemyList.Add(chaList[i]);
            }
            else if (chaList[i].race != RACE.HUMAN && chaList[i].cha_Position == CHA_POSITION.BACKLINE)
            {
                backEnemyList.Add(chaList[i]);
            }
            else { }
        }

        frontPlayerList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.ChaAni.originalPosition.z.CompareTo(o1.ChaAni.originalPosition.z); });
        backPlayerList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.ChaAni.originalPosition.z.CompareTo(o1.ChaAni.originalPosition.z); });
        frontEnemyList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.ChaAni.originalPosition.z.CompareTo(o1.ChaAni.originalPosition.z); });
        backEnemyList.Sort(delegate (CharacterStats o1, CharacterStats o2) { return o2.ChaAni.originalPosition.z.CompareTo(o1.ChaAni.originalPosition.z); });

        for (int i = frontEnemyList.Count - 1; i >= 0; i--)
        {
            if (frontEnemyList[i].cha_State == CHA_STATE.DEAD)
            {
                frontEnemyList.Remove(frontEnemyList[i]);
            }
        }
        for (int i = backEnemyList.Count - 1; i >= 0; i--)
        {
            if (backEnemyList[i].cha_State == CHA_STATE.DEAD)
            {
                backEnemyList.Remove(backEnemyList[i]);
            }
        }

        // Slot numbers index enemyIdlePosition directly. Front and back slots of one column differ
        // by 10, which PIERCE targeting relies on.
        if (frontEnemyList.Count == 3)
        {
            frontEnemyList[0].positionNumber = 0;
            frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[0].position;
            frontEnemyList[1].positionNumber = 2;
            frontEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[2].position;
            frontEnemyList[2].positionNumber = 4;
            frontEnemyList[2].ChaAni.originalPosition = enemyIdlePosition[4].position;

            if (backEnemyList.Count == 0)
            {
                frontEnemyList[0].positionNumber = 5;
                frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[5].position;
                frontEnemyList[1].positionNumber = 7;
                frontEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[7].position;
                frontEnemyList[2].positionNumber = 9;
                frontEnemyList[2].ChaAni.originalPosition = enemyIdlePosition[9].position;
            }
        }
        if (frontEnemyList.Count == 2)
        {
            frontEnemyList[0].positionNumber = 1;
            frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[1].position;
            frontEnemyList[1].positionNumber = 3;
            frontEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[3].position;

            if (backEnemyList.Count == 0)
            {
                frontEnemyList[0].positionNumber = 6;
                frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[6].position;
                frontEnemyList[1].positionNumber = 8;
                frontEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[8].position;
            }
        }
        if (frontEnemyList.Count == 1)
        {
            frontEnemyList[0].positionNumber = 2;
            frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[2].position;

            if (backEnemyList.Count == 0)
            {
                frontEnemyList[0].positionNumber = 7;
                frontEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[7].position;
            }

        }

        if (backEnemyList.Count == 3)
        {
            backEnemyList[0].positionNumber = 10;
            backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[10].position;
            backEnemyList[1].positionNumber = 12;
            backEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[12].position;
            backEnemyList[2].positionNumber = 14;
            backEnemyList[2].ChaAni.originalPosition = enemyIdlePosition[14].position;

            if (frontEnemyList.Count == 0)
            {
                backEnemyList[0].positionNumber = 5;
                backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[5].position;
                backEnemyList[1].positionNumber = 7;
                backEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[7].position;
                backEnemyList[2].positionNumber = 9;
                backEnemyList[2].ChaAni.originalPosition = enemyIdlePosition[9].position;
                backEnemyList[0].cha_Position = CHA_POSITION.FRONTLINE;
                backEnemyList[1].cha_Position = CHA_POSITION.FRONTLINE;
                backEnemyList[2].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }
        if (backEnemyList.Count == 2)
        {
            backEnemyList[0].positionNumber = 11;
            backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[11].position;
            backEnemyList[1].positionNumber = 13;
            backEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[13].position;

            if (frontEnemyList.Count == 0)
            {
                backEnemyList[0].positionNumber = 6;
                backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[6].position;
                backEnemyList[1].positionNumber = 8;
                backEnemyList[1].ChaAni.originalPosition = enemyIdlePosition[8].position;
                backEnemyList[0].cha_Position = CHA_POSITION.FRONTLINE;
                backEnemyList[1].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }
        if (backEnemyList.Count == 1)
        {
            backEnemyList[0].positionNumber = 12;
            backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[12].position;
            if (frontEnemyList.Count == 0)
            {
                backEnemyList[0].positionNumber = 7;
                backEnemyList[0].ChaAni.originalPosition = enemyIdlePosition[7].position;
                backEnemyList[0].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }

        //BossSize positioning
        for (int i = 0; i < enemyList.Count; i++)
        {
            // An enemy with a non-zero fixedPosition is tweened to that point instead of its slot
            // position, but keeps the slot's positionNumber.
            if (enemyList[i].ChaAni.fixedPosition != Vector3.zero)
            {
                enemyList[i].ChaAni.originalPosition = enemyList[i].ChaAni.fixedPosition;
            }
        }

        // iTween moves each living enemy to its resting point over aniTime seconds; dead enemies
        // are not moved.
        for (int i = 0; i < frontEnemyList.Count; i++)
        {
            iTween.MoveTo(frontEnemyList[i].gameObject, iTween.Hash("position", frontEnemyList[i].ChaAni.originalPosition, "time", aniTime));
        }
        for (int i = 0; i < backEnemyList.Count; i++)
        {
            iTween.MoveTo(backEnemyList[i].gameObject, iTween.Hash("position", backEnemyList[i].ChaAni.originalPosition, "time", aniTime));
        }

        // Heroes follow the same rules using playerIdlePosition. Comatose heroes are not DEAD, so
        // they keep their slot.
        for (int i = frontPlayerList.Count - 1; i >= 0; i--)
        {
            if (frontPlayerList[i].cha_State == CHA_STATE.DEAD)
            {
                frontPlayerList.Remove(frontPlayerList[i]);
            }
        }
        for (int i = backPlayerList.Count - 1; i >= 0; i--)
        {
            if (backPlayerList[i].cha_State == CHA_STATE.DEAD)
            {
                backPlayerList.Remove(backPlayerList[i]);
            }
        }
        if (frontPlayerList.Count == 3)
        {
            frontPlayerList[0].positionNumber = 0;
            frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[0].position;
            frontPlayerList[1].positionNumber = 2;
            frontPlayerList[1].ChaAni.originalPosition = playerIdlePosition[2].position;
            frontPlayerList[2].positionNumber = 4;
            frontPlayerList[2].ChaAni.originalPosition = playerIdlePosition[4].position;

            if (backPlayerList.Count == 0)
            {
                frontPlayerList[0].positionNumber = 5;
                frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[5].position;
                frontPlayerList[1].positionNumber = 7;
                frontPlayerList[1].ChaAni.originalPosition = playerIdlePosition[7].position;
                frontPlayerList[2].positionNumber = 9;
                frontPlayerList[2].ChaAni.originalPosition = playerIdlePosition[9].position;
            }
        }

        if (frontPlayerList.Count == 2)
        {
            frontPlayerList[0].positionNumber = 1;
            frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[1].position;
            frontPlayerList[1].positionNumber = 3;
            frontPlayerList[1].ChaAni.originalPosition = playerIdlePosition[3].position;

            if (backPlayerList.Count == 0)
            {
                frontPlayerList[0].positionNumber = 6;
                frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[6].position;
                frontPlayerList[1].positionNumber = 8;
                frontPlayerList[1].ChaAni.originalPosition = playerIdlePosition[8].position;
            }
        }

        if (frontPlayerList.Count == 1)
        {
            frontPlayerList[0].positionNumber = 2;
            frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[2].position;

            if (backPlayerList.Count == 0)
            {
                frontPlayerList[0].positionNumber = 7;
                frontPlayerList[0].ChaAni.originalPosition = playerIdlePosition[7].position;
            }

        }

        if (backPlayerList.Count == 3)
        {
            backPlayerList[0].positionNumber = 10;
            backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[10].position;
            backPlayerList[1].positionNumber = 12;
            backPlayerList[1].ChaAni.originalPosition = playerIdlePosition[12].position;
            backPlayerList[2].positionNumber = 14;
            backPlayerList[2].ChaAni.originalPosition = playerIdlePosition[14].position;

            if (frontPlayerList.Count == 0)
            {
                backPlayerList[0].positionNumber = 5;
                backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[5].position;
                backPlayerList[1].positionNumber = 7;
                backPlayerList[1].ChaAni.originalPosition = playerIdlePosition[7].position;
                backPlayerList[2].positionNumber = 9;
                backPlayerList[2].ChaAni.originalPosition = playerIdlePosition[9].position;
                backPlayerList[0].cha_Position = CHA_POSITION.FRONTLINE;
                backPlayerList[1].cha_Position = CHA_POSITION.FRONTLINE;
                backPlayerList[2].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }

        if (backPlayerList.Count == 2)
        {
            backPlayerList[0].positionNumber = 11;
            backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[11].position;
            backPlayerList[1].positionNumber = 13;
            backPlayerList[1].ChaAni.originalPosition = playerIdlePosition[13].position;

            if (frontPlayerList.Count == 0)
            {
                backPlayerList[0].positionNumber = 6;
                backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[6].position;
                backPlayerList[1].positionNumber = 8;
                backPlayerList[1].ChaAni.originalPosition = playerIdlePosition[8].position;
                backPlayerList[0].cha_Position = CHA_POSITION.FRONTLINE;
                backPlayerList[1].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }

        if (backPlayerList.Count == 1)
        {
            backPlayerList[0].positionNumber = 12;
            backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[12].position;
            if (frontPlayerList.Count == 0)
            {
                backPlayerList[0].positionNumber = 7;
                backPlayerList[0].ChaAni.originalPosition = playerIdlePosition[7].position;
                backPlayerList[0].cha_Position = CHA_POSITION.FRONTLINE;
            }
        }

        for (int i = 0; i < frontPlayerList.Count; i++)
        {
            iTween.MoveTo(frontPlayerList[i].gameObject, iTween.Hash("position", frontPlayerList[i].ChaAni.originalPosition, "time", aniTime));
        }
        for (int i = 0; i < backPlayerList.Count; i++)
        {
            iTween.MoveTo(backPlayerList[i].gameObject, iTween.Hash("position", backPlayerList[i].ChaAni.originalPosition, "time", aniTime));
        }
    }

    /// <summary>
    /// Retreats from a dungeon battle. The profile's ES2 save is rewritten so the current room is
    /// marked unvisited with its event unfinished, and the player is put back in the previous room.
    /// Battle buffs then carry over as after a loss, and everyone is settled without anyone
    /// falling. All heroes get BLUES unless the Quash explore skill is active, their parameters are
    /// copied back, and GM.FinishBattle ends the battle.
    /// </summary>
    public void Retreat()
    {
        UM.confirm.gameObject.SetActive(false);
        BUI.commandButtons.SetActive(false);

        // ES2 identifiers take the form file?tag=name, so each key used here is a tag inside the
        // profile's file; profile 1 reads Profile1?tag=dungeon_playerRoomID.
        string tag = "Profile" + GM.profileIndex + "?tag=dungeon_";
        int playerID = ES2.Load<int>(tag + "playerRoomID");
        DungeonRoom fromRoom =
            ES2.Load<DungeonRoom>(tag + "room_" + playerID);
        fromRoom.visited = false;
        fromRoom.eventFinished = false;
        ES2.Save(fromRoom, tag + "room_" + playerID);
        int beforeID = ES2.Load<int>(tag + "beforeRoomID");
        ES2.Save(beforeID, tag + "playerRoomID");

        //Decending Experience
        CopyBattleBuffDurationToEntry(false);
        SettleDamageHealAllCha(true);
        if (!GM.CheckExploreSkill(EXPLORESKILL.Quash))
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                playerList[i].condition.AdjustCondition(CONDITION.BLUES, playerList[i], false, true);
            }
        }
        foreach (CharacterStats c in playerList)
        {
            c.CopyParameterAfterBattle();
        }
        GM.FinishBattle();
    }

    /// <summary>
    /// Leaves the arena. After a loss, battle buffs carry over first. Heroes' parameters are then
    /// copied back, the win streak is stored on GM, GM.RemoveDeadorFleeHero removes dead or fled
    /// heroes, and the Arena scene loads.
    /// </summary>
    public void QuitArena(bool isVictory = false)
    {
        UM.confirm.gameObject.SetActive(false);
        BUI.commandButtons.SetActive(false);
        if (!isVictory)
        {
            CopyBattleBuffDurationToEntry(false);
        }

        foreach (CharacterStats c in playerList)
        {
            c.CopyParameterAfterBattle();
        }

        GM.arenaWinStreak = winStreak;
        GM.RemoveDeadorFleeHero();

        GM.ChangeScene("Arena", true);
    }

    /// <summary>
    /// Carries BATTLE-duration buffs from the battle heroes to their heroSlotStats, skipping
    /// familiars. After a victory, each BATTLE buff first loses one duration (3 becomes 2 for the
    /// next battle); after a loss or retreat durations stay as they are. CalculateBuffDebuff(true,
    /// isVictory) runs first. The slot's old BATTLE buffs are then destroyed, and each current one
    /// is instanced on the slot with GM.GMstats as maker, keeping its asset name.
    /// </summary>
    public void CopyBattleBuffDurationToEntry(bool isVictory)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].job == JOB.FAMILIAR)
            {
                continue;
            }

            if (isVictory)
            {
                foreach (var buff in playerList[i].buffs)
                {
                    if (buff.durationReduceType == DURATIONTYPE.BATTLE)
                    {
                        buff.duration--;
                    }
                }
            }

            playerList[i].CalculateBuffDebuff(true, isVictory);

            //Remove heroslotStats BattleBUFF: For Battle Buff inspiration like this would be duplicated
            for (int b = playerList[i].heroSlotStats.buffs.Count - 1; b >= 0; b--)
            {
                if (playerList[i].heroSlotStats.buffs[b].durationReduceType == DURATIONTYPE.BATTLE)
                {
                    playerList[i].heroSlotStats.buffs[b].DestroyBuff();
                }
            }

            for (int b = 0; b < playerList[i].buffs.Count; b++)
            {
                if (playerList[i].buffs[b].durationReduceType == DURATIONTYPE.BATTLE)
                {
                    BuffDebuff buff = playerList[i].buffs[b].InstantBuff(playerList[i].heroSlotStats,
                        GM.GMstats, 0, playerList[i].heroSlotStats.transform, true);
                    buff.name = playerList[i].buffs[b].name;
                }
            }
        }
    }

    public void LoadLastSave()
    {
        GM.LoadGame("Profile" + GM.profileIndex);
    }

    public void ReturnToTitle()
    {
        GM.ChangeScene("Title", true, true);
    }

    /// <summary>
    /// Stores a reversal snapshot: round number, ID, HP, MP, armor damage, and inactive clones of
    /// every current buff at scale 0.32. The clones are separate objects, so later changes to the
    /// live buffs do not reach them; RemoveOldStoredCha destroys them.
    /// </summary>
    public void StoreReversibleCha(CharacterStats cha)
    {
        ReversalContainer container = new ReversalContainer();
        container.turn = battleTurn;
        container.ID = cha.ID;
        container.HP = cha.HP;
        container.MP = cha.MP;
        container.armorDamage = cha.armorDamage;
        container.buffs = new List<BuffDebuff>();
        for (int i = 0; i < cha.buffs.Count; i++)
        {
            GameObject buff = Instantiate(cha.buffs[i].gameObject);
            buff.name = cha.buffs[i].name;
            buff.transform.localScale = new Vector3(0.32f, 0.32f, 0.32f);
            buff.gameObject.SetActive(false);
            container.buffs.Add(buff.GetComponent<BuffDebuff>());
        }

        reversalContainer.Add(container);
    }

    /// <summary>
    /// Restores the first snapshot that matches cha.ID and the given round, clamped to at least 1.
    /// HP, MP and armor damage are copied, every current buff is destroyed (walking backward, which
    /// suits removal), and each stored buff is instanced again with its stored maker. The stored
    /// clones stay in the container. Nothing changes when no snapshot matches.
    /// </summary>
    public void ApplyStoredReversibleCha(CharacterStats cha, int turn)
    {
        if (turn < 1)
        {
            turn = 1;
        }
        for (int i = 0; i < reversalContainer.Count; i++)
        {
            if (reversalContainer[i].ID == cha.ID && reversalContainer[i].turn == turn)
            {
                cha.HP = reversalContainer[i].HP;
                cha.MP = reversalContainer[i].MP;
                cha.armorDamage = reversalContainer[i].armorDamage;
                //Destroy all buff
                for (int b = cha.buffs.Count - 1; b >= 0; b--)
                {
                    cha.buffs[b].DestroyBuff();
                }
                //Get Stored BUFF
                for (int b = 0; b < reversalContainer[i].buffs.Count; b++)
                {
                    reversalContainer[i].buffs[b].InstantBuff(cha,
                        reversalContainer[i].buffs[b].maker, 0, cha.ChaBUI.barPosition);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Drops snapshots older than two rounds and destroys their buff clones. At the start of round
    /// 5, snapshots from rounds 3 and 4 stay and round 2 and earlier go, which keeps the round-3
    /// snapshot that a reversal in round 5 reads.
    /// </summary>
    public void RemoveOldStoredCha()
    {
        for (int i = reversalContainer.Count - 1; i >= 0; i--)
        {
            if (reversalContainer[i].turn < battleTurn - 2)
            {
                foreach(var buff in reversalContainer[i].buffs)
                {
                    Destroy(buff.gameObject);
                }
                reversalContainer.Remove(reversalContainer[i]);
            }
        }
    }

    /// <summary>
    /// Backs out of command or target selection. In WAIT or TARGET it hides every target bracket
    /// and returns to WAIT; on a cancel it also refreshes the actor's data and reopens the command
    /// buttons, and it closes the inventory if open. In every phase, keyboard navigation on HP bars
    /// is switched off.
    /// </summary>
    public void ResetCommandPhase(bool isCancel = true)
    {
        if (playerPhase == PLAYERPHASE.WAIT || playerPhase == PLAYERPHASE.TARGET)
        {
            foreach (CharacterStats cha in chaList)
            {
                cha.ChaBUI.targetBracket.SetActive(false);
            }
            playerPhase = PLAYERPHASE.WAIT;
            if (isCancel)
            {
                BUI.GetCharacterData(playableStats);
                BUI.CommandButtonsPopup();
                BUI.commandWindow.gameObject.SetActive(false);
            }
            if (UIManager.Instance.inventory.window.activeSelf)
            {
                UIManager.Instance.CloseMainMenu();
            }
        }
        foreach (CharacterStats cha in chaList)
        {
            if (cha.ChaBUI.HPbar != null)
            {
                cha.ChaBUI.HPbar.TurnOnOffKeyNav(false);
            }
        }
    }

    /// <summary>
    /// Collects help keys for the buffs on the field. A buff with a helpKey yields Effect_ plus
    /// that key, and a DEBUFF without one yields Effect_Harmful_DEBUFF. The Contains test compares
    /// the bare key with prefixed entries, so the final Distinct is what removes repeats.
    /// </summary>
    public List<string> GetHelpBuffsName()
    {
        List<string> helpString = new List<string>();
        for (int c = 0; c < chaList.Count; c++)
        {
            for (int b = 0; b < chaList[c].buffs.Count; b++)
            {
                if (chaList[c].buffs[b].helpKey != string.Empty && !helpString.Contains(chaList[c].buffs[b].helpKey))
                {
                    helpString.Add("Effect_" + chaList[c].buffs[b].helpKey);
                }
                else if(chaList[c].buffs[b].helpKey == string.Empty && chaList[c].buffs[b].category == CATEGORY.DEBUFF)
                {
                    helpString.Add("Effect_Harmful_DEBUFF");
                }
            }
        }
        return helpString.Distinct().ToList();
    }

    #region Save & Load

    /// <summary>
    /// Writes the battle into an open ES2Writer under tags that begin with battle_. It stores the
    /// manager, then for each character, indexed by its position in chaList: its stats, resting
    /// point, animator index, skills and cooldowns, buffs with maker and instance IDs, passives and
    /// target IDs. Reversal snapshots, enemies and summons follow. References are stored as
    /// character IDs and buff instance IDs, with 0 for none, because the objects are rebuilt on
    /// load.
    /// </summary>
    public void SaveBattle(string fileName, ES2Writer writer)
    {
        if (fileName == "")
            fileName = "Profile" + GM.profileIndex;

        string tag = "battle_";
        writer.Write(this, tag + "manager");
        writer.Write(chaList.Count, tag + "chaCount");
        writer.Write(monsterDB.name, tag + "monsterDB");
        BuffDebuff buff;
        for (int i = 0; i < chaList.Count; i++)
        {
            writer.Write(chaList[i], tag + "cha_" + i);
            writer.Write(chaList[i].ChaAni.originalPosition, tag + "chaPosition_" + i);
            // The animator index is the position of the running controller among ChaAni.animators,
            // matched by name; a character without alternatives stores 0.
            if (chaList[i].ChaAni.animators.Length > 0)
            {
                for (int r = 0; r < chaList[i].ChaAni.animators.Length; r++)
                {
                    if (chaList[i].ChaAni.animator.runtimeAnimatorController.name == chaList[i].ChaAni.animators[r].name)
                    {
                        writer.Write(r, tag + "chaAnimatorIndex_" + i);
                        break;
                    }
                }
            }
            else
            {
                writer.Write(0, tag + "chaAnimatorIndex_" + i);
            }
            writer.Write(chaList[i].skills.Count, tag + "skillCount_" + i);
            for (int n = 0; n < chaList[i].skills.Count; n++)
            {
                writer.Write(chaList[i].skills[n].skillName, tag + "skillName_" + n + "_" + i);
                writer.Write(chaList[i].skills[n].cooldownLeft, tag + "skillCooldown_" + n + "_" + i);
            }
            writer.Write(chaList[i].buffs.Count, tag + "buffCount_" + i);
            for (int n = 0; n < chaList[i].buffs.Count; n++)
            {
                buff = chaList[i].buffs[n];
                writer.Write(buff, tag + "buff_" + n + "_" + i);

                // A buff's maker is stored as its ID when the maker is in chaList, and as 0
                // otherwise; LoadBattle falls back to GM.GMstats for makers it cannot find.
                for (int r = 0; r < chaList.Count; r++)
                {
                    if (buff.maker == chaList[r])
                    {
                        writer.Write(chaList[r].ID, tag + "buffMakerID_" + n + "_" + i);
                        break;
                    }
                    else if (r == chaList.Count - 1)
                    {
                        writer.Write(0, tag + "buffMakerID_" + n + "_" + i);
                    }
                }

                // The buff's own instance ID and that of its linked buff are saved so LoadBattle
                // can relink the pairs after every buff has been re-created.
                writer.Write(buff.GetInstanceID(), tag + "buffID_" + n + "_" + i);
                writer.Write(buff.linkedBuff == null ? 0 : buff.linkedBuff.GetInstanceID(), tag + "buffLinkedID_" + n + "_" + i);
            }
            
            writer.Write(chaList[i].turnPassives.Count, tag+"cha_turnPassivesCount_"+i);
            for (int r = 0; r < chaList[i].turnPassives.Count; r++)
            {
                writer.Write(chaList[i].turnPassives[r].name, tag + "cha_turnPassive_" + i + "_" + r);
            }
            writer.Write(chaList[i].battlePassives.Count, tag + "cha_battlePassivesCount_" + i);
            for (int r = 0; r < chaList[i].battlePassives.Count; r++)
            {
                writer.Write(chaList[i].battlePassives[r].name, tag + "cha_battlePassive_" + i + "_" + r);
            }

            writer.Write(chaList[i].primaryTarget == null ? 0 : chaList[i].primaryTarget.ID, tag + "cha_primaryTargetID_" + i);
            writer.Write(chaList[i].undesiredTarget == null ? 0 : chaList[i].undesiredTarget.ID, tag + "cha_undesiredTargetID_" + i);
        }
        writer.Write(reversalContainer.Count, tag + "reversalContainerCount");
        for (int i = 0; i < reversalContainer.Count; i++)
        {
            writer.Write(reversalContainer[i], tag + "reversalContainer_" + i);
            writer.Write(reversalContainer[i].buffs.Count, tag + "reversalContainer_buffCount_" + i);
            for (int n = 0; n < reversalContainer[i].buffs.Count; n++)
            {
                buff = reversalContainer[i].buffs[n];
                writer.Write(buff, tag + "reversalContainer_buff_" + n + "_" + i);

                for (int r = 0; r < chaList.Count; r++)
                {
                    if (buff.maker == chaList[r])
                    {
                        writer.Write(chaList[r].ID, tag + "reversalContainer_buffMakerID_" + n + "_" + i);
                        break;
                    }
                    else if (r == chaList.Count - 1)
                    {
                        writer.Write(0, tag + "reversalContainer_buffMakerID_" + n + "_" + i);
                    }
                }

                writer.Write(buff.GetInstanceID(), tag + "reversalContainer_buffID_" + n + "_" + i);
                writer.Write(buff.linkedBuff == null ? 0 : buff.linkedBuff.GetInstanceID(), tag + "reversalContainer_buffLinkedID_" + n + "_" + i);
            }
        }
        writer.Write(enemyList.Count, tag + "enemyCount");
        for (int i = 0; i < enemyList.Count; i++)
        {
            writer.Write(enemyList[i].statsDB.name, tag + "enemyDB_" + i);
            writer.Write(enemyList[i].ID, tag + "enemyID_" + i);
        }
        writer.Write(summonList.Count, tag + "summonCount");
        for (int i = 0; i < summonList.Count; i++)
        {
            writer.Write(summonList[i].name, tag + "summon_" + i);
            writer.Write(summonList[i].MP, tag + "summonMP_" + i);
            writer.Write(summonList[i].summonMaker.ID, tag + "summonMakerID_" + i);
            writer.Write(summonList[i].status, tag + "summonStatus_" + i);
            writer.Write(summonList[i].adjust, tag + "summonAdjust_" + i);
            writer.Write(summonList[i].primaryTarget == null ? 0 : summonList[i].primaryTarget.ID, tag + "summon_primaryTargetID_" + i);
            writer.Write(summonList[i].undesiredTarget == null ? 0 : summonList[i].undesiredTarget.ID, tag + "summon_undesiredTargetID_" + i);
            writer.Write(summonList[i].ID, tag + "summonID_" + i);
        }
    }

    /// <summary>
    /// Restores a battle from an ES2 file into the characters already in the scene. Scalars come
    /// from a temporary manager, which is then destroyed. Each saved character is matched by ID in
    /// chaList and summonList, with familiars re-created first, and its fields, position, animator,
    /// targets and cooldowns are copied over. Buffs are then re-created and relinked, and the
    /// reversal snapshots rebuilt. Skills and buffs go to chaList[i], so chaList must already hold
    /// the characters in their saved order.
    /// </summary>
    public void LoadBattle(string fileName)
    {
        string tag = "battle_";
        using (var reader = ES2Reader.Create(fileName))
        {
            BattleManager bm = reader.Read<BattleManager>(tag + "manager");
            battlePhase = bm.battlePhase;
            playerPhase = bm.playerPhase;
            battleLevel = bm.battleLevel;
            summonedMonster = bm.summonedMonster;
            maxSummonedMonster = bm.maxSummonedMonster;
            overkill = bm.overkill;
            oneShotOneKill = bm.oneShotOneKill;
            battleStartTime = bm.battleStartTime;
            winStreak = bm.winStreak;
            battleTurn = bm.battleTurn;
            autoSaved = bm.autoSaved;
            Destroy(bm.gameObject);

            int chaCount = reader.Read<int>(tag + "chaCount");
            CharacterStats loadedCha = null;
            CharacterStats instantCha = null;
            List<CharacterStats> allChaList = chaList.Concat(summonList).ToList();
            for (int i = 0; i < chaCount; i++)
            {
                loadedCha = reader.Read<CharacterStats>(tag + "cha_" + i);
                instantCha = allChaList.Find(x => x.ID == loadedCha.ID);

                // Familiars are not prebuilt. One is made from the hero template named after the
                // saved character and given the saved ID and its template's passives and skills.
                // It is appended to chaList and the lookup list before its UI and skill instances
                // are made.
                if (loadedCha.job == JOB.FAMILIAR)
                {
                    loadedCha.statsDB = GM.heroDB.Find(x=> x.name == loadedCha.characterName);
                    instantCha = InstantHero(heroFolder, loadedCha.statsDB.chaPrefab.GetComponent<CharacterStats>(), 0, loadedCha.cha_Position);
                    instantCha.ID = loadedCha.ID;
                    instantCha.passives = instantCha.statsDB.passives;
                    instantCha.skills = new List<SkillParameter>(instantCha.statsDB.skills);
                    chaList.Add(instantCha);
                    allChaList.Add(instantCha);
                    BUI.CreateCharacterUI(instantCha);
                    InstantSkillList(instantCha);
                }

                instantCha.level = loadedCha.level;
                instantCha.cha_State = loadedCha.cha_State;
                instantCha.cha_Position = loadedCha.cha_Position; 
                instantCha.positionNumber = loadedCha.positionNumber;
                instantCha.exp = loadedCha.exp;
                instantCha.actionPoint = loadedCha.actionPoint;
                instantCha.maxHP = loadedCha.maxHP;
                instantCha.beforeMaxHP = loadedCha.maxHP;
                instantCha.HP = loadedCha.HP;
                instantCha.beforeHP = loadedCha.HP;
                instantCha.maxMP = loadedCha.maxMP;
                instantCha.beforeMaxMP = loadedCha.maxMP;
                instantCha.MP = loadedCha.MP;
                instantCha.beforeMP = loadedCha.MP;
                instantCha.maxArmor = loadedCha.maxArmor;
                instantCha.armorDamage = loadedCha.armorDamage;
                instantCha.additionalArmor = loadedCha.additionalArmor;
                instantCha.records = new Dictionary<string, int>(loadedCha.records);
                instantCha.isPlayedOnce = loadedCha.isPlayedOnce;
                instantCha.transform.position = reader.Read<Vector3>(tag + "chaPosition_" + i);
                instantCha.ChaAni.originalPosition = instantCha.transform.position;
                instantCha.ChaAni.ChangeAnimator(reader.Read<int>(tag + "chaAnimatorIndex_" + i));

                Destroy(loadedCha.gameObject);//For Changeable SkillNumber on Quest. Used for CondiSkill or QuestSkill which is not from chaPrefab
                // DEAD characters are hidden together with their HP bar, and a living character at
                // 0 HP is set at the end of its Coma animation.
                if (instantCha.cha_State == CHA_STATE.DEAD)
                {
                    instantCha.ChaAni.animator.Rebind();
                    instantCha.gameObject.SetActive(false);
                    instantCha.ChaBUI.HPbar.gameObject.SetActive(false);
                }
                else if (instantCha.HP == 0)//Making Sure 
                {
                    instantCha.ChaAni.animator.Play("Coma",0,1f);
                }

                // Target references are resolved by saved ID among chaList and summonList.
                instantCha.primaryTarget = allChaList.Find(x => x.ID == reader.Read<int>(tag + "cha_primaryTargetID_" + i));
                instantCha.undesiredTarget = allChaList.Find(x => x.ID == reader.Read<int>(tag + "cha_undesiredTargetID_" + i));

                // Cooldowns are matched by skill name because skill instances are rebuilt, not
                // loaded. A saved name with no matching skill is skipped.
                if (reader.TagExists(tag + "skillCount_" + i))
                {
                    int skillCount = reader.Read<int>(tag + "skillCount_" + i);
                    for (int n = 0; n < skillCount; n++)
                    {
                        SkillParameter skill = chaList[i].skills.Find(x => x.skillName == reader.Read<string>(tag + "skillName_" + n + "_" + i));
                        if (skill != null)
                        {
                            skill.cooldownLeft = reader.Read<int>(tag + "skillCooldown_" + n + "_" + i);
                        }
                    }
                }
            }

            BuffDebuff loadedBuff;
            BuffDebuff makerBuff;
            List<BuffDebuff> loadedBuffs = new List<BuffDebuff>();
            List<int> buffLinkedIDList = new List<int>();
            //Buffs
            for (int i = 0; i < chaCount; i++)
            {
                // Each saved buff adds one entry to loadedBuffs and one to buffLinkedIDList, even
                // when its template is missing (null and 0), so the two lists stay aligned by
                // index for relinking. A found template is instanced on chaList[i] with the saved
                // stack; its maker is resolved by ID or falls back to GM.GMstats, its ID is set to
                // the saved instance ID, and LoadBuff copies the saved state before the temporary
                // object is destroyed.
                int buffCount = reader.Read<int>(tag + "buffCount_" + i);

                for (int n = 0; n < buffCount; n++)
                {
                    loadedBuff = reader.Read<BuffDebuff>(tag + "buff_" + n + "_" + i);
                    makerBuff = GM.buffDB.Find(x => x.name == loadedBuff.name);

                    if (makerBuff == null)
                    {
                        GameManager.DebugLog("Cannot find buff be loaded in buffDB", true);
                        loadedBuffs.Add(null);
                        buffLinkedIDList.Add(0);
                        continue;
                    }
                    CharacterStats buffMaker = allChaList.Find(x => x.ID == reader.Read<int>(tag + "buffMakerID_" + n + "_" + i));
                    if (buffMaker == null)
                    {
                        buffMaker = GM.GMstats;
                    }
                    makerBuff = makerBuff.InstantBuff(chaList[i], buffMaker, 0, BUI.buffContainer, true, loadedBuff.stack, true);
                    makerBuff.maker = buffMaker;
                    makerBuff.ID = reader.Read<int>(tag + "buffID_" + n + "_" + i);
                    makerBuff.LoadBuff(loadedBuff);
                    buffLinkedIDList.Add(reader.Read<int>(tag + "buffLinkedID_" + n + "_" + i));
                    Destroy(loadedBuff.gameObject);
                    loadedBuffs.Add(makerBuff);
                    makerBuff = null;
                }
            }
            // Links are resolved only after every buff exists, because a buff may link to one on a
            // later character. A buff saved with linked ID 700 is pointed at whichever loaded buff
            // now has ID 700.
            for (int n = 0; n < buffLinkedIDList.Count; n++)
            {
                makerBuff = loadedBuffs.Find(x => x != null && x.ID == buffLinkedIDList[n]);
                if (makerBuff != null)
                {
                    loadedBuffs[n].linkedBuff = makerBuff;
                }
            }

            // chaCount is reused here as the number of stored snapshots.
            chaCount = reader.Read<int>(tag + "reversalContainerCount");
            for (int i = 0; i < chaCount; i++)
            {
                ReversalContainer container = reader.Read<ReversalContainer>(tag + "reversalContainer_" + i);
                container.buffs = new List<BuffDebuff>();

                instantCha = allChaList.Find(x => x.ID == container.ID);

                int buffCount = reader.Read<int>(tag + "reversalContainer_buffCount_" + i);
                for (int n = 0; n < buffCount; n++)
                {
                    loadedBuff = reader.Read<BuffDebuff>(tag + "reversalContainer_buff_" + n + "_" + i);
                    makerBuff = GM.buffDB.Find(x => x.name == loadedBuff.name);

                    if (makerBuff == null)
                    {
                        GameManager.DebugLog("Cannot find buff be loaded in buffDB", true);
                        continue;
                    }
                    // Snapshot buffs are rebuilt as inactive clones at scale 0.32, like those made
                    // by StoreReversibleCha, with their maker resolved the same way; their links
                    // point into the live buffs loaded above.
                    makerBuff = Instantiate(makerBuff.gameObject).GetComponent<BuffDebuff>();
                    makerBuff.transform.localScale = new Vector3(0.32f, 0.32f, 0.32f);
                    makerBuff.gameObject.SetActive(false);

                    CharacterStats buffMaker = allChaList.Find(x => x.ID == reader.Read<int>(tag + "reversalContainer_buffMakerID_" + n + "_" + i));
                    if (buffMaker == null)
                    {
                        buffMaker = GM.GMstats;
                    }
                    makerBuff.maker = buffMaker;
                    makerBuff.LoadBuff(loadedBuff);
                    Destroy(loadedBuff.gameObject);
                    container.buffs.Add(makerBuff);
                    makerBuff = null;
                }
                for (int n = 0; n < container.buffs.Count; n++)
                {
                    int linkedID = reader.Read<int>(tag + "reversalContainer_buffLinkedID_" + n + "_" + i);
                    makerBuff = loadedBuffs.Find(x => x != null && x.ID == linkedID);
                    if (makerBuff != null)
                    {
                        container.buffs[n].linkedBuff = makerBuff;
                    }
                }

                reversalContainer.Add(container);
            }
        }
    }

    #endregion

    #region Debug Function
    /// <summary>
    /// Debug helper that sends every enemy through MakeComaDead with forcedDeath, which bypasses
    /// LASTSTAND.
    /// </summary>
    public void KillEnemies()
    {
        for (int i = 0; i < enemyList.Count; i++)
        {
            MakeComaDead(enemyList[i], "Dead", true);
        }
    }

    /// <summary>
    /// Debug helper that sets living heroes to 0 HP; the next settlement sees the 0 and sends each
    /// of them through MakeComaDead.
    /// </summary>
    public void KillPlayers()
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].cha_State != CHA_STATE.DEAD)
            {
                playerList[i].HP = 0;
            }
        }
    }

    #endregion
}
