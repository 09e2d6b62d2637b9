// The content of the dungeon's interactive stuff: the skills they cast on the party, the items they ask for, sell or
// forge (in ItemManager.itemDB, where saves find them; the torch and the coin dropped by the dungeon's treasure), the
// genie's quest (a dungeon made at random, with interactive stuff in its rooms) and the time capsule's quest (the capsule
// at its exit, its key in a treasure or merchant room) that the tavern's dialogue gives once the story has left the forest.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public static SkillParameter Refresh, Hurt, Bless;
	public static ItemData Torch, Coin, Soda, GhostOffering, CapsuleKey, PortalKey, Ore, OldSword;
	public static List<ItemData> Essences = new List<ItemData>();
	public static QuestData GenieQuest, TimeCapsuleQuest;

	public static void FillObjects(GameManager gm, ItemManager im)
	{
		Refresh = Skill("Refresh", TARGETRANGE.FRIENDLY, ATTACKTYPE.HEAL, s => { s.targetNumber = TARGETNUMBER.ALL; s.isRatioMaxHP = true; s.ratioHeal = 0.3f; });
		Hurt = Skill("Hurt", TARGETRANGE.ALL, ATTACKTYPE.DAMAGE, s => { s.targetNumber = TARGETNUMBER.ALL; s.isRatioMaxHP = true; s.ratioNone = 0.1f; s.toHitBonus = 2f; s.penetrate = true; });
		Bless = Skill("Bless", TARGETRANGE.FRIENDLY, ATTACKTYPE.BUFF, s => { s.targetNumber = TARGETNUMBER.ALL; s.conditionAdjust = 20; });

		Torch = ObjectItem("Torch", ITEMTYPE.CONSUMABLE, RARITY.NORMAL, 10, i => { i.drop.chance = 1f; i.drop.treasure = true; });
		Coin = ObjectItem("Coin", ITEMTYPE.MATERIAL, RARITY.NORMAL, 5, i => { i.drop.chance = 1f; i.drop.treasure = true; });
		Soda = ObjectItem("Soda", ITEMTYPE.CONSUMABLE, RARITY.NORMAL, 20);
		GhostOffering = ObjectItem("GhostOffering", ITEMTYPE.QUEST, RARITY.NORMAL, 0);
		CapsuleKey = ObjectItem("TimeCapsuleKey", ITEMTYPE.QUEST, RARITY.NORMAL, 0);
		PortalKey = ObjectItem("PortalKey", ITEMTYPE.QUEST, RARITY.NORMAL, 0);
		Ore = ObjectItem("Ore", ITEMTYPE.MATERIAL, RARITY.NORMAL, 15, i => { i.drop.chance = 1f; i.drop.lode = true; });
		OldSword = ObjectItem("OldSword", ITEMTYPE.WEAPON, RARITY.NORMAL, 120, i => { i.itemMaxStack = 1; i.weaponType = WEAPONTYPE.DAGGER; i.drop.chance = 1f; i.drop.treasure = true; });
		RARITY[] ranks = { RARITY.NORMAL, RARITY.RARE, RARITY.EPIC, RARITY.LEGENDARY, RARITY.MYTH };
		for (int i = 0; i < ranks.Length; i++) Essences.Add(ObjectItem("Essence_" + ranks[i], ITEMTYPE.MATERIAL, ranks[i], 20 << (2 * i)));
		im.itemDB.AddRange(new[] { Torch, Coin, Soda, GhostOffering, CapsuleKey, PortalKey, Ore, OldSword });
		im.itemDB.AddRange(Essences);

		GenieQuest = Build.Data<QuestData>("Quest_Sub_Genie", q =>
		{
			q.type = QUESTTYPE.SUB;
			q.goal = QUESTGOAL.ESCAPE;
			q.level = 1;
			q.region = REGION.FOREST;
			q.mapSize = 14;
			q.encounter = q.merchant = q.damage = 1;
			q.treasure = q.rest = 2;
			q.misc = 4;
		});
		gm.questDB.Add(GenieQuest);

		TimeCapsuleQuest = Build.Data<QuestData>("Quest_Sub_TimeCapsule", q =>
		{
			q.type = QUESTTYPE.SUB;
			q.goal = QUESTGOAL.ESCAPE;
			q.goalKey = "Quest_Sub_TimeCapsule_Goal";
			q.IS_key = "TimeCapsule";
			q.level = 1;
			q.region = REGION.FOREST;
			q.mapSize = 10;
			q.encounter = q.merchant = q.rest = 1;
			q.treasure = q.misc = 2;
		});
		gm.questDB.Add(TimeCapsuleQuest);
		DialogData tavern = Dialog(gm, "Dialog_Tavern_TimeCapsule");
		tavern.conditions.Add(new Switches { key = "Quest_Main_LatebraInvasion", isDone = true }); // once the story has left the forest
		tavern.endEvents.Add(new Talk { dialogEvent = DialogEvent.StartQuest, text = TimeCapsuleQuest.name });
	}

	static ItemData ObjectItem(string name, ITEMTYPE type, RARITY rarity, int cost, System.Action<ItemData> fill = null) => Build.Data<ItemData>(name, i =>
	{
		i.itemName = name;
		i.itemIconName = "Icon_" + name;
		i.itemType = type;
		i.itemRarity = rarity;
		i.itemCost = cost;
		i.itemMaxStack = 10;
		i.drop.maxLevel = 10;
		fill?.Invoke(i);
	});
}
