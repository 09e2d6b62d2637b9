// The Battle scene: BattleManager with BattleUI (command menus, command window, inspectors, turn order, lost buttons),
// AnimationControl with its cameras, backgrounds and action positions, the characters' idle positions, the empty
// space that cancels a choice, and the prefabs of HP bars, turn icons and brackets. The persistent interface gets
// the battle result window, whose button goes on with GameManager.FinishBattle.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public static partial class Scenes
{
	static partial void BuildBattle()
	{
		// Built inactive and switched on only at the end, as the Arena scene is.
		GameObject root = Build.Obj("Battle", null, false);
		GameManager.Instance.lightCon = Build.Make<LightControl>("LightControl", root.transform);

		GameObject bmObj = Build.Obj("BattleManager", root.transform);
		BattleManager bm = bmObj.AddComponent<BattleManager>();
		// BattleManager and BattleUI share one object, and BuildBattleUI hangs the interface under
		// its transform.
		BattleUI bui = bmObj.AddComponent<BattleUI>();
		AnimationControl ac = Build.Obj("AnimationControl", root.transform).AddComponent<AnimationControl>();
		bm.BUI = bui;
		bm.AC = ac;
		bm.heroFolder = Build.Obj("Heroes", root.transform);
		bm.enemyFolder = Build.Obj("Enemies", root.transform);
		// These read Content's statics, so Content.Fill must have run first; before it they are
		// null and ArenaEntries is empty.
		bm.coma = Content.Coma;
		bm.surprisedBuff = Content.Surprised;
		bm.retryItem = Content.RetryItem;
		bm.arenaEntry.AddRange(Content.ArenaEntries);
		Transform positions = Build.Obj("IdlePositions", root.transform).transform;
		// Fifteen idle points per side, in three columns of five: i 0–4 at x 4, 5–9 at 5.5 and
		// 10–14 at 7, each row 0.75 lower from y 1.5. For i = 7 this gives x 5.5, y 0 and z -2.
		// Enemies are mirrored to negative x.
		for (int i = 0; i < 15; i++)
		{
			float x = i < 5 ? 4f : i < 10 ? 5.5f : 7f, y = 1.5f - i % 5 * 0.75f;
			bm.enemyIdlePosition.Add(Point("Enemy" + i, positions, new Vector3(-x, y, -(i % 5))));
			bm.playerIdlePosition.Add(Point("Player" + i, positions, new Vector3(x, y, -(i % 5))));
		}

		BuildAnimationControl(ac, bm, bui);
		BuildBattleUI(bui, bm, bmObj.transform);

		var space = Build.Obj("EmptySpace", root.transform).AddComponent<EmptySpaceClick>();
		space.gameObject.AddComponent<BoxCollider2D>();
		space.BUI = bui;
		space.BM = bm;
		root.SetActive(true);
	}

	/// <summary>
	/// Sets the world position, not the local one.
	/// </summary>
	static Transform Point(string name, Transform parent, Vector3 position)
	{
		Transform t = Build.Obj(name, parent).transform;
		t.position = position;
		return t;
	}

	static void BuildAnimationControl(AnimationControl ac, BattleManager bm, BattleUI bui)
	{
		Transform t = ac.transform;
		ac.BM = bm;
		ac.BUI = bui;
		ac.BG = Enumerable.Range(0, 7).Select(i => Build.Obj("BG_" + (REGION)i, t)).ToArray();
		// Two backgrounds per region, at index region * 2 + time, so i = 5 is region 2 with
		// GameTime 1.
		ac.background = Enumerable.Range(0, 14).Select(i => Build.Obj("Background_" + (REGION)(i / 2) + "_" + (GameTime)(i % 2), t)).ToArray();
		ac.attackElementEffects = Enumerable.Range(0, 9).Select(i => Build.Prefab<EffectControl>("Effect_" + (ELEMENT)i)).ToArray();
		ac.ultimateGainer = Build.Prefab("UltimateGainer");
		ac.bossDeadEffects = Enumerable.Range(0, 3).Select(i => Build.Prefab("BossDead" + i)).ToArray();
		// Wire leaves fields that already hold an object, so the prefabs set above stay. The
		// action objects it creates start active, which is why the next line hides them.
		Build.Wire(ac, t);
		foreach (GameObject g in new[] { ac.actionBG, ac.actionLine, ac.ultLine, ac.startLight, ac.startParticle }) g.SetActive(false);
		BattleStartLight startLight = ac.startLight.AddComponent<BattleStartLight>();
		startLight.GOflare = Build.Obj("Flare", ac.startLight.transform);
		startLight.flare = startLight.GOflare.AddComponent<LensFlare>();
		// Ten lists, five for enemies and then five for players; list n gets n % 5 + 2 points. For
		// example n = 7 is playerActionPosition4, with four points at x 2, 1.5, 1 and 0.5, y from
		// 1 down to -0.5, and z from -20 to -23.
		var lists = new[] { ac.enemyActionPosition2, ac.enemyActionPosition3, ac.enemyActionPosition4, ac.enemyActionPosition5, ac.enemyActionPosition6,
			ac.playerActionPosition2, ac.playerActionPosition3, ac.playerActionPosition4, ac.playerActionPosition5, ac.playerActionPosition6 };
		for (int n = 0; n < lists.Length; n++)
			for (int i = 0; i < n % 5 + 2; i++)
				lists[n].Add(Point((n < 5 ? "EnemyAction" : "PlayerAction") + (n % 5 + 2) + "_" + i, t, new Vector3((n < 5 ? -2f : 2f) - i * 0.5f, 1f - i * 0.5f, -20f - i)));
	}

	static void BuildBattleUI(BattleUI bui, BattleManager bm, Transform t)
	{
		bui.BM = bm;
		bui.chaInspector = Inspector("ChaInspector", t);
		bui.enemyInspector = Inspector("EnemyInspector", t);
		// The HP bar is a prefab, kept as its GameObject so it can be copied; the boss bar is a
		// live, inactive object under the interface.
		bui.HPBar = HPBar(Build.Prefab<HP_Bar>("HPBar")).gameObject;
		bui.bossHPbar = HPBar(Build.Make<HP_Bar>("BossHPBar", t, false));
		bui.turnIcon = Build.Prefab("TurnIcon");
		bui.selectBracket = Build.Prefab("SelectBracket");
		bui.selectBracket.AddComponent<Animator>();
		bui.targetBracket = Build.Prefab("TargetBracket");
		// Wire runs after the hand-set fields so it keeps them. It also creates commandButtons,
		// battleStateText, uiPanel, turnOrderGrid and the other parts that are used below.
		Build.Wire(bui, t);
		bui.commandButtons.AddComponent<TweenScale>();
		bui.battleStateText.gameObject.AddComponent<TweenScale>();
		bui.enemySkillInfo.SetActive(false);
		Transform panel = bui.uiPanel.transform;

		CommandWindow window = Build.Make<CommandWindow>("CommandWindow", t);
		window.defenses = Content.Defenses;
		// Six skill buttons go into the window's grid, each calling its own MakeCommand.
		for (int i = 0; i < 6; i++)
		{
			CommandButton button = Build.Make<CommandButton>("SkillButton" + i, window.grid.transform);
			button.commandWindow = window;
			Build.Button(button.gameObject, button, "MakeCommand");
			window.buttons.Add(button);
		}
		Build.Button(Label("BackButton", window.transform, "Back").gameObject, bui, "SkillGridOn");
		// Set before the menus are made, because Menu copies bui.commandWindow into each menu and
		// would otherwise copy null.
		bui.commandWindow = window;
		// Attack and Defense make their command at once, while Skill and Ultimate open the command
		// window. Item opens the inventory but carries COMMAND.SKILL. Only the attack menu is kept
		// on BattleUI.
		bui.commandMenu_attack = Menu("Attack", COMMAND.ATTACK, "MakeCommand", bui);
		Menu("Skill", COMMAND.SKILL, "NGUI_OpenCommandWindow", bui);
		Menu("Defense", COMMAND.DEFENSE, "MakeCommand", bui);
		CommandMenu ultimate = Menu("Ultimate", COMMAND.ULTIMATE, "NGUI_OpenCommandWindow", bui);
		ultimate.ultGauge = Build.Obj("ultGauge", ultimate.transform).AddComponent<UISlider>();
		ultimate.ultIconTween = ultimate.icon.gameObject.AddComponent<TweenScale>();
		Menu("Item", COMMAND.SKILL, "NGUI_OpenInventory", bui);

		// Ten turn-order icons go under the grid that Wire created.
		for (int i = 0; i < 10; i++) bui.turnOrderIcons.Add(Build.Make<TurnOrderIcon>("TurnOrderIcon" + i, bui.turnOrderGrid.transform));
		bui.lostButtons.Add(LostButton("RetryButton", panel, bui, "NGUI_RetryBattle", "Retry"));
		bui.lostButtons.Add(LostButton("ReturnToTownButton", panel, bui, "NGUI_ReturnToTown", "ReturnToTown"));
		for (int i = 0; i < 4; i++) bui.gamePadIcons.Add(Build.Make<GamePadIcon>("GamePadIcon" + i, panel));
		Build.Button(Label("RetreatButton", panel, "Retreat").gameObject, bui, "OpenRetreat");
		Build.Button(Label("OptionButton", panel, "Option").gameObject, bui, "OpenOptionWindow_NGUI");

		UltimateButton gauge = Build.Make<UltimateButton>("UltimateGauge", panel);
		gauge.BM = bm;
		gauge.BUI = bui;
	}

	static CharacterInspector Inspector(string name, Transform parent)
	{
		CharacterInspector inspector = Build.Make<CharacterInspector>(name, parent);
		Build.Make<GamePadIcon>("GamePadIcon", inspector.transform);
		return inspector;
	}

	static HP_Bar HPBar(HP_Bar bar)
	{
		bar.conditionIcon = Build.Make<ConditionIcon>("conditionIcon", bar.transform);
		bar.buffIconPrefab = Build.Prefab<BuffIcon>("BuffIcon").gameObject;
		return bar;
	}

	/// <summary>
	/// Make's Wire fills every menu's ultimate gauge and icon tween; they are cleared here, and
	/// only the ultimate menu gets new ones afterwards. The menu's name also serves as its
	/// localization key.
	/// </summary>
	static CommandMenu Menu(string name, COMMAND command, string method, BattleUI bui)
	{
		CommandMenu menu = Build.Make<CommandMenu>(name, bui.commandButtons.transform);
		menu.command = command;
		menu.commandWindow = bui.commandWindow;
		menu.ultGauge = null;
		menu.ultIconTween = null;
		menu.text.text = Localization.Get(name);
		Build.Button(menu.gameObject, menu, method);
		return menu;
	}

	static BlackButton LostButton(string name, Transform parent, BattleUI bui, string method, string key)
	{
		BlackButton button = Build.Make<BlackButton>(name, parent);
		Label("Label", button.transform, key);
		Build.Button(button.gameObject, bui, method);
		return button;
	}

	/// <summary>
	/// The label's text comes from UILocalize using the given key.
	/// </summary>
	static UILabel Label(string name, Transform parent, string key)
	{
		UILabel label = Build.Obj(name, parent).AddComponent<UILabel>();
		label.gameObject.AddComponent<UILocalize>().key = key;
		return label;
	}

	static partial void BuildInterfaceBattle(UIManager ui)
	{
		// Finds the GameManager by object name; First throws if no object has that name.
		GameManager gm = Engine.Objects.First(g => g.name == "GameManager").GetComponent<GameManager>();
		ui.battleResult.SetActive(false);
		UILabel result = Label("ContinueButton", ui.battleResult.transform, "Continue");
		// Both calls go on the same onClick list, because Build.Button reuses an existing
		// UIButton: the window closes first, then FinishBattle runs.
		Build.Button(result.gameObject, ui, "CloseWindowByButton", ui.battleResult);
		Build.Button(result.gameObject, gm, "FinishBattle");
		// Adds the tween only when it is absent, so running this again does not add a second one.
		if (ui.popupText.selectTarget.GetComponent<TweenScale>() == null) ui.popupText.selectTarget.gameObject.AddComponent<TweenScale>();
	}
}
