// Stand-in for the Unity engine's player loop: the object registry, the life cycle messages (found by name),
// coroutines and Invoke on a simulated clock, Destroy, Instantiate with the serializer's copy, and scene loads.
// The host program drives it with Engine.Step and builds scenes through Engine.SceneBuilder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Builds the named scene (set by the host).</summary>
		public static Action<string> SceneBuilder;
		/// <summary>Where Resources.Load reads text assets from (src/Resources).</summary>
		public static string ResourcesFolder = "";
		/// <summary>Assets that Resources.Load returns by path before it looks at files (set by the host).</summary>
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
		public static bool QuitRequested;
		/// <summary>Exceptions that game code threw inside a message or coroutine (logged, as Unity does).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		internal static string ActiveScene = "";
		const string KeptScene = "DontDestroyOnLoad";
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
		static AsyncOperation pendingLoad;
		static string pendingScene;
		static int pendingFrame; // a scene loads in the background: it is never ready in the frame that asks for it

		class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

		/// <summary>Destroys every object and clears the clock: a fresh player.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			objects.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear(); Assets.Clear(); Errors.Clear();
			pendingLoad = null; pendingScene = null; QuitRequested = false; ActiveScene = "";
			Time.Reset();
			PlayerPrefs.Reload();
			Localization.Reload();
		}

		/// <summary>Loads a scene at once, as the player does for the first scene.</summary>
		public static void LoadFirstScene(string name)
		{
			ActiveScene = name;
			SceneBuilder?.Invoke(name);
		}

		/// <summary>Runs one frame of dt seconds.</summary>
		public static void Step(float dt)
		{
			// A frame runs Start, Update, due Invoke calls, coroutines, LateUpdate, end-of-frame
			// coroutines, due destroys and a ready scene load, in that order; unlike Unity,
			// FixedUpdate, OnGUI and the physics and collision messages are never called.
			Time.Advance(dt);
			var behaviours = Live().ToList();
			foreach (MonoBehaviour b in behaviours)
				if (!b.started && Runs(b)) { b.started = true; StartMessage(b); }
			foreach (MonoBehaviour b in behaviours) if (b.started && Runs(b)) Call(b, "Update");
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.time > Time.time || !invokes.Contains(inv)) continue;
				if (inv.repeat >= 0) inv.time += Mathf.Max(inv.repeat, 0.0001f); else invokes.Remove(inv);
				if (inv.owner) Call(inv.owner, inv.method);
			}
			ResumeCoroutines(false);
			foreach (MonoBehaviour b in behaviours) if (b.started && Runs(b)) Call(b, "LateUpdate");
			ResumeCoroutines(true);
			foreach (var d in doomed.ToArray())
				if (d.time <= Time.time) { doomed.Remove(d); DestroyNow(d.obj); }
			if (pendingScene != null && pendingLoad.allowSceneActivation && Time.frameCount > pendingFrame) FinishLoad();
		}

		/// <summary>Runs frames of dt seconds for that much game time.</summary>
		public static void Run(float seconds, float dt = 1f / 30f)
		{
			for (float t = 0; t < seconds - 1e-4f; t += dt) Step(dt);
		}

		static bool Runs(Behaviour b) => !b.destroyed && b.enabled && b.go.activeInHierarchy;
		static IEnumerable<MonoBehaviour> Live() => objects.ToArray().Where(g => g.activeInHierarchy && !IsAsset(g)).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

		static void StartMessage(MonoBehaviour b)
		{
			MethodInfo m = FindMethod(b.GetType(), "Start");
			if (m == null) return;
			object r = Invoke(b, m, null);
			if (r is IEnumerator routine) StartCoroutine(b, routine, "Start");
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		public static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = found;
		}
		static object Invoke(object target, MethodInfo m, object value)
		{
			try
			{
				var ps = m.GetParameters();
				return m.Invoke(target, ps.Length == 0 ? null : new[] { value ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
			}
			catch (TargetInvocationException e) { Fail(e.InnerException); return null; }
		}
		internal static void Fail(Exception e)
		{
			Errors.Add(e);
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}
		/// <summary>Calls a message by name (private too) if the object has it.</summary>
		public static bool Call(object target, string name, object value = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			Invoke(target, m, value);
			return true;
		}
		internal static bool Send(GameObject g, string method, object value)
		{
			if (!g.activeInHierarchy) return false;
			bool any = false;
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
				if (!b.destroyed) any |= Call(b, method, value);
			return any;
		}

		// ---- registry and life cycle ----
		internal static void Register(GameObject g)
		{
			g.scene = ActiveScene;
			objects.Add(g);
		}
		internal static bool IsAsset(GameObject g) => g.transform.root.go.asset;

		/// <summary>Makes an object a prefab: an asset that is never awoken or found, only copied.</summary>
		public static GameObject Prefab(GameObject g)
		{
			g.asset = true;
			return g;
		}

		internal static void Awaken(Component c)
		{
			if (c is MonoBehaviour m)
			{
				if (m.awoken) { if (m.enabled) Call(m, "OnEnable"); return; }
				m.awoken = true;
				Call(m, "Awake");
				if (m.enabled && !m.destroyed && m.go.activeInHierarchy) Call(m, "OnEnable");
			}
		}

		internal static void ActivationChanged(GameObject g, bool was)
		{
			bool now = g.activeInHierarchy;
			if (was == now || IsAsset(g)) return;
			foreach (GameObject x in Subtree(g).ToList())
			{
				if (x != g && !x.isActive) continue;
				if (now) { foreach (Component c in x.components.ToArray()) if (!c.destroyed && x.activeInHierarchy) Awaken(c); }
				else Sleep(x);
			}
		}
		static void Sleep(GameObject x)
		{
			foreach (MonoBehaviour b in x.components.OfType<MonoBehaviour>().ToArray())
			{
				coroutines.RemoveAll(c => c.owner == b);
				if (b.awoken && b.enabled) Call(b, "OnDisable");
			}
		}
		static IEnumerable<GameObject> Subtree(GameObject g)
		{
			yield return g;
			foreach (Transform c in g.transform.children.ToArray())
				if (c.go.isActive) foreach (GameObject x in Subtree(c.go)) yield return x;
		}
		static IEnumerable<GameObject> AllOf(GameObject g) => new[] { g }.Concat(g.transform.children.ToArray().SelectMany(c => AllOf(c.go)));

		internal static void Destroy(Object obj, float t)
		{
			if (obj is null) return;
			doomed.Add((obj, Time.time + t));
		}
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			// Destroying a Transform here destroys its whole GameObject, where Unity refuses with
			// an error that the Transform component cannot be destroyed.
			if (obj is Transform tr) obj = tr.go;
			if (obj is GameObject g)
			{
				bool active = g.activeInHierarchy && !IsAsset(g);
				List<GameObject> all = AllOf(g).Reverse().ToList();
				if (active) foreach (GameObject x in all) if (x.activeInHierarchy) Sleep(x);
				foreach (GameObject x in all)
				{
					foreach (Component c in x.components.ToArray()) Kill(c);
					x.destroyed = true;
					objects.Remove(x);
				}
				g.transform.parentTransform?.children.Remove(g.transform);
				g.transform.parentTransform = null;
			}
			else if (obj is Component c)
			{
				if (c is Behaviour b && b.go.activeInHierarchy && b is MonoBehaviour m && m.awoken && m.enabled) Call(m, "OnDisable");
				Kill(c);
				c.go.components.Remove(c);
			}
			else obj.destroyed = true;
		}
		static void Kill(Component c)
		{
			if (c is MonoBehaviour m)
			{
				coroutines.RemoveAll(x => x.owner == m);
				invokes.RemoveAll(x => x.owner == m);
				if (m.awoken) Call(m, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static void KeepOnLoad(Object obj)
		{
			GameObject g = obj as GameObject ?? (obj as Component)?.go;
			// Any object is kept by marking its root, so a child keeps its whole hierarchy across
			// loads; Unity only honours DontDestroyOnLoad for root objects and warns otherwise.
			if (g != null) g.transform.root.go.scene = KeptScene;
		}

		internal static GameObject Find(string path)
		{
			bool rooted = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.activeInHierarchy || IsAsset(g) || g.name != parts[parts.Length - 1]) continue;
				Transform t = g.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--) { t = t.parent; match = t != null && t.name == parts[i]; }
				if (match && (!rooted || t.parent == null)) return g;
			}
			return null;
		}
		internal static IEnumerable<Object> FindAll(Type type) =>
			objects.ToArray().Where(g => g.activeInHierarchy && !IsAsset(g)).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));

		/// <summary>Every live object of the scenes, for the host's look-ups.</summary>
		public static IEnumerable<GameObject> Objects => objects.Where(g => !IsAsset(g)).ToArray();

		// ---- scenes ----
		internal static AsyncOperation LoadScene(string name)
		{
			pendingScene = name;
			pendingFrame = Time.frameCount;
			return pendingLoad = new AsyncOperation();
		}
		static void FinishLoad()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject g in objects.ToArray())
				if (g.transform.parent == null && !IsAsset(g) && g.scene != KeptScene && !g.destroyed) DestroyNow(g);
			ActiveScene = name;
			Time.SceneLoaded();
			SceneBuilder?.Invoke(name);
			pendingLoad.isDone = true;
		}

		// ---- coroutines and Invoke ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
		}
		static void Advance(Coroutine c)
		{
			while (c.stack.Count > 0 && !c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Fail(e); break; }
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = y;
				c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : y is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0f;
				c.resumeFrame = Time.frameCount;
				return;
			}
			c.done = true;
			coroutines.Remove(c);
		}
		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			switch (w)
			{
				case WaitForSeconds _: return Time.time >= c.resumeAt - 1e-5f;
				case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= c.resumeAt - 1e-5f;
				case CustomYieldInstruction y: return !y.keepWaiting;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > c.resumeFrame;
			}
		}
		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && coroutines.Contains(c) && c.owner && Ready(c, endOfFrame)) Advance(c);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
			invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == owner && i.method == method);

		// ---- the serializer ----
		internal static bool Serialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
			(f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) yield return f;
		}
		static bool IsDataClass(Type t) =>
			t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) &&
			!typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		/// <summary>Gives null string, list, array and [Serializable] fields (and their elements) an empty value, as a loaded scene has.</summary>
		public static void FillSerialized(object obj, int depth)
		{
			// Filling stops past nesting depth 7, and CopyValue stops copying data classes at 8,
			// both lower than Unity's serialization depth limit of 10.
			if (depth > 7) return;
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null)
				{
					v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : IsList(t) ? Activator.CreateInstance(t) : IsDataClass(t) ? Activator.CreateInstance(t, true) : null;
					if (v != null) f.SetValue(obj, v);
				}
				if (v is IList list && !(v is string))
				{
					Type e = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
					if (e != null && (IsDataClass(e) || IsDataStruct(e)))
						for (int i = 0; i < list.Count; i++) list[i] = FillValue(list[i] ?? Activator.CreateInstance(e, true), depth);
				}
				else if (v != null && (IsDataClass(t) || IsDataStruct(t))) f.SetValue(obj, FillValue(v, depth));
			}
		}
		static object FillValue(object v, int depth) { FillSerialized(v, depth + 1); return v; }
		static bool IsDataStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "UnityEngine";

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
			Type t = v.GetType();
			if (t.IsArray)
			{
				var a = (Array)v;
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return r;
			}
			if (IsList(t))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) r.Add(CopyValue(x, map, depth));
				return r;
			}
			if ((IsDataClass(t) || IsDataStruct(t)) && depth < 8)
			{
				object r = Activator.CreateInstance(t, true);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				CopyFields(so, copy, new Dictionary<Object, Object>(), 0);
				FillSerialized(copy, 0);
				copy.name = so.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).go;
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, pair.Value, map, 0);
					FillSerialized(pair.Value, 0);
				}
			Transform rt = root.transform;
			if (parent != null)
			{
				rt.parentTransform = parent;
				parent.children.Add(rt);
				root.scene = null;
				if (worldPositionStays) { rt.position = source.transform.position; rt.rotation = source.transform.rotation; }
			}
			if (root.activeInHierarchy && !IsAsset(root))
				foreach (GameObject x in Subtree(root).ToList())
					foreach (Component c in x.components.ToArray()) if (!c.destroyed && x.activeInHierarchy) Awaken(c);
			return map[original];
		}
		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var g = new GameObject(source.name) { tag = source.tag, layer = source.layer, isActive = source.isActive };
			map[source] = g;
			Transform st = source.transform, gt = g.transform;
			gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
			map[st] = gt;
			foreach (Component c in source.components.Skip(1))
			{
				if (c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.go = g;
				g.components.Add(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledQuietly(b.enabled);
				map[c] = copy;
			}
			foreach (Transform child in st.children)
			{
				GameObject cg = CopyTree(child.go, map);
				cg.transform.parentTransform = gt;
				cg.scene = null;
				gt.children.Add(cg.transform);
			}
			return g;
		}
	}
}
