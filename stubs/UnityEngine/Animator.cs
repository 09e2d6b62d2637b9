// Stand-in for UnityEngine.Animator: no clips; a trigger (at the animator's next update, as in Unity) or Play
// enters the state of that name, each state lasting one second of game time; parameters are kept as set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip;
	}

	public struct AnimatorStateInfo
	{
		readonly string stateName;
		public readonly float normalizedTime;
		internal AnimatorStateInfo(string stateName, float normalizedTime) { this.stateName = stateName; this.normalizedTime = normalizedTime; }
		public bool IsName(string name) => stateName == name;
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly List<string> triggers = new List<string>();
		int triggerFrame;
		float triggerTime;
		string state = "";
		float stateStart, stateOffset, playSpeed = 1f;

		public float speed
		{
			get => playSpeed;
			set { stateOffset = Elapsed(); stateStart = Time.time; playSpeed = value; }
		}

		float Elapsed() => stateOffset + (Time.time - stateStart) * playSpeed;

		void Enter(string name, float normalizedTime, float start)
		{
			state = name;
			stateOffset = normalizedTime;
			stateStart = start;
		}

		void Advance()
		{
			if (triggers.Count == 0 || Time.frameCount == triggerFrame) return;
			Enter(triggers[triggers.Count - 1], 0f, triggerTime);
			triggers.Clear();
		}

		public void SetTrigger(string name)
		{
			Advance();
			triggers.Remove(name);
			triggers.Add(name);
			triggerFrame = Time.frameCount;
			triggerTime = Time.time;
		}
		public void ResetTrigger(string name)
		{
			Advance();
			triggers.Remove(name);
		}
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

		public void Play(string stateName) => Play(stateName, 0, 0f);
		public void Play(string stateName, int layer, float normalizedTime)
		{
			triggers.Clear();
			Enter(stateName, normalizedTime, Time.time);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			return new AnimatorStateInfo(state, Elapsed());
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			Advance();
			return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
		}

		public void Rebind()
		{
			bools.Clear();
			triggers.Clear();
			Enter("", 0f, Time.time);
		}
	}
}
