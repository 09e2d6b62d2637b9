/*
 * Keeps a local copy of Steam achievements and integer stats and syncs it with Steam user stats.
 * Awake builds both lists: one achievement entry per AchievementID value, then stat entries keyed
 * by fixed names, per-job names, monster names from GameManager's monChaDB and per-category names.
 * OnEnable registers the Steam callbacks. Update keeps requesting current stats until the request
 * goes through, and once OnUserStatsReceived has loaded Steam's values it uploads nonzero stats
 * whenever AddStats, UnlockAchievement or NGUI_Reset has set storeStats. A store result of invalid
 * parameter reloads everything through the same receive handler.
 */
using UnityEngine;
using Steamworks;
using System;
using System.Collections.Generic;

public class RecordManager : MonoBehaviour {
    /// <summary>
    /// Each member name is also used as the Steam achievement API name (strID), so renaming a
    /// member changes which Steam achievement is set. Members must keep implicit contiguous values,
    /// because Awake builds the list by casting 0..Length-1 and UnlockAchievement indexes it by the
    /// same value.
    /// </summary>
    public enum AchievementID {//★=0부터 세팅하여, int 형변환시 ID값으로 쓸 수 있음
        CLEAR_FinalAny,
        CLEAR_FinalEasy,
        CLEAR_FinalNormal,
        CLEAR_FinalHard,
        CLEAR_WithoutDeadHero,
        Quest_Main_Opening,
        Quest_Main_SearchTotem,
        Quest_Main_FindCultShrine,
        Quest_Main_FindDarkCrevice,
        Quest_Main_FindManaCrystal,
        Quest_Main_SearchLordTyler,
        Quest_Main_RescuePeople,
        Quest_Main_RescueContinue,
        Quest_Main_FindArtificialHeart,
        Quest_Main_SearchForShrine_SNOWLAND,
        Quest_Main_SearchForShrine_VOLCANO,
        Quest_Main_RepairOperator,
        Quest_Main_LatebraInvasion,
        Quest_Main_FindAstarte,
        Quest_Main_RescueEmma,
        Quest_Main_CultHeadquarters,
        Quest_Main_ChaseAcsam,
        Quest_Main_ChaseEnyalius,
        Quest_Main_IntoTheGate,
        Quest_Main_OMEGA,
        Quest_Sub_TimeCapsule,
        Quest_Repeat_ANCIENT_HUNT,
        Quest_Repeat_ANCIENT_RESOURCE,
        Quest_Repeat_VOLCANO_CARTOGRAPH,
        Quest_Repeat_VOLCANO_CLEANSE,
        Quest_BountyHunter,
        Quest_ClearAllQuest,
        KILL_AnyBoss,
        KILL_GenieofTheLamp,
        KILL_NestQueen,
        KILL_Writer,
        KILL_Purin,
        SCORE_KilledMonster,
        SCORE_DealtDamage,
        SCORE_Healed,
        SCORE_EarnedGold,
        SCORE_Overkill,
        SCORE_OneShotOneKill,
        SCORE_Mined,
        SCORE_Crafted,
        SCORE_BossKilled,
        SCORE_WeakPoint,
        SCORE_Victory,
        DUNGEON_RestStaminaZero,
        DUNGEON_VisitAllRoomLongDungeon,
        DUNGEON_FailQuestByFlee,
        DUNGEON_CompleteQuestByNotFive,
        DUNGEON_CompleteQuestByOne,
        DUNGEON_CompleteQuestLowCondition,
        DUNGEON_GiveUpQuest,
        DUNGEON_GetMythItemCauldron,
        DUNGEON_GetMythItemForge,
        DUNGEON_PattheCat,
        DUNGEON_EnterHiddenRoom,
        DUNGEON_RescueHero,
        DUNGEON_AdditionalGoal,
        DUNGEON_FailtoCraftItem,
        BATTLE_BattleLost,
        BATTLE_RetryWin,
        BATTLE_LoneSurvivor,
        BATTLE_HeroDead,
        BATTLE_CounterKill,
        BATTLE_Over10Buffs,
        BATTLE_Damage100atOnce,
        BATTLE_Damage300atOnce,
        BATTLE_Revive4Hero,
        BATTLE_Kill3atOnce,
        BATTLE_EvadeDragonBreath,
        BATTLE_EnemyKillEnemy,
        BATTLE_Gain20Armor,
        BATTLE_PlayerKillPlayer,
        BATTLE_Missed5Times,
        TOWN_CraftLegendaryItem,
        TOWN_FullyUpgrade,
        TOWN_GainPowerArmor,
        TOWN_RevealPastTruth,
        TOWN_ExchangeToken,
        TOWN_CollectAllCodex,
        TOWN_CollectAllMonsterGuide,
        TOWN_InventoryUpgrade,
        TOWN_CollectAllItem,
        HERO_Reached10Level,
        HERO_GetEveryJob,
        HERO_CleanSlate,
        HERO_FireHero,
        HERO_SucceessHero,
        HERO_EquipLegendaryFive,
        HERO_GetInvoker,
        ARENA_ConquestClear,
        ARENA_ChallengeClear,
    }

