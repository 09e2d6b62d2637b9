// The scene builders: what the Unity scenes hold that the jobs read, built in code (a scene is engine data).
using UnityEngine;

public static partial class Scenes
{
	public static void Load(string name)
	{
		switch (name)
		{
			case "Title": BuildTitle(); break;
			case "Town": BuildTown(); break;
			case "Dungeon": BuildDungeon(); break;
			case "Battle": BuildBattle(); break;
			case "Arena": BuildArena(); break;
			default: Debug.Log("no builder for scene " + name); break;
		}
	}

	static partial void BuildTown();
	static partial void BuildDungeon();
	static partial void BuildBattle();
	static partial void BuildArena();
	// the parts of the persistent interface that each area adds
	static partial void BuildInterfaceTown(UIManager ui);
	static partial void BuildInterfaceDungeon(UIManager ui);
	static partial void BuildInterfaceBattle(UIManager ui);
}
