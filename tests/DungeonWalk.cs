// Walks the party through a dungeon, room by room on the shortest open way, fighting the battles met on the way.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public static class DungeonWalk
{
	static readonly string[] Ways = { "North", "South", "West", "East" }; // DUNGEONDIR's order

	/// <summary>The party walked to that room, the way planned again after each move; a battle met on the way is won and
	/// the party goes on in the dungeon (built anew after it, so the room is known by its place).</summary>
	public static void To(DungeonRoom target)
	{
		Vector3 goal = target.pos;
		for (int moves = 0; moves < 50 && DungeonManager.Instance.playerRoom.pos != goal; moves++)
		{
			DungeonTests.Move(Ways[FirstWay(DungeonManager.Instance.playerRoom, goal)]);
			if (UIManager.Instance.help.gameObject.activeInHierarchy) TestGame.Click("Help");
			if (GameHost.Scene != "Battle") continue;
			TestBattle.WaitForCommand();
			TestBattle.AttackUntilTheEnd();
			TestGame.Click("ContinueButton");
			GameHost.Wait(3f);
		}
		Assert.Equal(goal, DungeonManager.Instance.playerRoom.pos);
	}

	/// <summary>The way out of the room that starts a shortest walk through open passages to the goal.</summary>
	static int FirstWay(DungeonRoom from, Vector3 goal)
	{
		var first = new Dictionary<DungeonRoom, int> { [from] = -1 };
		var queue = new Queue<DungeonRoom>();
		queue.Enqueue(from);
		while (queue.Count > 0)
		{
			DungeonRoom room = queue.Dequeue();
			if (room.pos == goal) return first[room];
			for (int way = 0; way < 4; way++)
			{
				DungeonRoom next = room.passage.room[way];
				if (next == null || room.passage.blocked[way] || first.ContainsKey(next)) continue;
				first[next] = room == from ? way : first[room];
				queue.Enqueue(next);
			}
		}
		Assert.Fail("no open way to " + goal);
		return -1;
	}
}
