// Stand-in for UnityEngine.Animator: a trigger (at the animator's next update, as in Unity) or Play enters the
// state of that name; parameters are kept as set. A state lasts one second of game time unless the controller
// has a clip of that name: then the clip's animation events are sent to the object at their times, and a clip
// that does not loop returns to the controller's default state at its end.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public string defaultState = "";
		public List<AnimationClip> animationClips = new List<AnimationClip>();
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
		public bool isLooping;
		public List<AnimationEvent> events = new List<AnimationEvent>();
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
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

	public class Animator : MonoBehaviour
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
			fired = -1f;
		}

		float fired = -1f;
		void Update()
		{
			Advance();
			AnimationClip clip = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.Find(c => c.name == state);
			if (clip == null) return;
			string current = state;
			float now = Elapsed();
			foreach (AnimationEvent e in clip.events)
				if (e.time > fired && e.time <= now && state == current) gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
			fired = now;
			if (state == current && !clip.isLooping && now >= clip.length) Enter(runtimeAnimatorController.defaultState, 0f, Time.time);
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
