// The Dungeon scene: DungeonManager with the room prefab, the mini map and the map window, the interface (stamina,
// goal, quest clear window, explore skill icon, give up / finish buttons, time icon), a background a region (props,
// roads, move arrows, obstacles, hero and object positions). The persistent part: the press button, and the party
// bar's dungeon skill buttons (the first opens the inventory).
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The order is North, South, West, East, so direction index 0 to 3 means the same side for
	/// passage lines, roads, move arrows and obstacles.
	/// </summary>
	static readonly string[] directions = { "North", "South", "West", "East" };

	static partial void BuildDungeon()
	{
		// The root is turned on only at the end, once every child and every interactive stuff is
		// built.
		GameObject root = Build.Obj("Dungeon", null, false);
		// This reads GameManager.Instance, so the Title scene's persistent objects must already
		// exist.
		GameManager.Instance.lightCon = Build.Make<LightControl>("LightControl", root.transform);
		GameObject g = Build.Obj("DungeonManager", root.transform);
		DungeonManager dm = g.AddComponent<DungeonManager>();
		dm.prefabRoom = RoomPrefab();
		dm.mainCamera = Build.Obj("Main Camera", root.transform).AddComponent<Camera>();
		dm.UI.revealEffect = Build.Prefab("RevealEffect");
		GameObject hud = Build.Obj("HUD", g.transform);
		GameObject miniMap = Build.Obj("MiniMap", hud.transform);
		miniMap.AddComponent<UIPanel>();
		dm.UI.map = Build.Obj("Map", miniMap.transform);
		dm.UI.button_finishQuest = Build.Obj("FinishQuestButton", hud.transform, false);
		// This button and the quest clear window's end button both call FinishQuest on the
		// manager.
		Build.Button(dm.UI.button_finishQuest, dm, "FinishQuest");
		dm.UI.button_giveUp = Build.Obj("GiveUpButton", hud.transform);
		Build.Button(dm.UI.button_giveUp, dm, "GiveUpMission");

		DungeonMap map = Build.Make<DungeonMap>("DungeonMap", hud.transform, false);
		map.DM = dm;
		Build.Button(Build.Obj("CloseButton", map.transform), map, "NGUI_CloseDungeonMap");
		dm.UI.zoomMap = map.gameObject;
		GameObject mapButton = Build.Obj("MapButton", hud.transform);
		Build.Button(mapButton, map, "NGUI_OpenDungeonMap");

		SelectHero_Dungeon selectHero = Build.Make<SelectHero_Dungeon>("SelectHero", hud.transform, false);
		for (int i = 0; i < 5; i++) selectHero.slots.Add(Build.Make<SelectHeroSlot_Dungeon>("Slot" + i, selectHero.table.transform, false));
		dm.UI.selectHero = selectHero;
		// Build.Wire runs after selectHero is set; the stamina and quest clear fields used below
		// are read only after this call.
		Build.Wire(dm, g.transform);

		foreach (Component c in new Component[] { dm.UI.staminaLeft, dm.UI.staminaSlider, dm.UI.staminaIconTween, dm.UI.staminaWarning.transform })
			c.transform.SetParent(dm.UI.staminaBar.transform, false);
		DungeonManager.QuestClear clear = dm.UI.questClear;
		// Each of the eight labels gets a TweenScale that starts switched off and is moved into
		// the clear window.
		foreach (UILabel label in new[] { clear.clearTime, clear.exp, clear.gold, clear.clearTimeLabel, clear.expLabel, clear.goldLabel, clear.label_expBonus, clear.label_goldBonus })
		{
			label.gameObject.AddComponent<TweenScale>().enabled = false;
			label.transform.SetParent(clear.window.transform, false);
		}
		clear.clearTimeLabel.text = Localization.Get("ClearTime");
		clear.expLabel.text = Localization.Get("Exp");
		clear.goldLabel.text = Localization.Get("Gold");
		clear.button_questEnd.transform.SetParent(clear.window.transform, false);
		clear.button_stayInDungeon.transform.SetParent(clear.window.transform, false);
		Build.Button(clear.button_questEnd, dm, "FinishQuest");
		Build.Button(clear.button_stayInDungeon, dm, "StayInDungeon");
		for (int i = 0; i < 5; i++) dm.UI.gamePadIcons.Add(Build.Make<GamePadIcon>("GamePadIcon" + i, hud.transform, false));
		// allUI groups the mini map, the map button, the stamina bar, both goals and the give up
		// button.
		dm.UI.allUI = new[] { miniMap, mapButton, dm.UI.staminaBar, dm.UI.questGoal.gameObject, dm.UI.subGoal.gameObject, dm.UI.button_giveUp };
		Build.Make<TimeIcon>("TimeIcon", hud.transform);

		// One background per REGION value except ARENA, added to BGlist in enum order.
		foreach (REGION region in System.Enum.GetValues(typeof(REGION)))
			if (region != REGION.ARENA) dm.BGlist.Add(Background("BG_" + region, root.transform));
		// The interactive stuff is built after the backgrounds and before the root is turned on.
		AddInteractiveStuff(dm);
		root.SetActive(true);
	}

	static GameObject RoomPrefab()
	{
		DungeonRoom room = Build.Prefab<DungeonRoom>("Room");
		// The room needs four passage line slots; each line starts hidden.
		for (int i = 0; i < 4; i++)
		{
			room.passage.line[i] = Build.Obj("Line_" + directions[i], room.transform).AddComponent<UISprite>();
			room.passage.line[i].enabled = false;
		}
		return room.gameObject;
	}

	static DungeonBG Background(string name, Transform parent)
	{
		GameObject g = Build.Obj(name, parent, false);
		DungeonBG bg = g.AddComponent<DungeonBG>();
		Props(bg.front, "Front", Content.FrontProps, g.transform);
		Props(bg.center, "Center", Content.CenterProps, g.transform);
		Props(bg.stage, "Stage", Content.StageProps, g.transform);
		Props(bg.tile, "Tile", Content.TileProps, g.transform);
		Props(bg.back, "Back", Content.BackProps, g.transform);
		// The north blocks match the back props in number, and the south blocks match the center
		// props.
		for (int i = 0; i < Content.BackProps; i++) bg.northBlock.Add(new DungeonBG.BlockProp { props = new List<Prop>() });
		for (int i = 0; i < Content.CenterProps; i++) bg.southBlock.Add(new DungeonBG.BlockProp { props = new List<Prop>() });
		// Three spots for interactive stuff, each with its own block.
		for (int i = 0; i < 3; i++)
		{
			bg.ISBlock.Add(new DungeonBG.BlockProp { props = new List<Prop>() });
			bg.IS_Position.Add(Build.Obj("IS_Position" + i, g.transform).transform);
		}
		// Fifteen hero positions on each side.
		for (int i = 0; i < 15; i++)
		{
			bg.HeroPositionL.Add(Build.Obj("HeroPositionL" + i, g.transform).transform);
			bg.HeroPositionR.Add(Build.Obj("HeroPositionR" + i, g.transform).transform);
		}
		for (int i = 0; i < 4; i++)
		{
			bg.road.Add(Build.Obj("Road_" + directions[i], g.transform, false));
			IS_MoveArrow arrow = Build.Make<IS_MoveArrow>("MoveArrow_" + directions[i], g.transform, false);
			arrow.direction = i;
			// A move arrow finishes in 0.3 seconds and can be used again; an obstacle in the same
			// direction costs 3 stamina to break.
			arrow.completeTime = 0.3f;
			arrow.actionName = "Move";
			arrow.isRepeat = true;
			arrow.gameObject.AddComponent<BoxCollider2D>();
			bg.moveArrow.Add(arrow);
			IS_Obstacle obstacle = Build.Make<IS_Obstacle>("Obstacle_" + directions[i], g.transform, false);
			obstacle.direction = i;
			obstacle.localizingKey = "Obstacle";
			obstacle.actionName = "Break";
			obstacle.staminaCost = 3;
			obstacle.isRepeat = true;
			obstacle.gameObject.AddComponent<BoxCollider2D>();
			bg.obstacle.Add(obstacle);
		}
		// Index 0 is day and index 1 is night, for both the background and the atmosphere.
		bg.background = new[] { Build.Obj("Day", g.transform, false), Build.Obj("Night", g.transform, false) };
		bg.atmosphere = new[] { Build.Obj("Atmosphere_Day", g.transform, false), Build.Obj("Atmosphere_Night", g.transform, false) };
		return bg;
	}

	static void Props(List<Prop> list, string name, int count, Transform parent)
	{
		for (int i = 0; i < count; i++)
		{
			Prop prop = Build.Make<Prop>(name + i, parent);
			// Each prop gets a single variant.
			prop.props.Add(Build.Obj("Variant0", prop.transform));
			list.Add(prop);
		}
	}

	static partial void BuildInterfaceDungeon(UIManager ui)
	{
		ui.pressButton = Build.Make<PressButton>("PressButton", ui.gameUI.transform, false);
		PartyControl party = ui.party;
		// Four skill buttons; the first opens the inventory on the party bar and each of the
		// others calls MakeCommand on its own button.
		for (int i = 0; i < 4; i++)
		{
			GameObject g = Build.Obj("DungeonSkill" + i, party.dungeonSkillGrid.transform, false);
			g.AddComponent<UISprite>();
			CommandButton button = g.AddComponent<CommandButton>();
			Build.Wire(button, g.transform);
			if (i == 0) Build.Button(g, party, "NGUI_OpenInventory");
			else Build.Button(g, button, "MakeCommand");
			party.dungeonSkillButtons.Add(button);
		}
		// The shop and loot windows come last, after the press button and the party bar.
		AddObjectInterface(ui);
	}
}
