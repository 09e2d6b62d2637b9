// The quest events and the bounty: a repeatable quest in the snowland, its rooms made at random, with a yeti as its boss
// at the far end and a sub goal drawn when it is registered (the opening's dialogue makes it known, as the ruins' quest);
// one quest event of each kind, one of them drawn for a quest of level 4 and up.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public static QuestData BountyQuest;
	public static MonsterEntryData Yeti;

	static partial void FillQuestEvents(GameManager gm, ItemManager im)
	{
		// the bounty's boss: the ogre's attacks, weaker, so that Aria and Tila of level 1 to 3 beat it at the quest's level 4
		CharacterData yeti = Monster("Yeti", RACE.CRYPTID, 30, 0, 0, 5, 2, d => { d.skills.AddRange(Ogre.frontLine[0].skills); d.isBoss = true; });
		gm.monChaDB.Add(yeti);
		Yeti = Entry("Entry_Yeti", new[] { yeti }, new CharacterData[0]);
		Yeti.isEventBattle = true;
		// the packs roam dungeons up to level 3; in the snowland's from level 4, a lone slime
		foreach (MonsterEntryData pack in new[] { Slimes, Goblins, Ogre }) pack.questLevel_max = 3;
		MonsterEntryData snowSlime = Entry("Entry_SnowSlime", new[] { Slimes.frontLine[0] }, new CharacterData[0]);
		snowSlime.region.Add(REGION.SNOWLAND);
		snowSlime.questLevel_min = 4;
		gm.monsterDB.AddRange(new[] { Yeti, snowSlime });

		BountyQuest = Build.Data<QuestData>("Quest_Repeat_SNOWLAND_BOSS", q =>
		{
			q.type = QUESTTYPE.REPEAT;
			q.goal = QUESTGOAL.BOSS;
			q.region = REGION.SNOWLAND;
			q.level = 4;
			q.mapSize = 25;
			q.encounter = q.rest = q.merchant = 1;
			q.treasure = 2;
			q.misc = 3;
			q.boss = Yeti;
			q.questBonus = QUESTBONUS.Random;
		});
		gm.questDB.Add(BountyQuest);
		gm.dialogDB.Find(x => x.name == "Dialog_Dungeon_Opening").endSwitches.Add(new Switches { key = BountyQuest.name, isDone = true });

		// the stuff a quest event names: found in the dungeon's stuff by name
		InteractiveStuff bonfire = Build.Prefab("Bonfire").AddComponent<IS_SavePoint>(), pond = Build.Prefab("HealingPond").AddComponent<IS_HealingPond>();
		bonfire.localizingKey = "Bonfire";
		pond.localizingKey = "HealingPond";
		QuestEvent(gm, "QuestEvent_Campfires", QUESTEVENT.DUNGEONEVENT, 2, e => { e.dungeonEvent = DUNGEONEVENT.REST; e.ISlist.Add(bonfire); });
		QuestEvent(gm, "QuestEvent_WarmFires", QUESTEVENT.ISSKILL, 0, e => e.ISlist.AddRange(new[] { bonfire, pond }));
		QuestEvent(gm, "QuestEvent_DeepSnow", QUESTEVENT.STAMINA_MOVE, 1);
		QuestEvent(gm, "QuestEvent_NumbHands", QUESTEVENT.STAMINA_INTERACTION, 2);
	}

	static void QuestEvent(GameManager gm, string name, QUESTEVENT type, int index, System.Action<QuestEventData> fill = null) =>
		gm.questEventDB.Add(Build.Data<QuestEventData>(name, e =>
		{
			e.eventType = type;
			e.eventIndex = index;
			e.level = 4;
			e.regions.Add(REGION.SNOWLAND);
			fill?.Invoke(e);
		}));
}
