/*
 * Describes an optional event that can be attached to a quest: which quests it fits, by level,
 * goal and region, and its localized description text with object and monster names filled in.
 * CheckAvailable returns a graded result instead of a bool so callers can tell a region match from
 * a region-free event.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestEventData : ScriptableObject
{
    public QUESTEVENT eventType;
    public PassiveData passive;
    public List<REGION> regions;
    public int level;
    public DUNGEONEVENT dungeonEvent;
    public List<InteractiveStuff> ISlist;
    public List<MonsterEntryData> monList;
    public int eventIndex;

    // 이 퀘스트 목표가 일어나는 동안은 실행하지 않음
    public List<QUESTGOAL> exclusiveGoals;
    public bool isSpecialEvent;
    

    /// <summary>
    /// Returns 0 when not usable, 1 when the event has no region list and fits anywhere, and 2 when
    /// the quest's region is listed. A level of 0 means no level floor; otherwise the quest level
    /// must be at least the event level. Special events never qualify here.
    /// </summary>
    public int CheckAvailable(QuestData quest, REGION region)
    {
        if (level == 0 || level <= quest.level)
        {
            if (!exclusiveGoals.Contains(quest.goal) && !isSpecialEvent)
            {
                if (regions.Count == 0)
                    return 1;
                else if (regions.Contains(quest.region))
                    return 2;
            }
        }
        return 0;
    }

    /// <summary>
    /// Placeholders are replaced with yellow color-tagged names. This uses the first ISlist entry
    /// and the first monster of the first monList entry's front line, so those must exist whenever
    /// the text contains a placeholder.
    /// </summary>
    public string MakeDescription()
    {
        string result = Localization.Get(this.name + "_Description", true);
        if (result.Contains("(object)"))
        {
            result = result.Replace("(object)", "[FFFF00]" + Localization.Get(ISlist[0].GetLocalizingKey(), true) + "[-]");
        }
        if (result.Contains("(monster)"))
        {
            result = result.Replace("(monster)", "[FFFF00]" + Localization.Get(monList[0].frontLine[0].name, true) + "[-]");
        }
        return result;
    }

    [ContextMenu("AddToDB")]
    public void AddToDB()
    {
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (!gm.questEventDB.Contains(this))
            gm.questEventDB.Add(this);
    }
}
