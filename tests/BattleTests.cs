/*
 * Runs battles as the game does. TestBattle fills GameManager with two heroes, a quest and a
 * monster entry, and loads the Battle scene. It then gives commands by clicking, stepping game
 * time in 0.1 s steps until a hero waits or the battle ends. BattleTests uses it for the flow of a
 * battle (targets, victory, defeat with retry, saving and continuing) and for the rules
 * underneath: MP and gauge checks, buffs and their durations, turn order, the damage sum and
 * summons. Some tests call CharacterStats and BattleManager methods directly to check exact
 * numbers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A battle as the game starts one: a party made by GameManager.CreateHero, an entry as GM.eventMonster,
/// then GM.ChangeScene("Battle"); commands are given by clicking the command menus and the characters.</summary>
public static class TestBattle
{
	/// <summary>
	/// This is a property, so it reads Instance anew each time and finds the new BattleManager
	/// after a retry or a continued game reloads the scene.
	/// </summary>
	public static BattleManager BM => BattleManager.Instance;

	/// <summary>A warrior and a priest against the monster entry of that name, monsters of the quest's level (the opening quest's at 1).</summary>
	public static void Start(string entry, int level = 1, bool wait = true, int heroLevel = 1, string data = null)
	{
		TestGame.StartTitle(data);
		GameManager gm = GameManager.Instance;
		gm.difficulty = GameDifficulty.Normal;
		foreach (int i in new[] { 0, 4 })
		{
			HeroControl hero = gm.CreateHero(gm.heroDB[i], heroLevel, i, "");
			hero.stats.MakeMaxStatus();
			gm.entryHero.Add(hero);
		}
		// Level 1 plays the opening quest; any other level gets a quest built with that level, so
		// 12 gives one named Quest_Level12 at level 12.
		gm.playingQuest = level == 1 ? Content.OpeningQuest : Build.Data<QuestData>("Quest_Level" + level, q => q.level = level);
		gm.eventMonster = gm.monsterDB.Find(x => x.name == entry);
		gm.ChangeScene("Battle");
		// With wait false, the caller sees the battle before the first command, as the ambush test
		// does.
		if (wait) WaitForCommand();
	}

	/// <summary>Runs the game until a hero waits for a command or the battle has ended, closing the help windows that open.</summary>
	public static void WaitForCommand(float max = 60f)
	{
		// Runs for up to max seconds in 0.1 s steps, 600 steps by default; on time-out it just
		// returns and leaves the failing to the caller's asserts.
		for (float t = 0; t < max; t += 0.1f)
		{
			// An open help window is closed first, so it does not stand in the way of the next
			// clicks.
			if (UIManager.Instance.help.gameObject.activeInHierarchy) TestGame.Click("Help");
			if (BM != null && (BM.playerPhase == PLAYERPHASE.WAIT || BM.battlePhase == BATTLEPHASE.BATTLEEND)) return;
			GameHost.Wait(0.1f);
		}
	}

	public static void Command(string menu, string target = null)
	{
		TestGame.Click(menu);
		if (target != null) TestGame.Click(target);
		WaitForCommand();
	}

	public static void AttackUntilTheEnd()
	{
		AttackUntil(() => BM.battlePhase == BATTLEPHASE.BATTLEEND);
		GameHost.Wait(3f);
	}

	/// <summary>Each hero in its turn attacks the first enemy still standing, until done.</summary>
	public static void AttackUntil(System.Func<bool> done)
	{
		// done is checked before each new order, so no hero is given one after it holds.
		while (!done())
		{
			TestGame.Click("Attack");
			// done must hold by the time every enemy is dead, since First then finds none and
			// throws.
			TestGame.Click(BM.enemyList.First(x => x.cha_State != CHA_STATE.DEAD).name);
			GameHost.Wait(0.1f);
			// Waits up to 600 steps (60 s) for the next hero's turn, leaving early once done
			// holds.
			for (int i = 0; i < 600 && !done() && BM.playerPhase != PLAYERPHASE.WAIT; i++)
			{
				if (UIManager.Instance.help.gameObject.activeInHierarchy) TestGame.Click("Help");
				GameHost.Wait(0.1f);
			}
		}
	}
}

public class BattleTests
{
	static BattleManager BM => BattleManager.Instance;

	[Fact]
	public void AFightIsWonByCommandsAndTheResultGoesOnToTheDungeon()
	{
		TestBattle.Start("Entry_Slimes");
		Assert.Contains("text: Attack", GameHost.Show());
		TestGame.Click("Attack");
		Assert.Contains("selectTarget: Select a target", GameHost.Show());
		// An ally is no target for Attack, so the click leaves the phase at TARGET.
		TestGame.Click(BM.playerList[1].name);
		Assert.Equal(PLAYERPHASE.TARGET, BM.playerPhase);
		TestGame.Click("Slime_10");
		GameHost.Wait(0.5f);
		Assert.True(BM.enemyList[0].HP < BM.enemyList[0].maxHP);
		TestBattle.WaitForCommand();
		TestBattle.AttackUntilTheEnd();

		Assert.Contains("battleStateText: Victory!", GameHost.Show());
		Assert.Contains("ContinueButton: Continue", GameHost.Show());
		Assert.All(BM.enemyList, x => Assert.Equal(CHA_STATE.DEAD, x.cha_State));
		Assert.Equal(1, GameManager.Instance.GetGameRecord("Victory"));
		TestGame.Click("ContinueButton");
		GameHost.Wait(3f);
		Assert.Equal("Dungeon", GameHost.Scene);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ALostFightIsRetriedOrLeftForTown()
	{
		// A level 12 ogre against level 1 heroes, so the fight is lost; Rage is on the ogre from
		// the start.
		TestBattle.Start("Entry_Ogre", 12);
		Assert.NotNull(BM.enemyList[0].CheckBuff("Rage"));
		// Kept to show that the retry starts the fight again with this HP.
		int hp = BM.playerList[0].HP;
		TestBattle.AttackUntilTheEnd();
		GameHost.Wait(5f);
		string screen = GameHost.Show();
		Assert.Contains("battleStateText: Defeated...", screen);
		Assert.Contains("Label: Retry", screen);
		Assert.All(BM.playerList, x => Assert.True(x.CheckComa() || x.cha_State == CHA_STATE.DEAD));

		// once the totem quest is known, a retry costs a Retry Token
		GameManager.Instance.AdjustSwitch("Quest_Main_SearchTotem", false);
		// Without a Retry Token the retry is refused; with one, the token is spent and the battle
		// reloads.
		TestGame.Click("RetryButton");
		Assert.Contains("error: You have no Retry Token", GameHost.Show());
		ItemManager.Instance.MakeItem(Content.RetryItem);
		TestGame.Click("RetryButton");
		Assert.Equal(0, ItemManager.Instance.CheckInventoryItem(Content.RetryItem));
		GameHost.Wait(2f);
		TestBattle.WaitForCommand();
		Assert.Equal("Battle", GameHost.Scene);
		Assert.True(GameManager.Instance.wasRetried);
		Assert.Equal(1, BM.battleTurn);
		Assert.Equal(hp, BM.playerList[0].HP);

		// lost again: the party goes back to town
		TestBattle.AttackUntilTheEnd();
		GameHost.Wait(3f);
		TestGame.Click("ReturnToTownButton");
		// The same wait for the loading window as in the arena tests: up to 10 s, then a click.
		for (int i = 0; i < 100 && GameHost.Find("loading/window") == null; i++) GameHost.Wait(0.1f);
		GameHost.Wait(1.5f);
		TestGame.Click("loading/window");
		GameHost.Wait(3f);
		Assert.Equal("Town", GameHost.Scene);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABattleSavedAtATurnIsContinuedFromTheTitle()
	{
		// A folder of its own, so the save read back from the title is this battle's.
		string data = TestGame.NewDataFolder();
		TestBattle.Start("Entry_Slimes", 1, true, 1, data);
		TestBattle.Command("Attack", "Slime_10");
		int hp = BM.enemyList[0].HP, turn = BM.battleTurn;
		string hero = BM.playableStats.name;

		// Restarting the title on the same folder and continuing profile 0 must bring back the
		// enemy's HP, the turn and the acting hero.
		TestGame.StartTitle(data);
		TestGame.Click("Profile0");
		TestGame.Click("ContinueButton");
		GameHost.Wait(3f);
		TestGame.Click("loading/window");
		TestBattle.WaitForCommand();
		Assert.Equal("Battle", GameHost.Scene);
		Assert.Equal(hp, BM.enemyList[0].HP);
		Assert.Equal(turn, BM.battleTurn);
		Assert.Equal(hero, BM.playableStats.name);
		TestBattle.Command("Attack", "Slime_10");
		Assert.True(BM.enemyList[0].HP < hp);
	}

	[Fact]
	public void ASkillWithoutEnoughMPIsRefused()
	{
		TestBattle.Start("Entry_Slimes");
		CharacterStats hero = BM.playableStats;
		// After the refusal the phase is still WAIT and MP is still 2, so nothing was spent.
		hero.MP = 2;
		TestGame.Click("Skill");
		Assert.Contains("costText: MP", GameHost.Show());
		TestGame.Click("SkillButton0");
		Assert.Contains("error: Not enough MP", GameHost.Show());
		Assert.Equal(PLAYERPHASE.WAIT, BM.playerPhase);
		Assert.Equal(2, hero.MP);
	}

	[Fact]
	public void ABuffAndADebuffShowAndWearOff()
	{
		// the goblins ambush: each hero is surprised, a debuff that costs it its first action
		TestBattle.Start("Entry_Goblins", 1, false);
		while (BM == null || BM.battlePhase != BATTLEPHASE.TURNSTART) GameHost.Wait(0.1f);
		GameHost.Wait(0.2f);
		Assert.All(BM.playerList, x => Assert.Contains(x.ChaBUI.HPbar.buffIcons, i => i.gameObject.activeInHierarchy && i.icon.spriteName == "Surprised"));
		Assert.Contains("Surprised!", GameHost.Show());
		TestBattle.WaitForCommand();
		// The surprised heroes lose turn 1, so their first command comes in turn 2, and by then
		// the debuff is gone.
		Assert.Equal(2, BM.battleTurn);
		Assert.All(BM.playerList, x => Assert.Null(x.CheckBuff("Surprised")));

		// defending: a buff until the hero's next action
		CharacterStats hero = BM.playableStats;
		TestBattle.Command("Defense");
		Assert.NotNull(hero.CheckBuff("Defense"));
		Assert.Contains(hero.ChaBUI.HPbar.buffIcons, x => x.gameObject.activeInHierarchy && x.icon.spriteName == "Defense");
		while (BM.playableStats != hero) TestBattle.Command("Attack", BM.enemyList.First(x => x.cha_State != CHA_STATE.DEAD).name);
		// Once that hero's turn comes round again, Defense and its icon are gone.
		Assert.Null(hero.CheckBuff("Defense"));
		Assert.DoesNotContain(hero.ChaBUI.HPbar.buffIcons, x => x.gameObject.activeInHierarchy && x.icon.spriteName == "Defense");
	}

	[Fact]
	public void TheUltimateWaitsForAFullGaugeAndStrikesEveryEnemy()
	{
		// Level 4 heroes against a level 1 ogre, so they stay up long enough to fill the gauge.
		TestBattle.Start("Entry_Ogre", 1, true, 4);
		TestGame.Click("Ultimate");
		TestGame.Click("SkillButton0");
		Assert.Contains("error: The ultimate gauge is not full", GameHost.Show());
		TestGame.Click("CommandWindow/BackButton");
		TestBattle.AttackUntil(() => GameManager.Instance.ultimate == 100);
		TestBattle.WaitForCommand();
		int[] hp = BM.enemyList.Select(x => x.HP).ToArray();
		TestGame.Click("Ultimate");
		TestGame.Click("SkillButton0");
		TestGame.Click(BM.enemyList.First(x => x.cha_State != CHA_STATE.DEAD).name);
		TestBattle.WaitForCommand();
		// Enemies at 0 HP are left out; every one still standing must have lost HP against its
		// value before the ultimate.
		Assert.All(BM.enemyList.Where(x => x.HP > 0), x => Assert.True(x.HP < hp[BM.enemyList.IndexOf(x)]));
		Assert.True(GameManager.Instance.ultimate < 100);
	}

	[Fact]
	public void TheFastestActFirstAsTheTurnOrderShows()
	{
		TestBattle.Start("Entry_Slimes");
		int[] speeds = BM.turnList.Select(x => x.status.speed).ToArray();
		// turnList runs from the fastest speed to the slowest.
		Assert.Equal(speeds.OrderByDescending(x => x), speeds);
		Assert.Same(BM.turnList[0], BM.playableStats);
		Assert.Same(BM.playableStats, BM.BUI.turnOrderIcons[0].cha);
		CharacterStats first = BM.playableStats;
		TestBattle.Command("Defense");
		Assert.Equal(CHA_STATE.PLAYDONE, first.cha_State);
		// A hero that has acted is PLAYDONE and leaves turnList, so the next one in the list
		// becomes playable.
		Assert.DoesNotContain(first, BM.turnList);
		Assert.Same(BM.turnList[0], BM.playableStats);
	}

	/// <summary>
	/// Applies one hit of the attacker's first skill and returns the HP the target lost. Critical 0
	/// and accuracy 5 are set on the attacker so that the result matches the sums the callers
	/// assert.
	/// </summary>
	static int Hit(CharacterStats from, CharacterStats to)
	{
		from.status.critical = 0f;
		from.status.accuracy = 5f;
		int hp = to.HP;
		to.CalculateImpact(from.skills[0].SetCommand(from), 0);
		to.SettleDamageHeal();
		return hp - to.HP;
	}

	[Fact]
	public void DamageIsThePowerLessTheArmorDefendingHalvesItAndAHealTargetsAnAlly()
	{
		TestBattle.Start("Entry_Ogre");
		CharacterStats hero = BM.playableStats, ogre = BM.enemyList[0];
		Assert.Equal(hero.status.damage + hero.adjust.physical - ogre.armor, Hit(hero, ogre));
		Assert.Empty(ogre.killCharacters); // a hit that leaves the target standing is no kill
		int plain = Hit(ogre, hero);
		Assert.Equal(ogre.status.damage + ogre.adjust.physical - hero.armor - hero.additionalArmor, plain);
		TestBattle.Command("Defense");
		// Defending halves the damage, rounded; a plain hit of 10 gives 5.
		Assert.Equal(Mathf.RoundToInt(plain * 0.5f), Hit(ogre, hero));

		// the priest's first aid: an ally only
		int hp = hero.HP;
		TestGame.Click("Skill");
		Assert.Equal("Priest_FirstAid", BM.BUI.commandWindow.buttons[0].skill.skillName);
		TestGame.Click("SkillButton0");
		// The first aid takes no enemy, so clicking the ogre leaves the phase at TARGET.
		TestGame.Click("Ogre_10");
		Assert.Equal(PLAYERPHASE.TARGET, BM.playerPhase);
		TestGame.Click(hero.name);
		// Waits up to 30 steps of 0.05 s (1.5 s) for the heal to land.
		for (int i = 0; i < 30 && hero.HP <= hp; i++) GameHost.Wait(0.05f);
		Assert.True(hero.HP > hp);
		GameHost.Wait(3f);

		// a buff that breaks under damage lasts until the damage taken reaches its threshold
		BuffDebuff weakness = GameManager.Instance.buffDB.Find(x => x.buffName == "Weakness").InstantBuff(ogre, hero, 0f, ogre.ChaBUI.barPosition);
		// With 1000 to take, one hit leaves the debuff on; with 1, the next hit breaks it.
		weakness.destroyDamage = 1000;
		Hit(hero, ogre);
		Assert.Same(weakness, ogre.CheckBuff("Weakness"));
		weakness.destroyDamage = 1;
		Hit(hero, ogre);
		Assert.Null(ogre.CheckBuff("Weakness"));

		// two critical hits at once flash the light, which then goes back to its color
		Color light = GameManager.Instance.lightCon.mainLight.color;
		// Critical set to 1 so that both hits are critical.
		hero.status.critical = 1f;
		for (int i = 0; i < 2; i++)
		{
			ogre.CalculateImpact(hero.skills[0].SetCommand(hero), 0);
			ogre.SettleDamageHeal();
		}
		Assert.Equal(Color.red, GameManager.Instance.lightCon.mainLight.color);
		GameHost.Wait(1.5f);
		Assert.Equal(light, GameManager.Instance.lightCon.mainLight.color);
	}

	[Fact]
	public void ASummonedMonsterJoinsTheEnemies()
	{
		TestBattle.Start("Entry_Goblins");
		CharacterStats shaman = BM.enemyList.Find(x => x.characterName == "Shaman");
		int enemies = BM.enemyList.Count;
		BM.CmC = shaman.skills.Find(x => x.skillName == "CallSlime").SetCommand(shaman);
		// The summon is run directly: CmC is set to CallSlime, and its impact is worked out with
		// the shaman as the target list.
		BM.CalculateImpact(new System.Collections.Generic.List<CharacterStats> { shaman });
		CharacterStats slime = BM.enemyList.Last();
		Assert.Equal(enemies + 1, BM.enemyList.Count);
		// Summoned monsters are named from 99 on by the summon count; a count of 1 gives
		// Slime_100.
		Assert.Equal("Slime_" + (99 + BM.summonedMonster), slime.name);
		Assert.Equal(slime.maxHP, slime.HP);
		TestBattle.Command("Attack", slime.name);
		Assert.True(slime.HP < slime.maxHP);
	}

	[Fact]
	public void ADebuffLastsItsTurnsAndTheSameBuffReplacesItself()
	{
		TestBattle.Start("Entry_Slimes");
		CharacterStats slime = BM.enemyList[0];
		BuffDebuff weakness = GameManager.Instance.buffDB.Find(x => x.buffName == "Weakness");
		int damage = slime.status.damage;
		weakness.InstantBuff(slime, BM.playableStats, 0f, slime.ChaBUI.barPosition);
		weakness.InstantBuff(slime, BM.playableStats, 0f, slime.ChaBUI.barPosition);
		Assert.Single(slime.buffs);
		BM.CheckBuffDebuff();
		// CheckBuffDebuff applies Weakness, taking 2 off the slime's damage.
		Assert.Equal(damage - 2, slime.status.damage);
		int turn = BM.battleTurn;
		while (BM.battleTurn == turn) TestBattle.Command("Defense");
		// One turn later it has 1 turn left; two more turns take it off and give back the damage.
		Assert.Equal(1, slime.CheckBuff("Weakness").duration);
		while (BM.battleTurn < turn + 3) TestBattle.Command("Defense");
		Assert.Null(slime.CheckBuff("Weakness"));
		Assert.Equal(damage, slime.status.damage);
	}
}
