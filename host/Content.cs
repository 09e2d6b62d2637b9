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
		gm.invenSlot.AddRange(new[] { 14, 14, 14, 42 });
	}
}