    /// <summary>
    /// Set by the first Awake; later duplicates destroy their own GameObject.
    /// </summary>
    private static RecordManager instance = null;
    public static RecordManager Instance {
        get { return instance; }
        private set { }
    }

    /// <summary>
    /// Needs GameManager.Instance to be assigned before this runs, because monChaDB is read below
    /// and a null GM would throw there.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);

        GM = GameManager.Instance;

        /* 업적 */

        // Cache the achievements data.
        int enumLength = Enum.GetValues(typeof(AchievementID)).Length;
        // The position of each entry equals its enum value, e.g. index 2 holds CLEAR_FinalNormal
        // with strID "CLEAR_FinalNormal".
        for (int i = 0; i < enumLength; i++) {
            achievements.Add(new Achievement_t((AchievementID)i, ((AchievementID)i).ToString()));
        }

        /* 통계 */

        // Cache the stats data.

        //★상시 헤아릴 것(순서 잘 생각해서 배열)
        stats.Add(new Stats("SUM_KilledMonster", 0));
        // Every key in this list is passed unchanged to SetStat and GetStat, and AddStats matches
        // keys exactly, so callers must use these same strings.
        stats.Add(new Stats("SUM_DealtDamage", 0));
        stats.Add(new Stats("SUM_Healed", 0));
        stats.Add(new Stats("SUM_EarnedGold", 0));
        stats.Add(new Stats("SUM_Overkill", 0));
        stats.Add(new Stats("SUM_OneShotOneKill", 0));
        stats.Add(new Stats("SUM_Mined", 0));//자원 획득
        stats.Add(new Stats("SUM_Crafted", 0));
        stats.Add(new Stats("SUM_BossKilled", 0));
        stats.Add(new Stats("SUM_WeakPointHitted", 0));
        stats.Add(new Stats("SUM_Victory", 0));

