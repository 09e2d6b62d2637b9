// Stands in for NGUI's Localization: text for a key in the selected language, read from Resources/Localization (CSV).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string[]> mDictionary;
	static string[] mLanguages;
	static int mLanguageIndex;
	static string mLanguage;

	public static string[] knownLanguages { get { Load(); return mLanguages; } }

	public static string language
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage)) Select(PlayerPrefs.GetString("Language", "English"));
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			Select(value);
			PlayerPrefs.SetString("Language", mLanguage);
			foreach (UILocalize loc in UnityEngine.Object.FindObjectsOfType<UILocalize>()) loc.OnLocalize();
		}
	}

	// A new player reads the selected language from PlayerPrefs again.
	internal static void Reload () { mLanguage = null; }

	// The text of the key in the selected language (the first language where that cell is empty); the key where it has none.
	// A missing key is only reported in the editor, so warnIfMissing changes nothing here.
	public static string Get (string key, bool warnIfMissing = true)
	{
		if (string.IsNullOrEmpty(mLanguage)) Select(PlayerPrefs.GetString("Language", "English"));
		string[] values;
		if (string.IsNullOrEmpty(key) || !mDictionary.TryGetValue(key, out values)) return key;
		return values[mLanguageIndex].Length > 0 ? values[mLanguageIndex] : values[0];
	}

	static void Select (string name)
	{
		Load();
		mLanguageIndex = Math.Max(0, Array.IndexOf(mLanguages, name));
		mLanguage = mLanguages.Length > 0 ? mLanguages[mLanguageIndex] : name;
	}

	// First row: KEY, then one column a language; every other row: the key, then its text in each language.
	static void Load ()
	{
		if (mDictionary != null) return;
		mDictionary = new Dictionary<string, string[]>();
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		List<List<string>> rows = ReadCsv(asset.text);
		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		for (int r = 1; r < rows.Count; r++)
		{
			List<string> row = rows[r];
			if (row[0].Length == 0) continue;
			string[] values = new string[mLanguages.Length];
			for (int i = 0; i < values.Length; i++) values[i] = i + 1 < row.Count ? row[i + 1].Replace("\\n", "\n") : "";
			mDictionary.TryAdd(row[0], values);
		}
	}

	// Fields may be quoted; quoted fields hold commas, line breaks and doubled quotes.
	static List<List<string>> ReadCsv (string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
			else if (c == '\r' || c == '\n')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(field.ToString()); field.Clear();
				rows.Add(row); row = new List<string>();
			}
			else field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
		return rows;
	}
}
