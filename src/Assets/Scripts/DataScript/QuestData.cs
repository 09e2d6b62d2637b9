/*
 * Holds one quest's authored settings as a ScriptableObject asset and turns them into display
 * text, icon names and a level-based label color. Editor context-menu commands register the asset
 * in the GameManager's quest list and derive room counts and generation weights from mapSize,
 * region and goal. AcceptedQuest wraps a quest the player has taken, copying its bonus and job and
 * resolving a Random bonus once, when it is built.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestData : ScriptableObject
{
    public QUESTTYPE type;
    public QUESTGOAL goal;

    public int level;
    public REGION region;

    public int mapSize;
    public int encounter;
    public int treasure;
    public int merchant;
    public int rest;
    public int misc;
    public int questPoint;

    public int damage;
    public MonsterEntryData boss;
    public MapData mapData;

    public bool canGiveUp = true;
    public string goalKey;
    public string IS_key;
    public DialogData startDialog;
    public DialogData goal_Dialog;
    public DialogData goal_FinishDialog;
    public bool forcedFinish;
    public QUESTBONUS questBonus;
    public JOB questJob;
    public string needHero;
    public QuestEventData questEvent;

    /// <summary>
    /// The slider limits 0..1 only in the inspector; AutoAdjust writes these weights directly.
    /// </summary>
    [HeaderAttribute("<Generate Adjust>")]
    [RangeAttribute(0f, 1f)]
    public float lengthAdjust = 0.5f;
    [RangeAttribute(0f, 1f)]
    public float attachAdjust = 0.5f;

    /// <summary>
    /// A non-empty goalKey overrides the label. Otherwise the text is built from the goal, so "Goal
    /// : " is always the prefix.
    /// </summary>
    public string ReturnGoalLabel()
    {
        string labelText = Localization.Get("Goal", true) + " : ";
        if (goalKey != string.Empty)
        {
            labelText += Localization.Get(goalKey, true);
        }
        else
        {
            switch (goal)
            {
                case QUESTGOAL.BOSS:
                    // Without a boss asset the label stays as the bare prefix. The boss's
                    // localization key is its asset name minus the first six characters.
                    if (boss != null)
                        labelText = labelText + Localization.Get("Kill", true)
                            + " " + Localization.Get(boss.name.Substring(6), true);
                    break;
                // CARTOGRAPH is the only goal that uses a key with the "_Dungeon" suffix; every
                // other goal takes the plain "Goal_" key.
                case QUESTGOAL.CARTOGRAPH:
                    labelText += Localization.Get("Goal_" + goal.ToString() + "_Dungeon", true);
                    break;
                default:
                    labelText += Localization.Get("Goal_" + goal.ToString(), true);
                    break;
            }
        }

        return labelText;
    }
    /// <summary>
    /// Boss-type quests and event quests (asset name containing "_Sub_") are named by their own
    /// asset name. Bounty goals use the boss name, and everything else combines region and goal.
    /// Unlike ReturnGoalLabel, this path reads boss.name without checking for null.
    /// </summary>
    public string ReturnQuestName()
    {
        if (type == QUESTTYPE.BOSS)
        {
            return Localization.Get(this.name, true);
        }
        else
        {
            if (this.name.Contains("_Sub_"))
            {
                // Event
                return Localization.Get(this.name, true);
            }
            else
            {
                switch (goal)
                {
                    case QUESTGOAL.BOSS:
                        return Localization.Get("Quest_Bounty", true) + " " + Localization.Get(boss.name.Substring(6), true);
                    default:
                        return Localization.Get(region.ToString(), true) + " " + Localization.Get("Goal_" + goal, true);
                }
            }
        }
    }
    /// <summary>
    /// Color compares the first owned hero's level with the quest level. For hero level 10, quest
    /// level 7 gives gray (8 &gt; 7), 8 or 9 gives green, 10 gives white, 11 or 12 gives orange and
    /// 13 or more gives red. A finished quest is always gray.
    /// </summary>
    public Color ReturnLabelColor(bool isDone = false)
    {
        if (isDone == true)
            return Color.gray;
        // Needs at least one entry in ownHeroList.
        int heroLevel = GameManager.Instance.ownHeroList[0].stats.level;
        if (heroLevel - 2 > level)
        {
            return Color.gray;
        }
        else if (heroLevel > level)
        {
            return Color.green;
        }
        else if (heroLevel == level)
        {
            return Color.white;
        }
        else if (heroLevel + 2 >= level)
        {
            return new Color(1f, 0.5f, 0f);
        }
        else
        {
            return Color.red;
        }
    }
    /// <summary>
    /// A non-repeat quest with "Bounty" in its asset name gets a goal icon, other non-repeat quests
    /// get a type icon, and repeat quests get a goal icon. With isIcon false, the map prop is
    /// chosen by region only.
    /// </summary>
    public string GetQuestIconName(bool isIcon = true)
    {
        if (isIcon) //icon
        {
            if (type != QUESTTYPE.REPEAT) {
                if (this.name.Contains("Bounty"))
                    return "QuestSpot_Icon_" + goal.ToString();
                else
                    return "QuestSpot_Icon_" + type.ToString();
            } else
                return "QuestSpot_Icon_" + goal.ToString();
        }
        else //prop
            return "QuestSpot_Prop_" + region.ToString();
    }

    /// <summary>
    /// Finds the scene object named "GameManager" and adds this asset once; repeated calls don't
    /// create duplicates.
    /// </summary>
    [ContextMenu("AddToDB")]
    public void AddToDB()
    {
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (!gm.questDB.Contains(this))
            gm.questDB.Add(this);
    }
    /// <summary>
    /// Integer division sets counts from mapSize. For mapSize 30: encounter 4, treasure 3, merchant
    /// 1, rest 1, misc 10, and damage 3 in the four listed regions, otherwise 0.
    /// </summary>
    [ContextMenu("AutoSet")]
    public void AutoSet()
    {
        encounter = mapSize / 7;
        treasure = mapSize / 10;
        merchant = mapSize / 20;
        rest = mapSize / 25;
        // Below mapSize 25 the division gives 0, so rest is raised to 1.
        if (rest == 0) rest = 1;
        misc = mapSize / 3;
        if ((region == REGION.RUIN) || (region == REGION.SNOWLAND) || (region == REGION.VOLCANO) || (region == REGION.ANCIENT))
        {
            damage = mapSize / 10;
        }
        else
        {
            damage = 0;
        }
    }
    /// <summary>
    /// Sets the weights per region first, then shifts them by goal. FOREST with HUNT ends at length
    /// 0.4 and attach 0.9. An unlisted region keeps the current values, and only the goal shift is
    /// applied to them.
    /// </summary>
    [ContextMenu("AutoAdjust")]
    public void AutoAdjust()
    {
        switch (region)
        {
            case REGION.FOREST:
                lengthAdjust = 0.5f;
                attachAdjust = 0.7f;
                break;
            case REGION.CANYON:
                lengthAdjust = 0.7f;
                attachAdjust = 0.5f;
                break;
            case REGION.SNOWLAND:
                lengthAdjust = 0.2f;
                attachAdjust = 0.7f;
                break;
            case REGION.RUIN:
                lengthAdjust = 0.7f;
                attachAdjust = 0.5f;
                break;
            case REGION.VOLCANO:
                lengthAdjust = 0.5f;
                attachAdjust = 0.5f;
                break;
            case REGION.ANCIENT:
                lengthAdjust = 0.2f;
                attachAdjust = 0.3f;
                break;
            default:
                break;
        }
        switch (goal)
        {
            case QUESTGOAL.RESOURCE:
            case QUESTGOAL.CLEANSE:
            case QUESTGOAL.HUNT:
                lengthAdjust -= 0.1f;
                attachAdjust += 0.2f;
                break;
            default:
                break;
        }
    }
}
[System.Serializable]
public class AcceptedQuest
{
	public QuestData data;		// 퀘스트 원본
	public QUESTBONUS bonus;	// 퀘스트 보상
	public JOB job;				// 현상금 퀘스트일경우 현상금 영웅

	/// <summary>
	/// Copies bonus and job from the asset so a Random bonus can be resolved per accepted quest
	/// without changing the shared asset.
	/// </summary>
	public AcceptedQuest( QuestData quest )
	{
		data = quest;
		bonus = data.questBonus;
		job = data.questJob;
		if( bonus == QUESTBONUS.Random )
		{
			// Integer Random.Range excludes its maximum, hence the +1. This relies on the
			// QUESTBONUS values from Hero through Greed being contiguous.
			int rd = Random.Range( (int)QUESTBONUS.Hero, (int)QUESTBONUS.Greed + 1 );
			bonus = (QUESTBONUS)rd;
            if (bonus == QUESTBONUS.Hero)
            {
                // A Hero bonus swaps in the job of a randomly chosen hireable hero, so that list
                // needs at least one entry.
                List<CharacterData> heroList = GameManager.Instance.MakeHireableHeroList();
                rd = Random.Range(0, heroList.Count);
                job = heroList[rd].job;
            }
		}
	}
}
