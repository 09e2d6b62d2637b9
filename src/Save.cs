/*
 * Holds serializable save-state records: town building levels, keyed completion flags, codex
 * unlock lists, and a save slot's index and time.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TownLevel
{
	public int town;

	public int tavern;

	public int smithy;

	public int alchemyLab;

	public int church;

	public int market;

	public TownLevel()
	{
	}

	/// <summary>
	/// Sets all six levels to 1, whereas a freshly constructed instance holds 0 in each.
	/// </summary>
	public void Reset()
	{
		this.town = 1;
		this.tavern = 1;
		this.smithy = 1;
		this.alchemyLab = 1;
		this.church = 1;
		this.market = 1;
	}
}

[Serializable]
public class Switches
{
	public string key;

	public bool isDone;

	public Switches()
	{
	}
}

[Serializable]
public class Codex
{
	public List<bool> history;

	public List<bool> geography;

	public List<bool> trivia;

	public List<bool> rumor;

	public Codex()
	{
	}

	/// <summary>
	/// True when any entry in any of the four lists is false; the constructor leaves the lists
	/// null, so they must be assigned first.
	/// </summary>
	public bool CheckUncharted()
	{
		if (this.history.Contains(false))
		{
			return true;
		}
		if (this.geography.Contains(false))
		{
			return true;
		}
		if (this.trivia.Contains(false))
		{
			return true;
		}
		return this.rumor.Contains(false);
	}
}

public class SaveDate
{
	public int index;

	public DateTime savedTime;

	public SaveDate()
	{
	}
}