        //★누적되어 추이를 관찰할 것(순서 신경 좀 써서 배열)
        enumLength = Enum.GetValues(typeof(JOB)).Length;
        // Starts at 1, so JOB value 0 gets no keys, and skips INVOKER; each other job adds six
        // keys, from <job>_CompletedQuest to <job>_KilledMonster.
        for (int i = 1; i < enumLength; i++) {
            if (i == (int)JOB.INVOKER) continue;
            stats.Add(new Stats(((JOB)i).ToString() + "_CompletedQuest", 0));
            stats.Add(new Stats(((JOB)i).ToString() + "_Battle", 0));
            stats.Add(new Stats(((JOB)i).ToString() + "_DealtDamage", 0));
            stats.Add(new Stats(((JOB)i).ToString() + "_Healed", 0));
            stats.Add(new Stats(((JOB)i).ToString() + "_GotComa", 0));
            stats.Add(new Stats(((JOB)i).ToString() + "_KilledMonster", 0));
        }
        // One key per monChaDB entry in list order; the entry named "Writer" becomes
        // WriterBoss_KilledMonster. Repeated names give repeated keys, and AddStats then updates
        // only the first match.
        for (int i = 0; i < GM.monChaDB.Count; i++) {
            if (GM.monChaDB[i].name == "Writer") {
                stats.Add(new Stats("WriterBoss_KilledMonster", 0));
            }
            else {
                stats.Add(new Stats(GM.monChaDB[i].name + "_KilledMonster", 0));
            }
        }
        enumLength = Enum.GetValues(typeof(CATEGORY)).Length;
        // CATEGORY value 0 is skipped; each other category adds an EnemyGot_ key and a PlayerGot_
        // key.
        for (int i = 1; i < enumLength; i++) {
            stats.Add(new Stats("EnemyGot_" + ((CATEGORY)i).ToString(), 0));
            stats.Add(new Stats("PlayerGot_" + ((CATEGORY)i).ToString(), 0));
        }
    }

    /// <summary>
    /// Clears both flags so Update issues a fresh RequestCurrentStats. If Steam is not initialized,
    /// no callbacks are registered and Update returns at once every frame.
    /// </summary>
    void OnEnable() {
        if (!SteamManager.Initialized)
            return;

        // Cache the GameID for use in the Callbacks
        gameID = new CGameID(SteamUtils.GetAppID());

        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        requestedStats = false;
        statsValid = false;
    }

    void Update() {
        if (!SteamManager.Initialized)
            return;

        // requestedStats becomes true only when RequestCurrentStats returns true, so a failed
        // request is repeated on the next frame.
        if (!requestedStats) {
            // Is Steam Loaded? if no, can't get stats, done
            if (!SteamManager.Initialized) {
                requestedStats = true;
                return;
            }

            // If yes, request our stats
            bool bSuccess = SteamUserStats.RequestCurrentStats();

            // This function should only return false if we weren't logged in, and we already checked that.
            // But handle it being false again anyway, just ask again later.
            requestedStats = bSuccess;
        }

        // No upload happens until OnUserStatsReceived succeeds. Values counted before then stay
        // local, and Steam's values replace them when they arrive.
        if (!statsValid)
            return;

        // Store stats in the Steam database if necessary
        if (storeStats) {
            foreach (Stats s in stats) {
                // Zero values are never sent. After NGUI_Reset, the zeroing on Steam's side comes
                // from ResetAllStats, not from SetStat.
                if (s.value != 0) {
                    SteamUserStats.SetStat(s.key, s.value);
                }
            }

            // Store stats back to Steam
            bool success = SteamUserStats.StoreStats();

            // If this failed, we never sent anything to the server, try
            // again later.
            storeStats = !success;
        }
    }

    /// <summary>
    /// Adds amount to the stat with this exact key and marks the list for upload; an unknown key is
    /// ignored silently. Update sends the running total, not the increment.
    /// </summary>
    public void AddStats(string key, int amount = 1) {
        Stats stat = stats.Find(x => x.key == key);
        if (stat != null) {
            stat.value += amount;
            storeStats = true;
        }
    }

    /// <summary>
    /// Display names stay null until a successful stats receive has filled them.
    /// </summary>
    public void NGUI_ShowCurrentSteamUserStats() {
        foreach (var achievement in achievements) {
            if (achievement.isAchieved) {
                Debug.Log(achievement.name + " : ★Get★ ID:(" + achievement.strID + ")");
            }
            else {
                Debug.Log(achievement.name + " : ----- ID:(" + achievement.strID + ")");
            }
        }

        foreach (var stat in stats) {
            Debug.Log(stat.key + " : " + stat.value);
        }
    }

    /// <summary>
    /// The true argument also resets achievements on Steam. storeStats makes the next valid Update
    /// call StoreStats even though every local value is now zero.
    /// </summary>
    public void NGUI_Reset() {
        if (!SteamManager.Initialized)
            return;

        foreach (Achievement_t a in achievements) {
            a.isAchieved = false;
        }
        foreach (Stats s in stats) {
            s.value = 0;
        }

        SteamUserStats.ResetAllStats(true);
        storeStats = true;
    }

    /// <summary>
    /// An entry already marked achieved returns without calling Steam. The unlock is committed only
    /// by the StoreStats in a later Update, after statsValid is set.
    /// </summary>
    public void UnlockAchievement(AchievementID _id) {
        if (!SteamManager.Initialized)
            return;

        int id = (int)_id;

        // set achievement.
        if (achievements[id].isAchieved) return;

        achievements[id].isAchieved = true;
        SteamUserStats.SetAchievement(achievements[id].strID);
        storeStats = true;
    }
    public void UnlockAchievementByKey(string key) {
        // Matches against enum member names, which equal strID, so the key's spelling and case
        // must match exactly.
        Achievement_t k = achievements.Find(x => x.achievementID.ToString() == key);
        if (k != null) {
            UnlockAchievement(k.achievementID);
        }
        else {
            GameManager.DebugLog(key + " Achievement not exist", true);
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if (!SteamManager.Initialized)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID) {
            if (pCallback.m_eResult == EResult.k_EResultOK) {
                Debug.Log("Received stats and achievements from Steam\n");

                statsValid = true;

                // load achievements
                foreach (Achievement_t ach in achievements) {
                    // GetAchievement writes straight into the entry's isAchieved; the display name
                    // and description are fetched only when that lookup succeeds.
                    bool ret = SteamUserStats.GetAchievement(ach.strID, out ach.isAchieved);
                    if (ret) {
                        ach.name = SteamUserStats.GetAchievementDisplayAttribute(ach.strID, "name");
                        ach.description = SteamUserStats.GetAchievementDisplayAttribute(ach.strID, "desc");
                    }
                    else {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.strID + "\nIs it registered in the Steam Partner site?");
                    }
                }

                // load stats
                int iValue = 0;

                foreach (Stats s in stats) {
                    // A stat that GetStat does not find keeps its local value.
                    if (SteamUserStats.GetStat(s.key, out iValue)) {
                        s.value = iValue;
                    }
                }
            }
            else {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    void OnUserStatsStored(UserStatsStored_t pCallback) {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                Debug.Log("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)gameID;
                OnUserStatsReceived(callback);
            }
            else {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    void OnAchievementStored(UserAchievementStored_t pCallback) {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID) {
            // A max progress of zero means a full unlock; any other value reports progress toward
            // it.
            if (0 == pCallback.m_nMaxProgress) {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    /// <summary>
    /// Writes all achievements and stats as attributes under one SteamUserStats root to
    /// SteamUserStats.xml in persistentDataPath, replacing an earlier file. It reads only the local
    /// lists, so values match Steam only after a receive.
    /// </summary>
    public void NGUI_WriteStatsToXML() {
        System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
        System.Xml.XmlElement node = xmldoc.CreateElement("SteamUserStats");
        xmldoc.AppendChild(node);

        foreach (Achievement_t ach in achievements) {
            System.Xml.XmlElement achNode = xmldoc.CreateElement("Achievement");
            achNode.SetAttribute("ID", ach.achievementID.ToString());
            achNode.SetAttribute("Name", ach.name);
            achNode.SetAttribute("Value", ach.isAchieved.ToString());
            node.AppendChild(achNode);
        }

        foreach (Stats stat in stats) {
            System.Xml.XmlElement statNode = xmldoc.CreateElement("Stat");
            statNode.SetAttribute("ID", stat.key);
            statNode.SetAttribute("Value", stat.value.ToString());
            node.AppendChild(statNode);
        }

        xmldoc.Save(Application.persistentDataPath + "/SteamUserStats.xml");
        Debug.Log("XML save Done");
    }

    /// <summary>
    /// Returns false without Steam; otherwise asks Steam whether the DLC with this app id is
    /// installed.
    /// </summary>
    public bool CheckDLCInstalled() {
        if (!SteamManager.Initialized)
            return false;

        return SteamApps.BIsDlcInstalled((AppId_t)(1256310));
    }

    /// <summary>
    /// Local mirror of one achievement; name and description stay null until the Steam display
    /// attributes are loaded.
    /// </summary>
    class Achievement_t {
        public AchievementID achievementID;
        public string strID;
        public bool isAchieved;
        public string name;
        public string description;

        public Achievement_t(AchievementID _achievementID, string _id) {
            achievementID = _achievementID;
            strID = _id;
            isAchieved = false;
        }
    }

    /// <summary>
    /// One integer Steam stat keyed by its API name; value is the running total that Update
    /// uploads.
    /// </summary>
    [Serializable]
    class Stats {
        public string key;
        public int value;

        public Stats(string s, int i) {
            key = s;
            value = i;
        }
    }

    private GameManager GM;
    private CGameID gameID;
    /// <summary>
    /// Becomes true once RequestCurrentStats succeeds.
    /// </summary>
    private bool requestedStats;
    /// <summary>
    /// Set by a successful receive; it gates every upload in Update.
    /// </summary>
    private bool statsValid;
    /// <summary>
    /// Dirty flag, cleared only when StoreStats returns true.
    /// </summary>
    private bool storeStats;
    protected Callback<UserStatsReceived_t> userStatsReceived;
    protected Callback<UserStatsStored_t> userStatsStored;
    protected Callback<UserAchievementStored_t> userAchievementStored;

    private List<Achievement_t> achievements = new List<Achievement_t>();
    private List<Stats> stats = new List<Stats>();
}
