// Stands in for Easy Save 2 (ES2, ES2Reader, ES2Writer): tagged values kept in files under Application.persistentDataPath.
// A file is one JSON object, tag -> value; "file?tag=name" is the entry "name" of "file".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Values are kept as JSON text here, unlike Easy Save 2, which writes its own binary format, so a
/// file saved by one of them cannot be read by the other.
/// </summary>
public static class ES2
{
	public static void Save<T>(T data, string path)
	{
		(string file, string tag) = ES2Store.Split(path);
		JsonObject entries = ES2Store.ReadFile(file);
		entries[tag] = ES2Store.ToNode(data, data == null ? typeof(T) : data.GetType());
		ES2Store.WriteFile(file, entries);
	}

	public static T Load<T>(string path)
	{
		(string file, string tag) = ES2Store.Split(path);
		using (ES2Reader reader = ES2Reader.Create(file))
			return reader.Read<T>(tag);
	}

	public static bool Exists(string path)
	{
		(string file, string tag) = ES2Store.Split(path);
		if (!File.Exists(ES2Store.FullPath(file)))
			return false;
		return tag == "" || ES2Store.ReadFile(file).ContainsKey(tag);
	}

	public static void Delete(string path)
	{
		(string file, string tag) = ES2Store.Split(path);
		if (tag == "")
		{
			File.Delete(ES2Store.FullPath(file));
			return;
		}
		JsonObject entries = ES2Store.ReadFile(file);
		if (entries.Remove(tag))
			ES2Store.WriteFile(file, entries);
	}
}

public class ES2Writer : IDisposable
{
	readonly string file;
	readonly Dictionary<string, JsonNode> written = new Dictionary<string, JsonNode>();

	ES2Writer(string file) { this.file = file; }

	public static ES2Writer Create(string path) => new ES2Writer(ES2Store.Split(path).file);

	public void Write<T>(T data, string tag) => written[tag] = ES2Store.ToNode(data, data == null ? typeof(T) : data.GetType());

	/// <summary>Writes the tags to the file, replacing those of the same name and keeping the others.</summary>
	public void Save()
	{
		JsonObject entries = ES2Store.ReadFile(file);
		foreach (KeyValuePair<string, JsonNode> pair in written)
			entries[pair.Key] = pair.Value;
		written.Clear();
		ES2Store.WriteFile(file, entries);
	}

	public void Dispose() => written.Clear();
}

public class ES2Reader : IDisposable
{
	readonly string file;
	JsonObject entries;

	ES2Reader(string file)
	{
		this.file = file;
		entries = ES2Store.ReadFile(file);
	}

	public static ES2Reader Create(string path) => new ES2Reader(ES2Store.Split(path).file);

	public bool TagExists(string tag) => entries.ContainsKey(tag);

	public T Read<T>(string tag) => (T)ES2Store.FromNode(Entry(tag), typeof(T));
	public List<T> ReadList<T>(string tag) => Read<List<T>>(tag);
	public T[] ReadArray<T>(string tag) => Read<T[]>(tag);
	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(string tag) => Read<Dictionary<TKey, TValue>>(tag);

	JsonNode Entry(string tag)
	{
		if (!entries.TryGetPropertyValue(tag, out JsonNode node))
			throw new InvalidDataException("Easy Save 2: no tag \"" + tag + "\" in \"" + file + "\"");
		return node;
	}

	public void Dispose() => entries = null;
}

/// <summary>The files and the value format: fields of the game's types by name, lists and arrays as JSON arrays,
/// dictionaries as [key, value] pairs, enums by name; UnityEngine.Object references are not saved by value.</summary>
static class ES2Store
{
	static readonly Assembly stubs = typeof(ES2Store).Assembly;
	static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
	static readonly JsonSerializerOptions format = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	const string NameKey = "m_Name";

	public static string FullPath(string file) => Path.Combine(Application.persistentDataPath, file);

	public static (string file, string tag) Split(string path)
	{
		int i = path.IndexOf("?tag=", StringComparison.Ordinal);
		return i < 0 ? (path, "") : (path.Substring(0, i), path.Substring(i + 5));
	}

	public static JsonObject ReadFile(string file)
	{
		string path = FullPath(file);
		return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
	}

