// Stands in for iTween (the tweening library): moves, scales and shakes a GameObject to its end value over "time".
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
		easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo,
		easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce,
		easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	// Keys are read without regard to case, as iTween does ("time", "Time").
	public static Hashtable Hash (params object[] args)
	{
		Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < args.Length - 1; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo (GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }

	public static void MoveBy (GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }

	// Puts the object at the given place at once and moves it back to where it was.
	public static void MoveFrom (GameObject target, Hashtable args)
	{
		bool isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		Vector3 start = isLocal ? target.transform.localPosition : target.transform.position;
		Vector3 from = Values(args, "position", start);
		if (isLocal) target.transform.localPosition = from;
		else target.transform.position = from;
		Hashtable back = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		back.Remove("x"); back.Remove("y"); back.Remove("z");
		back["position"] = start;
		Launch(target, back, "move", "to");
	}

	public static void ScaleTo (GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }

	public static void ScaleBy (GameObject target, Hashtable args) { Launch(target, args, "scale", "by"); }

	public static void ShakePosition (GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }

	public static void Stop (GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.Dispose();
	}

	// A new tween of a kind replaces the one of that kind already on the object.
	static void Launch (GameObject target, Hashtable args, string type, string method)
	{
		foreach (iTween old in target.GetComponents<iTween>())
			if (old.type == type) old.Dispose();
		iTween tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.method = method;
		tween.args = args;
	}

	// The vector under `key` (or `fallback`), with the "x", "y", "z" given taking the place of its parts.
	static Vector3 Values (Hashtable args, string key, Vector3 fallback)
	{
		Vector3 v = args.ContainsKey(key) ? (Vector3)args[key] : fallback;
		if (args.ContainsKey("x")) v.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y")) v.y = Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z")) v.z = Convert.ToSingle(args["z"]);
		return v;
	}

	string type, method;
	Hashtable args;
	Vector3 from, to;
	float time, percent;
	int direction = 1;
	float shakeSign = 1f;
	bool isLocal, disposed;
	LoopType loopType;

	void Start ()
	{
		isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		loopType = args.ContainsKey("looptype") ? (LoopType)args["looptype"] : LoopType.none;
		from = type == "scale" ? transform.localScale : isLocal ? transform.localPosition : transform.position;
		if (type == "shake") to = Values(args, "amount", Vector3.zero);
		else if (method == "to") to = Values(args, type == "scale" ? "scale" : "position", from);
		else if (type == "move") to = from + Values(args, "amount", Vector3.zero);
		else
		{
			Vector3 by = Values(args, "amount", Vector3.one);
			to = new Vector3(from.x * by.x, from.y * by.y, from.z * by.z);
		}
	}

	void Update ()
	{
		if (disposed) return;
		percent += direction * (time > 0f ? Time.deltaTime / time : 1f);
		if (loopType == LoopType.pingPong && (percent > 1f || percent < 0f))
		{
			percent = Mathf.Clamp01(percent);
			direction = -direction;
		}
		else if (loopType == LoopType.loop && percent > 1f) percent = 0f;
		if (percent < 1f || loopType != LoopType.none)
		{
			Apply(percent);
			return;
		}
		Apply(1f);
		Dispose();
		if (args.ContainsKey("oncomplete"))
		{
			GameObject receiver = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
			receiver.SendMessage((string)args["oncomplete"], args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}

	// The shake moves the object about its start, less and less, and ends at its start.
	void Apply (float t)
	{
		Vector3 v;
		shakeSign = -shakeSign;
		if (type == "shake") v = t >= 1f ? from : from + to * ((1f - t) * shakeSign);
		else v = Vector3.Lerp(from, to, t);
		if (type == "scale") transform.localScale = v;
		else if (isLocal) transform.localPosition = v;
		else transform.position = v;
	}

	void Dispose ()
	{
		disposed = true;
		Destroy(this);
	}
}
