// The story after the main quest: each step's quest is given by the town hall's dialogue once the step before is
// done (the cult shrine, the invasion's totems, Emma's rescue from Latebra, Acsam's lava lodes, Enyalius met head on,
// the gate's mineral boxes in the ancient city, and Omega), with the bosses they fight; then the ending credit.
using System.Linq;
using UnityEngine;

public static partial class Content
{
	public static QuestData[] Story;

	static partial void FillStory(GameManager gm, ItemManager im)
	{
		CharacterData slime = gm.monChaDB.Find(x => x.name == "Slime");
		QuestData shrine = Quest("Quest_Main_FindCultShrine", QUESTTYPE.MAIN, QUESTGOAL.ESCAPE, REGION.FOREST, 2, Rooms("Map_CultShrine", null, DUNGEONEVENT.NONE, DUNGEONEVENT.EXIT));
		shrine.IS_key = shrine.mapData.rooms[2].IS_key = "CultShrine";
		shrine.goal_Dialog = Dialog(gm, "Dialog_Dungeon_FindCultShrine");
		QuestData rescue = Quest("Quest_Main_RescueEmma", QUESTTYPE.MAIN, QUESTGOAL.BOSS, REGION.VOLCANO, 3, Rooms("Map_RescueEmma", null, DUNGEONEVENT.NONE, DUNGEONEVENT.BOSS));
		rescue.boss = Boss(gm, "Latebra", 45, slime);
		QuestData enyalius = Build.Data<QuestData>("Quest_Main_ChaseEnyalius", q => { q.type = QUESTTYPE.MAIN; q.goal = QUESTGOAL.DIRECTBOSS; q.region = REGION.VOLCANO; q.level = 3; });
		enyalius.boss = Boss(gm, "Enyalius", 50, slime);
		QuestData omega = Build.Data<QuestData>("Quest_Main_OMEGA", q => { q.type = QUESTTYPE.MAIN; q.goal = QUESTGOAL.DIRECTBOSS; q.region = REGION.ANCIENT; q.level = 4; });
		omega.boss = Boss(gm, "Omega", 60, slime);
		omega.goal_Dialog = Dialog(gm, "Dialog_Dungeon_OMEGA");
		Story = new[]
		{
			shrine,
			Quest("Quest_Main_LatebraInvasion", QUESTTYPE.MAIN, QUESTGOAL.CLEANSE, REGION.FOREST, 2, Rooms("Map_LatebraInvasion", "CultTotem", DUNGEONEVENT.QUEST, DUNGEONEVENT.QUEST)),
			rescue,
			Quest("Quest_Main_ChaseAcsam", QUESTTYPE.MAIN, QUESTGOAL.RESOURCE, REGION.VOLCANO, 3, Rooms("Map_ChaseAcsam", "LavaLode", DUNGEONEVENT.QUEST, DUNGEONEVENT.QUEST)),
			enyalius,
			Quest("Quest_Main_IntoTheGate", QUESTTYPE.MAIN, QUESTGOAL.RESOURCE, REGION.ANCIENT, 4, Rooms("Map_IntoTheGate", "MineralBox", DUNGEONEVENT.QUEST, DUNGEONEVENT.QUEST)),
			omega,
		};
		gm.questDB.AddRange(Story);

		// the town hall gives each step once the one before is done; after Emma's rescue its talk reveals the past
		string[] talks = { "FindCultShrine", "LatebraInvasion", "RescueEmma", "PastRevealed", "ChaseEnyalius", "IntoTheGate", "OMEGA" };
		for (int i = 0; i < Story.Length; i++)
		{
			QuestData quest = Story[i];
			quest.questPoint = quest.mapData == null ? 0 : quest.mapData.rooms.Count(r => r.dungeonEvent == DUNGEONEVENT.QUEST);
			DialogData talk = Dialog(gm, "Dialog_TownHall_" + talks[i]);
			talk.conditions.Add(new Switches { key = i == 0 ? MainQuest.name : Story[i - 1].name, isDone = true });
			talk.endEvents.Add(new Talk { dialogEvent = DialogEvent.StartQuest, text = quest.name });
		}
		DialogData ending = Dialog(gm, "Dialog_TownHall_Ending");
		ending.conditions.Add(new Switches { key = omega.name, isDone = true });
		ending.endEvents.Add(new Talk { dialogEvent = DialogEvent.EndingCredit });
	}

	/// <summary>A row of rooms east of the entrance, with these events; the quest rooms hold the stuff named.</summary>
	static MapData Rooms(string name, string questStuff, params DUNGEONEVENT[] events)
	{
		MapData map = Map(name, new[] { (0, 0, DUNGEONEVENT.ENTERANCE) }.Concat(events.Select((e, i) => (i + 1, 0, e))).ToArray(),
			events.Select((e, i) => (i, i + 1, false)).ToArray());
		foreach (MapData.RoomData room in map.rooms.Where(r => r.dungeonEvent == DUNGEONEVENT.QUEST)) room.IS_key = questStuff;
		return map;
	}

	/// <summary>A boss fought only where a quest names it: a monster with the slime's skills, alone in its entry.</summary>
	static MonsterEntryData Boss(GameManager gm, string name, int hp, CharacterData like)
	{
		CharacterData boss = Monster(name, RACE.CRYPTID, hp, 0, 1, 7, 3, d => { d.skills.AddRange(like.skills); d.isBoss = true; });
		gm.monChaDB.Add(boss);
		MonsterEntryData entry = Entry("Entry_" + name, new[] { boss }, new CharacterData[0]);
		entry.isEventBattle = true;
		gm.monsterDB.Add(entry);
		return entry;
	}
}
