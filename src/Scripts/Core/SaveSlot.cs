using UnityEngine;

// A save slot of the save window (UIManager.saveLoad.slots): saves the game to the file "Save<its index>".
public class SaveSlot : MonoBehaviour
{
	public void SaveGame()
	{
		GameManager.Instance.SaveGame("Save" + UIManager.Instance.saveLoad.slots.IndexOf(this));
	}
}
