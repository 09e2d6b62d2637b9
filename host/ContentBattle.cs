// The battle's content, as the inspector would fill it: the battle characters' prefab and animations, the basic
// attacks and defenses, buffs and debuffs, passives, monsters and their entries, the arena's fights and rewards,
// and the items that battles use or drop.
using System.Collections.Generic;
using UnityEngine;
public static partial class Content
{
	/// <summary>
	/// Read by CharacterPrefab, so it must be set before any Monster call; every character prefab
	/// made here then carries the battle animations.
	/// </summary>
	public static RuntimeAnimatorController BattleAnimator;
	/// <summary>
	/// Index 0 is the plain defense and 1 the improved one; BattleScene hands the array to the
	/// command window.
	/// </summary>
	public static SkillParameter[] Defenses;
	public static BuffDebuff Coma, Surprised;
	public static ItemData RetryItem, ArenaMedal;
	public static MonsterEntryData Slimes, Goblins, Ogre;
	/// <summary>
	/// Cleared before it is filled, so running FillBattle again does not double the arena's fights.
	/// </summary>
	public static List<ArenaEntry> ArenaEntries = new List<ArenaEntry>();
	public static QuestData ArenaConquest, ArenaChallenge, ArenaChallengeHard;

	static partial void FillBattle(GameManager gm, ItemManager im)
	{
		// Clips given an impact name carry that event at half their length, so Attack at 0.8
		// seconds fires Impact at 0.4.
		BattleAnimator = Animator("Battle", "Idle", Clip("Idle", 1f, true), Clip("Dead", 1f, true), Clip("Hit", 0.4f), Clip("Dodge", 0.4f),
			Clip("Guard", 0.4f), Clip("Awake", 0.5f), Clip("Attack", 0.8f, false, "Impact"), Clip("Shoot", 0.8f, false, "Impact"),
			Clip("Cast", 0.8f, false, "Impact"), Clip("Defend", 0.5f, false, "Impact"));
		// Created only when GameManager has none, so an existing one keeps its data.
		if (gm.GMstats == null)
		{
			gm.GMstats = Build.Obj("GMstats", gm.transform).AddComponent<CharacterStats>();
			gm.GMstats.statsDB = Build.Data<CharacterData>("GM", d => { d.adjust.damageMultiplier = 1f; d.status.criticalRate = 1.5f; });
			gm.GMstats.characterName = "GM";
		}

		// buffs and debuffs
		Coma = Buff("Coma", CATEGORY.COMA, 3, DURATIONTYPE.ENDOFTURN, b => b.debuffType = DEBUFFTYPE.DETONATOR);
		Surprised = Buff("Surprised", CATEGORY.STUN, 1, DURATIONTYPE.STARTOFACTION, b => b.debuffType = DEBUFFTYPE.FREEZE);
		BuffDebuff defense = Buff("Defense", CATEGORY.BUFF, 1, DURATIONTYPE.STARTOFACTION, b => b.buffType = BUFFTYPE.INCREASE);
		BuffDebuff defenseImproved = Buff("DefenseImproved", CATEGORY.BUFF, 1, DURATIONTYPE.STARTOFACTION, b => { b.buffType = BUFFTYPE.INCREASE; b.addtionalArmor = 2; });
		BuffDebuff poison = Buff("Poison", CATEGORY.POISON, 2, DURATIONTYPE.STARTOFACTION, b => { b.debuffType = DEBUFFTYPE.DOT; b.parameter = PARAMETER.HP; b.element = ELEMENT.PHYSICAL; b.dispelable = true; });
		BuffDebuff weakness = Buff("Weakness", CATEGORY.DEBUFF, 2, DURATIONTYPE.ENDOFTURN, b => { b.debuffType = DEBUFFTYPE.DECREASE; b.status.damage = -2; b.dispelable = true; });
		BuffDebuff rage = Buff("Rage", CATEGORY.BUFF, 2, DURATIONTYPE.ENDOFTURN, b => { b.buffType = BUFFTYPE.INCREASE; b.status.damage = 3; });
		gm.buffDB.AddRange(new[] { Coma, Surprised, defense, defenseImproved, poison, weakness, rage });
		// The level-up effect is built as a buff too, but it is left out of buffDB.
		gm.levelUpEffect = Buff("LevelUp", CATEGORY.BUFF, 1, DURATIONTYPE.ENDOFTURN, b => b.effect = Build.Prefab("LevelUpEffect"));

		// the battle's dialogues: the ultimate's tutorial (once a hero reaches level 4), the first defeat
		Dialog(gm, "Dialog_Battle_UltimateTutorial");
		// The dialogues are only registered here; their talk is read later by ReadDialogues.
		Dialog(gm, "Dialog_Battle_Defeat");

		// the commands every hero has
		gm.basicAttacks.Add(Skill("Attack", TARGETRANGE.MELEE, TARGETNUMBER.ONE, ATTACKTYPE.DAMAGE, "Attack", s => { s.ratioPhysical = 1f; s.basicAttack = true; s.addUltimate = 10; }));
		// Each basic attack adds 10 to the ultimate. The third one splits its ratio into 0.8
		// physical and 0.2 none.
		gm.basicAttacks.Add(Skill("Shoot", TARGETRANGE.RANGED, TARGETNUMBER.ONE, ATTACKTYPE.DAMAGE, "Shoot", s => { s.ratioPhysical = 1f; s.basicAttack = true; s.addUltimate = 10; }));
		gm.basicAttacks.Add(Skill("Attack", TARGETRANGE.MELEE, TARGETNUMBER.ONE, ATTACKTYPE.DAMAGE, "Attack", s => { s.ratioPhysical = 0.8f; s.ratioNone = 0.2f; s.basicAttack = true; s.addUltimate = 10; }));
		// Both defenses target their user, add 5 to the ultimate and apply their own defense buff.
		Defenses = new[]
		{
			Skill("Defense", TARGETRANGE.FRIENDLY, TARGETNUMBER.SELF, ATTACKTYPE.BUFF, "Defend", s => { s.buffs.Add(defense); s.buffChance = 5f; s.addUltimate = 5; }),
			Skill("DefenseImproved", TARGETRANGE.FRIENDLY, TARGETNUMBER.SELF, ATTACKTYPE.BUFF, "Defend", s => { s.buffs.Add(defenseImproved); s.buffChance = 5f; s.addUltimate = 5; }),
		};

		// monsters
		SkillParameter bite = Skill("Bite", TARGETRANGE.MELEE, TARGETNUMBER.ONE, ATTACKTYPE.DAMAGE, "Attack", s => s.ratioPhysical = 1f);
		// A skill's element is PHYSICAL unless its fill sets another, as Mend does with HEAL.
		SkillParameter poisonStab = Skill("PoisonStab", TARGETRANGE.MELEE, TARGETNUMBER.ONE, ATTACKTYPE.DAMAGEDEBUFF, "Attack", s => { s.ratioPhysical = 0.8f; s.buffs.Add(poison); s.buffChance = 0.8f; s.buffPowerRatio = 0.3f; s.cooldown = 2; });
		SkillParameter hex = Skill("Hex", TARGETRANGE.RANGED, TARGETNUMBER.ONE, ATTACKTYPE.DEBUFF, "Cast", s => { s.buffs.Add(weakness); s.buffChance = 1f; s.cooldown = 2; });
		SkillParameter mend = Skill("Mend", TARGETRANGE.FRIENDLY, TARGETNUMBER.ONE, ATTACKTYPE.HEAL, "Cast", s => { s.ratioHeal = 1.2f; s.element = ELEMENT.HEAL; });
		SkillParameter smash = Skill("Smash", TARGETRANGE.MELEE, TARGETNUMBER.ONELINE, ATTACKTYPE.DAMAGE, "Attack", s => { s.ratioPhysical = 1.3f; s.cooldown = 3; });
		PassiveData regeneration = Build.Data<PassiveData>("Regeneration", p => { p.passiveType = PASSIVETYPE.REGEN; p.HPheal = 3; });
		PassiveData fury = Build.Data<PassiveData>("Fury", p => { p.passiveType = PASSIVETYPE.BATTLESTART; p.chance = 1f; p.buff = rage; });
		gm.passiveDB.AddRange(new[] { regeneration, fury });

		// The arguments after the race are HP, MP, armor, damage and speed. The slime also gets a
		// poison resistance of 1.
		CharacterData slime = Monster("Slime", RACE.ELEMENTAL, 24, 0, 0, 7, 3, d => { d.skills.Add(bite); d.resist.poison = 1f; });
		CharacterData goblin = Monster("Goblin", RACE.CRYPTID, 30, 0, 1, 8, 5, d => d.skills.AddRange(new[] { bite, poisonStab }));
		// Made after slime because it copies slime.chaPrefab, which is unset until Monster
		// returns.
		SkillParameter callSlime = Skill("CallSlime", TARGETRANGE.FRIENDLY, TARGETNUMBER.SELF, ATTACKTYPE.BUFF, "Cast", s =>
		{
			s.summonItem = slime.chaPrefab;
			s.summonType = SUMMONTYPE.MONSTER;
			s.summonPosition = CHA_POSITION.FRONTLINE;
			s.cooldown = 4;
		});
		CharacterData shaman = Monster("Shaman", RACE.CRYPTID, 20, 20, 0, 6, 4, d => { d.skills.AddRange(new[] { bite, hex, mend, callSlime }); d.passives.Add(regeneration); });
		CharacterData ogre = Monster("Ogre", RACE.CRYPTID, 60, 0, 2, 11, 2, d => { d.skills.AddRange(new[] { bite, smash }); d.passives.Add(fury); });
		gm.monChaDB.AddRange(new[] { slime, goblin, shaman, ogre });
		// The front line comes first and the back line second: two slimes in front and none
		// behind.
		Slimes = Entry("Entry_Slimes", new[] { slime, slime }, new CharacterData[0]);
		Goblins = Entry("Entry_Goblins", new[] { goblin }, new[] { shaman });
		// Set after Entry, because Entry's fill zeroes both chances.
		Goblins.ambushChance = 1f;
		Ogre = Entry("Entry_Ogre", new[] { ogre }, new CharacterData[0]);
		gm.monsterDB.AddRange(new[] { Slimes, Goblins, Ogre });

		// the arena: its quests and the fights of each win streak
		ArenaConquest = Build.Data<QuestData>("Arena_Conquest", q => { q.region = REGION.ARENA; q.level = 2; });
		// Like Conquest at level 2, the two challenges are arena quests, at levels 3 and 5.
		ArenaChallenge = Build.Data<QuestData>("Arena_Challenge", q => { q.region = REGION.ARENA; q.level = 3; });
		ArenaChallengeHard = Build.Data<QuestData>("Arena_Challenge_Hard", q => { q.region = REGION.ARENA; q.level = 5; });
		ArenaEntries.Clear();
		// One arena entry is made per monster entry, in the order Slimes, Goblins, Ogre.
		foreach (MonsterEntryData entry in new[] { Slimes, Goblins, Ogre }) ArenaEntries.Add(new ArenaEntry { entries = new List<MonsterEntryData> { entry } });

		// items: retrying a lost battle, the arena's reward, loot
		RetryItem = Item("RetryToken", ITEMTYPE.CONSUMABLE, RARITY.RARE, 100, 0f);
		// Both of these items have a drop chance of 0, so Item leaves their treasure and cryptid
		// flags false.
		ArenaMedal = Item("ArenaMedal", ITEMTYPE.MATERIAL, RARITY.RARE, 200, 0f);
		im.itemDB.AddRange(new[] { RetryItem, ArenaMedal, Item("SlimeJelly", ITEMTYPE.MATERIAL, RARITY.NORMAL, 10, 1f), Item("OgreTusk", ITEMTYPE.MATERIAL, RARITY.FINE, 40, 0.5f) });
	}

