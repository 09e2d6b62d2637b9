// The dungeon's content: the opening quest and its map, the opening's forest backdrop and
// dialogue (read from Resources/Dialogue.csv by DialogData.ReadCSV), and the day/night passives.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public const int FrontProps = 1, CenterProps = 4, StageProps = 1, TileProps = 1, BackProps = 5; // a room's prop slots (DungeonScene's backgrounds)

	static partial void FillDungeon(GameManager gm, ItemManager im)
	{
		// entrance, a room, the exit to the east; a battle to the north of the middle room
		OpeningQuest.type = QUESTTYPE.MAIN;
		OpeningQuest.goal = QUESTGOAL.ESCAPE;
		OpeningQuest.level = 1;
		OpeningQuest.region = REGION.FOREST;
		OpeningQuest.mapSize = 4;
		OpeningQuest.canGiveUp = false;
		OpeningQuest.mapData = Map("Map_Opening",
			new[] { (0, 0, DUNGEONEVENT.ENTERANCE), (1, 0, DUNGEONEVENT.NONE), (2, 0, DUNGEONEVENT.EXIT), (1, 1, DUNGEONEVENT.BATTLE) },
			new[] { (0, 1, false), (1, 2, false), (1, 3, false) });

		gm.questDB.Add(OpeningQuest);

		GameObject forest = Build.Prefab("OpeningForest");
		Build.Obj("Background", forest.transform).AddComponent<SpriteRenderer>();
		gm.eventPrefabs.Add(forest);
		Dialog(gm, "Dialog_Dungeon_Opening");

		gm.gameTimePassive.Add(Build.Data<PassiveData>("GameTime_Day", p => { p.passiveType = PASSIVETYPE.DAYTIME; p.gameTime = GameTime.Day; }));
		gm.gameTimePassive.Add(Build.Data<PassiveData>("GameTime_Night", p => { p.passiveType = PASSIVETYPE.DAYTIME; p.gameTime = GameTime.Night; p.status.accuracy = -0.1f; p.status.evasion = 0.05f; }));
		gm.gameTimePassive.Add(Build.Data<PassiveData>("GameTime_Arena", p => p.passiveType = PASSIVETYPE.HUNTER));
		FillObjects(gm, im);
	}

	/// <summary>A fixed map: rooms (grid x, y, event; the first is the entrance), links (room a, room b, blocked).</summary>
	static MapData Map(string name, (int x, int y, DUNGEONEVENT dungeonEvent)[] rooms, (int a, int b, bool blocked)[] links)
	{
		MapData map = Build.Data<MapData>(name);
		foreach (var r in rooms)
			map.rooms.Add(new MapData.RoomData
			{
				pos = new Vector3(r.x * 100, r.y * 100, 0f), dungeonEvent = r.dungeonEvent, connectedRoom = new[] { -1, -1, -1, -1 }, IS_key = "",
				frontPropIDs = new List<int>(new int[FrontProps]), centerPropIDs = new List<int>(new int[CenterProps]), stagePropIDs = new List<int>(new int[StageProps]),
				tilePropIDs = new List<int>(new int[TileProps]), backPropIDs = new List<int>(new int[BackProps]), dialogs = new List<DialogData>()
			});
		foreach (var link in links)
		{
			MapData.RoomData a = map.rooms[link.a], b = map.rooms[link.b];
			int dir = b.pos.y > a.pos.y ? 0 : b.pos.y < a.pos.y ? 1 : b.pos.x < a.pos.x ? 2 : 3; // north, south, west, east
			int back = dir ^ 1;
			a.connectedRoom[dir] = link.b;
			b.connectedRoom[back] = link.a;
			a.blocked[dir] = b.blocked[back] = link.blocked;
			b.distance = a.distance + 1;
			if (dir == 0) a.northWayPropID = 1;
			if (dir == 1) b.northWayPropID = 1;
		}
		return map;
	}

	static readonly List<DialogData> csvDialogs = new List<DialogData>();

	/// <summary>A dialogue whose talk is the rows KEY_0, KEY_1, ... of Resources/Dialogue.csv (read by ReadDialogues).</summary>
	static DialogData Dialog(GameManager gm, string key)
	{
		DialogData dialog = Build.Data<DialogData>(key);
		gm.dialogDB.Add(dialog);
		csvDialogs.Add(dialog);
		return dialog;
	}

	/// <summary>Fills the dialogues from Dialogue.csv with the game's own DialogData.ReadCSV, once GameManager is up.</summary>
	public static void ReadDialogues()
	{
		foreach (DialogData dialog in csvDialogs) dialog.ReadCSV();
		csvDialogs.Clear();
	}
}
