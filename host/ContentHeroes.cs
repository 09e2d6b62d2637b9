// The heroes: one CharacterData a job (heroDB[i] is JOB i + 1), with skills, passive trees and level-up caps; the hero
// slot prefab; Aria's and Tila's parts (their characters, passives, Aria's animators by job); Tila's shield.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	/// <summary>
	/// Index i names JOB i + 1 and lines up with heroExploreSkills[i]; FillHeroes reads both arrays
	/// with the same index up to this array's length, so heroExploreSkills needs at least as many
	/// entries (both hold 15).
	/// </summary>
	static readonly string[] heroNames = { "Warrior", "Fighter", "Rogue", "Ranger", "Priest", "Monk", "Charmer", "Druid", "TimeTraveler", "Knight", "Mage", "Bard", "Apparitor", "Invoker", "FAMILIAR" };
	static readonly EXPLORESKILL[] heroExploreSkills = { EXPLORESKILL.Insurance, EXPLORESKILL.Training, EXPLORESKILL.Lust, EXPLORESKILL.Clairvoyance, EXPLORESKILL.Revelation,
		EXPLORESKILL.Quash, EXPLORESKILL.Accumulate, EXPLORESKILL.Dowsing, EXPLORESKILL.SharpEye, EXPLORESKILL.Insurance, EXPLORESKILL.Clairvoyance, EXPLORESKILL.Training,
		EXPLORESKILL.Revelation, EXPLORESKILL.Accumulate, EXPLORESKILL.NONE };
	/// <summary>
	/// Hero picks from this by job number modulo its five entries: JOB 1 hunts ELEMENTAL, and JOB 5
	/// wraps back to UNDEAD.
	/// </summary>
	static readonly RACE[] huntedRaces = { RACE.UNDEAD, RACE.ELEMENTAL, RACE.CRYPTID, RACE.TREASURE, RACE.LODE };

	static partial void FillHeroes(GameManager gm, ItemManager im)
	{
		gm.heroSlotPrefab = HeroSlot();
		gm.specialSkills.Add(Skill("Colin_Skill", TARGETRANGE.RANGED, ATTACKTYPE.DAMAGE, s => { s.ratioPhysical = 1.5f; s.costMP = 10; }));

		// One pass per job keeps gm.heroDB[i] and gm.ariaAniCon[i] aligned with JOB i + 1; the
		// Warrior entry holds two animators, with and without the shield, and every other job
		// holds one.
		for (int i = 0; i < heroNames.Length; i++)
		{
			gm.heroDB.Add(Hero(heroNames[i], (JOB)(i + 1), heroExploreSkills[i]));
			gm.ariaAniCon.Add(new GameManager.AnimatorList { list = i == 0 ? new[] { HeroAnimator("Aria_Warrior"), HeroAnimator("Aria_Warrior_NoShield") } : new[] { HeroAnimator("Aria_" + heroNames[i]) } });
		}

		// Aria_Immortality and Mental_Normal get no fill, so they keep only the HUNTER type that
		// Passive sets; the mental passives run from +2 damage down to -2.
		gm.ariaPassives = new[] { Passive("Aria_Immortality", null), Passive("Aria_Power", p => p.status.damage = 3), Passive("Rescued", p => p.adjust.avoidFatigue = 0.1f) };
		gm.mentalPassive = new[]
		{
			Passive("Mental_Eager", p => p.status.damage = 2), Passive("Mental_Good", p => p.status.damage = 1), Passive("Mental_Normal", null),
			Passive("Mental_Tired", p => p.status.damage = -1), Passive("Mental_Exhausted", p => p.status.damage = -2)
		};
		gm.ariaTilaPrefab = new[] { HeroPrefab("Aria"), HeroPrefab("Tila") };

		// TilaShield is filled in place, and only the Fighter job can equip it.
		TilaShield.itemName = "TilaShield";
		TilaShield.itemIconName = "Icon_TilaShield";
		TilaShield.itemType = ITEMTYPE.OFFHAND;
		TilaShield.offhandType = OFFHANDTYPE.SHIELD;
		TilaShield.exclusiveJob = JOB.FIGHTER;
		TilaShield.itemCost = 100;
		TilaShield.equipment.Armor = 5;
		TilaShield.equipment.status.evasion = 0.05f;
	}

	/// <summary>The hero slot that GameManager.CreateHero copies: HeroControl with its CharacterStats, portrait, name and buff grid.</summary>
	static GameObject HeroSlot()
	{
		GameObject g = Build.Prefab("HeroSlot");
		HeroControl hero = g.AddComponent<HeroControl>();
		hero.stats = g.AddComponent<CharacterStats>();
		hero.portrait = Build.Obj("Portrait", g.transform).AddComponent<UISprite>();
		hero.heroName = Build.Obj("Name", g.transform).AddComponent<UILabel>();
		hero.buffGrid = Build.Obj("BuffGrid", g.transform).AddComponent<UIGrid>();
		return g;
	}

	/// <summary>The actions of a hero's animator (the battle's, and Cast for healing): each sends Impact halfway; Flee sends FleeHeroWhenDungeon (the hero leaves the entry).</summary>
	static RuntimeAnimatorController HeroAnimator(string name)
	{
		var controller = new RuntimeAnimatorController { name = name, defaultState = "Idle" };
		foreach (string state in new[] { "Idle", "Dead", "Hit", "Dodge", "Guard", "Awake", "Attack", "Shoot", "Cast", "Defend", "Flee" })
		{
			// Idle and Dead loop for 1 second; every other state plays once for 0.8 seconds, so
			// the events at 0.4 seconds fire halfway through.
			var clip = new AnimationClip { name = state, length = state == "Idle" || state == "Dead" ? 1f : 0.8f, isLooping = state == "Idle" || state == "Dead" };
			if (state == "Attack" || state == "Shoot" || state == "Cast" || state == "Defend") clip.events.Add(new AnimationEvent { time = 0.4f, functionName = "Impact" });
			if (state == "Flee") clip.events.Add(new AnimationEvent { time = 0.4f, functionName = "FleeHeroWhenDungeon" });
			controller.animationClips.Add(clip);
		}
		return controller;
	}

	/// <summary>A hero's character (the battle's character prefab) on its own animator.</summary>
	static GameObject HeroPrefab(string name)
	{
		GameObject g = CharacterPrefab(name, "Player");
		g.GetComponent<Animator>().runtimeAnimatorController = HeroAnimator(name);
		return g;
	}

	static CharacterData Hero(string name, JOB job, EXPLORESKILL exploreSkill)
	{
		int j = (int)job;
		// The base values cycle with the job number: for JOB 1 they are 45, 25, 4, 7 and 9, and
		// for JOB 3 they are 40, 35, 3, 6 and 11.
		CharacterData data = Character(name, RACE.HUMAN, 40 + (j % 3) * 5, 20 + (j % 4) * 5, 3 + j % 3, 6 + j % 3, 8 + j % 5, 1f);
		data.portraitImg = "Portrait_" + job;
		data.job = job;
		data.level = 1;
		data.status.ultimateRate = 1f;
		data.exploreSkill = exploreSkill;
		data.attackElement = ELEMENT.PHYSICAL;

		data.levelUp.capMultiply = 2f;
		data.levelUp.cap = new List<int> { 50, 0, 0, 0, 0, 0, 0, 0, 0 };
		// CalculateCap is called after the cap list and multiplier are set, so it sees these
		// values rather than whatever the data held before.
		data.CalculateCap();
		data.levelUp.lvHP = 5;
		data.levelUp.lvMP = 2;
		data.levelUp.lvArmor = 0.5f;
		data.levelUp.lvDamage = 1f;
		data.levelUp.lvSpeed = 0.5f;

		data.eq_weapon.Add(WEAPONTYPE.DAGGER);
		data.eq_offhand.Add(OFFHANDTYPE.SHIELD);
		data.eq_clothes.Add(CLOTHESTYPE.Non);
		data.eq_slotTypes.AddRange(new[] { ITEMTYPE.WEAPON, ITEMTYPE.OFFHAND, ITEMTYPE.CLOTHES, ITEMTYPE.ACCESSORY, ITEMTYPE.ACCESSORY });

		data.skills.Add(Skill(name + "_Skill", TARGETRANGE.MELEE, ATTACKTYPE.DAMAGE, s => { s.ratioPhysical = 1.5f; s.costMP = 5; s.cooldown = 2; }));
		data.skills.Add(Skill(name + "_Ultimate", TARGETRANGE.RANGED, ATTACKTYPE.DAMAGE, s => { s.targetNumber = TARGETNUMBER.ALL; s.ratioPhysical = 2f; s.costUlt = 100; }));
		// Only Priest, Druid and Monk get a healing skill, usable in the dungeon and played with
		// the Cast animation.
		if (job == JOB.PRIEST || job == JOB.DRUID || job == JOB.MONK)
			data.skills.Add(Skill(name + "_FirstAid", TARGETRANGE.FRIENDLY, ATTACKTYPE.HEAL, s => { s.ratioHeal = 1f; s.costMP = 5; s.isDungeonSkill = true; s.aniTrigger = "Cast"; }));

		RACE hunted = huntedRaces[j % huntedRaces.Length];
		// The first tree entry is one passive that gives accuracy against the job's hunted race;
		// tiers 1 to 4 each add a pair, +t damage or +5% HP per tier, so tier 3 offers +3 damage
		// or +15% HP.
		data.passiveTree.Add(new CharacterData.PassiveTree { list = new List<PassiveData> { Passive(name + "_Passive", p => { p.race = hunted; p.accuracyBonus = 0.1f; }) } });
		for (int tier = 1; tier <= 4; tier++)
		{
			// A copy per iteration: the for loop's tier is one shared variable, so a lambda that
			// ran after the loop would read 5 instead of its own tier.
			int t = tier;
			data.passiveTree.Add(new CharacterData.PassiveTree
			{
				list = new List<PassiveData>
				{
					Passive(name + "_Passive_" + t + "_0", p => p.status.damage = t),
					Passive(name + "_Passive_" + t + "_1", p => p.adjHPper = 0.05f * t)
				}
			});
		}

		data.chaPrefab = HeroPrefab(name);
		// Each hero gets its own character prefab and animator, and that prefab's CharacterStats
		// points back at this data.
		data.chaPrefab.GetComponent<CharacterStats>().statsDB = data;
		return data;
	}

	/// <summary>A skill prefab (a SkillParameter that battles copy onto the character), as the heroes use.</summary>
	public static SkillParameter Skill(string name, TARGETRANGE range, ATTACKTYPE type, System.Action<SkillParameter> fill)
	{
		// Element and animation trigger are set before fill, so fill can override them, as
		// FirstAid does with Cast; fill is invoked without a null check, so callers must pass one.
		SkillParameter skill = Build.Prefab(name).AddComponent<SkillParameter>();
		skill.skillName = name;
		skill.targetRange = range;
		skill.attackType = type;
		skill.element = ELEMENT.PHYSICAL;
		skill.aniTrigger = "Attack";
		fill(skill);
		return skill;
	}

	/// <summary>A hero's passive (HUNTER: its bonuses count against monsters of its race; none when zero).</summary>
	static PassiveData Passive(string name, System.Action<PassiveData> fill)
	{
		// The HUNTER type is set first and a null fill is allowed, which leaves a passive that has
		// only that type.
		return Build.Data<PassiveData>(name, p => { p.passiveType = PASSIVETYPE.HUNTER; fill?.Invoke(p); });
	}
}