	/// <summary>A battle character's prefab: stats, animation (with the battle's animation events), its battle UI
	/// anchor and the collider that a click on it reaches. Heroes take tag "Player"; monsters are tagged when set.</summary>
	public static GameObject CharacterPrefab(string name, string tag = "Untagged")
	{
		GameObject g = Build.Prefab(name);
		g.tag = tag;
		g.AddComponent<Animator>().runtimeAnimatorController = BattleAnimator;
		var stats = g.AddComponent<CharacterStats>();
		var ani = g.AddComponent<CharacterAnimation>();
		var bui = g.AddComponent<CharacterBattleUI>();
		bui.chaCollider = g.AddComponent<BoxCollider2D>();
		// Wire fills the animation's empty references, and then two of them are cleared so that
		// these stay without objects.
		Build.Wire(ani, g.transform);
		ani.enchantPointOffHand = null;
		ani.hitPositionAnchor = null;
		bui.barPosition = Build.Obj("barPosition", g.transform).transform;
		// The bar anchor sits 3 units above the character's origin.
		bui.barPosition.localPosition = new Vector3(0f, 3f, 0f);
		Build.Obj("Tile", g.transform).AddComponent<MeshRenderer>();
		// The stats point at the animation and battle UI on this same prefab.
		stats.ChaAni = ani;
		stats.ChaBUI = bui;
		return g;
	}

