/*
 * Opens a menu that shows a random subset of choice slots. On cancel it closes and tells the
 * linked InteractiveStuff that its event finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoiceMenu : MonoBehaviour
{
	public UIGrid grid;
	public UILabel title;
	public List<ChoiceSlot> slots;

	public InteractiveStuff IS;

	public void Initialize(List<ChoiceSlot> slotList, int slotCount, InteractiveStuff interS = null)
    {
		gameObject.SetActive(true);
		foreach (var cs in slots)
        {
			cs.gameObject.SetActive(false);
        }
		List<ChoiceSlot> newSlotList = new List<ChoiceSlot>();
		List<ChoiceSlot> remaining = new List<ChoiceSlot>(slotList);
		// Draws slotCount distinct slots without replacement by removing each pick from a copy, so
		// slotList itself is left unchanged.
		for (int i=0;i<slotCount;i++)
        {
			int index = Random.Range(0, remaining.Count);
			newSlotList.Add(remaining[index]);
			remaining.Remove(remaining[index]);
		}
		for (int i=0;i<newSlotList.Count;i++)
        {
			newSlotList[i].gameObject.SetActive(true);
			if (i == 0)
            {
				UIManager.Instance.SetNavigation(newSlotList[i].gameObject);
			}
        }
		grid.Reposition();
		IS = interS;
		if (interS != null)
        {
			// The title key is the InteractiveStuff's name plus _Title. With no InteractiveStuff,
			// the previous title stays.
			title.text = Localization.Get(IS.name + "_Title");
        }
    }

	public void NGUI_Cancel()
    {
		gameObject.SetActive(false);
		if (IS != null)
        {
			IS.FinishEvent(true);
		}
	}
}
