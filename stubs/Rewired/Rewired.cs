// Stands in for Rewired (ReInput, Player): players whose actions stay at rest unless the host presses them.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();

		/// <summary>The host's device: holds the named action of a player at the value during the next frame.</summary>
		public static void Press(string actionName, float value = 1f, int playerId = 0) =>
			players.GetPlayer(playerId).pressed[actionName] = (value, Time.frameCount + 1);

		public sealed class PlayerHelper
		{
			readonly Dictionary<int, Player> list = new Dictionary<int, Player>();

			public Player GetPlayer(int playerId)
			{
				if (!list.TryGetValue(playerId, out Player player))
					list[playerId] = player = new Player(playerId);
				return player;
			}
		}
	}

	public class Player
	{
		public readonly int id;
		internal readonly Dictionary<string, (float value, int frame)> pressed = new Dictionary<string, (float value, int frame)>();
		/// <summary>The level last set on each vibration motor.</summary>
		public readonly Dictionary<int, float> motorLevels = new Dictionary<int, float>();

		internal Player(int id) { this.id = id; }

		public float GetAxis(string actionName) =>
			pressed.TryGetValue(actionName, out var p) && p.frame == Time.frameCount ? p.value : 0f;

		public void SetVibration(int motorIndex, float motorLevel, float duration) => motorLevels[motorIndex] = motorLevel;
	}
}