	static AnimationClip Clip(string name, float length, bool loop = false, string impact = null)
	{
		var clip = new AnimationClip { name = name, length = length, isLooping = loop };
		if (impact != null) clip.events.Add(new AnimationEvent { time = length * 0.5f, functionName = impact });
		return clip;
	}

	static RuntimeAnimatorController Animator(string name, string defaultState, params AnimationClip[] clips)
	{
		var controller = new RuntimeAnimatorController { name = name, defaultState = defaultState };
		controller.animationClips.AddRange(clips);
		return controller;
	}

	/// <summary>
	/// Every buff gets an icon sprite named after it, a collider and unique overlap. The fill runs
	/// last, so it can change any of these defaults.
	/// </summary>
	static BuffDebuff Buff(string name, CATEGORY category, int duration, DURATIONTYPE reduce, System.Action<BuffDebuff> fill)
	{
		GameObject g = Build.Prefab(name);
		UISprite icon = g.AddComponent<UISprite>();
		icon.spriteName = name;
		g.AddComponent<BoxCollider>();
		BuffDebuff buff = g.AddComponent<BuffDebuff>();
		buff.icon = icon;
		buff.buffName = name;
		buff.category = category;
		buff.duration = duration;
		buff.durationReduceType = reduce;
		buff.overlapType = OVERLAPTYPE.UNIQUE;
		fill(buff);
		return buff;
	}

