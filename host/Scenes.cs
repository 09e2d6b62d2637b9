// The scene builders: what the Unity scenes hold that the jobs read, built in code (a scene is engine data).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	public static void Load(string name)
	{
		switch (name)
		{
			case "Title":
				BuildTitle();
				break;
			default:
				Debug.Log("no builder for scene " + name);
				break;
		}
	}
}
