// Small helpers for the scene builders: objects, components, prefabs, buttons, and Wire, which fills an object's
// empty engine and NGUI references with child objects named after the fields, as a scene's objects would be.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Build
{
	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		var g = new GameObject(name);
		g.SetActive(active);
		if (parent != null) g.transform.SetParent(parent, false);
		return g;
	}

	/// <summary>A new object with T on it, its references wired.</summary>
	public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
	{
		GameObject g = Obj(name, parent, false);
		T c = g.AddComponent<T>();
		Wire(c, g.transform);
		g.SetActive(active);
		return c;
	}

	/// <summary>A prefab: an asset that is only copied by Instantiate, never run itself.</summary>
	public static GameObject Prefab(string name) => Engine.Prefab(new GameObject(name));

	public static T Prefab<T>(string name) where T : Component
	{
		T c = Prefab(name).AddComponent<T>();
		Wire(c, c.transform);
		return c;
	}

	public static T Data<T>(string name, Action<T> fill = null) where T : ScriptableObject
	{
		T data = ScriptableObject.CreateInstance<T>();
		data.name = name;
		fill?.Invoke(data);
		return data;
	}

	/// <summary>A call of target.method with the given arguments; an EventDelegate.Parameter argument is read when the call runs.</summary>
	public static EventDelegate Call(MonoBehaviour target, string method, params object[] args)
	{
		var d = new EventDelegate(target, method);
		for (int i = 0; i < args.Length; i++)
			if (args[i] is EventDelegate.Parameter p) d.parameters[i] = p; else d.parameters[i].value = args[i];
		return d;
	}

	/// <summary>An NGUI button on the object that calls target.method with the given arguments.</summary>
	public static UIButton Button(GameObject g, MonoBehaviour target, string method, params object[] args)
	{
		UIButton b = g.GetComponent<UIButton>() ?? g.AddComponent<UIButton>();
		b.onClick.Add(Call(target, method, args));
		return b;
	}

	static bool IsEngineType(Type t) => t.Assembly == typeof(GameObject).Assembly || t.Assembly == typeof(UILabel).Assembly;

	/// <summary>Gives every empty GameObject, Transform and engine/NGUI component field of the holder a new child
	/// object named after the field (windows start hidden, tweens stopped); recurses into [Serializable] holders.</summary>
	public static void Wire(object holder, Transform parent, int depth = 0)
	{
		// a holder's window is the parent of its other parts, so they show and hide with it
		FieldInfo window = holder is Component ? null : holder.GetType().GetField("window");
		if (window != null && window.FieldType == typeof(GameObject) && !(window.GetValue(holder) is GameObject w && w))
		{
			window.SetValue(holder, Obj("window", parent, false));
			parent = ((GameObject)window.GetValue(holder)).transform;
		}
		for (Type t = holder.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsStatic || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector))) continue;
				Type ft = f.FieldType;
				object value = f.GetValue(holder);
				if (value is UnityEngine.Object o && o) continue;
				bool hidden = f.Name.IndexOf("window", StringComparison.OrdinalIgnoreCase) >= 0;
				if (ft == typeof(GameObject)) f.SetValue(holder, Obj(f.Name, parent, !hidden));
				else if (ft == typeof(Transform)) f.SetValue(holder, Obj(f.Name, parent).transform);
				else if (typeof(Component).IsAssignableFrom(ft) && IsEngineType(ft) && !ft.IsAbstract)
				{
					Component c = Obj(f.Name, parent, !hidden).AddComponent(ft);
					if (c is UITweener tween) tween.enabled = false;
					f.SetValue(holder, c);
				}
				else if (value != null && depth < 3 && ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly != typeof(GameObject).Assembly)
					Wire(value, Obj(f.Name, parent).transform, depth + 1);
			}
	}
}