	static SkillParameter Skill(string name, TARGETRANGE range, TARGETNUMBER number, ATTACKTYPE type, string trigger, System.Action<SkillParameter> fill)
	{
		SkillParameter skill = Build.Prefab(name).AddComponent<SkillParameter>();
		skill.skillName = name;
		skill.targetRange = range;
		skill.targetNumber = number;
		skill.attackType = type;
		skill.element = ELEMENT.PHYSICAL;
		skill.aniTrigger = trigger;
		fill(skill);
		return skill;
	}

	/// <summary>A character's data with what every character has: one action, its points and status.</summary>
	static CharacterData Character(string name, RACE race, int hp, int mp, int armor, int damage, int speed, float accuracy) =>
		Build.Data<CharacterData>(name, d =>
		{
			d.race = race;
			// Every character gets one action point, evasion and critical of 0.05, a critical rate
			// of 1.5 and aggro of 1; only accuracy comes from the caller.
			d.maxActionPoint = 1;
			d.maxHP = hp;
			d.maxMP = mp;
			d.maxArmor = armor;
			d.status.damage = damage;
			d.status.speed = speed;
			d.status.accuracy = accuracy;
			d.status.evasion = 0.05f;
			d.status.critical = 0.05f;
			d.status.criticalRate = 1.5f;
			d.status.aggro = 1f;
			d.adjust.damageMultiplier = 1f;
		});

	static CharacterData Monster(string name, RACE race, int hp, int mp, int armor, int damage, int speed, System.Action<CharacterData> fill)
	{
		// Monsters take an accuracy of 0.9. lvHP is a fifth of base HP by integer division: a
		// slime's 24 gives 4, and the ogre's 60 gives 12.
		CharacterData data = Character(name, race, hp, mp, armor, damage, speed, 0.9f);
		data.portraitImg = "Portrait_" + name;
		data.levelUp.lvHP = hp / 5;
		data.levelUp.lvDamage = 1f;
		data.levelUp.lvSpeed = 0.3f;
		fill(data);
		// The prefab is made after the fill, and its stats point back at this data.
		data.chaPrefab = CharacterPrefab(name);
		data.chaPrefab.GetComponent<CharacterStats>().statsDB = data;
		return data;
	}

	/// <summary>
	/// Both chances start at 0, and a caller can raise them afterwards.
	/// </summary>
	static MonsterEntryData Entry(string name, CharacterData[] front, CharacterData[] back) => Build.Data<MonsterEntryData>(name, e =>
	{
		e.frontLine.AddRange(front);
		e.backLine.AddRange(back);
		e.surpriseChance = 0f;
		e.ambushChance = 0f;
	});

	/// <summary>
	/// Every item stacks to 99, with drop max 2 and maxLevel 10. The treasure and cryptid flags are
	/// on only for a positive chance: SlimeJelly at 1 turns them on, RetryToken at 0 leaves them
	/// off.
	/// </summary>
	static ItemData Item(string name, ITEMTYPE type, RARITY rarity, int cost, float dropChance) => Build.Data<ItemData>(name, i =>
	{
		i.itemName = name;
		i.itemIconName = name;
		i.itemType = type;
		i.itemRarity = rarity;
		i.itemCost = cost;
		i.itemMaxStack = 99;
		i.drop.chance = dropChance;
		i.drop.max = 2;
		i.drop.maxLevel = 10;
		i.drop.treasure = i.drop.cryptid = dropChance > 0f;
	});
}
