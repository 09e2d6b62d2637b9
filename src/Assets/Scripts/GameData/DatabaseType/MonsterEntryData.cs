/*
 * Defines one enemy group with its front and back lines, and the rules for when it may be met:
 * region, switch condition and quest level range. AddToDB registers it with the scene GameManager
 * from the editor menu. GetBossChaDB and CheckDB look up members of the group.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterEntryData : ScriptableObject
{
    public List<CharacterData> frontLine;
    public List<CharacterData> backLine;

    public List<REGION> region;
    public Switches condition;
    public int questLevel_min;
    public int questLevel_max=10;

    public bool isEventBattle;
    public Switches victorySwitch;

    public List<DialogData> battleDialogs;

    public MonsterEntryData chainBattle;

    public float surpriseChance=0.05f;
    public float ambushChance = 0.05f;
    //--------------
    [ContextMenu("AddToDB")]
    public void AddToDB()
    {
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (!gm.monsterDB.Contains(this))
        {
            gm.monsterDB.Add(this);
        }
    }
    //-------------
    public bool CheckEncounterable()
    {
        // A null or empty region list allows any region, and an empty condition key skips the
        // switch check. The level range is inclusive, and a quest must be playing.
        if (region!=null && region.Count > 0 && !region.Contains(GameManager.Instance.playingQuest.region)) return false;
        if (condition.key != string.Empty && !GameManager.Instance.CheckSwitchConditions(condition.key, condition.isDone)) return false;
        if (GameManager.Instance.playingQuest.level < questLevel_min || GameManager.Instance.playingQuest.level > questLevel_max) return false;
        return true;
    }
    //-------------
    public CharacterData GetBossChaDB()
    {
        for (int i = 0; i < frontLine.Count; i++)
        {
            if (frontLine[i].isBoss) return frontLine[i];
        }
        for (int i = 0; i < backLine.Count; i++)
        {
            if (backLine[i].isBoss) return backLine[i];
        }

        // With no boss in either line, the first front-line character stands in, so frontLine must
        // not be empty.
        return frontLine[0];
    }

    public CharacterData CheckDB(string dbName)
    {
        // Matches by asset name, front line first; returns null if neither line has it.
        CharacterData data = frontLine.Find(x => x.name == dbName);
        if (data != null) return data;

        return backLine.Find(x => x.name == dbName);
    }
}
