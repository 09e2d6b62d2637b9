// Walks the party through a dungeon to a room by play: the shortest way over the open passages, planned again after each move.
using System.Collections.Generic;
using Xunit;

public static class DungeonWalk
{
	static readonly string[] Ways = { "North", "South", "West", "East" };

	/// <summary>The party moved room by room to the target; a battle on the way is fought to its end and left for the
	/// dungeon again (the rooms are made anew then: the target is found again by its place).</summary>
	public static void To(DungeonRoom target)
	{
		// Only the place is kept; the room is looked up again before each move.
		UnityEngine.Vector3 pos = target.pos;
		// At most 100 moves, so a walk that never arrives fails instead of hanging.
		for (int moves = 0; moves < 100; moves++)
		{
			DungeonRoom room = DungeonManager.Instance.playerRoom;
			if (room.pos == pos) return;
			int way = FirstStep(room, DungeonManager.Instance.rooms.Find(r => r.pos == pos));
			Assert.True(way >= 0, "no way from " + room.name + " to " + target.name);
			DungeonTests.Move(Ways[way]);
			if (GameHost.Scene == "Battle")
			{
				TestBattle.WaitForCommand();
				TestBattle.AttackUntilTheEnd();
				Assert.True(GameHost.Click("ContinueButton"), GameHost.Show());
				GameHost.Wait(5f);
			}
			// A help window shown on arrival is closed before the next move.
			if (UIManager.Instance.help.gameObject.activeInHierarchy) TestGame.Click("Help");
		}
		Assert.Fail("the party never reached " + target.name);
	}

	/// <summary>The way (north, south, west, east) of the first move on a shortest way, -1 when there is none.</summary>
	static int FirstStep(DungeonRoom from, DungeonRoom to)
	{
		// Breadth-first, so the first time a room is reached it is on a shortest way; each room
		// keeps the way of the first step that led to it.
		var first = new Dictionary<DungeonRoom, int> { [from] = -1 };
		var queue = new Queue<DungeonRoom>();
		queue.Enqueue(from);
		while (queue.Count > 0)
		{
			DungeonRoom room = queue.Dequeue();
			if (room == to) return first[room];
			for (int i = 0; i < 4; i++)
			{
				DungeonRoom next = room.passage.room[i];
				if (next == null || room.passage.blocked[i] || first.ContainsKey(next)) continue;
				// A neighbour of the start takes its own way; rooms farther on take their
				// parent's.
				first[next] = room == from ? i : first[room];
				queue.Enqueue(next);
			}
		}
		// Also reached when the target was not found, since a missing room is never dequeued.
		return -1;
	}
}