	public static void WriteFile(string file, JsonObject entries)
	{
		string path = FullPath(file);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, entries.ToJsonString(format));
	}

	static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
	static bool IsDictionary(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>);
	static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);

	/// <summary>
	/// Any class of the game, and any value type, is saved here through the fields that Fields
	/// reflects, unlike Easy Save 2, which saves only the types it supports or those that have an
	/// ES2Type added for them.
	/// </summary>
	static bool IsSaved(Type t)
	{
		if (t.IsArray)
			return !t.GetElementType().IsArray && IsSaved(t.GetElementType());
		if (IsList(t) || IsDictionary(t))
			return t.GetGenericArguments().All(IsSaved);
		if (IsPlain(t))
			return true;
		if (typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract ||
			t.IsPointer || t == typeof(object) || (t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal))
			return false;
		return t.IsValueType || t.Assembly != stubs;
	}

	/// <summary>Public and [SerializeField] fields declared by the game's types (and by value types), as Unity serializes them.</summary>
	static FieldInfo[] Fields(Type type)
	{
		if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
			return cached;
		var list = new List<FieldInfo>();
		for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !(t.IsClass && t.Assembly == stubs); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && IsSaved(f.FieldType))
					list.Add(f);
		return fieldCache[type] = list.ToArray();
	}

	public static JsonNode ToNode(object value, Type type) => ToNode(value, type, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);

	static JsonNode ToNode(object value, Type type, HashSet<object> path, int depth)
	{
		if (value == null)
			return null;
		if (value is string s)
			return JsonValue.Create(s);
		if (value is bool b)
			return JsonValue.Create(b);
		if (type.IsEnum || value is char)
			return JsonValue.Create(value.ToString());
		if (value is DateTime date)
			return JsonValue.Create(date.ToString("o", CultureInfo.InvariantCulture));
		if (value is float || value is double)
		{
			double d = Convert.ToDouble(value);
			if (!double.IsFinite(d))
				return JsonValue.Create(d.ToString(CultureInfo.InvariantCulture));
			return value is float f ? JsonValue.Create(f) : JsonValue.Create(d);
		}
		if (type.IsPrimitive || value is decimal)
			return JsonValue.Create(Convert.ToDecimal(value));
		if (value is IDictionary dictionary)
		{
			Type[] kv = type.GetGenericArguments();
			var pairs = new JsonArray();
			foreach (DictionaryEntry e in dictionary)
				pairs.Add(new JsonArray(ToNode(e.Key, kv[0], path, depth + 1), ToNode(e.Value, kv[1], path, depth + 1)));
			return pairs;
		}
		if (value is IList items)
		{
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			var array = new JsonArray();
			foreach (object item in items)
				array.Add(ToNode(item, element, path, depth + 1));
			return array;
		}
		if (depth > 20 || (!type.IsValueType && !path.Add(value)))
			return null;
		var node = new JsonObject();
		if (value is UnityEngine.Object obj)
			node[NameKey] = obj.name;
		foreach (FieldInfo f in Fields(type))
			node[f.Name] = ToNode(f.GetValue(value), f.FieldType, path, depth + 1);
		path.Remove(value);
		return node;
	}

	public static object FromNode(JsonNode node, Type type)
	{
		if (node == null)
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		if (node is JsonArray array)
		{
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				Array result = Array.CreateInstance(element, array.Count);
				for (int i = 0; i < array.Count; i++)
					result.SetValue(FromNode(array[i], element), i);
				return result;
			}
			Type[] args = type.GetGenericArguments();
			if (IsDictionary(type))
			{
				var dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (JsonNode pair in array)
					dictionary[FromNode(pair[0], args[0])] = FromNode(pair[1], args[1]);
				return dictionary;
			}
			var list = (IList)Activator.CreateInstance(type);
			foreach (JsonNode item in array)
				list.Add(FromNode(item, args[0]));
			return list;
		}
		if (node is JsonObject fields)
		{
			object result = Create(type);
			if (result is UnityEngine.Object obj && fields.TryGetPropertyValue(NameKey, out JsonNode name))
				obj.name = (string)name;
			foreach (FieldInfo f in Fields(type))
				if (fields.TryGetPropertyValue(f.Name, out JsonNode field))
					f.SetValue(result, FromNode(field, f.FieldType));
			return result;
		}
		JsonElement e = node.GetValue<JsonElement>();
		if (type == typeof(string))
			return e.GetString();
		if (type == typeof(bool))
			return e.GetBoolean();
		if (type.IsEnum)
			return Enum.Parse(type, e.GetString());
		if (type == typeof(DateTime))
			return DateTime.Parse(e.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		if (type == typeof(char))
			return e.GetString()[0];
		if (e.ValueKind == JsonValueKind.String)
			return Convert.ChangeType(double.Parse(e.GetString(), CultureInfo.InvariantCulture), type);
		return Convert.ChangeType(type == typeof(float) || type == typeof(double) ? e.GetDouble() : e.GetDecimal(), type);
	}

	/// <summary>A component comes on a new inactive GameObject (so none of its messages run), as a holder of the loaded values.</summary>
	static object Create(Type type)
	{
		if (typeof(Component).IsAssignableFrom(type))
		{
			var holder = new GameObject(type.Name);
			holder.SetActive(false);
			return holder.AddComponent(type);
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return ScriptableObject.CreateInstance(type);
		if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			return Activator.CreateInstance(type, true);
		return RuntimeHelpers.GetUninitializedObject(type);
	}
}
