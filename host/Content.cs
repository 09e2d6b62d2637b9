// The game's content in its plainest working form (a Unity project keeps it in assets): heroes, items, quests,
// dialogues, made as the inspector would fill them.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public static QuestData OpeningQuest;
	public static ItemData TilaShield;

	public static void Fill(GameManager gm, ItemManager im)
	{
		OpeningQuest = Build.Data<QuestData>("Quest_Main_Opening");
		TilaShield = Build.Data<ItemData>("TilaShield");
		im.itemDB.Add(TilaShield);
		gm.invenSlot.AddRange(new[] { 14, 14, 14, 42 });
		FillHeroes(gm, im);
		FillDungeon(gm, im);
		FillTown(gm, im);
		FillBattle(gm, im);
		FillMenus(gm, im);
		FillStory(gm, im);
		FillQuestEvents(gm, im);
	}

	// each area's content, in its own file
	static partial void FillHeroes(GameManager gm, ItemManager im);
	static partial void FillDungeon(GameManager gm, ItemManager im);
	static partial void FillTown(GameManager gm, ItemManager im);
	static partial void FillBattle(GameManager gm, ItemManager im);
	static partial void FillMenus(GameManager gm, ItemManager im);
	static partial void FillStory(GameManager gm, ItemManager im);
	static partial void FillQuestEvents(GameManager gm, ItemManager im);
}
