/*
 * Opens a battle as a coroutine, either new or restored from the profile's "battle_" save. Heroes
 * are placed first, then enemies are loaded or chosen. Each character then gets its UI and skill
 * list, and a loaded battle also restores its summons and state. After a one-second pause, a
 * loaded battle resumes with TurnPass, while a new one may first play its opening dialog and then
 * call TurnStart. LoadEnemies and LoadSummons read the profile file with their own readers.
 */
using System.Collections;
using UnityEngine;

// The other half of BattleManager: the battle's opening, new (entry of heroes and monsters, first turn) or loaded from the profile's save.
public partial class BattleManager
{
    IEnumerator IE_BattleStart()
    {
        string fileName = "Profile" + GM.profileIndex;
        // The battle counts as loaded only when the flag is set and a battle tag exists in the
        // file. The flag is cleared at once, so the next battle starts fresh.
        bool isLoaded = GM.wasLoaded && ES2.Exists(fileName + "?tag=battle_manager");
        GM.wasLoaded = false;
        battleLevel = GM.playingQuest.level;

        for (int i = 0; i < GM.entryHero.Count; i++)
        {
            // Heroes are placed by their index in the entry list and their own saved position.
            InstantHero(heroFolder, GM.entryHero[i].stats, i, GM.entryHero[i].stats.cha_Position);
        }

        if (isLoaded)
        {
            LoadEnemies(fileName);
        }
        else
        {
            // Arena_Conquest picks its monsters by win streak. Other quests use the event monster
            // when one is set, or else BUI's entry.
            if (GM.playingQuest.name == "Arena_Conquest")
            {
                SetMonsterDBLevelByStreak();
            }
            else
            {
                monsterDB = GM.eventMonster != null ? GM.eventMonster : BUI.ChangeMonsterEntry();
            }
            InstantMonster(monsterDB);
            battleStartTime = GM.playedTime;
        }

        // The first sort comes before the UI and skill lists are made. A loaded battle sorts again
        // after LoadBattle.
        SortTurnbySpeed();
        foreach (var cha in chaList)
        {
            BUI.CreateCharacterUI(cha);
            InstantSkillList(cha, isLoaded);
        }

        if (isLoaded)
        {
            // Summons are loaded after heroes and enemies are in chaList, because their maker and
            // targets are found there by ID.
            LoadSummons(fileName);
            LoadBattle(fileName);
            SortTurnbySpeed();
        }
        else
        {
            foreach (var mon in enemyList)
            {
                mon.ChaAni.animator.SetTrigger("Awake");
            }
        }

        CheckBuffDebuff(false);
        SortBattleLine(1);
        UM.PreventInput(false);
        yield return new WaitForSeconds(1f);

        if (isLoaded)
        {
            TurnPass(true);
            yield break;
        }

        // Plays only when the first battle dialog exists and GM.GetDialog finds it, then waits
        // until both the dialog and the help window have closed, plus half a second.
        if (monsterDB.battleDialogs.Count > 0 && monsterDB.battleDialogs[0] != null && GM.GetDialog(monsterDB.battleDialogs[0].name, true) != null)
        {
            UM.StartDialog(GM.GetDialog(monsterDB.battleDialogs[0].name, true));
            while (UM.dialog.isDialogPlaying || UM.help.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
        }

        TurnStart();
    }

    // The saved monsters again, by their data and ID, before LoadBattle gives them back their state.
    void LoadEnemies(string fileName)
    {
        string tag = "battle_";
        using (var reader = ES2Reader.Create(fileName))
        {
            monsterDB = GM.monsterDB.Find(x => x.name == reader.Read<string>(tag + "monsterDB"));
            int count = reader.Read<int>(tag + "enemyCount");
            for (int i = 0; i < count; i++)
            {
                CharacterData data = GM.monChaDB.Find(x => x.name == reader.Read<string>(tag + "enemyDB_" + i));
                // Every enemy is placed at FRONTLINE with its saved ID, before LoadBattle restores
                // its state.
                SetMonster(data, CHA_POSITION.FRONTLINE, reader.Read<int>(tag + "enemyID_" + i));
            }
        }
    }

    // The saved summons again, from their prefabs in summonDB, with their maker, status and targets.
    void LoadSummons(string fileName)
    {
        string tag = "battle_";
        using (var reader = ES2Reader.Create(fileName))
        {
            int count = reader.Read<int>(tag + "summonCount");
            for (int i = 0; i < count; i++)
            {
                GameObject prefab = GM.summonDB.Find(x => x.name == reader.Read<string>(tag + "summon_" + i));
                // A summon whose saved name is missing from summonDB is skipped, and the others
                // still load.
                if (prefab == null)
                {
                    continue;
                }
                CharacterStats summon = Instantiate(prefab).GetComponent<CharacterStats>();
                summon.name = prefab.name;
                summon.transform.position = summon.ChaAni.originalPosition;
                summon.summonMaker = chaList.Find(x => x.ID == reader.Read<int>(tag + "summonMakerID_" + i));
                // Level comes from the maker, while MP, status, adjustments, targets and ID come
                // from the save.
                summon.level = summon.summonMaker.level;
                summon.MP = reader.Read<int>(tag + "summonMP_" + i);
                summon.status.Copy(reader.Read<Status>(tag + "summonStatus_" + i));
                summon.adjust.Copy(reader.Read<AdjustAttribute>(tag + "summonAdjust_" + i));
                summon.primaryTarget = chaList.Find(x => x.ID == reader.Read<int>(tag + "summon_primaryTargetID_" + i));
                summon.undesiredTarget = chaList.Find(x => x.ID == reader.Read<int>(tag + "summon_undesiredTargetID_" + i));
                summon.ID = reader.Read<int>(tag + "summonID_" + i);
                summonList.Add(summon);
            }
        }
    }
}
