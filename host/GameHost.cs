// The host's part of the engine: starts the player on a data folder, builds scenes, runs frames, passes clicks.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
	public const float FrameTime = 1f / 30f;

	public static bool Quit => Engine.QuitRequested;
	public static string Scene => SceneManager.GetActiveScene().name;

	/// <summary>Starts the player; a seed makes its random rolls repeat (the tests give one).</summary>
	public static void Start(string dataFolder, int? seed = null)
	{
		Engine.Reset();
		hovered = null;
		UnityEngine.Random.InitState(seed ?? Environment.TickCount);
		Application.persistentDataPath = dataFolder;
		Directory.CreateDirectory(dataFolder);
		Engine.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		Engine.SceneBuilder = Scenes.Load;
		Engine.LoadFirstScene("Title");
		Engine.Step(FrameTime);
	}

	public static void Wait(float seconds) => Engine.Run(seconds, FrameTime);

	/// <summary>The active object of that name, or of that path ("Parent/Child").</summary>
	public static GameObject Find(string name) =>
		Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && (g.name == name || PathOf(g).EndsWith("/" + name)));

	static string PathOf(GameObject g) => g.transform.parent == null ? "/" + g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

	static GameObject hovered;

	/// <summary>A mouse click on that object, as NGUI's camera sends it (and OnMouseOver, OnMouseDown to a 2D collider in the world); then one frame.</summary>
	public static bool Click(string name)
	{
		GameObject target = Find(name);
		if (target == null) return false;
		Input.PressKey(KeyCode.Mouse0);
		// the interface's input block lies over everything and takes the click, as its collider does in the game;
		// a widget whose collider is switched off is not hit
		bool blocked = UIManager.Instance != null && UIManager.Instance.inputBlock.activeInHierarchy;
		if (!blocked && !(target.GetComponent<Collider>() is Collider c && !c.enabled))
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		if (target.GetComponent<Collider2D>() is Collider2D body && body.enabled)
		{
			// the pointer leaves the world object it was over, as a mouse moving to another one does
			if (hovered != null && hovered != target && hovered.activeInHierarchy)
				hovered.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
			hovered = target;
			target.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
			target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}
		Engine.Step(FrameTime);
		Input.ReleaseKey(KeyCode.Mouse0);
		return true;
	}

	/// <summary>The mouse button held down on that object for some seconds (NGUI's OnPress), then released.</summary>
	public static bool Press(string name, float seconds)
	{
		GameObject target = Find(name);
		if (target == null) return false;
		Input.PressKey(KeyCode.Mouse0);
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Wait(seconds);
		Input.ReleaseKey(KeyCode.Mouse0);
		if (target.activeInHierarchy) target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>The active scene, and the text of every active label with its object's name.</summary>
	public static string Show()
	{
		var text = new StringBuilder("scene: " + Scene + "\n");
		foreach (GameObject g in Engine.Objects.Where(g => g.activeInHierarchy))
			foreach (UILabel label in g.GetComponents<UILabel>())
				if (label.enabled && !string.IsNullOrEmpty(label.text)) text.Append("  " + g.name + ": " + label.text.Replace("\n", " / ") + "\n");
		return text.ToString();
	}
}
