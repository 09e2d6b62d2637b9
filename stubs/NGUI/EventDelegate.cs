// Stands in for NGUI's EventDelegate: a target MonoBehaviour and the name of its method, called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		[NonSerialized] object mValue;

		public Parameter () { }
		public Parameter (UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter (object val) { mValue = val; }

		// The value given, else the named field or property of obj, else obj itself.
		public object value
		{
			get
			{
				if (mValue != null) return mValue;
				if (obj == null || string.IsNullOrEmpty(this.field)) return obj;
				FieldInfo fi = obj.GetType().GetField(this.field, Flags);
				if (fi != null) return fi.GetValue(obj);
				return obj.GetType().GetProperty(this.field, Flags).GetValue(obj);
			}
			set { mValue = value; }
		}
	}

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate () { }
	public EventDelegate (MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mMethod = null; } }
	public string methodName { get { return mMethodName; } set { mMethodName = value; mMethod = null; } }

	public Parameter[] parameters
	{
		get
		{
			if (mMethod == null && mTarget != null) Cache();
			return mParameters;
		}
	}

	public void Set (MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mMethod = null;
		mParameters = null;
	}

	public void Clear () { Set(null, null); }

	void Cache ()
	{
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
				if (m.Name == mMethodName) { mMethod = m; break; }
		int count = mMethod != null ? mMethod.GetParameters().Length : 0;
		if (mParameters == null || mParameters.Length != count)
		{
			mParameters = new Parameter[count];
			for (int i = 0; i < count; i++) mParameters[i] = new Parameter();
		}
	}

	public bool Execute ()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		if (mMethod == null) Cache();
		if (mMethod == null) return false;
		object[] args = new object[mParameters.Length];
		for (int i = 0; i < args.Length; i++) args[i] = mParameters[i].value;
		mMethod.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	/// <summary>
	/// No entry is marked oneShot in this stub, so each call runs every delegate of the list and
	/// removes none, unlike NGUI, which drops oneShot delegates from the list once they have run.
	/// </summary>
	public static void Execute (List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count; i++) list[i].Execute();
	}
}
